/*
 * The periodic RTCP report: each time the report timer fires, the participant proposes a sender
 * report once it has sent media, else a receiver report, and sends it unless the matching timer
 * callback turns it down.
 */
namespace GarriTor.Network
{
#region using ...

using System;
#endregion

public abstract partial class RTPParticipant
{
	#region void OnFireRTCPTimer(object sender, System.Timers.ElapsedEventArgs e)
	/// <summary>
	/// A null callback means the default processing, which sends the report; a callback that
	/// returns false drops it. Holds the timer lock, so StopReceive cannot close the RTCP client
	/// in between.
	/// </summary>
	protected void OnFireRTCPTimer(object sender, System.Timers.ElapsedEventArgs e)
	{
		lock (timer)
		{
			if (!this.isRTCPActive_)
				return;

			RTCPCompoundPacket report = new RTCPCompoundPacket();
			RTCPTimerCallBack callback;

			if (this.packetCount_ > 0)
			{
				RTCPSR sr = new RTCPSR();
				sr.SSRC = this.SSRC;
				sr.NTPTimestamp = ToNTPTimestamp(DateTime.UtcNow);
				sr.PacketCount = this.packetCount_;
				sr.OctetCount = this.dataCount_;
				report.Packets.Add(sr);
				callback = this.onRTCPTimerSenderReport_;
			}
			else
			{
				RTCPRR rr = new RTCPRR();
				rr.SSRC = this.SSRC;
				report.Packets.Add(rr);
				callback = this.onRTCPTimerReceiverReport_;
			}

			if (callback == null || callback(this, report))
				this.Send(report);
		}
	}
	#endregion

	#region static ulong ToNTPTimestamp(DateTime utc)
	/// <summary>
	/// Seconds since 1900-01-01 UTC in the high 32 bits and the fraction of a second in the low 32
	/// bits.
	/// </summary>
	static ulong ToNTPTimestamp(DateTime utc)
	{
		long ticks = (utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
		ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
		ulong fraction = ((ulong)(ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
		return (seconds << 32) | fraction;
	}
	#endregion
}
}
