/*
 * Reads and writes the two leading octets shared by every H.263 RTP payload header mode: octet 0
 * packs F in bit 7, PB in bit 6, SBit in bits 5-3 and EBit in bits 2-0, and the top three bits of
 * octet 1 hold Src. Both ParseData and ToByteArray advance the offset by one only, leaving it on
 * octet 1. The mode-specific subclasses call the base first and then read or fill the lower bits
 * of that same octet. The properties store values unchecked; only the masks in the two methods
 * bound them to their bit widths.
 */
using System;

namespace GarriTor.Network
{
    /// <summary>
    /// Parses and generates the H.263 Mode Base packets RFC payload header
    /// </summary>
    public class RTP2190_ModeBase
    {
        /// <summary>
        /// 1 bit, indicating mode A (0) or mode B or C (1).
        /// </summary>
        private bool f;

        /// <summary>
        /// This bit indicates whether this payload contains a picture segment.
        /// </summary>
        private bool pB;

        /// <summary>
        /// 3 bits, indicating at which bit position the picture start or segment
        /// start codeword is to be inserted. The codeword is inserted into the most
        /// significant bits of the octet indicated by the pointer.
        /// </summary>
        private int sBit;

        /// <summary>
        /// 3 bits, indicating at which bit position the picture start or segment
        /// start codeword ends.
        /// </summary>
        private int eBit;

        /// <summary>
        /// 3 bits, indicating the source format bits SRC of the H.263 bitstream, as defined in [3]
        /// </summary>
        private int src;

        /// <summary>
        /// Gets or sets the F (mode) flag.
        /// </summary>
        public bool F
        {
            get
            {
                return f;
            }

            set
            {
                f = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the payload contains a picture segment.
        /// </summary>
        public bool PB
        {
            get
            {
                return pB;
            }

            set
            {
                pB = value;
            }
        }

        /// <summary>
        /// Gets or sets the Start bit position.
        /// </summary>
        public int SBit
        {
            get
            {
                return sBit;
            }

            set
            {
                sBit = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the End bit position.
        /// </summary>
        public int EBit
        {
            get
            {
                return eBit;
            }

            set
            {
                eBit = value;
            }
        }

        /// <summary>
        /// Gets or sets the SRC value.
        /// </summary>
        public int Src
        {
            get
            {
                return src;
            }

            set
            {
                src = value;
            }
        }

        /// <summary>
        /// Parses payload header data.
        /// </summary>
        /// <param name="buffer">The buffer in which the data is stored.</param>
        /// <param name="offset">At input, the offset in the buffer where the data starts,
        /// at output the offset of the octet holding the SRC bits.</param>
        public virtual void ParseData(byte[] buffer, ref int offset)
        {
            // Example: octet 0x9A (1001 1010) gives F true, PB false, SBit 3 and EBit 2.
            f = ((buffer[offset] & 0x80) >> 7) != 0;
            pB = ((buffer[offset] & 0x40) >> 6) != 0;
            sBit = (buffer[offset] & 0x38) >> 3;
            eBit = buffer[offset] & 0x7;
            // Moves to octet 1, whose top three bits hold Src.
            offset++;

            // The offset is not advanced past this octet, so a subclass continues parsing its
            // remaining five bits at the same position.
            src = (buffer[offset] & 0xE0) >> 5;            
        }

        /// <summary>
        /// Converts the header data to raw data.
        /// </summary>
        /// <param name="buffer">The buffer in which the data must be stored.</param>
        /// <param name="offset">At input, the offset where the data must be written,
        /// at output, the offset of the octet holding the SRC bits.</param>
        public virtual void ToByteArray(byte[] buffer, ref uint offset)
        {
            // Convert.ToByte maps true to 1 and false to 0, so each flag fits its one-bit position
            // without masking. The masks keep oversized values from spilling into neighboring
            // fields: SBit 9 shifts to 0x48, and masking with 0x38 stores it as 1.
            buffer[offset] = (byte)((Convert.ToByte(f) << 7) | ((sBit << 3) & 0x38) | (eBit & 7) | (Convert.ToByte(pB) << 6));
            offset++;

            // This write replaces the whole octet and leaves its low five bits zero for a subclass
            // to OR its own fields into; a Src of 8 becomes (256 & 0xE0) = 0 here.
            buffer[offset] = (byte)((src << 5) & 0xE0);
        }
    }
}
