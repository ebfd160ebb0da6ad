using System;

namespace GarriTor.Network
{
    public class H264FrameCreator
    {
        private int mtu;
        private uint ssrc_;
        private uint clock_;
        private uint timestamp_;
        private uint seqnum_;
        private uint framerate_;
        private uint payloadType_;
        private UInt32 currentSequence;

        public H264FrameCreator(int mtuSize, UInt32 SSRC, UInt32 clockResolution, uint framerate, uint payloadType)
        {
          
            mtu = mtuSize;
            ssrc_ = SSRC;
            clock_ = clockResolution;
            framerate_ = framerate;
            payloadType_ = payloadType;
            Random rand = new Random(DateTime.Now.Millisecond);
            timestamp_ = (uint)rand.Next();
            seqnum_ = (uint)rand.Next();
        }

        public RTPFrame CreatePacketizationMode1Frames(byte[] buffer)
        {
            
            int bufferIndex = 0;
            // Handle leading null bytes
            if (buffer[0] == 0)
            {
                do
                {
                    bufferIndex++;
                } while (buffer[bufferIndex] == 0);

                if (buffer[bufferIndex] == 1)
                {
                    bufferIndex++;
                } else if (bufferIndex > 1)
                {
                    return null;
                }
            }
            // build RTP packet
            RTPPacket p;
            byte[] buf;
            UInt32 nalsize;
            RTPFrame frame;


            Byte nal = buffer[bufferIndex];
            int bufferlengthremain;
            int mtusize;
            bool startFlag;

            UInt32 nallength = (UInt32)(buffer.Length - bufferIndex);
            //create frame


            frame = new RTPFrame();
            //the entire nal unit will fit in a single rtp packet
            if (nallength <= mtu)
            {
                p = new RTPPacket();
                p.SSRC = ssrc_;
                p.Timestamp = timestamp_;
                p.SequenceNumber = seqnum_;
                
                p.PayloadType = (int)payloadType_;
                p.Marker = true;
                seqnum_ = seqnum_ + 1;
                timestamp_ = (uint)((double)clock_ / framerate_) + timestamp_;
                p.DataPointer = new Byte[nallength];
                Array.Copy(buffer, bufferIndex, p.DataPointer, 0, nallength);

                frame.AddPacket(p);

                return frame;
            }
            //nal is too large


            bufferIndex++; //advance past the first byte of the nal because that byte will be in the fu preamble
            startFlag = true; //this is the beginning nal

            buf = new Byte[2];
            buf[0] = (Byte)((nal & 0xe0) + 28); // create first preamble need all bits from the original nal packet

            while (bufferIndex < buffer.Length)
            {
                p = new RTPPacket();
                bufferlengthremain = buffer.Length - bufferIndex;
                mtusize = mtu - 2; //leave room for the two fu preamble bytes
                if (bufferlengthremain <= mtusize)
                {
                    nalsize = (uint)bufferlengthremain;
                    buf[1] = (Byte)((nal & 31) + 64);//create end preamble
                    p.Marker = true;
                }
                else
                {

                    nalsize = (uint)mtusize;

                    if (startFlag)
                    {
                        startFlag = false;
                        buf[1] = (Byte)((nal & 31) + 128);//create second preamble for NAL_FU_A
                    }
                    else
                    {
                        buf[1] = (Byte)(nal & 31);//create second preamble for NAL_FU_A middle packet
                    }
                    p.Marker = false;
                }
                p.SSRC = ssrc_;
                p.Timestamp = timestamp_;
                p.SequenceNumber = seqnum_;
                p.PayloadType = (int)payloadType_;
                seqnum_ = seqnum_ + 1;
                p.DataPointer = new byte[nalsize + 2];
                p.DataPointer[0] = buf[0];
                p.DataPointer[1] = buf[1];

                Array.Copy(buffer, bufferIndex, p.DataPointer, 2, nalsize);
                frame.AddPacket(p);
                //advance the buffer nalsize
                bufferIndex = (int)nalsize + bufferIndex;

            }
            timestamp_ = (uint)((double)clock_ / framerate_) + timestamp_;
            return frame;
        }  
    }
}
