/*
 * An RTCP receiver report (RFC 3550 6.4.2) carrying the reporter's SSRC. No report blocks are
 * written; ParseData steps over any that a received report carries.
 */
using System;
using System.Buffers.Binary;

namespace GarriTor.Network
{
    public class RTCPRR : RTCPPacket
    {
        /// <summary>
        /// Header and SSRC.
        /// </summary>
        const int Length = 8;

        uint ssrc_;

        public RTCPRR ( )
        {
            PacketType = RTCPType.RR;
        }

        #region properties
        public uint SSRC
        {
            get { return ssrc_; }
            set { ssrc_ = value; }
        }
        #endregion

        public override void ToByteArray ( byte [ ] buffer, ref uint offset )
        {
            WriteHeader(buffer, ref offset, Length);

            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan((int)offset), ssrc_);
            offset += Length - 4;
        }

        public override void ParseData ( byte [ ] buffer, ref uint offset )
        {
            uint end = ReadHeader(buffer, ref offset);

            ssrc_  = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan((int)offset));
            offset = end;
        }
    }
}
