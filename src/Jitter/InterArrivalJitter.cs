using System;

namespace GarriTor.Network.Jitter
{
    public class InterArrivalJitter
    {
        public InterArrivalJitter()
            : base()
        {

        }
        int previousTransit;
        double jitter;
        uint clockResolution = 90000;

        /// <summary>
        /// Gets or sets the RTP clock rate in ticks per second, by which arrival times are
        /// converted to timestamp units; 90000 by default.
        /// </summary>
        public uint ClockResolution
        {
            get { return clockResolution; }
            set { clockResolution = value; }
        }

        public double Calculate(RTPPacket packet)
        {
            int d;
            double currentJitter;
            int prevTrans;
            DateTime ptime = packet.CreationTime;

            long ticks = ptime.ToFileTimeUtc();
            long arrival = ticks / TimeSpan.TicksPerSecond * clockResolution
                + ticks % TimeSpan.TicksPerSecond * clockResolution / TimeSpan.TicksPerSecond;

            int transit = (int)(arrival - packet.Timestamp);
            prevTrans = this.previousTransit;

            if (prevTrans == 0)
            {

                previousTransit = transit;
                jitter = 0;
                return 0;
            }

            d = transit - prevTrans;

            previousTransit = transit;

            if (d < 0) d = -d;

            currentJitter = (d - jitter) * (1.0 / 16.0) + jitter;
            
            jitter = currentJitter;
            return currentJitter;
        }

        public double CurrentJitter
        {
            get { return jitter; }
        }
    }
}
