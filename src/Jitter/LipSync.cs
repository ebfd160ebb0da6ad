/*
 * Converts the RTP timestamps of successive frames into a running presentation time in seconds,
 * dividing each timestamp step by the clock rate and adding it to a total. GetPresentationTime and
 * the SenderReport property both lock on the instance, so frames and sender reports arriving on
 * different threads do not interleave their updates. The first frame seeds the previous timestamp,
 * so the clock starts at zero, and a change of ClockResolution applies only to steps taken after
 * it.
 */
namespace GarriTor.Network.Jitter
{
    /// <summary>
    /// Implements a lipsync algorithm.
    /// </summary>
    public class LipSync
    {
        // Default RTP clock (good for most payload types, though not
        // all).
        private double clockResolution;

        // Most recently received SenderReport
        private RTCPSR currentSR;
        // First received SenderReport
        private RTCPSR firstSR;

        // For calculations
        private uint prevTS;
        /// <summary>
        /// False until the first frame is seen; while it is false, prevTS holds no real timestamp.
        /// </summary>
        private bool prevTSSet;

        // Offset between the RTCP and RTP clocks in seconds.
        private bool offsetDefined;
        private double ConstantOffset;
        /// <summary>
        /// Running total in seconds returned by GetPresentationTime; setting a new sender report
        /// does not reset it.
        /// </summary>
        private double previousTime;

        /// <summary>
        /// Initializes the clock synchronizer.
        /// </summary>
        public LipSync()
        {
            firstSR = null;
            currentSR = null;
            prevTSSet = false;
            // 90000 ticks per second is the default rate, so a step of 3000 ticks maps to 1/30 s.
            clockResolution = 90000;
            offsetDefined = false;
            previousTime = 0;
        }

        /// <summary>
        /// Gets or sets the last received RTCP Sender Report.
        /// </summary>
        public RTCPSR SenderReport
        {
            get
            {
                lock (this)
                {
                    return currentSR;
                }
            }
            set
            {
                lock (this)
                {
                    offsetDefined = false;
                    currentSR = value;
                        
                    // firstSR keeps the first non-null report for the object's lifetime, while
                    // currentSR follows every new one.
                    if (firstSR == null)
                    {
                        firstSR = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the clock resolution.  For example, the resolution of
        /// a video RTP flow is usually 90000 ticks per second.
        /// </summary>
        public double ClockResolution
        {
            get
            {
                return clockResolution;
            }
            // Not locked; time already accumulated is not rescaled when the rate changes.
            set
            {
                clockResolution = value;
            }
        }

        /// <summary>
        /// Gets the presentation time (in seconds) accumulated from the timestamps
        /// of the received frames.
        /// </summary>
        /// <param name="frame">The frame corresponding to the presentation time.</param>
        /// <returns>0 if no frame is given.
        /// Otherwise, returns the current presentation time for the specified
        /// RTP packet frame.</returns>
        public double GetPresentationTime(RTPFrame frame)
        {
            // A null frame returns 0 without touching prevTS or the running total.
            if (frame == null)
            {
                return 0;
            }

            double rVal;
            double factor;

            lock (this)
            {
                // Seeding prevTS with the first frame's own timestamp makes its step zero, so a
                // fresh instance returns 0 for it.
                if (!prevTSSet)
                {
                    prevTS = frame.Timestamp;
                    prevTSSet = true;
                }

                // The tick difference is taken before it is divided by the rate: at 90000,
                // timestamps 1000 then 4000 give 3000 / 90000 ≈ 0.0333 s, and a further 7000
                // brings the total to ≈ 0.0667 s.
                factor = (frame.Timestamp - prevTS) / clockResolution;
                prevTS = frame.Timestamp;

                // The presentation time is just an incrementing time.
                previousTime += factor;
                rVal = previousTime;
            }

            return rVal;
        }
    }
}
