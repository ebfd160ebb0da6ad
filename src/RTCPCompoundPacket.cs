/*
 * An RTCP compound packet: the control packets that travel together in one datagram. Sender and
 * receiver reports are parsed into RTCPSR and RTCPRR objects; other packet types are stepped over
 * by their length field.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace GarriTor.Network
{
    public class RTCPCompoundPacket
    {
        List<RTCPPacket> packets_ = new List<RTCPPacket>();

        #region properties
        public List<RTCPPacket> Packets
        {
            get { return packets_; }
        }
        #endregion

        /// <summary>
        /// True when one of the packets is of the given type.
        /// </summary>
        public bool Contains ( RTCPType type )
        {
            return packets_.Exists(p => p.PacketType == type);
        }

        /// <summary>
        /// The packets written in order, in an array sized to what they wrote.
        /// </summary>
        public byte [ ] ToByteArray ( )
        {
            byte[] buffer = new byte[ushort.MaxValue];
            uint offset = 0;

            foreach (RTCPPacket p in packets_)
                p.ToByteArray(buffer, ref offset);

            Array.Resize(ref buffer, (int)offset);
            return buffer;
        }

        /// <summary>
        /// Reads packets from offset to the end of the buffer, leaving offset there.
        /// </summary>
        /// <exception cref="ArgumentException">A packet runs past the end of the buffer.</exception>
        public void ParseData ( byte [ ] buffer, ref uint offset, IPEndPoint senderEndPoint )
        {
            while (offset < buffer.Length)
            {
                uint end = RTCPPacket.GetPacketEnd(buffer, offset);
                if (end > buffer.Length)
                    throw new ArgumentException("Truncated RTCP packet.", "buffer");

                RTCPPacket p;
                switch ((RTCPType)buffer[offset + 1])
                {
                    case RTCPType.SR: p = new RTCPSR(); break;
                    case RTCPType.RR: p = new RTCPRR(); break;
                    default:          offset = end; continue;
                }

                p.SenderEndPoint = senderEndPoint;
                p.ParseData(buffer, ref offset);
                packets_.Add(p);
            }
        }
    }
}
