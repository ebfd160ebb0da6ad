/*
 * Checks the timing helpers against hand-computed numbers: LipSync adding RTP timestamp steps into
 * a running presentation time, ExtendedSequenceNumber widening 16-bit numbers and classifying each
 * step, and InterArrivalJitter smoothing transit differences.
 */
using GarriTor.Network;
using GarriTor.Network.Jitter;
using Xunit;

public class TimingTests
{
    /// <summary>
    /// Wraps one packet with the given timestamp in a frame, since LipSync reads times from frames.
    /// </summary>
    static RTPFrame Frame(uint timestamp)
    {
        RTPFrame frame = new RTPFrame();
        frame.AddPacket(new RTPPacket { Timestamp = timestamp, DataPointer = new byte[1] });
        return frame;
    }

    [Fact]
    public void LipSyncAccumulatesPresentationTimeAndKeepsTheSenderReport()
    {
        LipSync sync = new LipSync();
        RTCPSR first = new RTCPSR();
        RTCPSR latest = new RTCPSR();

        // The first frame gives 0; the next adds (4000 - 1000) / 90000 at the default clock; after
        // ClockResolution becomes 1000, the 2000-tick step adds 2 seconds to the running total.
        Assert.Equal(0, sync.GetPresentationTime(Frame(1000)));
        Assert.Equal(3000 / 90000.0, sync.GetPresentationTime(Frame(4000)), 9);
        sync.ClockResolution = 1000;
        Assert.Equal(3000 / 90000.0 + 2, sync.GetPresentationTime(Frame(6000)), 9);
        sync.SenderReport = first;
        sync.SenderReport = latest;
        Assert.Same(latest, sync.SenderReport);
    }

    [Fact]
    public void SequenceNumbersAreExtendedAndClassified()
    {
        ExtendedSequenceNumber extended = new ExtendedSequenceNumber();

        Assert.Equal(65530u, extended.GetNextSequenceNumber(65530));
        // 5 after 65530 counts as a wrap: 65536 + 5 = 65541, and WrapArounds becomes 1.
        Assert.Equal(65541u, extended.GetNextSequenceNumber(5));
        Assert.Equal(SequenceState.SEQUENCE_OK, extended.GetState());
        Assert.Equal(1u, extended.WrapArounds);
        Assert.Equal(65539u, extended.GetNextSequenceNumber(3));
        Assert.Equal(SequenceState.SEQUENCE_MISORDERED, extended.GetState());
        // A jump to 20000 is still reported as misordered; the following 20001 is extended with
        // the current wrap count to 65536 + 20001.
        extended.GetNextSequenceNumber(20000);
        Assert.Equal(SequenceState.SEQUENCE_MISORDERED, extended.GetState());
        Assert.Equal(65536u + 20001, extended.GetNextSequenceNumber(20001));
        Assert.Equal(SequenceState.SEQUENCE_EQUAL, extended.GetState());
    }

    [Fact]
    public void InterArrivalJitterIsTheRunningAverageOfTransitDifferences()
    {
        InterArrivalJitter jitter = new InterArrivalJitter();
        RTPPacket first = new RTPPacket { Timestamp = 10000 };

        Assert.Equal(0, jitter.Calculate(first));
        // The expected values follow J += (|D| - J) / 16: a 1600-tick timestamp change with no
        // arrival change gives 1600 / 16 = 100, and then an unchanged timestamp gives 100 + (0 -
        // 100) / 16 = 93.75.
        Assert.Equal(100, jitter.Calculate(new RTPPacket(first) { Timestamp = 8400 }));
        Assert.Equal(93.75, jitter.Calculate(new RTPPacket(first) { Timestamp = 8400 }));
        Assert.Equal(93.75, jitter.CurrentJitter);

        InterArrivalJitter steady = new InterArrivalJitter();
        RTPPacket early = new RTPPacket { Timestamp = 0 };
        Thread.Sleep(50);
        RTPPacket late = new RTPPacket();
        // late's timestamp is set to the creation-time gap in 90 kHz ticks, so its transit matches
        // early's and the jitter stays near 0.
        late.Timestamp = (uint)((late.CreationTime - early.CreationTime).Ticks * 90000 / TimeSpan.TicksPerSecond);
        steady.Calculate(early);

        Assert.InRange(steady.Calculate(late), 0, 1);
    }
}
