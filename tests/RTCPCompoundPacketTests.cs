using System.Net;
using GarriTor.Network;
using Xunit;

public class RTCPCompoundPacketTests
{
    [Fact]
    public void SenderAndReceiverReportsAreWrittenAndParsedBackSkippingUnknownPackets()
    {
        RTCPCompoundPacket sent = new RTCPCompoundPacket();
        sent.Packets.Add(new RTCPSR { SSRC = 11, NTPTimestamp = 0x0102030405060708, RTPTimestamp = 90000, PacketCount = 3, OctetCount = 480 });
        sent.Packets.Add(new RTCPRR { SSRC = 22 });
        byte[] written = sent.ToByteArray();
        byte[] sdes = { 0x81, 202, 0, 1, 0, 0, 0, 11 };
        byte[] datagram = written[..28].Concat(sdes).Concat(written[28..]).ToArray();
        IPEndPoint from = new IPEndPoint(IPAddress.Loopback, 5005);

        RTCPCompoundPacket received = new RTCPCompoundPacket();
        uint offset = 0;
        received.ParseData(datagram, ref offset, from);

        Assert.Equal(36, written.Length);
        Assert.Equal(new byte[] { 0x80, 200, 0, 6 }, written[..4]);
        Assert.Equal((uint)datagram.Length, offset);
        Assert.True(received.Contains(RTCPType.SR));
        Assert.True(received.Contains(RTCPType.RR));
        Assert.Equal(2, received.Packets.Count);
        RTCPSR sr = Assert.IsType<RTCPSR>(received.Packets[0]);
        Assert.Equal(2u, sr.Version);
        Assert.Equal(11u, sr.SSRC);
        Assert.Equal(0x0102030405060708ul, sr.NTPTimestamp);
        Assert.Equal(90000u, sr.RTPTimestamp);
        Assert.Equal(3u, sr.PacketCount);
        Assert.Equal(480u, sr.OctetCount);
        Assert.Same(from, sr.SenderEndPoint);
        RTCPRR rr = Assert.IsType<RTCPRR>(received.Packets[1]);
        Assert.Equal(22u, rr.SSRC);
        Assert.Same(from, rr.SenderEndPoint);
    }

    [Fact]
    public void ReportBlocksAreSteppedOverAndTruncatedPacketsThrow()
    {
        byte[] rrWithBlock = new byte[32];
        rrWithBlock[0] = 0x81;
        rrWithBlock[1] = 201;
        rrWithBlock[3] = 7;
        rrWithBlock[7] = 5;
        RTCPCompoundPacket received = new RTCPCompoundPacket();
        uint offset = 0;

        received.ParseData(rrWithBlock, ref offset, null);

        Assert.Equal(32u, offset);
        Assert.Equal(5u, Assert.IsType<RTCPRR>(Assert.Single(received.Packets)).SSRC);
        uint start = 0;
        Assert.ThrowsAny<ArgumentException>(() => new RTCPCompoundPacket().ParseData(rrWithBlock[..20], ref start, null));
    }
}
