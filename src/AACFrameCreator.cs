/*
 * Turns a list of compressed audio frame buffers into an RTPFrame of RTP packets. Each packet's
 * payload holds a 16-bit bit count for the header section, then one 2-byte header per frame
 * carrying that frame's length, then the frame payloads back to back. The format is detected once,
 * from the first buffer longer than 4 bytes, and kept in streamType for later calls. DecodeHeader
 * runs before every use of a frame and leaves its results in the shared fields HeaderStripOffset
 * and EffectiveDataLength, which the packing loops read straight afterwards. Frames are grouped
 * greedily below MaxPacketSize, and each packet gets the next sequence number and a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarriTor.Network
{
    /// <summary>
    /// Datalayout for AAC Frames in RTP Streams
    /// </summary>
    public class AACFrameCreatorDataLayout
    {
        /// <summary>
        /// Bit width of the size field in each per-frame header, default 13. It is used only to
        /// compute the header-section bit count.
        /// </summary>
        private int sizeLength;
        private int indexLength;

        /// <summary>
        /// Defines or Defines the amount of size-bytes interleaved per access unit
        /// </summary>
        public int SizeLength
        {
            get { return this.sizeLength; }
            set { this.sizeLength = value; }
        }
        
        /// <summary>
        /// Bit width of the index field. Each frame length is shifted left by this many bits to
        /// build its header, and the value also adds to the header-section bit count.
        /// </summary>
        public int IndexLength
        {
            get { return this.indexLength; }
            set { this.indexLength = value; }
        }
    }

    /// <summary>
    /// Provides a RTP Packetizer that fits the AAC mediapackage into single udp packages
    /// </summary>
    public class AACFrameCreator
    {
        int maxPacketSize;
        UInt32 ssrc;
        UInt32 sequenceNumber;
        /// <summary>
        /// Ticks per second applied to MediaPackage.startTime when no incrementor is set.
        /// </summary>
        Double clockResolution;
        UInt32 timestampOffset;
        int payloadType;
        AACFrameCreatorDataLayout mimeDataLayout;
        /// <summary>
        /// When true, every packet carries exactly one frame.
        /// </summary>
        bool singleAUMode;
        int timeIncrementor;
        /// <summary>
        /// 0 means not yet detected, 1 means a signature-marked stream whose first buffer is
        /// skipped, and 2 means a framed stream whose 7- or 9-byte headers are stripped. The value
        /// is kept across calls.
        /// </summary>
        int streamType;
        /// <summary>
        /// Set by DecodeHeader for the last buffer decoded and valid only until its next call.
        /// </summary>
        int HeaderStripOffset;
        int EffectiveDataLength;
        /// <summary>
        /// Running timestamp advanced by timeIncrementor once per packet, across calls.
        /// </summary>
        uint currentTimestamp;

        public AACFrameCreator()
        {
            this.maxPacketSize = 1400;
            this.currentTimestamp = 0;
            this.timestampIncrementor = 0;
            this.singleAUMode = false;

            // The seed is the tick count, so two creators built in the same tick get the same
            // SSRC.
            Random rnd = new Random(Environment.TickCount);
            this.ssrc = (uint)rnd.Next();
            this.timestampOffset = 0;
            this.clockResolution = 44100;
            this.payloadType = 96;

            mimeDataLayout = new AACFrameCreatorDataLayout();
            mimeDataLayout.SizeLength = 13;
            mimeDataLayout.IndexLength = 3;
            this.streamType = 0;
        }

        public RTPFrame CreateAUFrame(MediaPackage mediaPackage)
        {
            List<MediaPackage> mediaPackageList = new List<MediaPackage>();
            mediaPackageList.Add(mediaPackage);

            return CreateAUFrame(mediaPackageList);
        }

        public RTPFrame CreateAUFrame(List<MediaPackage> bufferList)
        {
            int i;
            int j;
            int k;
            RTPPacket rtpPacket;
            byte[] rtpPacketData;
            int l;
            int m;
            int n;
            int endIndex;
            int totalLength = 0;
            this.HeaderStripOffset = 0;
            int frameIndex;
            int auHeader;
            int nextLength;
            // An empty list, or one holding only empty buffers, yields null rather than an empty
            // frame.
            foreach (MediaPackage package in bufferList)
            {
                totalLength += package.Buffer.Length;
            }
            if (totalLength == 0)
            {
                return null;
            }

            RTPFrame retFrame = new RTPFrame();
            i = 0;

            if (bufferList[0].Buffer.Length > 4)
            {
                // Detection runs only while streamType is 0. An unrecognized first buffer leaves
                // it at 0, so buffers are copied whole and detection is retried on the next call.
                if (streamType == 0)
                {
                    byte[] header = bufferList[0].Buffer;

                    if ((header[0] == 0x41) &&
                        (header[1] == 0x44) &&
                        (header[2] == 0x49) &&
                        (header[3] == 0x46))
                    {
                        // The buffer carrying the four-byte signature is not packetized, so
                        // packing starts at index 1.
                        i = 1;
                        streamType = 1;
                    }
                    else
                    {
                        if (((header[0] & 0x0F) == 0x0F) &&
                            (header[1] == 0xFF))
                        {
                            streamType = 2;
                        }
                        else
                        {
                            if((header[0] == 0xFF) &&
                                ((header[1] & 0xF0) == 0xF0))
                            {
                                streamType = 2;
                            }
                            else
                            {
                                Debug.WriteLine("STREAMTYPE NOT FOUND!!!!!!!!!!");
                            }
                        }
                    }
                }
            }

            
            while (true)
            {
                j = 0;
                k = 0;
                endIndex = 0;
                // endIndex is exclusive for this packet: one past i in single-AU mode, otherwise
                // the end of the list.
                if (this.SingleAUMode)
                {
                    endIndex = i + 1;
                }
                else
                {
                    endIndex = bufferList.Count;
                }
                m = i;
                if (i >= endIndex)
                {
                    break;
                }
                // Greedy fill, where k is payload bytes so far and j the frame count. With
                // MaxPacketSize 1400 and 600-byte frames the sums run 600, 1200, then 1800 reaches
                // the limit, giving j=2 and k=1200. A sum equal to the limit is also rejected.
                while (m < bufferList.Count)
                {
                    DecodeHeader(bufferList[m].Buffer);

                    nextLength = k + EffectiveDataLength;
                    if (nextLength >= this.MaxPacketSize)
                    {
                        break;
                    }
                    k = nextLength;
                    j++;
                    m++;
                    if (m >= endIndex)
                    {
                        break;
                    }
                }
                // If even the first remaining frame does not fit, no packet is made and the rest
                // of the list is left unpacketized.
                if (j == 0)
                {
                    break;
                }
                // Two bytes for the header-section length, two per frame, plus the payloads. With
                // j=2 and k=1200 that is 1206 bytes.
                rtpPacketData = new byte[(j * 2) + k + 2];
                // Header-section length in bits, big-endian. With the default 13+3 bits and j=2
                // this is 32, written as 0x00 0x20.
                n = (this.MimeDataLayout.SizeLength + this.MimeDataLayout.IndexLength) * j;
                rtpPacketData[0] = (byte)(n >> 8);
                rtpPacketData[1] = ((byte)n);
                l = 2;
                frameIndex = i;
                if (i < i + j) {
                    do {
                        DecodeHeader(bufferList[frameIndex].Buffer);

                        // The payload length goes in the upper bits with zero index bits. 200
                        // bytes with IndexLength 3 gives 1600, written as 0x06 0x40. Lengths above
                        // 8191 lose high bits in the byte casts.
                        auHeader = EffectiveDataLength << this.MimeDataLayout.IndexLength;
                        rtpPacketData[l] = (byte)(auHeader >> 8);
                        l++;
                        rtpPacketData[l] = (byte)auHeader;
                        l++;
                        frameIndex++;
                    } while (frameIndex < (i + j));
                }

                frameIndex = i;
                if (i < i + j)
                {
                    do
                    {
                        // DecodeHeader is rerun because its shared results were overwritten by the
                        // previous call. The copy starts past the stripped header bytes.
                        DecodeHeader(bufferList[frameIndex].Buffer);

                        Array.Copy(bufferList[frameIndex].Buffer, HeaderStripOffset, rtpPacketData, l, EffectiveDataLength);
                        l = EffectiveDataLength + l;
                        frameIndex++;
                    } while (frameIndex < (i + j));
                }
                rtpPacket = new RTPPacket();
                rtpPacket.DataPointer = rtpPacketData;
                rtpPacket.SSRC = this.ssrc;

                // The packet takes the current number and the counter moves on. UInt32 wraps at
                // its maximum.
                rtpPacket.SequenceNumber = this.sequenceNumber;
                this.sequenceNumber++;
                rtpPacket.PayloadType = this.payloadType;
                rtpPacket.Marker = true;
                
                // The counter advances before use, so with an incrementor of 1024 the first packet
                // ever gets 1024 and the next gets 2048.
                currentTimestamp = (uint)this.timestampIncrementor + currentTimestamp;

                // The default timestamp is the first frame's start time times ClockResolution plus
                // TimestampOffset. At 44100, a start time of 2 gives 88200. A nonzero incrementor
                // replaces it.
                rtpPacket.Timestamp = (uint)(bufferList[i].startTime * this.clockResolution) + this.timestampOffset;
                if (this.timestampIncrementor != 0)
                {
                    rtpPacket.Timestamp = currentTimestamp;
                }
                retFrame.AddPacket(rtpPacket);
                // The next packet starts after the frames just packed.
                i += j;
            }
             return retFrame;
        }
        
        /// <summary>
        /// Maximum Packet Size for RTP -> Not MTU!
        /// </summary>
        public int MaxPacketSize
        {
            get { return this.maxPacketSize; }
            set { this.maxPacketSize = value; }
        }

        /// <summary>
        /// Datasource Identifier
        /// </summary>
        public UInt32 SSRC
        {
            get { return this.ssrc; }
            set { this.ssrc = value; }
        }

        /// <summary>
        /// Sequencenumber
        /// </summary>
        public UInt32 SequenceNumber
        {
            get { return this.sequenceNumber; }
            set { this.sequenceNumber = value; }
        }

        /// <summary>
        /// Clockresolution for timestamp calc
        /// </summary>
        public Double ClockResolution
        {
            get { return this.clockResolution; }
            set { this.clockResolution = value; }
        }

        /// <summary>
        /// Timestampoffset for timestamp calc
        /// </summary>
        public UInt32 TimestampOffset
        {
            get { return this.timestampOffset; }
            set { this.timestampOffset = value; }
        }

        /// <summary>
        /// Payloadtype of encoded data
        /// </summary>
        public int PayloadType
        {
            get { return this.payloadType; }
            set { this.payloadType = value; }
        }

        /// <summary>
        /// Mime Datalayout
        /// </summary>
        public AACFrameCreatorDataLayout MimeDataLayout
        {
            get { return this.mimeDataLayout; }
            set { this.mimeDataLayout = value; }
        }

        /// <summary>
        /// SingleAccessUnitMode ON?
        /// </summary>
        public bool SingleAUMode
        {
            get { return this.singleAUMode; }
            set { this.singleAUMode = value; }
        }

        /// <summary>
        /// Timestamp Incrementor (MediaTime!)
        /// </summary>
        public int timestampIncrementor
        {
            // Zero keeps start-time timestamps. Any other value makes every packet use the running
            // counter.
            get {return this.timeIncrementor;}
            set { this.timeIncrementor = value; }
        }

        /// <summary>
        /// Sets HeaderStripOffset and EffectiveDataLength for one buffer, and callers must read
        /// both before calling again.
        /// </summary>
        private void DecodeHeader(byte[] Buffer)
        {
            if (streamType == 2)
            {
                // A buffer too short for the 7-byte header contributes zero payload bytes, yet
                // still counts as a frame with its own header.
                if (Buffer.Length < 7)
                {
                    Debug.WriteLine("buffer.len < adts header len");
                    this.HeaderStripOffset = Buffer.Length;
                    this.EffectiveDataLength = 0;
                    return;
                }

                this.HeaderStripOffset = 7;

                ushort frame_length;
                ushort aac_frame_length;
                // A set low bit in byte 1 means no 2-byte checksum follows the header.
                bool protection_absent = (Buffer[1] & 0x01) == 0x01;
                // The 13-bit total frame length comes from the low 2 bits of byte 3, all of byte 4
                // and the top 3 bits of byte 5. Bytes 0x00, 0x20, 0x60 give 256 + 3 = 259, leaving
                // 252 payload bytes after the 7-byte header.
                aac_frame_length = (ushort)(((Buffer[3] << 11) & 0x00001800) | (Buffer[4] << 3) | ((Buffer[5] & 0x000000E0) >> 5));
                frame_length = aac_frame_length;

                if(frame_length > 7)
                {
                    frame_length -= 7;
                }
                else
                {
                    frame_length = 0;
                }

                // A mismatch is only logged. The header's length is still used and is clamped
                // below.
                if(aac_frame_length != Buffer.Length)
                {
                    Debug.WriteLine("buffer.len != frame_len");
                }

                // With a checksum present, 9 bytes are stripped and the payload shrinks by 2 more.
                if (!protection_absent)
                {
                    this.HeaderStripOffset += 2;

                    if (frame_length > 2)
                    {
                        frame_length -= 2;
                    }
                    else
                    {
                        frame_length = 0;
                    }
                }

                if (this.HeaderStripOffset > Buffer.Length)
                {
                    this.HeaderStripOffset = Buffer.Length;
                }

                // Clamping keeps the Array.Copy in CreateAUFrame inside the buffer. A buffer
                // longer than its header states leaves its trailing bytes uncopied.
                int availableLength = Buffer.Length - this.HeaderStripOffset;
                if (frame_length > availableLength)
                {
                    frame_length = (ushort)availableLength;
                }
                this.EffectiveDataLength = frame_length;
            }
            else
            {
                // Undetected and signature-marked streams are copied whole.
                this.HeaderStripOffset = 0;
                this.EffectiveDataLength = Buffer.Length;
            }

        }

    }
}
