/*
 * Parses and rebuilds the payload header of an RTP packet carrying H.263 video. The constructor
 * copies the base packet, creates one parser for each header mode and then calls ParseData.
 * ParseData reads the F and PB flags from a common header to choose mode A, B or C, stores the
 * start and end bit offsets, and replaces DataPointer with the bytes that follow the header.
 * ToByteArray uses the stored mode to write the packet back out; only mode A writes its payload
 * header again.
 */
using System;

namespace GarriTor.Network
{
    public class RTP2190 : RTPPacket, IDisposable
    {
        private RTP2190Modes mode;
        private RTP2190_ModeA modeA;
        private RTP2190_ModeB modeB;
        private RTP2190_ModeC modeC;
        /// <summary>
        /// Starts true. Only mode A reads it: when it is set, ToByteArray inserts the mode A header
        /// between the RTP header and the payload.
        /// </summary>
        private bool compileInfo;
        public RTP2190(RTPPacket packet)
            : base(packet)
        {
            this.compileInfo = true;
            this.modeA = new RTP2190_ModeA();
            this.modeB = new RTP2190_ModeB();
            this.modeC = new RTP2190_ModeC();
            int startIndex = 0;
            // startIndex is passed by reference, so the chosen mode parser advances it past the
            // payload header.
            this.ParseData(packet.DataPointer, ref startIndex);
        }

        public void ParseData(byte[] buffer, ref int offset)
        {
            // A buffer shorter than 2 bytes is marked invalid, and mode and payload are left
            // unchanged.
            if (buffer.Length < 2)
            {
                base.IsValidPacket = false;
            }
            else
            {
                RTP2190_ModeBase commonHeader = new RTP2190_ModeBase();
                int payloadLength;
                // The common header is parsed from a copy of offset, so the chosen mode parser
                // starts reading at the same position.
                int commonOffset = offset;
                commonHeader.ParseData(buffer, ref commonOffset);
                base.StartBitOffset = commonHeader.SBit;
                base.EndBitOffset = commonHeader.EBit;
                // The three conditions cannot overlap: F false selects A, F true with PB false
                // selects B, and both true selects C. Each mode needs at least 6, 10 or 14 buffer
                // bytes; if the buffer is shorter, the packet is marked invalid and the method
                // returns with the payload untouched.
                if (!commonHeader.F)
                {
                    if ((buffer.Length - 6) < 0)
                    {
                        base.IsValidPacket = false;
                        return;
                    }
                    this.mode = RTP2190Modes.MODE_A;
                    this.modeA.ParseData(buffer, ref offset);
                }
                if (commonHeader.F && !commonHeader.PB)
                {
                    if ((buffer.Length - 10) < 0)
                    {
                        base.IsValidPacket = false;
                        return;
                    }
                    this.mode = RTP2190Modes.MODE_B;
                    this.modeB.ParseData(buffer, ref offset);
                }
                if (commonHeader.F && commonHeader.PB)
                {
                    if ((buffer.Length - 14) < 0)
                    {
                        base.IsValidPacket = false;
                        return;
                    }
                    this.mode = RTP2190Modes.MODE_C;
                    this.modeC.ParseData(buffer, ref offset);
                }
                // When a mode parser has moved offset, the rest of the buffer becomes the new
                // payload. If no bytes remain after the header, the packet is invalid.
                if (offset != 0)
                {
                    payloadLength = base.DataPointer.Length - offset;
                    if (payloadLength < 1)
                    {
                        base.IsValidPacket = false;
                    }
                    else
                    {
                        base.DataPointer = new byte[payloadLength];
                        Array.Copy(buffer, offset, base.DataPointer, 0, payloadLength);
                    }
                }
            }
        }

        public override void ToByteArray(byte[] buffer, ref uint offset)
        {
            uint headerSize;
            if (this.mode == RTP2190Modes.MODE_A)
            {
                // The RTP header size is saved before base.ToByteArray moves offset to the end of
                // the payload.
                headerSize = base.HeaderSize;
                base.ToByteArray(buffer, ref offset);
                if (this.compileInfo)
                {
                    // This assumes offset started at 0. Example: with a 12-byte RTP header and a
                    // 100-byte payload, offset is 112. Array.Copy moves bytes 12 to 111 up to 16
                    // to 115, which it handles correctly even though the ranges overlap. Mode A
                    // then writes its 4 bytes at 12, and offset becomes 116. The buffer needs room
                    // for those 4 extra bytes.
                    Array.Copy(buffer, (int)base.HeaderSize, buffer, ((int)base.HeaderSize) + 4, (int)(offset - base.HeaderSize));
                    this.modeA.ToByteArray(buffer, ref headerSize);
                    offset += 4;
                }
            }
            else if (this.mode == RTP2190Modes.MODE_B)
            {
                // Modes B and C have no header writer, so they write the RTP header and the
                // payload alone, as mode A does without CompileInfo.
                base.ToByteArray(buffer, ref offset);
            }
            else if (this.mode == RTP2190Modes.MODE_C)
            {
                base.ToByteArray(buffer, ref offset);
            }
        }

        public RTP2190Modes Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        public RTP2190_ModeA ModeA
        {
            get
            {
                return this.modeA;
            }
            set
            {
                this.modeA = value;
            }
        }

        public RTP2190_ModeB ModeB
        {
            get
            {
                return this.modeB;
            }
            set
            {
                this.modeB = value;
            }
        }

        public RTP2190_ModeC ModeC
        {
            get
            {
                return this.modeC;
            }
            set
            {
                this.modeC = value;
            }
        }

        public bool CompileInfo
        {
            get
            {
                return this.compileInfo;
            }
            set
            {
                this.compileInfo = value;
            }
        }

        private void InternalInit()
        {
            this.modeA = new RTP2190_ModeA();
            this.modeB = new RTP2190_ModeB();
            this.modeC = new RTP2190_ModeC();
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
