namespace GarriTor.Network.Jitter
{
	/// <summary>
	/// Possible ways of arranging packets by age to determine
	/// which gets sent next.
	/// </summary>
	public enum SortMethod
	{
		/// <summary>
		/// Arrange packets by timestamp.
		/// </summary>
		Timestamp,
		/// <summary>
		/// Arrange packets by sequence number.
		/// </summary>
		SequenceNumber
	}

	/// <summary>
	/// Possible ways of determining how old an incomplete frame is.
	/// This value is needed to see when an incomplete frame should
	/// be timed out.
	/// </summary>
	public enum JitterThresholdMethod 
	{
		/// <summary>
		/// Count frame age from the creation of the frame.
		/// </summary>
		FrameAge,
		/// <summary>
		/// Count frame age from the most recent addition
		/// of an RTP data unit.
		/// </summary>
		FrameUpdateAge,
	}

	/// <summary>
	/// States in which a frame can be.
	/// </summary>
	public enum FrameState 
	{
		/// <summary>
		/// The frame still has holes and has not reached the
		/// jitter threshold.
		/// </summary>
		Pending = 1,
		/// <summary>
		/// The frame is complete and is retrieved by 
		/// GetNextFrame() when its turn comes up.
		/// </summary>
		Ready = 0, 
		/// <summary>
		/// The frame still has at least one hole, but has
		/// reached the jitter threshold. 
		/// </summary>
		Expired = 2, 
	}

	/// <summary>
	/// Properties shared by all jitter buffer implementations.
	/// </summary>
	public interface IJitterBuffer
	{
		/// <summary>
		/// Add an packet to the jitter buffer.
		/// </summary>
		/// <param name="packet">A packet that can hold multiple
		/// payloads</param>
		void                   Add( RTPPacket packet );

		/// <summary>
		/// Obtain the current frame.
		/// </summary>	
		RTPFrame               GetNextFrame();
		
		/// <summary>
		/// Gets the number of frames currently in the buffer.
		/// </summary>
		uint                   FrameCount { get; }
		
		/// <summary>
		/// Gets/sets the maximum number of frames the buffer
		/// is allowed to propagate at once.
		/// </summary>
		uint                   JitterThreshold { get; set; }
		
		/// <summary>
		/// Gets/sets the amount of frames ahead of the play
		/// cursor the buffer maintains.
		/// </summary>
		int                    LookAhead { get; set; }

		/// <summary>
		/// Gets/sets whether the jitter buffer relies upon RTP marker bits for
		/// frame termination, or if it uses other, proprietary means of frame
		/// recognition, e.g. with twolame, when sending 8 * 24 bytes per packet
		/// which leads to UDP packets of constant size, eliminating possiblities
		/// for RTP marker bits.
		/// </summary>
		bool					MarkerTerminatesFrame { get; set; }
	}
}
