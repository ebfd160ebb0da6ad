/*
 * Gathers the packets of one frame into a dictionary keyed and ordered by sequence number, and
 * keeps beside it a running byte total, the first packet's timestamp, the lowest sequence number
 * and the last update time. Packets enter through AddPacket, where a marker packet flags the frame
 * complete. They leave one at a time in ascending sequence order, or all at once through
 * GetAssembledFrame, which empties the queue. Expiry is judged lazily against the limits set by
 * SetExpiry.
 */
using System;
using System.Collections.Generic;

namespace GarriTor.Network
{
	public class RTPFrame: IDisposable
	{
		/// <summary>
		/// Keyed by sequence number, so enumeration always yields packets in ascending order; it is
		/// also the lock object for adding, peeking, removing and assembling.
		/// </summary>
		private SortedDictionary<uint, RTPPacket> sl;
		/// <summary>
		/// Sum of DataSize over queued packets: raised on add, lowered as packets are taken or
		/// assembled, and used to size the assembly buffer.
		/// </summary>
		private uint pushedBytes;
		private DateTime creationTime;
		private DateTime updateTime;
		private bool frameComplete;
		private uint timestamp_;
		private uint lowestSequence_;
		private byte[] customHeader;
		/// <summary>
		/// Limits in milliseconds for Age and UpdateAge; zero or below turns that check off.
		/// </summary>
		private int AgeExpiry_;
		private int UpdateAgeExpiry_;
		/// <summary>
		/// Latched once either limit is crossed; only SetExpiry or the IsExpired setter clears it.
		/// </summary>
		private bool isExpired_;
		
		public RTPFrame ()
		{
            sl = new SortedDictionary<uint, RTPPacket>();
            pushedBytes = 0;
            DateTime now = DateTime.Now;
			creationTime = now;
			updateTime = now;
			frameComplete = false;
			customHeader = null;
			timestamp_ = 0;
			lowestSequence_ = 0;
			UpdateAgeExpiry_ = 0;
			AgeExpiry_ = 0;
			isExpired_ = false;
		}
		
		private void DisposeManagedResources() {
			// Disposes the collection only when it implements IDisposable; otherwise nothing
			// happens.
			IDisposable disposable = this.sl as IDisposable;
			if (null != disposable)
				disposable.Dispose();
		}
		
		/// <summary>
		/// Queues the packet first, then marks the frame complete if it carries the marker bit; a
		/// later packet without the marker does not clear the flag.
		/// </summary>
		public virtual void AddPacket(RTPPacket p)
		{
            AddPacketToQueue(p);

            if (p.Marker)
			{
				frameComplete = true;
			}
		}
		
