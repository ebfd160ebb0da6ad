/*
 * Exercises RTPUnicast and RTPMulticast sessions end to end over loopback and a multicast group.
 * Each test binds a receiving session on its own fixed port block, sends through a second session
 * aimed at it, and then polls the receiver's RTPReceiverInformation statistics with WaitFor,
 * because datagrams are handled by the session's receive loops rather than on the test thread. The
 * cases cover stamping and counting of RTP media, sender-address filtering, delivery of RTCP
 * reports, the report timer's proposals and their veto by callbacks, and release of both the RTP
 * port and the port above it on Dispose.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using GarriTor.Network;
using Xunit;

public class SessionTests
{
    static IPEndPoint Local(int port)
    {
        return new IPEndPoint(IPAddress.Loopback, port);
    }

    /// <summary>
    /// Checks condition every 20 ms and returns false once about milliseconds have passed without
    /// it holding; the time spent inside condition is not counted, so the real wait can run longer.
    /// </summary>
    static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
    {
        for (int waited = 0; !condition(); waited += 20)
        {
            if (waited >= milliseconds)
                return false;
            Thread.Sleep(20);
        }
        return true;
    }

    /// <summary>
    /// Turns a raw datagram handed to a callback back into a packet so that its header fields can
    /// be asserted.
    /// </summary>
    static RTPPacket Parse(byte[] datagram)
    {
        RTPPacket p = new RTPPacket();
        p.ParseHeader(datagram);
        return p;
    }

    [Fact]
    public void UnicastMediaIsStampedCountedAndReceived()
    {
        using RTPUnicast receiver = new RTPUnicast(Local(41000), null);
        using RTPUnicast sender = new RTPUnicast(null, Local(41000));
        // A ConcurrentQueue lets the receive callback enqueue while the test thread reads the
        // results.
        ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        receiver.StartReceive((data, from) => received.Enqueue(data), null);

        // All three packets pass SequenceNumber 7 and SSRC 7; the asserts below expect Send to
        // replace both with the session's own SSRC and consecutive sequence numbers, while keeping
        // the caller's Timestamp.
        for (uint i = 0; i < 3; i++)
            sender.Send(new RTPPacket { Timestamp = 1000 * i, SequenceNumber = 7, SSRC = 7, DataPointer = new byte[10 + i] });

        Assert.True(WaitFor(() => receiver.RTPReceiverInformation.Rtp.PacketCount == 3));
        RTPPacket[] packets = received.Select(Parse).ToArray();
        Assert.All(packets, p => Assert.Equal(sender.SSRC, p.SSRC));
        // The cast keeps the expected value in 16 bits, so a wrap from 65535 to 0 still compares
        // equal.
        Assert.Equal((ushort)(packets[0].SequenceNumber + 1), packets[1].SequenceNumber);
        Assert.Equal((ushort)(packets[0].SequenceNumber + 2), packets[2].SequenceNumber);
        // Payloads of 10, 11 and 12 bytes sum to the 33 expected as OctetCount, so headers are not
        // counted.
        Assert.Equal(new uint[] { 10, 11, 12 }, packets.Select(p => p.DataSize));
        Assert.Equal(packets[2].SequenceNumber, receiver.RTPReceiverInformation.Rtp.LastSequenceNumber);
        // 2000 is the third packet's timestamp, 1000 * 2.
        Assert.Equal(2000u, receiver.RTPReceiverInformation.Rtp.LastTimestamp);
        Assert.Equal(sender.SSRC, receiver.RTPReceiverInformation.Rtp.SSRC);
        Assert.Equal(3u, sender.PacketCount);
        Assert.Equal(33u, sender.OctetCount);
    }

    [Fact]
    public void OnlyListedSenderAddressesReachTheCallback()
    {
        using RTPUnicast receiver = new RTPUnicast(Local(41010), null);
        using RTPUnicast sender = new RTPUnicast(null, Local(41010));
        ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        receiver.SenderAddress = new ArrayList { IPAddress.Parse("127.0.0.2") };
        receiver.StartReceive((data, from) => received.Enqueue(data), null);

        sender.Send(new RTPPacket { Timestamp = 1, DataPointer = new byte[4] });
        // A fixed pause is used here because there is no event to poll for when nothing should
        // arrive.
        Thread.Sleep(300);

        Assert.Empty(received);
        Assert.Equal(0u, receiver.RTPReceiverInformation.Rtp.PacketCount);

        // The replaced list must apply to the next datagram without restarting the receive loop.
        receiver.SenderAddress = new ArrayList { IPAddress.Loopback };
        sender.Send(new RTPPacket { Timestamp = 2, DataPointer = new byte[4] });

        Assert.True(WaitFor(() => receiver.RTPReceiverInformation.Rtp.PacketCount == 1));
        // Only the second packet, Timestamp 2, may appear; the first one was dropped, not held
        // back.
        Assert.Equal(2u, Parse(Assert.Single(received)).Timestamp);
    }

    [Fact]
    public void ASentReportReachesThePeersRtcpCallbackAndStatistics()
    {
        using RTPUnicast receiver = new RTPUnicast(Local(41020), null);
        using RTPUnicast sender = new RTPUnicast(null, Local(41020));
        ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        // Only an RTCP callback is given, so the report must be routed through the RTCP path.
        receiver.StartReceive(null, (data, from) => received.Enqueue(data));
        RTCPCompoundPacket report = new RTCPCompoundPacket();
        // PacketCount 4 is set by hand with no media sent; the receiver is expected to store the
        // report exactly as it arrived.
        report.Packets.Add(new RTCPSR { SSRC = sender.SSRC, PacketCount = 4 });

        sender.Send(report);

        Assert.True(WaitFor(() => receiver.RTPReceiverInformation.Rtcp.ReportsReceived == 1));
        Assert.Single(received);
        Assert.Equal(1u, receiver.RTPReceiverInformation.Rtcp.TotalReceived);
        RTCPSR sr = Assert.IsType<RTCPSR>(Assert.Single(receiver.RTPReceiverInformation.Rtcp.LastReceivedReport.Packets));
        Assert.Equal(sender.SSRC, sr.SSRC);
        Assert.Equal(4u, sr.PacketCount);
        // The sender's own statistics count the outgoing report on the same object that counts
        // incoming ones.
        Assert.Equal(1u, sender.RTPReceiverInformation.Rtcp.TotalSent);
        Assert.Equal(1u, sender.RTPReceiverInformation.Rtcp.ReportsSent);
    }

    [Fact]
    public void TheTimerProposesReportsThatTheCallbacksApproveOrDrop()
    {
        using RTPUnicast peer = new RTPUnicast(Local(41030), null);
        using RTPUnicast listener = new RTPUnicast(null, Local(41030));
        using RTPUnicast mediaSender = new RTPUnicast(null, Local(41030));
        ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        RTCPCompoundPacket proposal = null;
        peer.StartReceive(null, (data, from) => received.Enqueue(data));
        mediaSender.Send(new RTPPacket { DataPointer = new byte[20] });

        // listener has sent no media, so its timer is expected to propose a receiver report;
        // returning true lets the report go out to the peer.
        listener.OnRTCPTimerReceiverReport = (participant, report) => true;
        // mediaSender has sent one 20-byte packet, so it is expected to propose a sender report;
        // returning false drops it, which TotalSent 0 below confirms.
        mediaSender.OnRTCPTimerSenderReport = (participant, report) => { proposal = report; return false; };

        // The 7-second limit leaves room for the report timer to fire at least once on both
        // sessions.
        Assert.True(WaitFor(() => proposal != null && peer.RTPReceiverInformation.Rtcp.ReportsReceived > 0, 7000));
        // The extra pause gives a dropped report time to arrive, so that Assert.Single would catch
        // it.
        Thread.Sleep(300);
        Assert.Single(received);
        RTCPRR rr = Assert.IsType<RTCPRR>(Assert.Single(peer.RTPReceiverInformation.Rtcp.LastReceivedReport.Packets));
        Assert.Equal(listener.SSRC, rr.SSRC);
        RTCPSR sr = Assert.IsType<RTCPSR>(Assert.Single(proposal.Packets));
        Assert.Equal(mediaSender.SSRC, sr.SSRC);
        // PacketCount 1 and OctetCount 20 mirror the single 20-byte packet sent above.
        Assert.Equal(1u, sr.PacketCount);
        Assert.Equal(20u, sr.OctetCount);
        Assert.Equal(0u, mediaSender.RTPReceiverInformation.Rtcp.TotalSent);
    }

    [Fact]
    public void DisposeEndsTheReceiveLoopsAndReleasesBothPorts()
    {
        // The session is not in a using block because it must be disposed before the checks below.
        RTPUnicast session = new RTPUnicast(Local(41040), null);
        int callbacks = 0;
        session.StartReceive((data, from) => callbacks++, (data, from) => callbacks++);

        session.Dispose();
        using (UdpClient probe = new UdpClient())
        {
            // The probes target the RTP port and the port above it; neither may reach a callback
            // after Dispose.
            probe.Send(new byte[12], 12, Local(41040));
            probe.Send(new byte[8], 8, Local(41041));
        }
        Thread.Sleep(300);

        // The two sockets bound below throw if the session still holds either port, which is how
        // release is checked.
        Assert.Equal(0, callbacks);
        using UdpClient rtp = new UdpClient(Local(41040));
        using UdpClient rtcp = new UdpClient(Local(41041));
    }

    [Fact]
    public void AMulticastGroupReceivesWhatIsSentToIt()
    {
        IPEndPoint group = new IPEndPoint(IPAddress.Parse("239.1.2.3"), 41050);
        // Disposed by hand at the end so that port 41050 can be rebound afterwards.
        RTPMulticast receiver = new RTPMulticast(new IPEndPoint(IPAddress.Any, 41050), group);
        using RTPMulticast sender = new RTPMulticast(null, group);
        ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        receiver.StartReceive((data, from) => received.Enqueue(data), null);

        sender.Send(new RTPPacket { Timestamp = 5, DataPointer = new byte[] { 1, 2, 3 } });

        Assert.True(WaitFor(() => receiver.RTPReceiverInformation.Rtp.PacketCount == 1));
        RTPPacket p = Parse(Assert.Single(received));
        Assert.Equal(sender.SSRC, p.SSRC);
        Assert.Equal(new byte[] { 1, 2, 3 }, p.DataPointer);
        Assert.Equal(5u, receiver.RTPReceiverInformation.Rtp.LastTimestamp);
        receiver.Dispose();
        // The pause gives the receive loop time to stop before the port is bound again.
        Thread.Sleep(300);
        using UdpClient rebound = new UdpClient(41050);
    }
}
