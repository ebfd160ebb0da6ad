namespace GarriTor.Network.Information
{
    /// <summary>
    /// RTP sender information class.
    /// This class stores all needed RTCP and RTP packets and stores the number of RTCP and RTP
    /// packets sent and/or received during an RTP Session.
    /// </summary>
    public class RTPSenderInformation
    {
        RTCPPacketInformation m_RtcpInformation;
        RTPPacketInformation m_RtpInformation;

        /// <summary>
        /// Constructor
        /// </summary>
        public RTPSenderInformation()
        {
            m_RtcpInformation = new RTCPPacketInformation();
            m_RtpInformation = new RTPPacketInformation();
        }
        /// <summary>
        /// A storage for RTCP information
        /// </summary>
        public RTCPPacketInformation Rtcp
        {
            get { return m_RtcpInformation; }
            set { m_RtcpInformation = value; }
        }
        /// <summary>
        /// A storage for RTP information
        /// </summary>
        public RTPPacketInformation Rtp
        {
            get { return m_RtpInformation; }
            set { m_RtpInformation = value; }
        }
    }
}
