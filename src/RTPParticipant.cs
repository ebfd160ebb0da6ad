/*
 * Sends media packets and control reports over UDP and receives both through asynchronous receive
 * loops that re-arm themselves after each datagram. The constructor picks a random identifier and
 * sequence number and derives each control endpoint from its media endpoint by adding one to a
 * nonzero port. It also leaves the report timer off until a callback is assigned. Init comes from
 * derived classes and is called lazily by StartReceive and both SendTo methods, so it must create
 * the two UdpClient fields. Received datagrams pass a sender-address filter, go to the caller's
 * delegate and then update the receiver statistics objects. Outgoing media is stamped with this
 * participant's identifier and sequence number on a serialized copy.
 */
namespace GarriTor.Network
{
#region using ...

using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using GarriTor.Network.Information;
#endregion

public abstract partial class RTPParticipant : System.IDisposable
{
    #region delegate RTCPTimerCallBack
	
	/// <summary>
	/// Approves a report that the RTCP timer proposes: returning false keeps it from being sent.
	/// </summary>
	public delegate bool RTCPTimerCallBack(RTPParticipant participant
										  ,RTCPCompoundPacket proposedReport);
    #endregion

    #region Global Variables, Locals and Class variables
    
    /// <summary>
    /// Changed only through the OnRTCPTimer properties, whose setters also switch the timer on or
    /// off.
    /// </summary>
    protected RTCPTimerCallBack onRTCPTimerSenderReport_  = null;
	protected RTCPTimerCallBack onRTCPTimerReceiverReport_  = null;
	
	// The participant's unique 32-bit Synchronization Source (SSRC) 
	// identifier. SSRC should be a random number. In the event of an 
	// identifier collision a participant has to choose a new SSRC 
	// identifier, which requires an RTCP BYE for the SSRC followed by the 
	// creation of a new RTP session until  identifier is valid.
    protected uint SSRC_;

    // Next sequence number for the next packet send with RTP. Should be randomized.
    protected short SeqNum_;

	// Total number of sent RTP packets in this session
    protected uint packetCount_;

    // Total number of sent data octets without header
    protected uint dataCount_ ; 
		
    // Indicates if this session is active or not
	protected bool active_;

	// Next two presented for the implementation of participants RTCP timing 
	// algorithm.
	// RTCP is a control protocol that allows monitoring of the data 
	// delivery. RTCP feedback provides information used as a measure of 
	// the quality of service provided given current network performance.
	protected bool isRTCPActive_ = true;
	/// <summary>
	/// tn is the report interval in milliseconds and seeds timer.Interval in the constructor; tp
	/// and tc start at zero.
	/// </summary>
	protected uint tp, tn, tc; // RTCP Timing
	/// <summary>
	/// Both start at 1, which describes a one-to-one session.
	/// </summary>
	protected uint pmembers,  members;
	/// <summary>
	/// senders is left at its default of zero by the constructor; rtcp_bw starts at 1000.
	/// </summary>
	protected uint senders, rtcp_bw;
	protected bool we_sent;
	protected uint avg_rtcp_size;
	protected bool initial;
	protected System.Timers.Timer timer;

	protected volatile bool IsInitialized = false; // true if RTPSession is initialized i.e Init is called
	/// <summary>
	/// Checked at the top of both receive callbacks; when false a callback returns without
	/// re-arming, which ends its loop.
	/// </summary>
	protected volatile bool           receiveEnabled  = false;// RTP Session receiving started
	protected IPEndPoint             rtpRemote = null;  // Remote RTP EndPoint
	protected IPEndPoint             rtcpRemote = null; // Remote RTCP EndPoint	
	protected IPEndPoint             rtpLocal = null;  // Local RTP EndPoint
	protected IPEndPoint             rtcpLocal = null; // Local RTCP EndPoint	
	
	protected System.Threading.Semaphore receiveSemaphore = null;
	protected Queue<byte[]> receiveQueue = null;

