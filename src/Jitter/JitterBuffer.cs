/*
 * Reorders incoming RTP packets into frames and releases them oldest first. Packets are grouped by
 * RTP timestamp into frames of type T held in a SortedDictionary, so the first entry is always the
 * lowest timestamp, and Add and GetNextFrame serialize on listLock. GetNextFrame hands out that
 * oldest frame when GetFrameState reports it ready or expired, or when more than LookAhead frames
 * are queued. Defaults are a look-ahead of ten frames, marker-terminated frames and a threshold of
 * 500 on frame age.
 */
using System;
using System.Collections.Generic;

using System.Threading;

namespace GarriTor.Network.Jitter
{
    public class JitterBuffer<T> : IDisposable, IJitterBuffer where T : RTPFrame
    {
        UInt32 m_JitterThreshold = 0;
        JitterThresholdMethod m_JitterThresholdMethod = new JitterThresholdMethod();

        int m_LookAhead = 0;
        bool m_MarkerTerminatesFrame = false;

        SortedDictionary<uint, RTPFrame> jBuf;
        SortMethod m_Sortby = SortMethod.Timestamp;

        /// <summary>
        /// Used only as a monitor target by lock statements; its own wait methods are not called.
        /// </summary>
        Mutex listLock;
        public virtual uint FrameCount
        {
            get
            {
                lock (listLock)
                {
                    return (UInt32)jBuf.Count;
                }
            }
        }
        public virtual UInt32 JitterThreshold
        {
            get { return m_JitterThreshold; }
            set { m_JitterThreshold = value; }
        }
        public virtual JitterThresholdMethod JitterThresholdMethod
        {
            get { return m_JitterThresholdMethod; }
            set { m_JitterThresholdMethod = value; }
        }
        public virtual int LookAhead
        {
            get { return m_LookAhead; }
            set { m_LookAhead = value; }
        }
        public virtual bool MarkerTerminatesFrame
        {
            get { return m_MarkerTerminatesFrame; }
            set { m_MarkerTerminatesFrame = value; }
        }
        SortMethod Sortby
        {
            get { return m_Sortby; }
            set { m_Sortby = value; }
        }
        public JitterBuffer()
        {

            m_Sortby = SortMethod.Timestamp;
            jBuf = new SortedDictionary<uint, RTPFrame>();
            LookAhead = 10;
            MarkerTerminatesFrame = true;
            JitterThreshold = 500;
            JitterThresholdMethod = JitterThresholdMethod.FrameAge;
            listLock = new Mutex();
            
        }
        void ClearAll()
        {
            lock (listLock)
            {
                jBuf.Clear();
            }
        }
        void DestroyMe()
        {
            this.Dispose();
        }
        public virtual void Add(RTPPacket packet)
        {
            lock (listLock)
            {
                RTPFrame frame;
                uint ts = packet.Timestamp;
                
                if (jBuf.ContainsKey(ts))
                    frame = jBuf[ts];
                else
                    frame = null;

                if (frame != null)
                {
                    frame.AddPacket(packet);
                }
                else
                {

                    // A new timestamp starts a new T frame, stored under the frame's own
                    // Timestamp; if that differs from the packet's, later packets with this
                    // timestamp will not find it.
                    frame = Activator.CreateInstance<T>();
                    frame.AddPacket(packet);
                    jBuf[frame.Timestamp] = frame;
                }
            } 

        }
        /// <summary>
        /// Removes and returns the oldest frame once it is ready or expired, or while more than
        /// LookAhead frames wait behind it even if it is still pending; otherwise returns null.
        /// </summary>
        public virtual RTPFrame GetNextFrame()
        {
            lock (listLock)
            {
                using (SortedDictionary<uint, RTPFrame>.Enumerator oldest = jBuf.GetEnumerator())
                {
                    if (!oldest.MoveNext())
                        return null;

                    RTPFrame frame = oldest.Current.Value;
                    // Example: with LookAhead 10, a pending oldest frame stays while ten frames
                    // are queued but is released once an eleventh arrives.
                    if (GetFrameState(frame) == FrameState.Pending && jBuf.Count <= LookAhead)
                        return null;

                    jBuf.Remove(oldest.Current.Key);
                    return frame;
                }
            }
        }

        /// <summary>
        /// Like AddFrame, this takes no lock itself, so callers must hold listLock.
        /// </summary>
        private RTPFrame FindEntry(RTPPacket packet)
        {
            uint ts = packet.Timestamp;
            if (jBuf.ContainsKey(ts))
                return jBuf[ts];
            else
                return null;
        }
        void AddFrame(RTPFrame frame)
        {
            jBuf[frame.Timestamp] = frame;
        }
        /// <summary>
        /// Age is frame.Age, or UpdateAge under FrameUpdateAge. A marker-complete frame is Ready at
        /// once; otherwise reaching the threshold makes it Ready when markers don't end frames, or
        /// Expired when they do, and anything younger is Pending.
        /// </summary>
        FrameState GetFrameState(RTPFrame frame)
        {
            int age = frame.Age;
            if (JitterThresholdMethod == GarriTor.Network.Jitter.JitterThresholdMethod.FrameUpdateAge)
                age = frame.UpdateAge;

            


            if (MarkerTerminatesFrame && frame.FrameComplete)
                return FrameState.Ready;

            if (age >= JitterThreshold)
            {
                if (!MarkerTerminatesFrame)
                    return FrameState.Ready;
                else
                {
                    return FrameState.Expired;
                }
                
            }
           
            
            return FrameState.Pending;
        }

        #region Dispose Pattern Members
        /// <summary>
        /// With disposing true the frames are cleared and the mutex released; with false the call
        /// goes through DestroyMe to Dispose(), which runs the true branch.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            if (disposing)
            {
                ClearAll();
                listLock.Dispose();
            }
            else
            {
                DestroyMe();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
