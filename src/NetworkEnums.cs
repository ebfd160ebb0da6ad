namespace GarriTor.Network
{
	/// <summary>
	/// Packetization modes defined for RFC 2190 payloads.
	/// </summary>
	public enum RTP2190Modes
	{
		MODE_A = 0,
		MODE_B = 1,
		MODE_C = 2,
	}

	/// <summary>
	/// Result of comparing a sequence number with the expected one.
	/// </summary>
	public enum SequenceState
	{
		SEQUENCE_OK = 0,
		SEQUENCE_EQUAL = 1,
		SEQUENCE_MISORDERED = 2,
	}

	/// <summary>
	/// RTCP packet types (RFC 3550).
	/// </summary>
	public enum RTCPType
	{
		SR = 200,
		RR = 201,
	}
}