	protected RTPCallbacks.RawDataDelegate rtp_callback =  null; // Callback of RTP Packets
    /// <summary>
    /// When true, StartReceive starts no media receive loop and only listens for control reports.
    /// </summary>
    protected volatile bool isSender = false; // true if multicast session sender;
	/// <summary>
	/// Holds IPAddress values; while it is empty, IsValidSender lets every sender through.
	/// </summary>
	protected ArrayList senderAddresses;

	/// <summary>
	/// Null after construction; every send and receive path calls Init first and then uses these
	/// clients.
	/// </summary>
	protected UdpClient rtp_client  = null; // Client for RTP
	protected UdpClient rtcp_client = null; // Client for RTCP
    #endregion

	#region Abstract functions: StopReceive, Init
	public abstract void StopReceive();

	/// <summary>
	/// Initializes the RTP and RTCP.
	/// </summary>
	protected abstract void Init();
	#endregion

	#region Constructors
	/// <summary>
	/// Runs once before the type is first used, so these defaults are shared by every participant;
	/// 65535 is the largest UDP datagram size.
	/// </summary>
	static RTPParticipant()
	{
        SendBufferSize = 1500;
        ReceiveBufferSize = 65535;
        constRTCPTimerPeriod = 5000;
	}
	
	/// <summary>
	/// Constracts the new RTP participant instance.
	/// </summary>
	/// <param name="rtpLocalEndpoint">Contains  new local RTP endpoint description - IP/Port. 
	/// The RTCP endpoint is constructed as RTP+1; for example if RTP is created at port - 49162 the RTCP will be 49163</param>
	/// <param name="rtpRemoteEndpoint">Contains a new remote RTP endpoint. 
	/// Its description has the same logic as rtpLocalEndpoint if the RTCP remote endpoint is needed. </param>
	public RTPParticipant(IPEndPoint rtpLocalEndpoint, IPEndPoint rtpRemoteEndpoint)
	{
        // Created before anything else so the statistics updates find both objects in place.
        this.RTPReceiverInformation = new RTPReceiverInformation();
        this.RTPSenderInformation   = new RTPSenderInformation();

		// random.Next returns a non-negative int, so the SSRC's top bit is always clear; the short
		// cast keeps only the low 16 bits, so 40000 becomes -25536.
		System.Random random = new System.Random();
		SSRC_      = (uint) random.Next();
		SeqNum_    = (short) random.Next();

		packetCount_= 0;
        dataCount_  = 0;

		// Goes through the virtual property, so a derived override runs here before the derived
		// constructor body.
		Active     = true;
		tp         = 0; 
		tc         = 0;
		tn         = (uint)constRTCPTimerPeriod; // The Inteval in miliseconds
		initial    = true;
		pmembers   = 1; // To code an RTP session as a one-to-one unicast session, 
		// senders should not increment members when they receive RTP or RTCP packets from new
		// participants and, instead, increment senders and members when they receive an RTP
		// packet and increment senders when they receive an RTCP SR packet.
		members = pmembers; 
		we_sent = false;
		rtcp_bw = 1000; // RTCP Bandwidth in Kbytes

		// The Average RTCP size is initially set to 128 octets; 
		// 200 when an RTCP SR packet is used 

		avg_rtcp_size = 200;

		// RTCP Timer 
		timer = new System.Timers.Timer();			
		// 5000 ms from tn; Elapsed is raised on a thread-pool thread once the timer is enabled.
		timer.Interval = tn;
		timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnFireRTCPTimer);
		timer.Enabled = false; // Will be enabled in OnRTCPTimerSenderReport

		// The user can set CallBack functions fot RTCP Timer which is for
		// the profile-specific modification of RTCP algorithm
		// when it is NULL is used the default processing 
		OnRTCPTimerSenderReport = null;
		// Assigning null through both setters keeps the timer disabled, because each setter turns
		// it off when both callbacks are null.
		OnRTCPTimerReceiverReport    = null;
		
