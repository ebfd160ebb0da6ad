/*
 * Gathers the RTP packets of one H.264 frame and rebuilds them into a contiguous byte stream of
 * NAL units. AddPacket expands aggregation packets (NAL type 24) into one packet whose units are
 * separated by the custom header, and queues every other packet unchanged. GetAssembledFrame then
 * drains the queue in order, writing the custom header once at the front and rejoining FU-A
 * fragments (NAL type 28) by restoring each unit's NAL header byte. The constructor sets that
 * header to the bytes 0, 0, 1, and assembly sizes its buffer for three extra bytes per packet.
 */
using System;

namespace GarriTor.Network
{
    public class H264Frame : RTPFrame
    {

        public H264Frame()
            : base()
        {
            // If setting the header throws, the finally block disposes the base before the
            // exception propagates.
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
            uint readOffset;
            uint dest;
            RTPPacket aggregatedPacket = null;
            UInt16 nalUnitSize;
            byte[] newPayloadData = null;
            byte[] customHeader;
            UInt32 nalUnitIndex;
            byte[] payloadData;
            IDisposable disposable;
            bool packetprocessedbefore = false;

            byte type = (byte)(p.DataPointer[0] & 0x1F);

            // Only the first packet of a frame is affected: when it already carries the marker and
            // duplicate markers are expected, its timestamp is lowered by one before it is queued.
            if (PacketCount == 0 && p.Marker && HasDuplicateMarkers)
                p.Timestamp = p.Timestamp - 1;

            // Each unit is a two-byte big-endian size followed by its bytes, and units after the
            // first are preceded by the custom header, growing the buffer as needed. Example: the
            // type byte, then 00 02 a b, then 00 02 c d (DataSize 9) yields a b 00 00 01 c d, with
            // length 7.
            if (type == 24)//this is a aggregated packet
            {
                readOffset = 1;
                payloadData = p.DataPointer;
                int length = GetCustomHeader().Length;
                newPayloadData = new byte[p.DataSize + length];
                nalUnitIndex = 0;
                dest = 0;
                // Payloads of four bytes or fewer return at once, leaving nothing queued for this
                // packet.
                if (4 >= p.DataSize)
                    return;

                do
                {
                    // A unit whose size runs past the payload ends the call, discarding units
                    // already copied.
                    nalUnitSize = (ushort)(payloadData[readOffset] << 8);
                    readOffset++;
                    nalUnitSize |= payloadData[readOffset];
                    readOffset++;
                    //the nal unit must lie within the received payload
                    if (readOffset + nalUnitSize > p.DataSize || readOffset + nalUnitSize > payloadData.Length)
                        return;
                    //copy custom header
                    if (nalUnitIndex > 0 && GetCustomHeader() != null)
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
                    Array.Copy(payloadData, readOffset, newPayloadData, dest, nalUnitSize);
                    readOffset = nalUnitSize + readOffset;
                    dest = nalUnitSize + dest;
                    nalUnitIndex++;
                } while ((readOffset + 3) < p.DataSize);

                //now create a packet of the data
                if (dest == 0)
                    return;

                Array.Resize<byte>(ref newPayloadData, (int)dest);
                aggregatedPacket = new RTPPacket();
                aggregatedPacket.DataPointer = newPayloadData;
                aggregatedPacket.Timestamp = p.Timestamp;
                aggregatedPacket.SequenceNumber = p.SequenceNumber;
                aggregatedPacket.SSRC = p.SSRC;
                aggregatedPacket.PayloadType = p.PayloadType;
                aggregatedPacket.Marker = p.Marker;
                AddPacketToQueue(aggregatedPacket);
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
                // The original aggregation packet is disposed because its units now live in the
                // new packet.
                disposable = p as IDisposable;
                if (null != disposable)
                    disposable.Dispose();
            }
                
        }
        /// <summary>
        /// Writes the frame into Buffer from offset and returns the end position, or offset itself
        /// when no packet ended the frame; each packet taken is disposed either way. A non-FU-A
        /// packet is copied whole and stops the loop, as does an FU-A fragment with its end bit,
        /// leaving any later packets queued.
        /// </summary>
        public virtual UInt32 GetAssembledFrame(ref byte[] Buffer, UInt32 offset)
        {
            RTPPacket p;
            UInt32 startOffset;
            UInt32 writeOffset = offset;

            bool completeFlagReached = false;

            byte[] customHeader;
            if (GetCustomHeader() != null)
            {
                customHeader = GetCustomHeader();
                Array.Copy(customHeader, 0, Buffer, offset, customHeader.Length);
                writeOffset = (uint)customHeader.Length + offset;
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


                            // The NAL header is rebuilt from the indicator's top three bits and
                            // the FU header's type bits and written over the FU header, so copying
                            // from byte 1 drops only the indicator. Example: indicator 0x7C and FU
                            // header 0x85 give 0x60 + 5 = 0x65.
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
                            // A fragment seen without a start fragment earlier in this call is
                            // treated like a start, so its header is rebuilt too.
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
                    Array.Copy(p.DataPointer, startOffset, Buffer, writeOffset, p.DataSize - startOffset);
                    writeOffset = p.DataSize - startOffset + writeOffset;
                    disposable = p as IDisposable;
                    if (null != disposable)
                        disposable.Dispose();

                    // Has been disposed. // copyed data is no longer avalilable in this packet.
                } while (PacketCount > 0);
                if (completeFlagReached)
                    return writeOffset;
            }
            return offset;
        }
        public override byte[] GetAssembledFrame()
        {
            UInt32 size;
            byte[] buffer = null;


            // Reserves three bytes per packet for the custom header, e.g. 4 packets totalling 3000
            // payload bytes give a 3012-byte buffer.
            int calcadd = (int)PacketCount * 3;

            buffer = new byte[TotalPayloadSize + calcadd];

            size = GetAssembledFrame(ref buffer, 0);

            // A result of 0 means no complete frame was found and is reported as null; otherwise
            // the buffer is trimmed to the written length.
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
