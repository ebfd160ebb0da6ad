using GarriTor.Network;
using Xunit;

public class RTPFrameTests
{
    static RTPPacket Packet(uint sequence, params byte[] data)
    {
        return new RTPPacket { SequenceNumber = sequence, Timestamp = 100, DataPointer = data };
    }

    [Fact]
    public void AssemblyPutsTheCustomHeaderFirstAndMergesTheSharedByte()
    {
        RTPFrame frame = new RTPFrame();
        frame.SetCustomHeader(new byte[] { 0xEE });
        RTPPacket second = Packet(11, 0x07, 0x22);
        second.StartBitOffset = 5;
        second.Marker = true;
        RTPPacket first = Packet(10, 0x11, 0xF8);
        first.EndBitOffset = 3;

        frame.AddPacket(second);
        Assert.True(frame.FrameComplete);
        frame.AddPacket(first);

        Assert.Equal(new byte[] { 0xEE, 0x11, 0xFF, 0x22 }, frame.GetAssembledFrame());
        Assert.Equal(0u, frame.PacketCount);
        Assert.Null(frame.GetAssembledFrame());
    }

    [Fact]
    public void PacketsLeaveInSequenceOrderAndGapsAreSeen()
    {
        RTPFrame frame = new RTPFrame();
        frame.AddPacket(Packet(12, 3));
        frame.AddPacket(Packet(10, 1, 1));
        frame.AddPacket(Packet(11, 2));

        Assert.False(frame.HasSequenceGaps);
        Assert.Equal(10u, frame.Peek().SequenceNumber);
        Assert.Equal(3u, frame.PacketCount);
        Assert.Equal(10u, frame.LowestSequenceNumber);
        Assert.Equal(10u, frame.GetNextPacket().SequenceNumber);
        Assert.Equal(2u, frame.TotalPayloadSize);
        Assert.Equal(11u, frame.GetNextPacket().SequenceNumber);
        frame.AddPacket(Packet(14, 4));
        Assert.True(frame.HasSequenceGaps);
        Assert.Equal(12u, frame.GetNextPacket().SequenceNumber);
        Assert.Equal(14u, frame.GetNextPacket().SequenceNumber);
        Assert.Null(frame.GetNextPacket());
    }

    [Fact]
    public void FramesExpireAndCanBeRetimed()
    {
        RTPFrame frame = new RTPFrame();
        frame.AddPacket(Packet(1, 1));

        frame.SetExpiry(0, 0);
        Assert.False(frame.IsExpired);
        frame.SetExpiry(0, 1);
        Thread.Sleep(20);
        Assert.True(frame.IsExpired);
        frame.SetExpiry(60000, 0);
        Assert.False(frame.IsExpired);

        frame.Timestamp = 500;

        Assert.Equal(500u, frame.Timestamp);
        Assert.Equal(500u, frame.Peek().Timestamp);
    }
}