		IsInitialized  = false;
		this.isRTCPActive_ = true;
		this.isSender  = false;
		
		rtcp_client = null;
		rtp_client  = null;

        // Converts the IP address, net port number to the end points
        rtpLocal  = new IPEndPoint(IPAddress.Any, 0);
        rtcpLocal = new IPEndPoint(IPAddress.Any, 0);
        rtpRemote = new IPEndPoint(IPAddress.Any, 0);
        rtcpRemote = new IPEndPoint(IPAddress.Any, 0);
        
        // A null argument leaves the Any:0 placeholder. A port of 0 is copied as is, and the RTCP
        // port then stays 0 instead of becoming 1.
        if (rtpLocalEndpoint != null)
        {
            rtpLocal.Address = rtpLocalEndpoint.Address;
            rtpLocal.Port    = rtpLocalEndpoint.Port;

            rtcpLocal.Address = rtpLocalEndpoint.Address;
            if (rtpLocalEndpoint.Port != 0)
                rtcpLocal.Port = rtpLocalEndpoint.Port + 1;
        }

        // Same derivation as the local pair; with a null remote endpoint, Send targets the Any:0
        // placeholder.
        if (rtpRemoteEndpoint != null)
        {
            // Remote IP, Port
            rtpRemote.Address = rtpRemoteEndpoint.Address;
            rtpRemote.Port    = rtpRemoteEndpoint.Port;

            rtcpRemote.Address = rtpRemoteEndpoint.Address;
            if (rtpRemoteEndpoint.Port != 0)
                rtcpRemote.Port = rtpRemoteEndpoint.Port + 1;
        }

		// RTP session can send RTP and RTCP  
		senderAddresses = new ArrayList(); // Create the list with the address of participants collected from RTCP packets
    }
	#endregion

    #region public RTPSenderInformation RTPSenderInformation
    public GarriTor.Network.Information.RTPSenderInformation RTPSenderInformation
    {
        get { return this.rtpSenderInformation_; }
        set { this.rtpSenderInformation_ = value; }
    }
    #endregion

    #region public RTPReceiverInformation RTPReceiverInformation
    public GarriTor.Network.Information.RTPReceiverInformation RTPReceiverInformation
    {
        get { return this.rtpReceiverInformation_; }
        set { this.rtpReceiverInformation_ = value; }
    }
    #endregion

    #region public virtual uint SSRC
	/// <summary>
	/// PrepareSendRTP reads this property, so a new value applies to every later outgoing media
	/// packet.
	/// </summary>
	public virtual uint SSRC
	{
		get { return SSRC_; }
		set { SSRC_ = value; }
	}
	#endregion
	
	#region public virtual short SequenceNumber
	/// <summary>
	/// SendTo increments this after each complete send; short arithmetic wraps from 32767 to -32768
	/// in the default unchecked context.
	/// </summary>
	public virtual short SequenceNumber
	{
		get { return SeqNum_; }
		set { SeqNum_ = value; }
	}
	#endregion

	#region public bool IsRTCPActive
	/// <summary>
	/// Gates control-report sending, receiving, parsing of statistics and both timer callback
	/// setters.
	/// </summary>
	public bool IsRTCPActive
	{
		get { return isRTCPActive_;}
	}
	#endregion
    
    #region public uint PacketCount 
    public uint PacketCount 
    {
        get { return packetCount_; }
        set { packetCount_ = value; }
    }
    #endregion

    #region public uint OctetCount
    /// <summary>
    /// SendTo adds the payload length of each sent packet to this count, headers not included.
    /// </summary>
    public uint OctetCount 
    {
        get { return dataCount_; }
        set { dataCount_ = value; }
    }
    #endregion
              
    #region public virtual bool Active
	/// <summary>
	/// When false, both SendTo methods return 0 without sending; receiving is not affected.
	/// </summary>
	public virtual bool Active
    {
        get { return active_; }
        set { active_ = value; }
    }
    #endregion
                  