		/*
		 * Assembles a the frame data contained in the queue held by this object, and returns the assembled data as a byte array
		 * \remarks * WARNING * This function has destructive properties, the results of calling this method might not be what is expected.
		 * 
		 * Calling this method will dump all the contents of the queue into a buffer and return a pointer to that buffer.
		 * If the programmer wants to preserve the framedata, that pointer must be preserved, because the next call to GetAssembledFrame()
		 * will return new data
		 */
		public virtual byte[] GetAssembledFrame()
		{
            lock (this.sl)
			{
                if (this.sl.Count == 0)
					return null;
                // Guards a queue holding only empty packets, which would otherwise yield just the
                // custom header.
                if (pushedBytes == 0)
					return null;

                int customHeaderSize = 0;
                // Read once into a local, so the length used for sizing matches the bytes copied
                // even if SetCustomHeader runs meanwhile.
                byte[] header = customHeader;

				if (header != null) {
					customHeaderSize = header.Length;
				}

				// Upper bound; merged boundary bytes make the result shorter, so it is trimmed
				// after the loop.
				byte[] FrameData = new byte[pushedBytes + customHeaderSize];
				if (header != null) {
					Array.Copy(header, 0, FrameData, 0, customHeaderSize);
				}

                uint fdSize = (uint)customHeaderSize;

                int prev_endBitOffset = 0;

                System.Collections.Generic.SortedDictionary<uint, RTPPacket>.ValueCollection.Enumerator enumerator = sl.Values.GetEnumerator();

                RTPPacket pkt;
                while (enumerator.MoveNext()) {
                    pkt = enumerator.Current;

                    int start = 0;
                    // fix bit shifting if necessary
                    if (pkt.StartBitOffset + prev_endBitOffset == 8 && fdSize > 0) {
                        // if start + end bit offsets = 8, then there were no empty buts spilled between packets!
                        uint mask = (uint)(~((1<<(prev_endBitOffset)) -1));
                        // When the previous packet's end bit offset and this packet's start bit
                        // offset add up to eight, the two share one byte. The mask keeps the last
                        // written byte's bits from prev_endBitOffset upward and takes the lower
                        // bits from this packet's first byte. For example, prev 3 and start 5 give
                        // a mask with low byte 0xF8: bits 3 to 7 come from the buffer and bits 0
                        // to 2 from the packet. Because the test is fdSize above zero, the merge
                        // can also touch the last custom header byte.
                        byte merged = (byte)(FrameData[fdSize - 1] & mask);
                        merged |= (byte)((pkt.DataPointer[0] & ~mask) | merged);
                        FrameData[fdSize - 1] = merged;
                        // The packet's first byte is already folded in, so copying starts one byte
                        // later and the frame comes out one byte shorter.
                        start = 1;
                    }

					Array.Copy(pkt.DataPointer, start, FrameData, fdSize, pkt.DataSize - start);
                    fdSize = fdSize + pkt.DataSize - (uint)start;
                    // Subtracted per packet, so after a full pass the total falls back to zero
                    // along with the cleared queue.
                    this.pushedBytes -= pkt.DataSize;

                    prev_endBitOffset = pkt.EndBitOffset;
                }
				
                // Drops the unused tail left by merged bytes; for example, two merges shrink the
                // buffer by two.
                Array.Resize<byte>(ref FrameData, (int)fdSize);

                // Empties the queue, so a second call returns null until new packets arrive.
                this.sl.Clear();

                return FrameData;
				
			}
		}
		
		/// <summary>
		/// Removes and returns the packet with the lowest sequence number and deducts its size from
		/// the running total; returns null when the queue is empty.
		/// </summary>
		public virtual RTPPacket GetNextPacket()
		{
            lock(this.sl)
			{
                if (sl.Count == 0)
					return null;
				
				RTPPacket p;

                System.Collections.Generic.SortedDictionary<uint, RTPPacket>.ValueCollection.Enumerator enumerator = sl.Values.GetEnumerator();

                if (enumerator.MoveNext()) {
					p = enumerator.Current;
                    pushedBytes -= p.DataSize;
					sl.Remove(p.SequenceNumber);
				}
				else {
					p = null;
				}

				return p;
				
			}

		}/* end RTPFrame::GetNextPacket() */

        /// <summary>
        /// Returns the same first packet as GetNextPacket but leaves it in place, so the totals are
        /// unchanged.
        /// </summary>
        public virtual RTPPacket Peek()
        {
            lock (this.sl)
            {
                if (sl.Count == 0)
                    return null;

                RTPPacket p;

                System.Collections.Generic.SortedDictionary<uint, RTPPacket>.ValueCollection.Enumerator enumerator = sl.Values.GetEnumerator();

                if (enumerator.MoveNext()) {
                    p = enumerator.Current;
                }
                else {
                    p = null;
                }

                return p;

            }

        }/* end RTPFrame::Peek() */



        #region *** Setters and Getters ***
        public virtual void SetCustomHeader(byte[] buffer)
		{
			// Stores the reference as given; GetAssembledFrame copies its bytes to the front of
			// each assembled frame, and null means no header.
			this.customHeader = buffer;
		}
		
		public virtual byte[] GetCustomHeader()
		{
			return this.customHeader;
		}
		
		/// <summary>
		/// Both limits are in milliseconds and are compared with Age and UpdateAge; resetting the
		/// latched flag lets the new limits apply afresh.
		/// </summary>
		public virtual void SetExpiry(int AgeExpiry, int UpdateAgeExpiry)
		{
			this.AgeExpiry_ = AgeExpiry;
			this.UpdateAgeExpiry_ = UpdateAgeExpiry;
			this.IsExpired = false;
		}
		
