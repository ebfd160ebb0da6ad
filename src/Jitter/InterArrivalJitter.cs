/*
 * Estimates RTP interarrival jitter: each packet's creation time is turned into clock ticks, its
 * transit is that minus the RTP timestamp, and the absolute change in transit is blended into a
 * running value with gain 1/16.
 */
using System;

namespace GarriTor.Network.Jitter
{
    public class InterArrivalJitter
    {
        public InterArrivalJitter()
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
            long ticks = packet.CreationTime.ToFileTimeUtc();
            // Whole seconds and the remainder are scaled separately so file-time ticks times 90000
            // never overflow a long; e.g. a 0.5 s remainder (5,000,000 ticks) becomes 45000.
            long arrival = ticks / TimeSpan.TicksPerSecond * clockResolution
                + ticks % TimeSpan.TicksPerSecond * clockResolution / TimeSpan.TicksPerSecond;

            int transit = (int)(arrival - packet.Timestamp);

            if (previousTransit == 0)
            {

                previousTransit = transit;
                jitter = 0;
                return 0;
            }

            d = transit - previousTransit;

            previousTransit = transit;

            if (d < 0) d = -d;

            jitter = (d - jitter) * (1.0 / 16.0) + jitter;
            return jitter;
        }

        public double CurrentJitter
        {
            get { return jitter; }
        }
    }
}
