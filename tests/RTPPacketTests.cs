/*
 * Checks RTPPacket's wire format in both directions: a packet written by ToByteArray must read
 * back unchanged through ParseHeader, a hand-built datagram with CSRC, extension and padding must
 * yield only its payload, and malformed datagrams must throw.
 */
using GarriTor.Network;
using Xunit;

public class RTPPacketTests
{
    [Fact]
    public void ToByteArrayWritesTheHeaderAndPayloadThatParseHeaderReadsBack()
    {
        // SequenceNumber 0x1ABCD does not fit in 16 bits; the asserts expect only its low half,
        // 0xABCD, in the header.
        RTPPacket sent = new RTPPacket { Marker = true, PayloadType = 96, SequenceNumber = 0x1ABCD, Timestamp = 0xDEADBEEF, SSRC = 0x01020304, DataPointer = new byte[] { 1, 2, 3 } };
        byte[] buffer = new byte[sent.HeaderSize + sent.DataSize];
        uint offset = 0;

        sent.ToByteArray(buffer, ref offset);
        RTPPacket received = new RTPPacket();
        received.ParseHeader(buffer);

        Assert.Equal((uint)buffer.Length, offset);
        // 0x80 is version 2 with no padding, extension or CSRCs; 0xE0 is the marker bit 0x80 plus
        // payload type 96 (0x60).
        Assert.Equal(new byte[] { 0x80, 0xE0, 0xAB, 0xCD }, buffer[..4]);
        Assert.Equal(2, received.Version);
        Assert.True(received.Marker);
        Assert.Equal(96, received.PayloadType);
        Assert.Equal(0xABCDu, received.SequenceNumber);
        Assert.Equal(0xDEADBEEFu, received.Timestamp);
        Assert.Equal(0x01020304u, received.SSRC);
        Assert.Equal(new byte[] { 1, 2, 3 }, received.DataPointer);
    }

    [Fact]
    public void ParseHeaderStepsOverCsrcsAndExtensionAndDropsPadding()
    {
        // 0xB1 sets version 2, padding, extension and a CSRC count of 1; after the 12-byte fixed
        // header come one CSRC, a one-word extension, payload 7,8, and padding whose last byte, 2,
        // drops the final two bytes.
        byte[] datagram =
        {
            0xB1, 0x08, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3,
            9, 9, 9, 9,
            0xBE, 0xDE, 0, 1, 5, 5, 5, 5,
            7, 8,
            0, 2,
        };
        RTPPacket p = new RTPPacket();

        p.ParseHeader(datagram);

        Assert.False(p.Marker);
        Assert.Equal(8, p.PayloadType);
        Assert.Equal(3u, p.SSRC);
        Assert.Equal(new byte[] { 7, 8 }, p.DataPointer);
    }

    [Fact]
    public void ParseHeaderThrowsOnShortDatagramsAndOtherVersions()
    {
        // Rejected in turn: 11 bytes, short of the 12-byte fixed header; version 1 in 0x40; and
        // 0x82, which claims two CSRCs but has room for only one.
        Assert.ThrowsAny<ArgumentException>(() => new RTPPacket().ParseHeader(new byte[] { 0x80, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0 }));
        Assert.ThrowsAny<ArgumentException>(() => new RTPPacket().ParseHeader(new byte[] { 0x40, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 1 }));
        Assert.ThrowsAny<ArgumentException>(() => new RTPPacket().ParseHeader(new byte[] { 0x82, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 9, 9, 9, 9 }));
    }
}