		public virtual bool HasSequenceGaps
		{
			get
			{
                lock (this.sl)
                {
                    uint lastSequence = 0;
                    System.Collections.Generic.SortedDictionary<uint, RTPPacket>.ValueCollection.Enumerator enumerator = sl.Values.GetEnumerator();

                    RTPPacket p;
                    while (enumerator.MoveNext()) {
                        p = enumerator.Current;
                        // Reports a gap at the first neighbouring pair that is not consecutive, e.g.
                        // 10, 11, 13 returns true at 13; a lastSequence of zero skips the test.
                        if ((lastSequence != 0) 
                                && (lastSequence + 1 != p.SequenceNumber)
                                    && ((short)lastSequence + 1 != (short)p.SequenceNumber)
                                        )
                            return true;
                        lastSequence = p.SequenceNumber;
                    }

                    return false;
                }
			}
		}
		
		public virtual uint PacketCount
		{
			get
			{
                return (uint)sl.Count;
			}
		}
		
		public virtual uint TotalPayloadSize
		{
			get
			{
				return pushedBytes;
			}
		}
		
		public virtual int Age
		{
			get
			{
                // Milliseconds since construction, measured by the local clock.
                return (int)DateTime.Now.Subtract(creationTime).TotalMilliseconds;
			}
		}
		
		public virtual int UpdateAge
		{
			get
			{
                return (int)DateTime.Now.Subtract(updateTime).TotalMilliseconds;
			}
		}
		
		public virtual bool IsExpired
		{
			get
			{
				// Once set, the flag stays true without checking the clock again.
				if (this.isExpired_)
				{
					return this.isExpired_;
				}
				
				// Example: with AgeExpiry_ 500 and Age 620, the flag is set and true is returned.
				if (AgeExpiry_ > 0)
				{
					if (this.Age >= AgeExpiry_)
					{
						this.IsExpired = true;
						return this.isExpired_;
					}
				}
				
				if (UpdateAgeExpiry_ > 0)
				{
					if (this.UpdateAge >= UpdateAgeExpiry_)
					{
						this.IsExpired = true;
						return this.isExpired_;
					}
				}
				return this.isExpired_;
			}
			
			set
			{
				this.isExpired_ = value;
			}
		}
		
		public virtual bool FrameComplete
		{
			get
			{
				return this.frameComplete;
			}
			
			set
			{
				this.frameComplete = value;
			}
		}
		
		public virtual uint Timestamp
		{
			get
			{
				return timestamp_;
			}
			
			set
			{
                // Retimes the frame and writes the value into every queued packet.
                this.timestamp_ = value;
                System.Collections.Generic.SortedDictionary<uint, RTPPacket>.ValueCollection.Enumerator enumerator = sl.Values.GetEnumerator();

                while (enumerator.MoveNext()) {
                    enumerator.Current.Timestamp = value;
                }
			}
		}
		

		public virtual uint LowestSequenceNumber
		{
			get
			{
                return this.lowestSequence_;
			}
		}
		#endregion
		
		protected void AddPacketToQueue(RTPPacket packet)
		{
            lock(this.sl)
			{
                // Only a packet arriving at an empty queue sets the frame timestamp. It also
                // seeds the lowest sequence, which later packets lower whenever a smaller number
                // arrives.
                if (sl.Count == 0) {
                    this.timestamp_ = packet.Timestamp;
                    this.lowestSequence_ = packet.SequenceNumber;
				}
				else if (lowestSequence_ > packet.SequenceNumber) {
					this.lowestSequence_ = packet.SequenceNumber;
				}
				
				// Handling packet, update byteCount; a packet that it replaces no longer counts.
                RTPPacket replaced;
                if (sl.TryGetValue(packet.SequenceNumber, out replaced))
                    this.pushedBytes -= replaced.DataSize;
                this.pushedBytes = packet.DataSize + this.pushedBytes;

                // Indexer assignment, so a repeated sequence number replaces the stored packet
                // instead of throwing.
                sl[packet.SequenceNumber] = packet;

				this.updateTime = DateTime.Now;
			}
		}

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DisposeManagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
