/*
 * Parses the eight-octet Mode B form of the H.263 payload header on top of the shared two octets.
 * ParseData runs the base first, then reads QUANT from the rest of octet 1, GOBN and MBA from
 * octets 2-3, and the four mode flags and the motion vector fields packed across octets 4-7. It
 * leaves the offset one past octet 7. Values that straddle an octet boundary are assembled in two
 * steps over consecutive reads, so the order of the reads and increments matters. The properties
 * store whatever they are given with no range check.
 */

namespace GarriTor.Network
{
    /// <summary>
    /// Parses and generates the H.263 Mode B packets RFC payload header
    /// </summary>
    public class RTP2190_ModeB : RTP2190_ModeBase
    {
        /// <summary>
        /// This field contains the 5 bit QUANT field for the MB in bits 3-7 (the 5 low
        /// order bits) of Octet 0.
        /// </summary>
        private int quant;

        /// <summary>
        /// A 5-bit field that contains the GOB number for the first MB in
        /// this packet as specified in H.263 bits 1 - 5 of octet 0.
        /// </summary>
        private int gobN;

        /// <summary>
        /// A 9-bit field that contains the MBA of the next MB in sequence.
        /// </summary>
        private int mbA;

        /// <summary>
        /// 1 bit, indicates whether the picture being coded is an INTRA (false) or INTER (true) frame
        /// </summary>
        private bool intercoded;

        /// <summary>
        /// 1 bit, indicates whether the UMV mode is being used.
        /// </summary>
        private bool unrestrictedMotionVector;

        /// <summary>
        /// 1 bit, indicates whether the SAC is being used.
        /// </summary>
        private bool syntaxBasedArithmeticCoding;

        /// <summary>
        /// 1 bit, indicates whether the AP mode is being used.
        /// </summary>
        private bool advancedPrediction;

        /// <summary>
        /// This field contains the 7-bit Horizontal Motion Vector Data Difference for
        /// Motion Vector 1, in bits 1-7 of Octet 4.
        /// </summary>
        private int hmv1;

        /// <summary>
        /// This field contains the 7-bit Vertical Motion Vector Data Difference for Motion 
        /// Vector 1, in bits 1-7 of Octet 5.
        /// </summary>
        private int vmv1;

        /// <summary>
        /// If the INTER4V mode is being used, this is the 6-bit Horizontal Motion
        /// Vector Data Difference for the Motion Vector 2 in the first (upper left)
        /// block in the MB pointed to by RSTART, as defined in H.263. If the 4 MV
        /// mode is not being used, it defaults to 0.
        /// </summary>
        private int hmv2;

        /// <summary>
        /// If the INTER4V mode is being used, this is the 6 bit Vertical Motion
        /// Vector Data Difference for the Motion Vector 2 in the first (upper left)
        /// block in the MB pointed to by RSTART, as defined in H.263.
        /// If the 4 MV mode is not being used, it defaults to 0.
        /// </summary>
        private int vmv2;

        /// <summary>
        /// Gets or sets the QUANT value.
        /// </summary>
        public int QUANT
        {
            get
            {
                return quant;
            }

            // Stored as given: a value wider than the five bits QUANT takes in the header is kept
            // in full.
            set
            {
                quant = value;
            }    
        }

        /// <summary>
        /// Gets or sets the GOBN value.
        /// </summary>
        public int GOBN
        {
            get
            {
                return gobN;
            }

            set
            {
                gobN = value;
            }
        }

