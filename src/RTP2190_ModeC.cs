/*
 * Holds the fields of the Mode C H.263 payload header: those of Mode B plus DBQ, TRB and TR. Every
 * property is a plain get and set with no range check, and a new instance reports 0 or false for
 * each until a caller sets it. ParseData neither calls the base nor reads the buffer; it only
 * moves the offset forward past the twelve-octet header. F, PB, SBit, EBit and Src therefore keep
 * whatever values they already had.
 */

namespace GarriTor.Network
{
    /// <summary>
    /// Parses and generates the H.263 Mode C packets RFC payload header.
    /// </summary>
    public class RTP2190_ModeC : RTP2190_ModeBase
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
        /// An 11-bit field that contains the MBA of the next MB in sequence.
        /// </summary>
        private int mbA;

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
        /// This flag is the OR’ed binary value of the UUI for all subsequent pictures.
        /// </summary>
        private int differentialQuantizationParameter;

        /// <summary>
        /// This field indicates the number of non-transmitted B-pictures since the last
        /// transmitted picture, i.e., since the last P-picture header or since the last
        /// EOS and EOSBS combination. Its value is between 0 and 6.
        /// </summary>
        private int temporalReferenceBFrame;

        /// <summary>
        /// This field contains the 8 bit TR field from the picture header.
        /// </summary>
        private int temporalReferencePFrame;

        /// <summary>
        /// Gets or sets the QUANT value.
        /// </summary>
        public int QUANT
        {
            get
            {
                return quant;
            }

            set
            {
                // Stored unmasked; a value wider than QUANT's five bits is kept in full.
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
                // Stored unmasked, so GOBN is not limited to five bits here.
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
                // Stored unmasked, so MBA is not limited to eleven bits here.
                mbA = value;
            }
        }

        /// <summary>
        /// Gets or sets the HMV1 value.
        /// </summary>
        public int HMV1
        {
            // HMV1, VMV1, HMV2 and VMV2 are plain ints with no bound, so any value a caller
            // assigns, negative ones included, is returned unchanged.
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
        /// Gets or sets the DQUANT value.
        /// </summary>
        public int DifferentialQuantizationParameter
        {
            // Kept as a full int; only the setter's caller decides what range it holds.
            get
            {
                return differentialQuantizationParameter;
            }

            set
            {
                differentialQuantizationParameter = value;
            }
        }

        /// <summary>
        /// Gets or sets the TRB value.
        /// </summary>
        public int TemporalReferenceBFrame
        {
            // The setter accepts any int; the 0 to 6 range noted on the field is not checked here.
            get
            {
                return temporalReferenceBFrame;
            }

            set
            {
                temporalReferenceBFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the TR value.
        /// </summary>
        public int TemporalReferencePFrame
        {
            // TR is kept as a full int, so values above 255 are stored unchanged.
            get
            {
                return temporalReferencePFrame;
            }

            set
            {
                temporalReferencePFrame = value;
            }
        }

        /// <summary>
        /// Because the buffer is never indexed, this call cannot throw for a short buffer; it only
        /// adds twelve, the Mode C header length, to the ref offset.
        /// </summary>
        public override void ParseData(byte[] buffer, ref int offset)
        {
            // We don't support this right now anyways, so skip it
            offset += 12;
        }
    }
}