	// Variable SenderAddress for RTPSession only
	#region public virtual ArrayList SenderAddress
	public virtual System.Collections.ArrayList SenderAddress
	{
		// Replaces the list rather than appending to it; null or an empty list removes the filter.
		// Entries must be IPAddress objects for Contains in IsValidSender to match them.
		set 
		{
			lock (this.senderAddresses)
			{
				this.senderAddresses.Clear();
				if (value != null)
					this.senderAddresses.AddRange(value);
			}
		}
	}
	#endregion
    
	#region public virtual void StartReceive(RawDataDelegate rtpCallback,RawDataDelegate rtcpCallback)
	/// <summary>
	/// Calls Init if needed and then starts the loops at most once. receiveEnabled stays true
	/// afterwards, so later calls do nothing and their delegates are never used.
	/// </summary>
	public virtual void StartReceive(RTPCallbacks.RawDataDelegate rtpCallback
									,RTPCallbacks.RawDataDelegate rtcpCallback)
	{
		if (!IsInitialized)
			Init();

		// The Session started yet
		if (!receiveEnabled)
		{
			receiveEnabled = true;

			// Start RTP receiving
			if (!this.isSender)
			{
                // Each loop gets its own state object, which travels as the async state and is
                // passed along again every time the callback re-arms.
                UdpClientState state = new UdpClientState();
                state.Buffer = new byte[1500];
                state.udpClient = this.rtp_client;
                state.semaphore = null;
                state.callback = rtpCallback;
                // Returns at once; RTPClientCallback runs on an I/O thread when a datagram
                // arrives.
                state.udpClient.BeginReceive(RTPClientCallback, state);
			}

			// Start RTCP receiving
			if (this.isRTCPActive_ && this.rtcp_client != null)
			{
                UdpClientState state = new UdpClientState();
                state.Buffer = new byte[1500];
                state.udpClient = this.rtcp_client;
                state.semaphore = null;
                state.callback = rtcpCallback;
                state.udpClient.BeginReceive(RTCPClientCallback, state);
			}
		}
	}
	#endregion
		
	#region public virtual int Send(RTCPCompoundPacket packet)
	public virtual int Send(RTCPCompoundPacket packet)
	{
		return this.SendTo(packet, this.rtcpRemote);
	}
	#endregion

	#region public virtual int Send(RTPPacket packet)
    // Default send operation for RTP over UDP
	public virtual int Send(RTPPacket packet)
	{
		return this.SendTo(packet, this.rtpRemote);
	}
	#endregion
			
	#region public virtual int SendTo(RTCPCompoundPacket packet, IPEndPoint endpoint)
	/// <summary>
	/// Counts the packet in the receiver-side RTCP statistics before sending, and counts it as a
	/// report too when it holds an SR or RR.
	/// </summary>
	public virtual int SendTo(RTCPCompoundPacket packet, IPEndPoint endpoint)
	{
		if (!IsInitialized)
			Init();

		if (!this.Active)
			return 0;
		
		if (!this.isRTCPActive_)
			return 0;
		
		GarriTor.Network.Information.RTCPPacketInformation ri = this.RTPReceiverInformation.Rtcp;
		ri.TotalSent++;
		if (packet.Contains(RTCPType.RR) || packet.Contains(RTCPType.SR))
			ri.ReportsSent++;
		
        byte[] datagram = packet.ToByteArray();
        // The send only starts here and EndSendTo completes it on another thread, so the method
        // returns 0 whether or not delivery succeeded.
        this.BeginSendTo(rtcp_client, datagram, datagram.Length, endpoint);

		return 0;
	}
	#endregion