        /// <summary>
        /// Gets or sets the MBA value.
        /// </summary>
        public int MBA
        {
            get
            {
                return mbA;
            }

            set
            {
                mbA = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the picture is Intercoded.  The value 0 (false) for this bit
        /// indicates an INTRA frame while the value 1(true) indicates an INTER frame.
        /// </summary>
        public bool Intercoded
        {
            get
            {
                return intercoded;
            }

            set
            {
                intercoded = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the picture has unrestricted motion vectors.
        /// </summary>
        public bool UnrestrictedMotionVector
        {
            get
            {
                return unrestrictedMotionVector;
            }

            set
            {
                unrestrictedMotionVector = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the picture has syntax based arithmetic coding.
        /// </summary>
        public bool SyntaxBasedArithmeticCoding
        {
            get
            {
                return syntaxBasedArithmeticCoding;
            }

            set
            {
                syntaxBasedArithmeticCoding = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the picture has advanced prediction.
        /// </summary>
        public bool AdvancedPrediction
        {
            get
            {
                return advancedPrediction;
            }

            set
            {
                advancedPrediction = value;
            }
        }

        /// <summary>
        /// Gets or sets the HMV1 value.
        /// </summary>
        public int HMV1
        {
            get
            {
                return hmv1;
            }

            set
            {
                hmv1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the VMV1 value.
        /// </summary>
        public int VMV1
        {
            get
            {
                return vmv1;
            }

            set
            {
                vmv1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the HMV2 value.
        /// </summary>
        public int HMV2
        {
            get
            {
                return hmv2;
            }

            set
            {
                hmv2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the VMV2 value.
        /// </summary>
        public int VMV2
        {
            get
            {
                return vmv2;
            }

            set
            {
                vmv2 = value;
            }
        }

        /// <summary>
        /// The buffer needs eight octets from the starting offset; a shorter one throws
        /// IndexOutOfRangeException with some fields already overwritten.
        /// </summary>
        public override void ParseData(byte[] buffer, ref int offset)
        {
            base.ParseData(buffer, ref offset);

            // Only the low five bits of octet 1 are QUANT; its top three bits were already read as
            // Src by the base.
            quant = buffer[offset] & 0x1F;
            offset++;

            // GOBN is bits 7-3 of octet 2, so 0x48 gives 9.
            gobN = (buffer[offset] & 0xF8) >> 3;

            // Two subsequent bytes are used here: the low three bits of octet 2 are the top of MBA
            // and bits 7-2 of octet 3 its lower six bits.
            mbA = (buffer[offset + 1] >> 2) + ((buffer[offset] & 0x07) << 6);
            // Octets 2 and 3 were both read for MBA, so the offset steps over both at once to
            // reach the flag octet.
            offset += 2;
            
            // Octet 4 holds the I, U, S and A flags in bits 7-4 and the upper four bits of HMV1
            // in bits 3-0.
            intercoded = ((buffer[offset] & 0x80) >> 7) != 0;
            unrestrictedMotionVector = ((buffer[offset] & 0x40) >> 6) != 0;
            syntaxBasedArithmeticCoding = ((buffer[offset] & 0x20) >> 5) != 0;
            advancedPrediction = ((buffer[offset] & 0x10) >> 4) != 0;
            // These four bits are shifted up by three to make room for the three bits that
            // complete HMV1 in the next octet.
            hmv1 = (buffer[offset] & 0xF) << 3;
            offset++;

            // Completes HMV1: low bits 0101 in octet 4 and top bits 011 in octet 5 give 40 + 3 =
            // 43.
            hmv1 = ((buffer[offset] & 0xE0) >> 5) + hmv1;
            // The low five bits of octet 5 are the upper bits of VMV1, shifted up by two to make
            // room for the two bits in the next octet.
            vmv1 = (buffer[offset] & 0x1F) << 2;
            offset++;

            // The top two bits of octet 6, taken as a value from 0 to 3, are added to the five
            // bits read from octet 5.
            vmv1 = ((buffer[offset] & 0xC0) >> 6) + vmv1;
            // The low six bits of octet 6 are the upper bits of HMV2, shifted up by one to make
            // room for the top bit of octet 7.
            hmv2 = (buffer[offset] & 0x3F) << 1;
            offset++;

            hmv2 = ((buffer[offset] & 0x80) >> 7) + hmv2;
            // VMV2 takes the low seven bits of octet 7, the last header octet.
            vmv2 = (buffer[offset] & 0x7F);
            // The offset now points to the first octet after the eight-octet header.
            offset++;
        }
    }
}
