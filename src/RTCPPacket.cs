/*
 * Abstract base for control packets that holds the header fields every packet kind shares
 * (version, padding flag and type), plus a UTC creation time and the sender endpoint. Each
 * subclass writes and reads its own bytes through a buffer and a by-ref offset.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace GarriTor.Network
{
    public abstract class RTCPPacket : IDisposable
    {
        uint version_;
        bool padding_;
        RTCPType type_;

        DateTime creationTime_;

        System.Net.IPEndPoint senderEndPoint_;

        /// <summary>
        /// The offset is passed by ref, so the caller sees wherever an implementation leaves it.
        /// </summary>
        public abstract void ToByteArray ( byte [ ] buffer, ref uint offset );
        public abstract void ParseData    ( byte [ ] buffer, ref uint offset );

        #region properties
        public uint Version
        {
            get { return version_; }
            set { version_ = value; }
        }

        public bool Padding
        {
            get { return padding_; }
            set { padding_ = value; }
        }

        public RTCPType PacketType
        {
            get { return type_; }
            set { type_ = value; }
        }

        public DateTime CreationTime
        {
            get { return creationTime_; }
        }

        public System.Net.IPEndPoint SenderEndPoint
        {
            get { return senderEndPoint_; }
            set { senderEndPoint_ = value; }
        }
        #endregion

        /// <summary>
        /// Version starts at 2 and padding off, and the type keeps its enum default until set. The
        /// creation time is fixed here and has no setter.
        /// </summary>
        protected RTCPPacket ( )
        {
            version_    = 2;
            padding_    = false;

            creationTime_ = DateTime.UtcNow;
        }

        /// <summary>
        /// This is an empty hook that subclasses override to release their resources; Dispose()
        /// calls it with true.
        /// </summary>
        protected virtual void Dispose ( bool disposing )
        {
        }

        public void Dispose ( )
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #region header
        /// <summary>
        /// Writes the common header (version, padding, a report count of 0, the type and the length
        /// in 32-bit words minus one) for a packet of the given octet length.
        /// </summary>
        protected void WriteHeader ( byte [ ] buffer, ref uint offset, int length )
        {
            buffer[offset]     = (byte)((version_ << 6) | (padding_ ? 0x20u : 0u));
            buffer[offset + 1] = (byte)type_;
            BinaryPrimitives.WriteUInt16BigEndian(buffer.AsSpan((int)offset + 2), (ushort)(length / 4 - 1));
            offset += 4;
        }

        /// <summary>
        /// Reads the common header and returns the offset at which the packet ends by its length
        /// field.
        /// </summary>
        protected uint ReadHeader ( byte [ ] buffer, ref uint offset )
        {
            version_ = (uint)(buffer[offset] >> 6);
            padding_ = (buffer[offset] & 0x20) != 0;
            type_    = (RTCPType)buffer[offset + 1];

            uint end = GetPacketEnd(buffer, offset);
            offset += 4;
            return end;
        }

        /// <summary>
        /// The offset one past the packet that starts at offset, as its length field gives it.
        /// </summary>
        internal static uint GetPacketEnd ( byte [ ] buffer, uint offset )
        {
            return offset + 4u * (BinaryPrimitives.ReadUInt16BigEndian(buffer.AsSpan((int)offset + 2)) + 1u);
        }
        #endregion

        #region overrides
        /// <summary>
        /// Only the header fields are printed; the creation time and sender endpoint are left out.
        /// </summary>
        public override string ToString ( )
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(string.Format("Version: {0}", Version));
            str.AppendLine(string.Format("Padding: {0}", Padding));
            str.AppendLine(string.Format("Type: {0}", PacketType));

            return str.ToString();
        }
        #endregion
    }
}
