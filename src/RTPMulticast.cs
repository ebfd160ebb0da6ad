using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;

namespace GarriTor.Network
{
    public class UdpClientState
    {
        public UdpClient udpClient;
        public byte[] Buffer;
		public RTPCallbacks.RawDataDelegate callback;
		public System.Threading.Semaphore semaphore;
    }

    /// <summary>
    /// Multicast RTP Connection
    /// </summary>
    public class RTPMulticast : RTPParticipant
    {
        public RTPMulticast(IPEndPoint rtpLocalEndpoint, IPEndPoint rtpRemoteEndpoint)
            : base(rtpLocalEndpoint, rtpRemoteEndpoint)
        { }

       #region <IDisposable Members>
        private void DisposeManagedResources()
        { 
            // Closes all Sockets within the RTP Session
            StopReceive(); 
        } 
        private void DisposeNonManagedResources() 
        { 
            // Release non-managed resources, if any: 
            // Close Sockets to release them
            this.Dispose(); 
        } 
        [HandleProcessCorruptedStateExceptions]
        override protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                try 
                {
                    // release managed resources, for example:
                    // indirectly call Dispose() or SafeHandle's like SafeFileHandle.Close()
                    // Additionally set the state of any managed non-atomic fields to show that they were disposed
                    this.DisposeManagedResources();
                } 
                finally
                { 
                    // Releases (dictionary, class and/or recursive) base-class resources
                    base.Dispose(true); 
                } 
            } 
            else
            { 
                try 
                { 
                    // Releases unmanaged resources
                    // If disposing is false, 
                    // only the following code is executed.
                    this.DisposeNonManagedResources(); 
                } 
                finally
                { 
                    // Releases (dictionary, class and/or recursive) base-class resources
                    base.Dispose(false); 
                } 
            } 
        }
        #endregion

        /// <summary>
        /// Stops the RTP/RTCP connection by closing all Sockets
        /// </summary>
        public override void StopReceive()
        {
            receiveEnabled = false;

            CloseUdpClient(rtp_client, rtpRemote.Address);

            lock (timer)
            {
                if (isRTCPActive_)
                {
                    timer.Enabled = false;
                    isRTCPActive_ = false;

                    // Need to close the RTCP client instance and release the multicast group
                    CloseUdpClient(rtcp_client, rtcpRemote.Address);
                }
            }
        }

        protected override void Init()
        {
            // Used within this method to reset/ignore ConnectionReset Exceptions 
            uint IOC_IN = 0x80000000;
            uint IOC_VENDOR = 0x18000000;
            uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

            byte[] optionInValue = { 0x00 };

            // Create a new RTP session depending on RTP / RTCP port
            if (rtpLocal.Port != 0)
            {
                // Prepare RTP for receiving data from sender
                rtp_client = new UdpClient();
                rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, ReceiveBufferSize);
                rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                rtp_client.ExclusiveAddressUse = false;
                rtp_client.Client.Bind(new IPEndPoint(IPAddress.Any, rtpLocal.Port));

                if (OperatingSystem.IsWindows())
                    rtp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
                rtp_client.JoinMulticastGroup(rtpRemote.Address);
            }
            else
            {
                isSender = true;

                // Prepare RTP for sending data
                rtp_client = new UdpClient();
                rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, SendBufferSize);

                try
                {
                    if (OperatingSystem.IsWindows())
                        rtp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
                    rtp_client.JoinMulticastGroup(rtpRemote.Address);
                }
                catch (Exception) 
                {
                    rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    rtp_client.ExclusiveAddressUse = false;
                    rtp_client.Client.Bind(new IPEndPoint(IPAddress.Any, 20000));

                    if (OperatingSystem.IsWindows())
                        rtp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
                    rtp_client.JoinMulticastGroup(rtpRemote.Address);
                }
            }

            // Create RTCP Client only if needed
            if (isRTCPActive_)
            {
                // Prepare RTCP for receiving data from sender
                rtcp_client = new UdpClient();
                rtcp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, ReceiveBufferSize);
                rtcp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                rtcp_client.ExclusiveAddressUse = false;
                rtcp_client.Client.Bind(new IPEndPoint(IPAddress.Any, rtcpLocal.Port));

                if (OperatingSystem.IsWindows())
                    rtcp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
                rtcp_client.JoinMulticastGroup(rtcpRemote.Address);
            }

            // Toggle
            IsInitialized = true;
        }

        private void CloseUdpClient(UdpClient client, IPAddress multicastAddress)
        {
            if (client != null)
            {
                try
                {
                    if (client.Client != null)
                    {
                        client.DropMulticastGroup(multicastAddress);
                    }
                }
                catch (Exception)
                { }

                try
                {
                    if (client.Client != null)
                    {
                        try
                        {
                            client.Client.Shutdown(SocketShutdown.Both);
                        }
                        finally
                        {
                            client.Close();
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }
    }
}
