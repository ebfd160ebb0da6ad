namespace GarriTor.Network.Information
{
    public class RTCPPacketInformation
    {
        RTCPCompoundPacket m_LastReceivedReport = null;
        RTCPCompoundPacket m_LastReceived = null;
        uint m_ReportsReceived = 0;
        uint m_TotalReceived = 0;
        
        uint m_ReportsSent = 0;
        uint m_TotalSent = 0;

        /// <summary>
        /// The last RTCP report that has been received
        /// </summary>
        public RTCPCompoundPacket LastReceivedReport
        {
            get { return m_LastReceivedReport; }
            set { m_LastReceivedReport = value; }
        }
        /// <summary>
        /// The last RTCP packet that has been received at the RTPReceiver object
        /// </summary>
        public RTCPCompoundPacket LastReceived
        {
            get { return m_LastReceived; }
            set { m_LastReceived = value; }
        }
        /// <summary>
        /// The number of RTCP reports received at the RTPReceiver object
        /// </summary>
        public uint ReportsReceived
        {
            get { return m_ReportsReceived; }
            set { m_ReportsReceived = value; }
        }
        /// <summary>
        /// The total number of RTCP packets received at the RTPReceiver object
        /// </summary>
        public uint TotalReceived
        {
            get { return m_TotalReceived; }
            set { m_TotalReceived = value; }
        }
        /// <summary>
        /// The number of RTCP reports sent to the RTPReceiver object
        /// </summary>
        public uint ReportsSent
        {
            get { return m_ReportsSent; }
            set { m_ReportsSent = value; }
        }
        /// <summary>
        /// The total number of RTCP packets sent to the RTPReceiver object
        /// </summary>
        public uint TotalSent
        {
            get { return m_TotalSent; }
            set { m_TotalSent = value; }
        }
    }
    /// <summary>
    /// RTP receiver information class.
    /// This class stores all needed RTCP and RTP packets and stores the number of RTCP and RTP
    /// packets sent and/or received during an RTP Session.
    /// </summary>
    public class RTPReceiverInformation
    {
        RTCPPacketInformation m_RtcpInformation;
        RTPPacketInformation m_RtpInformation;

        /// <summary>
        /// Constructor
        /// </summary>
        public RTPReceiverInformation()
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
