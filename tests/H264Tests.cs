using GarriTor.Network;
using Xunit;

public class H264Tests
{
    static byte[] Assemble(RTPFrame packets)
    {
        H264Frame frame = new H264Frame();
        for (RTPPacket p = packets.GetNextPacket(); p != null; p = packets.GetNextPacket())
            frame.AddPacket(p);
        return frame.GetAssembledFrame();
    }

    [Fact]
    public void NalUnitsArePacketizedAndReassembledAfterAStartCode()
    {
        H264FrameCreator creator = new H264FrameCreator(100, 7, 90000, 25, 96);
        byte[] small = { 0x67, 1, 2, 3 };
        byte[] fits = Enumerable.Range(0, 98).Select(i => (byte)(i == 0 ? 0x41 : i)).ToArray();
        byte[] large = Enumerable.Range(0, 250).Select(i => (byte)(i == 0 ? 0x65 : i)).ToArray();

        RTPFrame single = creator.CreatePacketizationMode1Frames(new byte[] { 0, 0, 0, 1 }.Concat(small).ToArray());
        RTPFrame fragments = creator.CreatePacketizationMode1Frames(large);
        RTPFrame prefixed = creator.CreatePacketizationMode1Frames(new byte[] { 0, 0, 0, 1 }.Concat(fits).ToArray());

        RTPPacket only = single.Peek();
        Assert.Equal(1u, single.PacketCount);
        Assert.True(only.Marker);
        Assert.Equal(small, only.DataPointer);
        Assert.Equal(new byte[] { 0, 0, 1 }.Concat(small), Assemble(single));
        Assert.Equal(1u, prefixed.PacketCount);
        Assert.Equal(fits, prefixed.Peek().DataPointer);
        RTPPacket[] parts = { fragments.GetNextPacket(), fragments.GetNextPacket(), fragments.GetNextPacket() };
        Assert.Null(fragments.Peek());
        Assert.Equal(new byte[] { 0x7C, 0x7C, 0x7C }, parts.Select(p => p.DataPointer[0]));
        Assert.Equal(new byte[] { 0x85, 0x05, 0x45 }, parts.Select(p => p.DataPointer[1]));
        Assert.Equal(new[] { false, false, true }, parts.Select(p => p.Marker));
        Assert.Equal(new uint[] { 100, 100, 55 }, parts.Select(p => p.DataSize));
        RTPFrame again = new RTPFrame();
        foreach (RTPPacket p in parts)
            again.AddPacket(p);
        Assert.Equal(new byte[] { 0, 0, 1 }.Concat(large), Assemble(again));
        Assert.Null(creator.CreatePacketizationMode1Frames(new byte[] { 0, 0, 0, 5, 6 }));
    }

    [Fact]
    public void AStapAPacketAssemblesEachNalUnitAfterAStartCode()
    {
        H264Frame frame = new H264Frame();

        frame.AddPacket(new RTPPacket { Marker = true, DataPointer = new byte[] { 0x18, 0, 3, 0x67, 1, 2, 0, 2, 0x68, 3 } });

        Assert.Equal(new byte[] { 0, 0, 1, 0x67, 1, 2, 0, 0, 1, 0x68, 3 }, frame.GetAssembledFrame());
    }
}
