/*
 * An RTP data packet (RFC 3550): the fixed header fields and the payload. ToByteArray writes the
 * 12-octet fixed header (no CSRC list, no extension, no padding) followed by the payload, and
 * ParseHeader reads a received datagram back, stepping over a CSRC list and a header extension and
 * dropping padding.
 */
using System;
using System.Buffers.Binary;

namespace GarriTor.Network
{
    public class RTPPacket : IRTPPacket
    {
        #region Fields
        /// <summary>
        /// Size of the fixed header that ToByteArray writes before the payload.
        /// </summary>
        const uint FixedHeaderSize = 12;

        int version_;
        bool marker_;
        int payloadType_;
        uint sequenceNumber_;
        uint timestamp_;
        uint ssrc_;
        byte[] data_;
        bool isValidPacket_;
        int startBitOffset_;
        int endBitOffset_;
        DateTime creationTime_;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an empty, valid version 2 packet; the creation time is taken here.
        /// </summary>
        public RTPPacket()
        {
            version_ = 2;
            isValidPacket_ = true;
            creationTime_ = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies every field of the given packet, its creation time and payload reference
        /// included.
        /// </summary>
        public RTPPacket(RTPPacket packet)
        {
            version_ = packet.version_;
            marker_ = packet.marker_;
            payloadType_ = packet.payloadType_;
            sequenceNumber_ = packet.sequenceNumber_;
            timestamp_ = packet.timestamp_;
            ssrc_ = packet.ssrc_;
            data_ = packet.data_;
            isValidPacket_ = packet.isValidPacket_;
            startBitOffset_ = packet.startBitOffset_;
            endBitOffset_ = packet.endBitOffset_;
            creationTime_ = packet.creationTime_;
        }
        #endregion

        #region Properties
        public int Version
        {
            get { return version_; }
            set { version_ = value; }
        }

        public bool Marker
        {
            get { return marker_; }
            set { marker_ = value; }
        }

        public int PayloadType
        {
            get { return payloadType_; }
            set { payloadType_ = value; }
        }

        public uint SequenceNumber
        {
            get { return sequenceNumber_; }
            set { sequenceNumber_ = value; }
        }

        public uint Timestamp
        {
            get { return timestamp_; }
            set { timestamp_ = value; }
        }

        public uint SSRC
        {
            get { return ssrc_; }
            set { ssrc_ = value; }
        }

        /// <summary>
        /// Length of the payload; 0 without payload.
        /// </summary>
        public uint DataSize
        {
            get { return data_ == null ? 0 : (uint)data_.Length; }
        }

        public byte[] DataPointer
        {
            get { return data_; }
            set { data_ = value; }
        }

        /// <summary>
        /// Size of the header that ToByteArray writes before the payload.
        /// </summary>
        public uint HeaderSize
        {
            get { return FixedHeaderSize; }
        }

        public bool IsValidPacket
        {
            get { return isValidPacket_; }
            set { isValidPacket_ = value; }
        }

        public int StartBitOffset
        {
            get { return startBitOffset_; }
            set { startBitOffset_ = value; }
        }

        public int EndBitOffset
        {
            get { return endBitOffset_; }
            set { endBitOffset_ = value; }
        }

        /// <summary>
        /// UTC time at which this object was made; for a received packet, its arrival time.
        /// </summary>
        public DateTime CreationTime
        {
            get { return creationTime_; }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes the fixed header and the payload at offset, leaving offset past the payload.
        /// </summary>
        public virtual void ToByteArray(byte[] buffer, ref uint offset)
        {
            Span<byte> header = buffer.AsSpan((int)offset, (int)FixedHeaderSize);
            header[0] = (byte)(version_ << 6);
            header[1] = (byte)((marker_ ? 0x80 : 0) | (payloadType_ & 0x7F));
            BinaryPrimitives.WriteUInt16BigEndian(header.Slice(2), (ushort)sequenceNumber_);
            BinaryPrimitives.WriteUInt32BigEndian(header.Slice(4), timestamp_);
            BinaryPrimitives.WriteUInt32BigEndian(header.Slice(8), ssrc_);
            offset += FixedHeaderSize;

            if (data_ != null)
            {
                Array.Copy(data_, 0, buffer, offset, data_.Length);
                offset += (uint)data_.Length;
            }
        }

        /// <summary>
        /// Reads the header fields of a received datagram and takes what follows the CSRC list and
        /// the header extension, less any padding, as the payload.
        /// </summary>
        /// <exception cref="ArgumentException">The datagram is shorter than its header or its
        /// version is not 2.</exception>
        public void ParseHeader(byte[] buffer)
        {
            if (buffer.Length < FixedHeaderSize || (buffer[0] >> 6) != 2)
                throw new ArgumentException("Not an RTP version 2 datagram.", "buffer");

            version_ = buffer[0] >> 6;
            marker_ = (buffer[1] & 0x80) != 0;
            payloadType_ = buffer[1] & 0x7F;
            sequenceNumber_ = BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(2));
            timestamp_ = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(4));
            ssrc_ = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(8));

            int start = (int)FixedHeaderSize + 4 * (buffer[0] & 0x0F);
            if ((buffer[0] & 0x10) != 0)
                start += 4 + 4 * BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan(start + 2));

            int end = buffer.Length;
            if ((buffer[0] & 0x20) != 0)
                end -= buffer[end - 1];

            if (end < start)
                throw new ArgumentException("The RTP header runs past the datagram.", "buffer");

            data_ = new byte[end - start];
            Array.Copy(buffer, start, data_, 0, data_.Length);
        }
        #endregion
    }
}
