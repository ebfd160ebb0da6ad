/*
 * Bundles a socket with its byte buffer, raw-data callback and semaphore in one object.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace GarriTor.Network
{
    public class SocketState
    {
        public Socket socket;
        public Byte[] Buffer;
        public RTPCallbacks.RawDataDelegate callback;
        public Semaphore semaphore;
    }
}
