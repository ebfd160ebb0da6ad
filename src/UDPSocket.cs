using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace GarriTor.Network
{
    /// <summary>
    /// Wraps a UDP socket bound to a local endpoint
    /// </summary>
    public class UDPSocket : IDisposable
    { 
        #region <Member Variables>
        Socket socket_;
		IPEndPoint localEP_;
		#endregion

		#region <Constructors>
        /// <summary>
        /// Creates a UDPSocket.
        /// </summary>
		public UDPSocket(IPEndPoint localEndpoint)
		{
			localEP_ = localEndpoint;
			socket_ = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			socket_.DontFragment = false;
			socket_.Bind (localEP_);					
		}
		#endregion

		public UDPSocket()
		{
			socket_ = null;
		}
		
        #region <IDisposable Members>
        private void DisposeManagedResources()
        { 
            // Close Sockets to release them
            if (socket_ != null)
            {
                try
                {
                    socket_.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                { }
                socket_.Close();
                socket_.Dispose();
            }
        }
        virtual protected void Dispose(bool disposing)
        { 
            if (disposing)
            {
                // release managed resources, for example:
                // indirectly call Dispose() or SafeHandle's like SafeFileHandle.Close()

                this.DisposeManagedResources(); 
            } 
        }
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region <Functions>
        /// <summary>
        /// Returns the internal Socket instance
        /// </summary>
        /// <returns></returns>
		public virtual Socket GetSocket ()
		{
			return socket_;
		}

        /// <summary>
        /// Sends a given packet to a remote client.
        /// </summary>
        /// <returns></returns>
		public virtual int Send (byte[] buffer, IPEndPoint remoteEndpoint)
		{
			return socket_.SendTo (buffer, remoteEndpoint);
		}

        /// <summary>
        /// Used for receiving RTP or RTCP packets from the given connection
        /// </summary>
        /// <returns></returns>
		public virtual int Receive (byte[] buffer)
		{
			return socket_.Receive (buffer);
		}
        #endregion
    }
}