	#region public virtual int SendTo(RTPPacket packet, IPEndPoint endpoint)
	/// <summary>
	/// Unlike the control path, this send is synchronous.
	/// </summary>
	public virtual int SendTo(RTPPacket packet, IPEndPoint endpoint)
	{
		if (!IsInitialized)
			Init();
		if (!Active)
			return 0;

		byte[] tosend = PrepareSendRTP(packet);

		int sent = rtp_client.Send(tosend, tosend.Length, endpoint);
		// The counters and sequence number advance only when Send reports every byte written. For
		// example, a 172-byte datagram with a 12-byte header adds 160 to OctetCount.
		if (sent == tosend.Length)
		{
			this.SequenceNumber ++;
			this.packetCount_++;
			this.dataCount_ += packet.DataSize;
		}
		
        // Returns 0 in every case, so the counters are the only sign of whether the send
        // succeeded.
        return 0;
	}
	#endregion
  
	#region public RTCPTimerCallBack OnRTCPTimerSenderReport
	public RTCPTimerCallBack OnRTCPTimerSenderReport
	{
		set 
		{
			// When RTCP is inactive the assignment is dropped. Otherwise the timer runs while
			// either callback is non-null, judged from the new value and the other stored
			// callback.
			if (this.isRTCPActive_)
			{
				if (value == null && this.OnRTCPTimerReceiverReport == null)
					timer.Enabled = false;
				else
					timer.Enabled = true;

				onRTCPTimerSenderReport_ = value; 
			}
		}
		get{ return onRTCPTimerSenderReport_; }
	}
	#endregion

	#region public virtual RTCPTimerCallBack OnRTCPTimerReceiverReport
	public virtual RTCPTimerCallBack OnRTCPTimerReceiverReport
	{		
		set 
		{
			// Mirrors the sender-report setter: the timer stops only when both callbacks end up
			// null.
			if (this.isRTCPActive_)
			{
				if (value == null && this.onRTCPTimerSenderReport_ == null)
					timer.Enabled = false;
				else
					timer.Enabled = true;

				onRTCPTimerReceiverReport_ = value; 
			}
		}
		get{ return onRTCPTimerReceiverReport_; }
	}
	#endregion
    
	#region void UpdateRTPStatistic(byte[] buffer)
	/// <summary>
	/// Runs on the receive thread after the user callback has seen the datagram.
	/// </summary>
	protected void UpdateRTPStatistic(byte[] buffer)
	{
		try
		{
			GarriTor.Network.Information.RTPPacketInformation ri = this.RTPReceiverInformation.Rtp;
			// Incremented before parsing, so even a datagram whose header fails to parse is
			// counted.
			ri.PacketCount++;
			
			if (this.isRTCPActive_ && buffer != null)
			{
				// If ParseHeader throws, the catch below skips every update that follows, so the
				// Last* values keep describing the previous good packet.
				RTPPacket p = new RTPPacket();
				p.ParseHeader(buffer);
				this.RTPReceiverInformation.Rtp.SSRC = p.SSRC;
				this.RTPReceiverInformation.Rtp.LastTimestamp = p.Timestamp;
				this.RTPReceiverInformation.Rtp.LastSequenceNumber = p.SequenceNumber;
				// The tracker takes the 16-bit wire value, so the ushort cast drops any higher
				// bits.
				this.RTPReceiverInformation.Rtp.ExtendedSequenceNumber.GetNextSequenceNumber((ushort)p.SequenceNumber);
				this.RTPReceiverInformation.Rtp.InterArrivalJitter.Calculate(p);
			}
		}
		catch(Exception) 
		{} // Do not process the ill RTP packet
	}
	#endregion
		
