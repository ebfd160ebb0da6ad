using System;

namespace GarriTor.Network
{
    /////** RTP packet interface */
    public interface IRTPPacket
    {
        System.Int32 Version
        {
            get;
            set;
        }

        
        /** Marker bit */
        System.Boolean Marker
        {
            get;
            set;
        }

        
        /** Payload type */
        System.Int32 PayloadType
        {
            get;
            set;
        }


        /** Sequence number */
        System.UInt32 SequenceNumber
        {
            get;
            set;
        }
        
        
        /** Timestamp */
        System.UInt32 Timestamp
        {
            get;
            set;
        }
        
        
        /** Synchronization source identifier */
        System.UInt32 SSRC
        {
            get;
            set;
        }

        
        /** Size of data in RTP packet */
        System.UInt32 DataSize
        {
            get;
        }
        
        /** RTP packet data */
        System.Byte []DataPointer
        {
            get;
            set;
        }

        /**Returns size of header*/
        System.UInt32 HeaderSize
        {
            get;
        }

        System.Boolean IsValidPacket
        {
            get;
            set;
        }

        System.Int32 StartBitOffset
        {
            get;
            set;
        }

        System.Int32 EndBitOffset
        {
            get;
            set;
        }

        void ToByteArray(byte[] buffer, ref uint offset);
    }

    /////** Interface for RTPFrame */
    public interface IRTPFrame
    {
        /** Adds a packet to the frame */
        void AddPacket(IRTPPacket p);

        /** Retrieves the completely assembled frame */
        byte[] GetAssembledFrame();

        /** Gets the next packet in the frame */
        IRTPPacket GetNextPacket();

        /** Gets the next packet in the frame, but doesn't remove it from the packet list */
        IRTPPacket Peek();
        void SetCustomHeader(byte[] buffer);
        byte[] GetCustomHeader();

        System.Boolean HasSequenceGaps
        {
            get;
        }
        
        System.UInt32 PacketCount
        {
            get;
        }
        
        System.UInt32 TotalPayloadSize
        {
            get;
        }
        
        System.Int32 Age
        {
            get;
        }

        System.Int32 UpdateAge
        {
            get;
        }

        System.Boolean FrameComplete
        {
            get;
            set;
        }

        System.UInt32 Timestamp
        {
            get;
        }
        
        System.UInt32 LowestSequenceNumber
        {
            get;
        }
    }
    
}
