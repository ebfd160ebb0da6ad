/*
 * Checks the UDPSocket and TCPSocket wrappers over loopback: datagrams exchanged between two bound
 * UDP sockets, and a TCP client that connects to a TcpListener, exchanges data, shuts down and
 * closes. Three-second receive timeouts make a lost message fail the test instead of hanging it.
 */
using System.Net;
using System.Net.Sockets;
using GarriTor.Network;
using Xunit;

public class SocketTests
{
    [Fact]
    public void UdpSocketsSendToAndReceiveFromEachOther()
    {
        IPEndPoint a = new IPEndPoint(IPAddress.Loopback, 41100);
        IPEndPoint b = new IPEndPoint(IPAddress.Loopback, 41101);
        UDPSocket first = new UDPSocket(a);
        UDPSocket second = new UDPSocket(b);
        first.GetSocket().ReceiveTimeout = 3000;
        second.GetSocket().ReceiveTimeout = 3000;
        byte[] buffer = new byte[16];

        Assert.Equal(3, first.Send(new byte[] { 1, 2, 3 }, b));
        Assert.Equal(3, second.Receive(buffer));
        Assert.Equal(2, second.Send(new byte[] { 4, 5 }, a));
        Assert.Equal(2, first.Receive(buffer));
        // Both receives write into the start of the same buffer, so the 3 left from the first
        // message shows that the second filled only two bytes.
        Assert.Equal(new byte[] { 4, 5, 3 }, buffer[..3]);

        // Disposing must free port a, which the UdpClient bound below confirms.
        first.Dispose();
        second.Dispose();
        using UdpClient rebound = new UdpClient(a);
    }

    [Fact]
    public void TcpSocketConnectsSendsReceivesAndShutsDown()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 41110);
        listener.Start();
        // The client is bound to local port 41111 before it connects.
        TCPSocket client = new TCPSocket(new IPEndPoint(IPAddress.Loopback, 41111));
        client.SetReceiveTimeout(3000);

        client.Connect(new IPEndPoint(IPAddress.Loopback, 41110));
        using Socket server = listener.AcceptSocket();
        byte[] buffer = new byte[16];

        Assert.True(client.isConnected);
        Assert.Equal(3, client.Send(new byte[] { 1, 2, 3 }));
        Assert.Equal(3, server.Receive(buffer));
        server.Send(new byte[] { 9, 8 });
        Assert.Equal(2, client.Receive(buffer));
        Assert.Equal(new byte[] { 9, 8, 3 }, buffer[..3]);

        // After Shutdown the server reads 0, the end of the stream, and the client's Send is
        // expected to return 0 instead of throwing.
        client.Shutdown();
        Assert.Equal(0, server.Receive(buffer));
        Assert.Equal(0, client.Send(new byte[] { 1 }));
        client.Close();
        Assert.False(client.isConnected);
        listener.Stop();
    }
}
