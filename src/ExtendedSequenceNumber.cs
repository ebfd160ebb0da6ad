/*
 * Extends 16-bit RTP sequence numbers to 32 bits by counting wrap-arounds and adding 65536 for
 * each, while classifying each packet against the highest in-order number seen so far. A packet at
 * most max_dropout - 1 ahead (mod 65536) is in order and advances max_seq. One that is 1 to
 * max_misorder behind is flagged as misordered, and any other jump is remembered through bad_seq,
 * so a following packet matching it sets SEQUENCE_EQUAL. Callers read GetState after each
 * GetNextSequenceNumber call and may override the state or the wrap count through SetState and
 * WrapArounds.
 */
namespace GarriTor.Network
{
    /// <summary>
    /// Creates extended sequence numbers.
    /// </summary>
    public class ExtendedSequenceNumber
    {
        // Parameters for validation checks
        private ushort max_dropout, 
                    max_misorder;

        // Sequence number related variables
        private uint wrap_around_count, 
                    last_sequence;
        /// <summary>
        /// bad_seq holds one past the last large jump, the number expected next if the sender
        /// really moved there; max_seq is the highest in-order number seen.
        /// </summary>
        private ushort bad_seq, max_seq;
        private SequenceState state;

        // Variable to indicate inital call
        private bool firstRun;

        /// <summary>
        /// Initializes the extended sequence number generator.
        /// </summary>
        public ExtendedSequenceNumber()
        {
            // By default a forward step below 3000 is in order, and a step back of up to 100
            // counts as misordered.
            max_dropout = 3000;
            max_misorder = 100;
            wrap_around_count = 0;
            bad_seq = 0;
            max_seq = 0;
            firstRun = true;
        }

        /// <summary>
        /// Sets the validation parameters.
        /// </summary>
        /// <param name="maxDropout">Maximum drop out.</param>
        /// <param name="maxMisorder">Maximum mis-order.</param>
        public void SetParameters(ushort maxDropout, ushort maxMisorder)
        {
            // No check is made: a maxDropout of 0 makes no packet count as in order, since the
            // unsigned delta can never be below 0.
            max_dropout = maxDropout;
            max_misorder = maxMisorder;
        }

        /// <summary>
        /// Generates the next extended sequence number.
        /// </summary>
        /// <param name="seq">The seq value.</param>
        /// <returns>The next extended sequence number.</returns>
        public uint GetNextSequenceNumber(ushort seq)
        {
            if (firstRun)
            {
                // Starting max_seq at the first number makes its delta 0, so the first packet is
                // taken as in order without counting a wrap.
                max_seq = seq;
                firstRun = false;
            }
            // The ushort cast makes the difference wrap: after max_seq 65530, seq 5 gives 11, a
            // small forward step across the wrap.
            ushort udelta = (ushort)(seq - max_seq);

            // In that example, 11 is below the dropout limit and 5 is below 65530, so from a count
            // of 0 the wrap count becomes 1 and the result is 5 + 65536 = 65541.
            if (udelta < max_dropout)
            {
                /*
                 * In order, with permissible gap.
                 */
                if (seq < max_seq)
                {
                    /*
                     * Sequence number wrapped - count another 64K cycle. Sequence
                     * number wrapping is only allowed when the sequence number is
                     * < max_dropout
                     */
                    wrap_around_count++;
                }
                // Only this branch moves max_seq; jumps and misordered packets leave it where it
                // was.
                max_seq = seq;
                state = SequenceState.SEQUENCE_OK;
            }
            else
            {
                // Separates jumps from reordering: with max_misorder 100, a delta above 65435
                // means seq is 1 to 100 behind max_seq, for example max_seq 1000 and seq 950 give
                // 65486.
                if (udelta <= 65535 - max_misorder)
                {
                    /*
                     * the sequence number made a very large jump
                     */
                    if (seq == bad_seq)
                    {
                        /*
                         * Two sequential packets -- assume that the other side
                         * restarted without telling us so just re-sync
                         * (i.e., pretend this was the first packet).
                         */
                        state = SequenceState.SEQUENCE_EQUAL;
                    }
                    else
                    {
                        // In this branch only bad_seq changes and state keeps its previous value;
                        // max_seq 1000 followed by seq 10000 sets bad_seq to 10001.
                        bad_seq = (ushort)(seq + 1);
                    }
                }
                else
                {
                    /*
                     * Duplicate or reordered packet.
                     */
                     state = SequenceState.SEQUENCE_MISORDERED;
                }
            }

            // The current wrap count is applied to every packet, whichever branch it took.
            last_sequence = seq + wrap_around_count * 65536u;
            return last_sequence;
        }

        /// <summary>
        /// Gets or sets the wrap around count.
        /// </summary>
        public uint WrapArounds
        {
            get
            {
                return wrap_around_count;
            }

            set
            {
                // Setting this changes the base added to every later result; max_seq and state are
                // not touched.
                wrap_around_count = value;
            }
        }

        /// <summary>
        /// Gets the last sequence number.
        /// </summary>
        public uint LastSequenceNumber
        {
            get
            {
                return last_sequence;
            }
        }

        /// <summary>
        /// Gets the current state of the extended sequence number.
        /// </summary>
        /// <returns>The current state of the extended sequence number.</returns>
        public SequenceState GetState()
        {
            return state;
        }

        /// <summary>
        /// Sets the state value.
        /// </summary>
        /// <param name="val">A state value to set.</param>
        public void SetState(SequenceState val)
        {
            state = val;
        }
    }
}
