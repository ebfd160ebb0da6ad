using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;

namespace GarriTor.Network
{
    /// <summary>
    /// Unicast RTP Connection
    /// </summary>
    public class RTPUnicast : RTPParticipant
    {
        public RTPUnicast(IPEndPoint rtpLocalEndpoint, IPEndPoint rtpRemoteEndpoint)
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

            CloseUdpClient(rtp_client);

            lock (timer)
            {
                if (isRTCPActive_)
                {
                    timer.Enabled = false;
                    isRTCPActive_ = false;

                    CloseUdpClient(rtcp_client);
                }
            }
        }

        protected override void Init()
        {
            // Used within this method to reset/ignore ConnectionReset Exceptions 
            uint IOC_IN = 0x80000000;
            uint IOC_VENDOR = 0x18000000;
            uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

            // Init local default variable
            byte[] optionInValue = { 0x00 };

            // Create UDP sockets and bind them to their respective endpoint
            if (rtpLocal.Port != 0)
            {
                // Prepare RTP for receiving data from sender
                rtp_client = new UdpClient();
                rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, ReceiveBufferSize);
                rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                rtp_client.ExclusiveAddressUse = false;
                rtp_client.Client.Bind(rtpLocal);

                if (OperatingSystem.IsWindows())
                    rtp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
            }
            else
            {
                isSender = true;

                // Prepare RTP for sending data
                rtp_client = new UdpClient();
                rtp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, SendBufferSize);

                if (OperatingSystem.IsWindows())
                    rtp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
            }

            // Create RTCP Client only if needed
            if (isRTCPActive_)
            {
                // Prepare RTCP for receiving data from sender
                rtcp_client = new UdpClient();
                rtcp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, ReceiveBufferSize);
                rtcp_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                rtcp_client.ExclusiveAddressUse = false;
                if (OperatingSystem.IsWindows())
                    rtcp_client.Client.IOControl((int)SIO_UDP_CONNRESET, optionInValue, null);
                rtcp_client.Client.Bind(rtcpLocal);
            }

            // Toggle
            IsInitialized = true;
        }

        private void CloseUdpClient(UdpClient client)
        {
            if (client != null)
            {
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
