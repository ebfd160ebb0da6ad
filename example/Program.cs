/*
 * Sends one H.264 NAL unit, larger than the MTU, as FU-A fragments from one unicast session to
 * another on 127.0.0.1, and reassembles it from the received datagrams through a jitter buffer.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using GarriTor.Network;
using GarriTor.Network.Jitter;

byte[] nalUnit = new byte[4000];
nalUnit[0] = 0x65;
for (int i = 1; i < nalUnit.Length; i++)
    nalUnit[i] = (byte)(i % 251);

H264FrameCreator creator = new H264FrameCreator(1400, 1, 90000, 25, 96);
RTPFrame fragments = creator.CreatePacketizationMode1Frames(nalUnit);
uint packetCount = fragments.PacketCount;

IPEndPoint receiverEndPoint = new IPEndPoint(IPAddress.Loopback, 45000);
JitterBuffer<H264Frame> jitterBuffer = new JitterBuffer<H264Frame> { JitterThreshold = 0 };
using RTPUnicast receiver = new RTPUnicast(receiverEndPoint, null);
using RTPUnicast sender = new RTPUnicast(null, receiverEndPoint);

receiver.StartReceive((datagram, from) =>
{
    RTPPacket packet = new RTPPacket();
    packet.ParseHeader(datagram);
    jitterBuffer.Add(packet);
}, null);

for (RTPPacket packet = fragments.GetNextPacket(); packet != null; packet = fragments.GetNextPacket())
    sender.Send(packet);

for (int waited = 0; receiver.RTPReceiverInformation.Rtp.PacketCount < packetCount && waited < 3000; waited += 20)
    Thread.Sleep(20);

RTPFrame frame = jitterBuffer.GetNextFrame();
byte[] assembled = frame == null ? null : frame.GetAssembledFrame();
byte[] expected = new byte[] { 0, 0, 1 }.Concat(nalUnit).ToArray();
Console.WriteLine("packets sent: {0}", packetCount);
Console.WriteLine("reassembled length: {0}", assembled == null ? 0 : assembled.Length);
Console.WriteLine("equals start code + NAL unit: {0}", assembled != null && assembled.SequenceEqual(expected));
Console.WriteLine("receiver packet count: {0}", receiver.RTPReceiverInformation.Rtp.PacketCount);
