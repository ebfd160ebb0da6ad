/*
 * An RTCP sender report (RFC 3550 6.4.1): the sender's SSRC, an NTP wallclock time, the RTP time
 * that matches it and the sender's packet and payload octet counts. No report blocks are written;
 * ParseData steps over any that a received report carries.
 */
using System;
using System.Buffers.Binary;

namespace GarriTor.Network
{
    public class RTCPSR : RTCPPacket
    {
        /// <summary>
        /// Header, SSRC and the 20-octet sender info.
        /// </summary>
        const int Length = 28;

        uint ssrc_;
        ulong ntpTimestamp_;
        uint rtpTimestamp_;
        uint packetCount_;
        uint octetCount_;

        public RTCPSR ( )
        {
            PacketType = RTCPType.SR;
        }

        #region properties
        public uint SSRC
        {
            get { return ssrc_; }
            set { ssrc_ = value; }
        }

        /// <summary>
        /// Wallclock time in NTP format: seconds since 1900 in the high 32 bits, the fraction in
        /// the low 32 bits.
        /// </summary>
        public ulong NTPTimestamp
        {
            get { return ntpTimestamp_; }
            set { ntpTimestamp_ = value; }
        }

        public uint RTPTimestamp
        {
            get { return rtpTimestamp_; }
            set { rtpTimestamp_ = value; }
        }

        public uint PacketCount
        {
            get { return packetCount_; }
            set { packetCount_ = value; }
        }

        /// <summary>
        /// Payload octets sent, headers not counted.
        /// </summary>
        public uint OctetCount
        {
            get { return octetCount_; }
            set { octetCount_ = value; }
        }
        #endregion

        public override void ToByteArray ( byte [ ] buffer, ref uint offset )
        {
            WriteHeader(buffer, ref offset, Length);

            Span<byte> body = buffer.AsSpan((int)offset, Length - 4);
            BinaryPrimitives.WriteUInt32BigEndian(body, ssrc_);
            BinaryPrimitives.WriteUInt64BigEndian(body.Slice(4), ntpTimestamp_);
            BinaryPrimitives.WriteUInt32BigEndian(body.Slice(12), rtpTimestamp_);
            BinaryPrimitives.WriteUInt32BigEndian(body.Slice(16), packetCount_);
            BinaryPrimitives.WriteUInt32BigEndian(body.Slice(20), octetCount_);
            offset += Length - 4;
        }

        public override void ParseData ( byte [ ] buffer, ref uint offset )
        {
            uint end = ReadHeader(buffer, ref offset);

            ReadOnlySpan<byte> body = buffer.AsSpan((int)offset, Length - 4);
            ssrc_         = BinaryPrimitives.ReadUInt32BigEndian(body);
            ntpTimestamp_ = BinaryPrimitives.ReadUInt64BigEndian(body.Slice(4));
            rtpTimestamp_ = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(12));
            packetCount_  = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(16));
            octetCount_   = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(20));
            offset = end;
        }
    }
}
