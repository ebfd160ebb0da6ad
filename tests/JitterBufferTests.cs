using GarriTor.Network;
using GarriTor.Network.Jitter;
using Xunit;

public class JitterBufferTests
{
    static RTPPacket Packet(uint timestamp, uint sequence, bool marker)
    {
        return new RTPPacket { Timestamp = timestamp, SequenceNumber = sequence, Marker = marker, DataPointer = new byte[] { 1 } };
    }

    [Fact]
    public void ReadyFramesAreReleasedInTimestampOrder()
    {
        JitterBuffer<RTPFrame> buffer = new JitterBuffer<RTPFrame> { JitterThreshold = 60000 };
        buffer.Add(Packet(2000, 3, true));
        buffer.Add(Packet(1000, 1, false));

        Assert.Null(buffer.GetNextFrame());

        buffer.Add(Packet(1000, 2, true));
        RTPFrame first = buffer.GetNextFrame();
        RTPFrame second = buffer.GetNextFrame();

        Assert.Equal(1000u, first.Timestamp);
        Assert.Equal(2u, first.PacketCount);
        Assert.Equal(2000u, second.Timestamp);
        Assert.Null(buffer.GetNextFrame());
    }

    [Fact]
    public void APendingFrameIsReleasedOnceMoreThanLookAheadFramesWait()
    {
        JitterBuffer<RTPFrame> buffer = new JitterBuffer<RTPFrame> { JitterThreshold = 60000, LookAhead = 1 };
        buffer.Add(Packet(1000, 1, false));

        Assert.Null(buffer.GetNextFrame());

        buffer.Add(Packet(2000, 2, false));

        Assert.Equal(1000u, buffer.GetNextFrame().Timestamp);
        Assert.Null(buffer.GetNextFrame());
        Assert.Equal(1u, buffer.FrameCount);
    }

    [Fact]
    public void AnIncompleteFrameExpiresAtTheThreshold()
    {
        JitterBuffer<RTPFrame> buffer = new JitterBuffer<RTPFrame> { JitterThreshold = 200 };
        buffer.Add(Packet(1000, 1, false));

        Assert.Null(buffer.GetNextFrame());

        Thread.Sleep(300);

        Assert.False(buffer.GetNextFrame().FrameComplete);
        Assert.Equal(0u, buffer.FrameCount);
    }
}
