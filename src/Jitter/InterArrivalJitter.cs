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
        public double Calculate(RTPPacket packet)
        {
            int d;
            double currentJitter;
            int prevTrans;
            DateTime ptime = packet.CreationTime;

            int transit = (int)(ptime.ToFileTimeUtc() - packet.Timestamp);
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
