/*
 * Extends the shared header to the four-octet form. After the base leaves the offset on octet 1,
 * the I, U, S and A flags come from bits 4-1 of that octet, DBQ and TRB from octet 2, and TR fills
 * octet 3. Both methods end with the offset one past TR, where the H.263 data begins. ToByteArray
 * must run the base first, because it ORs its flags into the octet the base has just written.
 */
using System;

namespace GarriTor.Network
{
    /// <summary>
    /// Parses and generates the H.263 Mode A packets RFC payload header
    /// </summary>
    public class RTP2190_ModeA : RTP2190_ModeBase
    {
        /// <summary>
        /// Indicates whether INTRA (false) or INTER (true) coding is used.  This bit
        /// corresponds to bit 9 of PTYPE defined in [3].
        /// </summary>
        public bool Intercoded;
        /// <summary>
        /// Indicates the mode of the
        /// optional Unrestricted Motion Vector mode. This bit corresponds to
        /// bit 11 of PTYPE defined in [3]. The value 1 indicates that Annex D
        /// was on or UUI = 1 was present in this picture, otherwise 0.
        /// </summary>
        public bool UnrestrictedMotionVector;

        /// <summary>
        /// Indicates the mode of the optional Syntax-
        /// based Arithmetic Coding mode. This bit corresponds to bit 12 of
        /// PTYPE defined in [3]. The value 1 indicates that Annex E was on, 
        /// otherwise 0.
        /// </summary>
        public bool SyntaxBasedArithmeticCoding;

        /// <summary>
        /// Indicates the mode of the optional Advanced Prediction
        /// mode. This bit corresponds to bit 13 of PTYPE defined (F) in [3].
        /// The value 1 indicates that Annex F was on, otherwise 0.
        /// </summary>
        public bool AdvancedPrediction;

        /// <summary>
        /// The differential quantization parameter (DBQ).
        /// </summary>
        public int DifferentialQuantizationParameter;

        /// <summary>
        /// The temporal reference for the B frame (TRB).
        /// </summary>
        public int TemporalReferenceBFrame;

        /// <summary>
        /// This field contains the 8 bit TR field from the picture header.
        /// </summary>
        public int TemporalReferencePFrame;

        /// <summary>
        /// Needs at least four octets from the starting offset; a shorter buffer throws
        /// IndexOutOfRangeException partway through, with some fields already updated.
        /// </summary>
        public override void ParseData(byte[] buffer, ref int offset)
        {
 	        base.ParseData(buffer, ref offset);

            // The offset still points at octet 1, so these flags sit just below the Src bits the
            // base read.
            Intercoded = ((buffer[offset] & 0x10) >> 4) != 0;
            UnrestrictedMotionVector = ((buffer[offset] & 0x08) >> 3) != 0;
            SyntaxBasedArithmeticCoding = ((buffer[offset] & 0x04) >> 2) != 0;
            AdvancedPrediction = ((buffer[offset] & 0x02) >> 1) != 0;
            offset++;

            // Bits 5-3 of octet 2 become DBQ and bits 2-0 become TRB, so 0x2B gives 5 and 3.
            DifferentialQuantizationParameter = (buffer[offset] >> 3) & 0x7;
            TemporalReferenceBFrame = buffer[offset] & 7;
            offset++;

            TemporalReferencePFrame = buffer[offset];
            // The offset now rests one past the four-octet header.
            offset++;
        }

        public override void ToByteArray(byte[] buffer, ref uint offset)
        {
            base.ToByteArray(buffer, ref offset);

            byte intercodedBit = (byte)(Convert.ToByte(Intercoded)<<4);
            // Each flag is added and the sum shifted once more, so U ends at bit 3, S at bit 2 and
            // A at bit 1: U 1, S 0, A 1 gives 2, then 4, then 10 (0x0A).
            int usaBits = Convert.ToByte(UnrestrictedMotionVector)<<1;
            usaBits = (usaBits + Convert.ToByte(SyntaxBasedArithmeticCoding)) << 1;
            usaBits = (usaBits + Convert.ToByte(AdvancedPrediction)) << 1;
            // ORing with the existing octet keeps the Src bits the base method wrote there.
            buffer[offset] = (byte)(intercodedBit|usaBits|buffer[offset]);
            offset++;

            // DBQ is masked into bits 5-3 and TRB into bits 2-0, so each keeps only its low three
            // bits.
            buffer[offset] = (byte)((DifferentialQuantizationParameter<<3) & 0x38 | (TemporalReferenceBFrame&0x7));
            offset++;

            // The cast keeps only the low eight bits, so a TR of 300 is written as 44.
            buffer[offset] = (byte)TemporalReferencePFrame;
            offset++;
        }
    }
}
