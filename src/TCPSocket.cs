/*
 * Wraps an IPv4 TCP socket that is bound to a local endpoint when it is constructed. Send and
 * Receive return 0 instead of throwing once Shutdown has been called or when the underlying socket
 * call fails.
 */
using System;
using System.Net;
using System.Net.Sockets;			

namespace GarriTor.Network	
{	
	/**
	 * Wrapper class for the TCP Socket connections
	 */
	public class TCPSocket
	{	
		private bool isShutdown = false;
				
		private Socket socket_;
		private IPEndPoint localEP_;
		private IPEndPoint remoteEP;
			
		public TCPSocket(IPEndPoint localEndpoint)
		{	
			localEP_ = localEndpoint;
			
			socket_ = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket_.DontFragment = false;
			socket_.Bind(localEP_);
		}
		
		public TCPSocket()
		{
		}
		
		public void SetReceiveTimeout(int milliseconds)
		{
			socket_.ReceiveTimeout = milliseconds;
		}
		
		public bool isConnected
		{
			get
			{
				return socket_.Connected;
			}
		}
		
		public void Connect(IPEndPoint remoteEndpoint)
		{	
			remoteEP = remoteEndpoint;			
			socket_.Connect(remoteEndpoint);
		}
		
		public virtual int Send(byte[] buffer)
		{			
			// A return value of 0 covers three cases: the socket was shut down, no bytes were
			// sent, or an exception was swallowed.
			if(isShutdown) return 0;
			
			try
			{
				return socket_.Send(buffer);
			}
			catch(Exception)
			{}

			return 0;
		}
		
		public virtual int Receive(byte[] buffer) 
		{			
			if(isShutdown) return 0;
			
			try
			{
				// Returns the number of bytes read. A value of 0 can also mean the peer closed the
				// connection.
				return socket_.Receive(buffer);
			}
			catch(Exception)
			{}

			return 0;
			
		}	
		
		public void Disconnect()
		{
			// Passing true allows the socket to be reused after it disconnects.
			socket_.Disconnect(true);
		}
		
		public void Shutdown()
		{			
			// The flag is set before calling Shutdown, so later Send and Receive calls return 0
			// even if Shutdown throws.
			isShutdown = true;
			
			socket_.Shutdown(SocketShutdown.Both);
		}
		
		public void Close()
		{
			socket_.Close();
		}		
	}
}
