using System.Net;

namespace GarriTor.Network
{
    /// <summary>
    /// Callback class for RTP/RTCP data processing
    /// </summary>
	public class RTPCallbacks
	{
		/// <summary>
		/// Initializes the callback class.
		/// </summary>
		public RTPCallbacks()
		{
		}

        /// <summary>
        /// Callback delegate used when an RTCP packet is assembled.
        /// </summary>
		public delegate void AddRTCPPacketDelegate(RTCPCompoundPacket packet);

        /// <summary>
        /// Callback delegate used when an RTP packet is assembled.
        /// </summary>
        public delegate void AddRTPPacketDelegate(RTPPacket packet, byte[] rawBuffer);

        /// <summary>
        /// Callback delegate used for handling received data.
        /// </summary>
        public delegate void RawDataDelegate(byte[] rawBuffer, IPEndPoint senderEndPoint);
	}
}