	#region void UpdateRTCPStatistic(byte[] buffer, IPEndPoint senderEndPoint)
	protected void UpdateRTCPStatistic(byte[] buffer, IPEndPoint senderEndPoint)
	{
		GarriTor.Network.Information.RTCPPacketInformation ri = this.RTPReceiverInformation.Rtcp;
		// Counted before parsing; a parse failure here is caught by RTCPClientCallback's inner
		// catch, and that callback then re-arms.
		ri.TotalReceived++;

		if (this.isRTCPActive_ && buffer != null)
		{
			RTCPCompoundPacket p = new RTCPCompoundPacket();
			uint l = 0;
			p.ParseData(buffer, ref l, senderEndPoint);
			
			// LastReceived holds every parsed compound packet, while LastReceivedReport holds only
			// those carrying an SR or RR.
			this.RTPReceiverInformation.Rtcp.LastReceived = p;

			if(p.Contains(RTCPType.SR) || p.Contains(RTCPType.RR))
			{
				ri.ReportsReceived++;
				this.RTPReceiverInformation.Rtcp.LastReceivedReport = p;
			}
		}
	}
	#endregion

	#region byte[] PrepareSendRTP(RTPPacket packet)
	/// <summary>
	/// Temporarily writes this participant's SSRC and sequence number into the caller's packet,
	/// serializes it and restores the old values. The caller's object is unchanged afterwards
	/// unless serialization throws.
	/// </summary>
	protected virtual byte[] PrepareSendRTP(RTPPacket packet)
	{
		byte[] tosend = null;
		
		uint oldSSRC = packet.SSRC;
        uint oldSequenceNumber = packet.SequenceNumber;
        
        packet.SSRC = this.SSRC; 
        packet.SequenceNumber = (uint)this.SequenceNumber;  

		// Sized to the payload plus 1000 bytes of room. l ends as the number of bytes written and
		// Array.Resize trims to it; for example, a 160-byte payload with a 12-byte header gives
		// 172.
		tosend = new byte[packet.DataSize + 1000];
		uint l =  0;
		packet.ToByteArray(tosend, ref l);

		Array.Resize(ref tosend, (int)l);

        packet.SSRC = oldSSRC;
        packet.SequenceNumber = oldSequenceNumber;

		return tosend;
	}
	#endregion

	#region bool BeginSendTo(UdpClient client, byte[] Buffer, int length, IPEndPoint endpoint)
	protected bool BeginSendTo(UdpClient client, byte[] Buffer, int length, IPEndPoint endpoint)
	{
		try
		{
			// The client is passed as async state so EndSendTo can complete the send on the same
			// UdpClient.
			client.BeginSend(Buffer, length, endpoint, EndSendTo, client);
			return true;
		}
		catch (Exception)
		{}  // Exception will be raised if the there are no receivers
		
		return false;
	}
	#endregion

	#region void EndSendTo(IAsyncResult ar)
	/// <summary>
	/// The cast relies on BeginSendTo having supplied the UdpClient as the async state.
	/// </summary>
	protected void EndSendTo(IAsyncResult ar)
	{
		try
		{
			UdpClient cli = (UdpClient) ar.AsyncState;
			cli.EndSend(ar);
		} 
		catch (Exception)
		{
		} // Exactly when we have an destination errror.
    }
	#endregion

	#region bool IsValidSender(IPEndPoint senderEndPoint)
	/// <summary>
	/// Only the address is compared, so any port from an allowed host passes.
	/// </summary>
	protected bool IsValidSender(IPEndPoint senderEndPoint)
	{
		// Safe rule if sender is not in list defined accept the packet if we 
		// identify these as errors we have ever to reject the case
		lock (this.senderAddresses)
		{
			if (this.senderAddresses.Count > 0)
				return this.senderAddresses.Contains(senderEndPoint.Address);
		}

		return true;
	}
	#endregion

