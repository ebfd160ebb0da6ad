namespace GarriTor.Network
{
    /// <summary>
    /// One encoded media frame handed to a packetizer.
    /// </summary>
    public class MediaPackage
    {
        /// <summary>
        /// The encoded frame.
        /// </summary>
        public byte[] Buffer;

        /// <summary>
        /// Start time of the frame in seconds.
        /// </summary>
        public double startTime;
    }
}
