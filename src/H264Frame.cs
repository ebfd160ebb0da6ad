using System;

namespace GarriTor.Network
{
    public class H264Frame : RTPFrame
    {

        public H264Frame()
            : base()
        {
            bool constructed = false;
            try
            {
                byte[] data = { 0, 0, 1 };
                SetCustomHeader(data);
                HasDuplicateMarkers = true;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    base.Dispose(true);
            }
        }


        public override void AddPacket(RTPPacket p)
        {
            uint seqIndex;
            uint dest;
            RTPPacket p2 = null;
            UInt16 nalUnitSize;
            byte[] newPayloadData = null;
            byte[] customHeader;
            UInt32 packetIndex;
            byte[] payloadData;
            IDisposable disposabl;
            bool packetprocessedbefore = false;

            byte type = (byte)(p.DataPointer[0] & 0x1F);

            if (PacketCount == 0 && p.Marker && HasDuplicateMarkers)
                p.Timestamp = p.Timestamp - 1;

            if (type == 24)//this is a aggregated packet
            {
                seqIndex = 1;
                payloadData = p.DataPointer;
                int length = GetCustomHeader().Length;
                newPayloadData = new byte[p.DataSize + length];
                packetIndex = 0;
                dest = 0;
                if (4 >= p.DataSize)
                    return;

                do
                {
                    nalUnitSize = (ushort)(payloadData[seqIndex] << 8);
                    seqIndex++;
                    nalUnitSize |= payloadData[seqIndex];
                    seqIndex++;
                    //the nal unit must lie within the received payload
                    if (seqIndex + nalUnitSize > p.DataSize || seqIndex + nalUnitSize > payloadData.Length)
                        return;
                    //copy custom header
                    if (packetIndex > 0 && GetCustomHeader() != null)
                    {
                        customHeader = GetCustomHeader();
                        long required = (long)dest + customHeader.Length + nalUnitSize;
                        if (required > newPayloadData.Length)
                            Array.Resize<byte>(ref newPayloadData, (int)required);
                        Array.Copy(customHeader, 0, newPayloadData, dest, customHeader.Length);
                        dest = (uint)customHeader.Length + dest;
                    }
                    //copy the rest
                    if ((long)dest + nalUnitSize > newPayloadData.Length)
                        Array.Resize<byte>(ref newPayloadData, (int)(dest + nalUnitSize));
                    Array.Copy(payloadData, seqIndex, newPayloadData, dest, nalUnitSize);
                    seqIndex = nalUnitSize + seqIndex;
                    dest = nalUnitSize + dest;
                    packetIndex++;
                } while ((seqIndex + 3) < p.DataSize);

                //now create a packet of the data
                if (dest == 0)
                    return;

                Array.Resize<byte>(ref newPayloadData, (int)dest);
                p2 = new RTPPacket();
                p2.DataPointer = newPayloadData;
                p2.Timestamp = p.Timestamp;
                p2.SequenceNumber = p.SequenceNumber;
                p2.SSRC = p.SSRC;
                p2.PayloadType = p.PayloadType;
                p2.Marker = p.Marker;
                AddPacketToQueue(p2);
                packetprocessedbefore = true;
            }

            if (p.Marker)
            {
                FrameComplete = true;
            }
            if (!packetprocessedbefore)
                AddPacketToQueue(p);
            else
            {
                disposabl = p as IDisposable;
                if (null != disposabl)
                    disposabl.Dispose();
            }
                
        }
        public virtual UInt32 GetAssembledFrame(ref byte[] Buffer, UInt32 offset)
        {
            RTPPacket p;
            UInt32 startOffset;
            UInt32 nalType = offset;

            bool completeFlagReached = false;

            byte[] customHeader;
            if (GetCustomHeader() != null)
            {
                customHeader = GetCustomHeader();
                Array.Copy(customHeader, 0, Buffer, offset, customHeader.Length);
                nalType = (uint)customHeader.Length + offset;
            }

            IDisposable disposable;

            bool fuindicatorpreparsed = false;
            if (PacketCount > 0)
            {
                do
                {
                    if (completeFlagReached)
                        break;
                    startOffset = 0;
                    p = GetNextPacket();

                    //if the nal type is not 28 then its not a NAL_FU_A message
                    if ((p.DataPointer[0] & 31) != 28)
                    {
                        completeFlagReached = true;


                    }
                    else
                    {
                        bool startFlag = (p.DataPointer[1] & 0x80) == 0x80;
                        bool completeFlag = (p.DataPointer[1] & 0x40) == 0x40;

                        if (startFlag)
                        {
                            fuindicatorpreparsed = true;


                            byte indicator = p.DataPointer[0];

                            uint nal_type = (uint)(indicator & 0xe0);
                            byte nal =
                              (byte)((p.DataPointer[1] & 0x1f) +
                              nal_type);
                            p.DataPointer[1] = nal;
                            startOffset = 1;

                        }
                        else if (fuindicatorpreparsed)
                        {
                            startOffset = 2;
                        }
                        else
                        {
                            byte indicator = p.DataPointer[0];

                            uint nal_type = (uint)(indicator & 0xe0);
                            byte nal =
                              (byte)((p.DataPointer[1] & 0x1f) +
                              nal_type);
                            p.DataPointer[1] = nal;
                            startOffset = 1;
                        }


                        if (completeFlag)
                        {
                            completeFlagReached = true;

                        }
                    }
                    Array.Copy(p.DataPointer, startOffset, Buffer, nalType, p.DataSize - startOffset);
                    nalType = p.DataSize - startOffset + nalType;
                    disposable = p as IDisposable;
                    if (null != disposable)
                        disposable.Dispose();

                    // Has been disposed. // copyed data is no longer avalilable in this packet.
                } while (PacketCount > 0);
                if (completeFlagReached)
                    return nalType;
            }
            return offset;
        }
        public override byte[] GetAssembledFrame()
        {
            UInt32 size;
            byte[] buffer = null;


            int calcadd = (int)PacketCount * 3;

            buffer = new byte[TotalPayloadSize + calcadd];

            size = GetAssembledFrame(ref buffer, 0);

            if (size != 0)
            {

                if (buffer.Length != size)
                    Array.Resize<byte>(ref buffer, (int)size);
                return buffer;
            }
            return null;
        }

        bool m_HasDuplicateMarkers = false;
        public virtual bool HasDuplicateMarkers
        {
            get { return m_HasDuplicateMarkers; }
            set { m_HasDuplicateMarkers = value; }
        }
    }


}