	#region RTPClientCallback(IAsyncResult ar)
	/// <summary>
	/// If receiveEnabled is false it returns without ending the receive or re-arming, which ends
	/// the loop. Otherwise it ends the receive and hands accepted data to the callback and then to
	/// statistics. It tries to re-arm even after a failure in those steps, so one bad datagram or a
	/// throwing callback does not stop reception.
	/// </summary>
	protected void RTPClientCallback(IAsyncResult ar)
	{
		// Exception could appear when end point is filled with
		// null address and zero port number. It is default value for connectionless sockets.
        UdpClientState state = null;
        IPEndPoint sendersEP = null;
		byte[] datagram = null; 

		if (this.receiveEnabled)
		{
			// Get the data from RTP Client
            state = (UdpClientState) ar.AsyncState;
			sendersEP = new IPEndPoint(IPAddress.Any, 0);

			try
			{
				// sendersEP is replaced with the datagram's actual source.
				datagram = state.udpClient.EndReceive(ar, ref sendersEP);

				// Check the client type if some callback is defined and check the sender type
				// if a sender has to be checked 
				// if a sender is sender in supported list
				if (state.callback != null && this.IsValidSender(sendersEP))
				{
					// Datagrams go without statistics when no callback is set or the sender is
					// filtered out.
					state.callback(datagram, sendersEP);
					this.UpdateRTPStatistic(datagram);
				}
			}
			catch(Exception er)
			{
				Debug.WriteLine(er.ToString());
			}

			// OK We received something. Arrange another receive
			// for every chunk we've got  
			try
			{
                // Re-arming from inside the callback keeps one pending receive per client at a
                // time.
                state.udpClient.BeginReceive(RTPClientCallback, state);
			} 
			catch (Exception er)
			{
				Debug.WriteLine(er.ToString());
			}
		}
	}
	#endregion

	#region RTCPClientCallback(IAsyncResult ar)
	/// <summary>
	/// Follows the same loop as the media path, except that the re-arm sits inside the outer try. A
	/// failure to re-arm is logged with a fixed message and ends this loop.
	/// </summary>
	protected void RTCPClientCallback(IAsyncResult ar)
	{
		// When we set receive callback
		// we set an instance of UdpClientState as a tag,
		// so now we have an access to the request etc.
        UdpClientState state = null;
        IPEndPoint sendersEP = null;
		byte[] datagram = null; 
		
		try 
		{
			if (this.receiveEnabled)
			{
				// Get the data from RTCP server
				state = (UdpClientState) ar.AsyncState;
				sendersEP = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					// Get the data from RTP Client
					datagram = state.udpClient.EndReceive(ar, ref sendersEP);

					// Check the client type if some callback is defined and check the sender type
					// if a sender has to be checked 
					// if a sender is sender in supported list
					if (state.callback != null && this.IsValidSender(sendersEP))
                    {
						state.callback(datagram, sendersEP);
						// Statistics are parsed only after the user callback has returned
						// normally.
						this.UpdateRTCPStatistic(datagram, sendersEP);
                    }
				}
				catch(Exception)
				{
					// Exception is raised for connection-reset-by-peer
					// because the socket is connectionless
				}
								
				// Do the next BeginReceive
                state.udpClient.BeginReceive(RTCPClientCallback, state);
			}
		}
		catch (Exception)
		{
			Debug.WriteLine("RTCP BeginReceive exception.");
		}
	}
	#endregion
			
	#region protected virtual void Dispose(bool disposing)
	/// <summary>
	/// Releases managed resources only when called with true, as Dispose() does.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.DisposeManagedResources();
		}
	}
	#endregion

	#region public void Dispose()
	public void Dispose()
	{
		this.Dispose(true);
		// Tells the runtime not to run a finalizer for this object, since disposal already
		// happened.
		GC.SuppressFinalize(this);
	}
	#endregion

    #region Fields
    /// <summary>
    /// Static, so every participant shares them; they are set once in the static constructor.
    /// </summary>
    protected static int constRTCPTimerPeriod;
    protected static int SendBufferSize;
    protected static int ReceiveBufferSize;
    private GarriTor.Network.Information.RTPSenderInformation rtpSenderInformation_;
    private GarriTor.Network.Information.RTPReceiverInformation rtpReceiverInformation_;
    #endregion

    #region Private Methods

    private void DisposeManagedResources()
    { }
    #endregion
}
}
