using GarriTor.Network;
using Xunit;

public class AACFrameCreatorTests
{
    /// <summary>
    /// An ADTS frame: a 7-octet header (9 with a CRC) whose frame length counts the header, then
    /// the payload.
    /// </summary>
    static byte[] Adts(int payloadLength, bool crc, byte fill)
    {
        int headerLength = crc ? 9 : 7;
        int length = headerLength + payloadLength;
        byte[] frame = Enumerable.Repeat(fill, length).ToArray();
        byte[] header = { 0xFF, (byte)(crc ? 0xF0 : 0xF1), 0x50, (byte)(0x80 | (length >> 11)), (byte)(length >> 3), (byte)(((length & 7) << 5) | 0x1F), 0xFC, 0, 0 };
        Array.Copy(header, frame, headerLength);
        return frame;
    }

    static MediaPackage Package(byte[] buffer, double startTime = 0)
    {
        return new MediaPackage { Buffer = buffer, startTime = startTime };
    }

    [Fact]
    public void AdtsFramesArePackedWithAuHeadersAndWithoutTheirHeaders()
    {
        AACFrameCreator creator = new AACFrameCreator { SSRC = 5, SequenceNumber = 10, TimestampOffset = 100 };

        RTPFrame frame = creator.CreateAUFrame(new List<MediaPackage> { Package(Adts(4, false, 1), 2), Package(Adts(3, true, 2), 2.1) });

        RTPPacket p = frame.GetNextPacket();
        Assert.Null(frame.GetNextPacket());
        Assert.Equal(new byte[] { 0, 32, 0, 4 << 3, 0, 3 << 3, 1, 1, 1, 1, 2, 2, 2 }, p.DataPointer);
        Assert.Equal(2u * 44100 + 100, p.Timestamp);
        Assert.Equal(10u, p.SequenceNumber);
        Assert.Equal(5u, p.SSRC);
        Assert.Equal(96, p.PayloadType);
        Assert.True(p.Marker);
    }

    [Fact]
    public void FramesAreSplitBySingleAuModeAndMaxPacketSize()
    {
        AACFrameCreator singleAU = new AACFrameCreator { SingleAUMode = true, SequenceNumber = 1 };
        AACFrameCreator limited = new AACFrameCreator { MaxPacketSize = 7 };
        List<MediaPackage> frames = new List<MediaPackage> { Package(Adts(4, false, 1)), Package(Adts(3, false, 2)) };

        RTPFrame one = singleAU.CreateAUFrame(frames);
        RTPFrame two = limited.CreateAUFrame(frames);

        Assert.Equal(2u, one.PacketCount);
        Assert.Equal(new byte[] { 0, 16, 0, 32, 1, 1, 1, 1 }, one.GetNextPacket().DataPointer);
        RTPPacket second = one.GetNextPacket();
        Assert.Equal(2u, second.SequenceNumber);
        Assert.Equal(new byte[] { 0, 16, 0, 24, 2, 2, 2 }, second.DataPointer);
        Assert.Equal(2u, two.PacketCount);
        Assert.Equal(new byte[] { 0, 16, 0, 32, 1, 1, 1, 1 }, two.GetNextPacket().DataPointer);
        Assert.Null(limited.CreateAUFrame(new List<MediaPackage>()));
    }

    [Fact]
    public void AnAdifHeaderIsSkippedAndTheIncrementorDrivesTimestamps()
    {
        AACFrameCreator creator = new AACFrameCreator { SingleAUMode = true, timestampIncrementor = 1024 };
        byte[] adif = { 0x41, 0x44, 0x49, 0x46, 0 };

        RTPFrame frame = creator.CreateAUFrame(new List<MediaPackage> { Package(adif, 1), Package(new byte[] { 9, 9, 9 }, 1), Package(new byte[] { 8 }, 1) });

        RTPPacket first = frame.GetNextPacket();
        Assert.Equal(new byte[] { 0, 16, 0, 24, 9, 9, 9 }, first.DataPointer);
        Assert.Equal(1024u, first.Timestamp);
        Assert.Equal(2048u, frame.GetNextPacket().Timestamp);
        Assert.Null(frame.GetNextPacket());
    }
}
