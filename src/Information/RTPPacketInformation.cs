/*
 * Keeps the receive-side record for one packet source: its SSRC, packet count, last timestamp and
 * last sequence number. Each instance also creates its own sequence number extender and
 * inter-arrival jitter tracker. All members are plain properties with no locking or validation, so
 * the code that receives packets must update them itself.
 */
namespace GarriTor.Network.Information
{
    /// <summary>
    /// Represents current information about a flow of packets.
    /// </summary>
    public class RTPPacketInformation
    {
        /// <summary>
        /// Creates an empty instance of this information.
        /// </summary>
        public RTPPacketInformation()
        {
            // Each source gets its own generator, so wrap counts and reorder state from one SSRC
            // never mix with another's.
            extendedSequenceNumber = new ExtendedSequenceNumber();
            // Likewise, jitter for this source is tracked apart from every other source.
            interArrivalJitter = new Jitter.InterArrivalJitter();
        }
        
        // Number of received packets
        private uint packetCount;

        /// <summary>
        /// Last RTP timestamp received in the packet stream.
        /// </summary>
        private uint lastTimestamp;

        /// <summary>
        /// Last sequence number received in the RTP packet stream.
        /// </summary>
        private uint lastSequenceNumber;

        /// <summary>
        /// The extended sequence number.  Allows sequence numbers > 2^16
        /// to be properly dealt with.
        /// </summary>
        private ExtendedSequenceNumber extendedSequenceNumber;

        /// <summary>
        /// The SSRC of the source of the packet flow.
        /// </summary>
        private uint ssrc;

        /// <summary>
        /// The object for handling inter-arrival jitter.
        /// </summary>
        private Jitter.InterArrivalJitter interArrivalJitter;

        /// <summary>
        /// Gets or sets the packet count.
        /// </summary>
        public uint PacketCount
        {
            get { return packetCount; }
            // Nothing in this type increments the count; it changes only through this setter.
            set { packetCount = value; }
        }

        /// <summary>
        /// Gets or sets the last received timestamp.
        /// </summary>
        public uint LastTimestamp
        {
            get { return lastTimestamp; }
            set { lastTimestamp = value; }
        }

        /// <summary>
        /// Gets or sets the last known sequence number.
        /// </summary>
        public uint LastSequenceNumber
        {
            get { return lastSequenceNumber; }
            // Kept apart from ExtendedSequenceNumber.LastSequenceNumber; neither value updates the
            // other.
            set { lastSequenceNumber = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="ExtendedSequenceNumber"/>.
        /// </summary>
        public ExtendedSequenceNumber ExtendedSequenceNumber
        {
            get { return extendedSequenceNumber; }
            // Replacing the generator discards its wrap count, max_seq and state along with it.
            set { extendedSequenceNumber = value; }
        }

        /// <summary>
        /// Gets or sets the SSRC of the source of the packet stream.
        /// </summary>
        public uint SSRC
        {
            get { return ssrc; }
            set { ssrc = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Jitter.InterArrivalJitter"/> instance.
        /// </summary>
        public Jitter.InterArrivalJitter InterArrivalJitter
        {
            get { return interArrivalJitter; }
            // Replacing the tracker likewise starts jitter tracking over with whatever instance is
            // assigned.
            set { interArrivalJitter = value; }
        }
    }
}
