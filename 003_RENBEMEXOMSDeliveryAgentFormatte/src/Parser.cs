/*
 * Packs outgoing messages into framed, optionally compressed byte blocks and splits incoming byte
 * streams back into messages, with the packing mode fixed at construction. On the sending side,
 * FragmentStart appends each message to memoryStream, and FragmentEnd copies out the block,
 * passing it through Fragment in MULTIPACKING mode. On the receiving side, DeFragment appends
 * bytes after LastWrittenIndex and cuts each complete length-framed packet out of memoryStream.
 * Each packet goes through DefragmentInnerData, which produces pooled items or
 * ClientRequestParseError entries, and then the unprocessed tail is shifted to the front.
 * RecoveryParser and NoHeaderParser change only the header size and how packet lengths are read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Threading;
using RENBEMEX.OMS.DeliveryAgent.Common;
namespace RENBEMEX.OMS.DeliveryAgent.Formatter
{
    /// <summary>
    /// Helps In Merging and Breaking Of Parts From NegotiationItems In to Chunks
    /// </summary>
    public class Parser
    {
        private const Byte _PacketStart = 0x30;
        /// <summary>
        /// Serves both as the default size of a frame's length header and as the offset at which
        /// Fragment places data behind its length prefix.
        /// </summary>
        protected const Int32 _MinimumPacketSize = 5;
        /// <summary>
        /// 2 bytes of length
        /// </summary>
        private const Int32 _CONCATPacketHeaderSize = 2;
        /// <summary>
        /// Ongoing Data
        /// </summary>
        protected MemoryStream memoryStream;
        /// <summary>
        /// Packet Header Size
        /// </summary>
        protected Int32 _PacketHeaderSize = _MinimumPacketSize;
        /// <summary>
        /// Compressor Interface
        /// </summary>
        public AbstractCompressor Compressor;

        /// <summary>
        /// Index of the last valid received byte in memoryStream, with -1 meaning empty.
        /// LastWrittenIndex + 1 is therefore both the buffered byte count and the next append
        /// position.
        /// </summary>
        protected Int32 LastWrittenIndex;
        /// <summary>
        /// Maximum Compressed Buffer length
        /// </summary>
        public Int32 compBufferLen;
        /// <summary>
        /// Compressed Buffer
        /// </summary>
        protected byte[] CompBuffer;
        /// <summary>
        /// Decompressed Buffer
        /// </summary>
        protected byte[] DcompBuffer;

        protected byte[] NoHeaderBuffer;
        #region Properties

        public Int32 DcompBufferLen = 0;
       
        #endregion
        private bool m_isDisposed = false;
        private PackingType MessagePackingType = PackingType.MULTIPACKING;
        private long LastParseIndex = -1;
        /// <summary>
        /// Scratch array for DefragmentConcatData's two-byte length. It is allocated at the base
        /// header size of five before any subclass constructor changes _PacketHeaderSize.
        /// </summary>
        private byte[] header = null;
        LargeMemoryPool MemoryPool;
        public PackingType PackingType
        {
            get
            {
                return this.MessagePackingType;
            }
        }


        #region Constructor
        /// <summary>
        /// Constructor for Defaults
        /// </summary>
        /// <param name="compressor">Compressor</param> 
        /// <param name="maxCompBufferLen">Maximum Compressed Buffer length</param>
        /// <param name="maxDcompBufferLen">MaximumDeCompressed Buffer length</param>
        /// <param name="packingType">Packing Type</param>
        public Parser(LargeMemoryPool memoryPool,AbstractCompressor compressor, int maxCompBufferLen, int maxDcompBufferLen, PackingType packingType)
        {
            MemoryPool = memoryPool;
            // The capacity is only a starting size; the stream grows if more is written.
            this.memoryStream = new System.IO.MemoryStream(maxDcompBufferLen);
            this.Compressor = compressor;
            LastWrittenIndex = -1;

            //Compression Buffer
            this.compBufferLen = maxCompBufferLen;
            // ClearProcessedData also uses CompBuffer as scratch space, so it must be able to hold
            // the largest unprocessed tail.
            CompBuffer = new byte[compBufferLen];

            //Decompression Buffer
            DcompBufferLen = maxDcompBufferLen;
            DcompBuffer = new Byte[DcompBufferLen];

            // Sized for a five-byte prefix plus up to DcompBufferLen payload bytes, which is what
            // Fragment builds in NOHEADER mode.
            NoHeaderBuffer = new byte[DcompBufferLen + _MinimumPacketSize];

            this.MessagePackingType = packingType;
            this.header = new byte[this._PacketHeaderSize];
        }

        #endregion

        /// <summary>
        /// Is the Instance Disposed
        /// </summary>
        public bool isDisposed
        {
            get { return m_isDisposed; }
            set { m_isDisposed = value; }
        }

        /// <summary>
        /// Dispose the Parser
        /// </summary>
        public void Dispose()
        {
            // DeFragment, DeFragmentStart and DeFragmentEnd check this flag and return early.
            // FragmentStart, FragmentEnd and ClearBuffers use memoryStream without a check, so
            // they must not be called after Dispose.
            isDisposed = true;
            memoryStream.Close();
            memoryStream = null;
            Compressor = null;
            CompBuffer = null;
            DcompBuffer = null;
        }
        /// <summary>
        /// Length of currently built fragment.
        /// </summary>
        public Int32 FragmentBufferLen
        {
            // Position, not Length, marks how much has been built, because FragmentEnd and
            // ClearBuffers rewind Position to zero without truncating the stream.
            get { return (Int32)memoryStream.Position; }
        }

        /// <summary>
        /// Clear the memory stream
        /// </summary>
        public void ClearBuffers()
        {
            // Resets both the receive marker and the write position. Old bytes stay in the buffer
            // until later writes overwrite them.
            LastWrittenIndex = -1;
            memoryStream.Position = 0;
        }
        /// <summary>
        /// Start Packing
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        public void FragmentStart(byte[] src, int srcOffset, int srcLen)
        {
            int start = 0;
            switch (MessagePackingType)
            {
                case PackingType.MULTIPACKING:

                    // Each message is appended behind the prefix that Methods.PadlMemoryStream
                    // writes for srcLen, so one FragmentEnd block can carry several messages.
                    // Compression happens later, in Fragment, over the whole block.
                    Methods.PadlMemoryStream(srcLen, memoryStream);
                    memoryStream.Write(src, srcOffset, srcLen);

                    break;
                case PackingType.SINGLEPACKING:
                    int len;

                    // With NullCompressor, no copy is made: CompBuffer is pointed at the caller's
                    // src and start at srcOffset. Otherwise the compressed bytes land at
                    // CompBuffer[0], so start stays 0.
                    if (Compressor is NullCompressor)
                    {
                        len = srcLen;
                        CompBuffer = src;
                        start = srcOffset;
                    }
                    else
                    {
                        Compressor.Compress(src, srcOffset, srcLen, CompBuffer, 0, out len);
                    }
                    Methods.PadlMemoryStream(len, memoryStream);
                    memoryStream.Write(CompBuffer, start, len);
                    break;
                // CONCAT messages are appended raw, so any framing must already be in src.
                case PackingType.CONCAT:
                    memoryStream.Write(src, srcOffset, srcLen);
                    break;
            }
        }
        /// <summary>
        /// Returns the current Fragmented packet
        /// </summary>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
        public void FragmentEnd( byte[] dest, int destOffset, out int destLen)
        {
            destLen = 0;
            // Nothing has been appended since the last reset, so destLen stays 0.
            if (memoryStream.Position == 0)
                return;
            switch (MessagePackingType)
            {
                case PackingType.MULTIPACKING:
                    // The stream's raw buffer is passed with Position as the length, because bytes
                    // past Position may be left over from earlier blocks.
                    Fragment(memoryStream.GetBuffer(), 0, (Int32)(memoryStream.Position), dest, destOffset, out destLen);
                    memoryStream.Position = 0;
                    break;
                case PackingType.SINGLEPACKING:
                    // SINGLEPACKING bytes were already compressed and prefixed in FragmentStart,
                    // so they are copied out unchanged. Rewinding before the Read and again after
                    // it leaves the stream ready for the next message.
                    destLen = (Int32)memoryStream.Position;
                    memoryStream.Position = 0;
                    memoryStream.Read(dest, destOffset, destLen);
                    memoryStream.Position = 0;
                    break;
                case PackingType.CONCAT :
                    destLen = (Int32)memoryStream.Position;
                    memoryStream.Position = 0;
                    memoryStream.Read(dest, destOffset, destLen);
                    memoryStream.Position = 0;
                    break;
            }
        }


        /// <summary>
        /// Packs and copies the result into destination
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="dest">Destination Buffer</param>
        /// <param name="destOffset">Destination Buffer Offset</param>
        /// <param name="destLen">Destination Buffer Length</param>
        public void Fragment(byte[] src, int srcOffset, int srcLen, byte[] dest, int destOffset, out int destLen)
        {
            // CONCAT and SINGLEPACKING compress the block with no added prefix.
            if (MessagePackingType == PackingType.CONCAT||MessagePackingType == PackingType.SINGLEPACKING)
            {
                Compressor.Compress(src, srcOffset, srcLen, dest, destOffset, out destLen);
            }
            else if (MessagePackingType == PackingType.NOHEADER)
            {
                // Methods.PadLeft is given srcLen and the first _MinimumPacketSize bytes of
                // NoHeaderBuffer, and the payload follows at offset five. The length is therefore
                // compressed together with the data, and srcLen must not exceed DcompBufferLen.
                Methods.PadLeft(srcLen, NoHeaderBuffer, 0);
                Buffer.BlockCopy(src, srcOffset, NoHeaderBuffer, _MinimumPacketSize, srcLen);
                Compressor.Compress(NoHeaderBuffer, 0, srcLen + _MinimumPacketSize, dest, destOffset, out destLen);
            }
            else if (MessagePackingType == PackingType.ONLYHEADER)
            {  
                // ONLYHEADER copies the bytes without compressing them.
                Buffer.BlockCopy(src, srcOffset, dest, destOffset, srcLen);
                destLen = srcLen;
            }
            else
            {
                // MULTIPACKING takes this path. Compressed output goes five bytes past destOffset,
                // Methods.PadLeft writes the compressed length into that gap, and the reported
                // length includes the gap; for example, 100 compressed bytes give a destLen of
                // 105.
                Compressor.Compress(src, srcOffset, srcLen, dest, destOffset + _MinimumPacketSize, out destLen);
                Methods.PadLeft(destLen, dest, destOffset);
                destLen = destLen + _MinimumPacketSize;
            }
        }

        /// <summary>
        /// Appends at memoryStream's current position and returns that position plus one. Unlike
        /// DeFragment, it neither updates LastWrittenIndex, takes the lock, nor parses.
        /// </summary>
        public long DeFragmentStart(byte[] src, int srcOffset, int srcLen)
        {
            if (isDisposed)
                return 0;
            memoryStream.Write(src, srcOffset, srcLen);
            return (memoryStream.Position + 1);
        }

        /// <summary>
        /// Only appends the bytes; list is not touched.
        /// </summary>
        public void DeFragmentEnd(byte[] src, int srcOffset, int srcLen,ArrayList list)
        {
            if (isDisposed)
                return;
            memoryStream.Write(src, srcOffset, srcLen);
        }

        /// <summary>
        /// Make the byte stream to multiple RFQ Items
        /// </summary>
        /// <param name="src">Source Buffer</param> 
        /// <param name="srcOffset">Source Buffer Offset</param> 
        /// <param name="srcLen">Source Buffer Length</param>
        /// <param name="list">Output List</param>
        public void DeFragment(Byte[] src, Int32 srcOffset, Int32 srcLen,ArrayList list)
        {
            // The list is emptied even when the parser is disposed, so it only ever holds this
            // call's results.
            list.Clear();
            if (isDisposed)
                return;
            bool lockTaken = false;
            try
            {
                // Locking memoryStream serializes callers of this method, and the parse helpers it
                // calls run under the same lock.
                Monitor.Enter(memoryStream, ref lockTaken);
                // New bytes go directly after the unprocessed tail that ClearProcessedData left at
                // the front, not at the stream's current Position.
                memoryStream.Position = LastWrittenIndex + 1;
                memoryStream.Write(src, srcOffset, srcLen);
                LastWrittenIndex = (Int32)memoryStream.Position - 1;
                // Every mode except CONCAT ends up in DefragmentData; only CONCAT uses the
                // two-byte framing.
                if (MessagePackingType == PackingType.NOHEADER)
                {
                    DefragmentData(list);
                }
                else if (MessagePackingType == PackingType.CONCAT)
                {
                    DefragmentConcatData(list);
                }
                else
                    DefragmentData(list);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(memoryStream);
            }
        }

        protected virtual int GetLength()
        {

            // The base length comes from Methods.isLengthFixed applied to the bytes at the current
            // position. DefragmentData treats any result of zero or less as a bad byte.
            return Methods.isLengthFixed(memoryStream.GetBuffer(), (Int32)(memoryStream.Position));
        }

        /// <summary>
        /// Extracts data from underlying Memory Stream
        /// </summary>
        /// <param name="packetList">Output ArrayList</param>
        private void DefragmentData(ArrayList packetList)
        {
            Boolean breakFlag = false;
            int processIndex = 0;
            int iPacketSize = 0;
            int iStreamPos = 0;
            memoryStream.Position = 0;
            // The loop only runs while more than _MinimumPacketSize + 1 bytes lie past Position.
            // For example, with 21 bytes buffered (LastWrittenIndex 20), a five-byte header
            // announcing 10 bytes gives a packet ending at 15. Position 15 is not below 15, so the
            // loop stops and 15 bytes are cleared.
            while (memoryStream.Position < (LastWrittenIndex - _MinimumPacketSize) && breakFlag == false)
            {
                iPacketSize = GetLength();
                memoryStream.Position += _PacketHeaderSize;//Move Stream by number of bytes processed.
                if (iPacketSize <= 0) //Error in first byte
                {
                    // A bad length skips one byte and retries, so the parser resynchronizes byte
                    // by byte. Skipped bytes count toward processIndex and are discarded.
                    memoryStream.Position = memoryStream.Position - _PacketHeaderSize + 1;//Move it forward by 1 byte.
                    processIndex += 1;
                }
                else if ((memoryStream.Position + iPacketSize) <= (LastWrittenIndex + 1))//If Buffer has all the packet 
                {
                    // The packet is decompressed straight out of the stream's buffer, and
                    // iStreamPos is also passed along for error reports.
                    iStreamPos = (Int32)memoryStream.Position;
                    DefragmentInnerData(iStreamPos, memoryStream.GetBuffer(), iStreamPos, iPacketSize, packetList);
                    memoryStream.Position += iPacketSize;
                    processIndex += _PacketHeaderSize + iPacketSize;//Move Stream by number of bytes processed.
                }
                else
                {
                    // A partial packet stays in the stream for the next DeFragment call.
                    breakFlag = true;//Not enough buffer data to process.
                }
            }
            // Everything before processIndex is dropped, whether it was parsed or skipped.
            ClearProcessedData(processIndex);
        }

         
        private void DefragmentConcatData(ArrayList packetList)
        {
            Boolean breakFlag = false;
            int processIndex = 0;
            int iPacketSize = 0;
            int iStreamPos = 0;
            memoryStream.Position = 0;
            while (memoryStream.Position < (LastWrittenIndex - _MinimumPacketSize) && breakFlag == false)
            {
                // The two-byte length is read in the machine's byte order and counts itself, so a
                // value of 12 means 10 payload bytes. A value of 2 or less skips one byte, as
                // DefragmentData does.
                memoryStream.Read(header, 0, _CONCATPacketHeaderSize);
                iPacketSize = BitConverter.ToInt16(header, 0);
                iPacketSize -= _CONCATPacketHeaderSize;
                if (iPacketSize <= 0) //Error in first byte
                {
                    memoryStream.Position = memoryStream.Position - _CONCATPacketHeaderSize + 1;//Move it forward by 1 byte.
                    processIndex += 1;
                }
                else if ((memoryStream.Position + iPacketSize) <= (LastWrittenIndex + 1))//If Buffer has all the packet 
                {
                    iStreamPos = (Int32)memoryStream.Position;
                    DefragmentInnerData(iStreamPos, memoryStream.GetBuffer(), iStreamPos, iPacketSize, packetList);
                    memoryStream.Position += iPacketSize;
                    processIndex += _CONCATPacketHeaderSize + iPacketSize;//Move Stream by number of bytes processed.
                }
                else
                    breakFlag = true;//Not enough buffer data to process.
            }
            ClearProcessedData(processIndex);
        }



        /// <summary>
        /// Number of bytes to strip from the front of each decompressed block in NOHEADER mode;
        /// zero in the base class.
        /// </summary>
        protected virtual int GetHeaderLength()
        {
           
            return 0;
        }
        /// <summary>
        ///  Gets data after decompressing and splitting
        /// </summary>
        /// <param name="src">Source data</param>
        /// <param name="srcOffset">Offset of the src array</param>
        /// <param name="srcLen"> Lengthe of the src array</param>
        /// <param name="packetList">List to Add the Output</param>
        /// <returns>Number of valid packets</returns>
        private Int32 DefragmentInnerData(Int64 StreamPosition, byte[] src, Int32 srcOffset, Int32 srcLen, ArrayList packetList)
        {
            ILargeMemoryItem item;
            Int32 tempOffset, iPacketSize,total;
            Int32 start = 0;
            Int32 destLen = 0;
            try
            {
                // A real compressor writes into DcompBuffer from index 0. With NullCompressor,
                // DcompBuffer is instead pointed at src and start at srcOffset, so the later
                // copies read the packet in place.
                if (!(Compressor is NullCompressor))
                {
                    Compressor.Uncompress(src, srcOffset, srcLen, DcompBuffer, 0, out destLen);
                }
                else
                {
                    DcompBuffer = src;
                    start = srcOffset;
                    destLen = srcLen;
                }
            }
            catch (Exception ex)
            {
                // Decompression failures are not thrown. Instead, an error entry holding the whole
                // stream and the source array is added to the list, and zero packets are counted.
                ClientRequestParseError clientError = new ClientRequestParseError();
                clientError.StreamPosition = StreamPosition;
                clientError.LastWrittenIndex = LastWrittenIndex;
                clientError.PacketSize = src.Length;
                clientError.Stream = memoryStream.ToArray();
                clientError.PacketStream = src;
                clientError.Exception = ex;
                packetList.Add(clientError);
                return 0;
            }
            // A zero-length result is reported the same way, with an ErrorString in place of an
            // exception.
            if (destLen == 0)
            {
                ClientRequestParseError clientError = new ClientRequestParseError();
                clientError.StreamPosition = StreamPosition;
                clientError.LastWrittenIndex = LastWrittenIndex;
                clientError.PacketSize = src.Length;
                clientError.ErrorString = "Destination length Zero";
                clientError.Stream = memoryStream.ToArray();
                clientError.PacketStream = src;
                packetList.Add(clientError);
                return 0;
            }
            try
            {
                switch (MessagePackingType)
                {

                    case PackingType.NOHEADER:
                        tempOffset = start;
                        iPacketSize = 0;
                        total = 0;
                        // The loop runs exactly once. tempOffset advances by the header length
                        // plus destLen minus the header length, which reaches start + destLen.
                        // With NoHeaderParser's five-byte header, a 30-byte block yields one
                        // 25-byte item.
                        while (tempOffset < start + destLen)
                        {
                            iPacketSize = destLen - GetHeaderLength();
                            tempOffset += GetHeaderLength();
                            item = MemoryPool.GetMemory(iPacketSize);
                            item.CopyMemory(DcompBuffer, tempOffset, iPacketSize);
                            packetList.Add(item);
                            tempOffset += iPacketSize;
                            total++;
                        }
                        return total;
                    case PackingType.MULTIPACKING:
                        tempOffset = start;
                        iPacketSize = 0;
                        total = 0;
                        while (tempOffset < start + destLen)
                        {
                            // Each inner message carries a five-byte length prefix, read by
                            // Methods.isLengthFixed at tempOffset.
                            iPacketSize = Methods.isLengthFixed(DcompBuffer, tempOffset);
                            // A negative length, or one longer than the bytes left after the
                            // prefix, ends the block with an error entry; with start 0 and destLen
                            // 30, the first message may be at most 25 bytes. Items already added
                            // stay in the list, but the return value is 0.
                            if (iPacketSize < 0 || iPacketSize > (start + destLen) - (tempOffset + _MinimumPacketSize))
                            {
                                ClientRequestParseError clientError = new ClientRequestParseError();
                                clientError.StreamPosition = StreamPosition;
                                clientError.LastWrittenIndex = LastWrittenIndex;
                                clientError.PacketSize = src.Length;
                                clientError.Stream = memoryStream.ToArray();
                                clientError.PacketStream = src;
                                clientError.Exception = new Exception(iPacketSize < 0 ? "iPacketSize is a (-)ve number" : "iPacketSize exceeds the remaining data");
                                packetList.Add(clientError);
                                return 0;
                            }
                            tempOffset += _MinimumPacketSize;
                            // Each message is copied into its own pooled item, because DcompBuffer
                            // is overwritten by the next packet.
                            item = MemoryPool.GetMemory(iPacketSize);
                            item.CopyMemory(DcompBuffer, tempOffset, iPacketSize);
                            packetList.Add(item);
                            tempOffset += iPacketSize;
                            total++;
                        }
                        return total;
                    // These modes yield the whole decompressed block as one item.
                    case PackingType.SINGLEPACKING:
                    case PackingType.ONLYHEADER:
                        item = MemoryPool.GetMemory(destLen);
                        item.CopyMemory(DcompBuffer, start, destLen);
                        packetList.Add(item);
                        return 1;
                    case PackingType.CONCAT:
                        item = MemoryPool.GetMemory(destLen);
                        item.CopyMemory(DcompBuffer, start, destLen);
                        packetList.Add(item);
                        return 1;
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the pool or the copies are likewise turned into an error entry
                // rather than thrown.
                ClientRequestParseError clientError = new ClientRequestParseError();
                clientError.StreamPosition = StreamPosition;
                clientError.LastWrittenIndex = LastWrittenIndex;
                clientError.PacketSize = src.Length;
                clientError.Stream = memoryStream.ToArray();
                clientError.PacketStream = src;
                clientError.Exception = ex;
                packetList.Add(clientError);
                return 0;
            }
        }

        /// <summary>
        /// Releases the buffer by releasing
        /// </summary>
        /// <param name="length">size</param>
        private void ClearProcessedData(Int32 length)
        {
            // A length of 0 leaves the stream as it is.
            if (length <= 0)
                return;
            // All buffered bytes were consumed, so the buffer is marked empty. Position is left
            // alone, since DeFragment sets it before the next write.
            if (length >= (LastWrittenIndex + 1))
            {
                LastWrittenIndex = -1;
                return;
            }
            // Worked case: LastWrittenIndex 30 with length 20 leaves 11 bytes. They are read
            // through CompBuffer and written back at index 0, making LastWrittenIndex 10.
            Int32 newlyWrittenLength = LastWrittenIndex + 1 - length;
            memoryStream.Position = length;
            if (newlyWrittenLength > 0)//Clear remaining buffer
            {
                memoryStream.Read(this.CompBuffer, 0, newlyWrittenLength);
                memoryStream.Position = 0;
                memoryStream.Write(this.CompBuffer, 0, newlyWrittenLength);
                LastWrittenIndex = newlyWrittenLength - 1;
            }
            else
            {
                memoryStream.Position = 0;
                LastWrittenIndex = -1;
                return;
            }
        }
    }

    /// <summary>
    /// Reads each packet length as a four-byte Int32, in the machine's byte order, at the current
    /// position, with a four-byte header instead of the base parsing.
    /// </summary>
    public class RecoveryParser : Parser
    {
        public RecoveryParser(LargeMemoryPool memoryPool, AbstractCompressor compressor, int maxCompBufferLen, int maxDcompBufferLen,
            PackingType packingType)
            : base(memoryPool, compressor, maxCompBufferLen, maxDcompBufferLen, packingType)
        {
            _PacketHeaderSize = 4;
        }
        protected override int GetLength()
        {
            return BitConverter.ToInt32(memoryStream.GetBuffer(), (int)memoryStream.Position);
        }
    }

    /// <summary>
    /// Treats every buffered byte as one packet with no length header. GetLength returns the whole
    /// byte count, so DefragmentData accepts the packet once more than six bytes are buffered. With
    /// NOHEADER packing, the first five decompressed bytes are then stripped.
    /// </summary>
    public class NoHeaderParser : Parser
    {
        public NoHeaderParser(LargeMemoryPool memoryPool, AbstractCompressor compressor, int maxCompBufferLen, int maxDcompBufferLen,
            PackingType packingType)
            : base(memoryPool, compressor, maxCompBufferLen, maxDcompBufferLen, packingType)
        {
            _PacketHeaderSize = 0;
        }
        protected override int GetLength()
        {
            return LastWrittenIndex + 1;
        }

        protected override int GetHeaderLength()
        {
            return _MinimumPacketSize;
        }
    }
    /// <summary>
    /// Error entry that DefragmentInnerData adds to the output list in place of a message. It
    /// carries the stream snapshot and the failing source array for diagnosis.
    /// </summary>
    public class ClientRequestParseError : ClientRequestError
    {
        public ClientRequestParseError()
            : base()
        {
        }
        private Int64 m_StreamPosition;
        /// <summary>
        /// Positon in stream
        /// </summary>
        public Int64 StreamPosition
        {
            get { return m_StreamPosition; }
            set { m_StreamPosition = value; }
        }
        private Int32 m_LastWrittenIndex;
        /// <summary>
        /// Last Written Index
        /// </summary>
        public Int32 LastWrittenIndex
        {
            get { return m_LastWrittenIndex; }
            set { m_LastWrittenIndex = value; }
        }
        private Int32 m_PacketSize;
        /// <summary>
        /// Packet Size
        /// </summary>
        public Int32 PacketSize
        {
            get { return m_PacketSize; }
            set { m_PacketSize = value; }
        }
        private byte[] m_Stream;
        /// <summary>
        /// Source Stream
        /// </summary>
        public byte[] Stream
        {
            get { return m_Stream; }
            set { m_Stream = value; }
        }
        private byte[] m_PacketStream;
        /// <summary>
        /// Partial Stream
        /// </summary>
        public byte[] PacketStream
        {
            get { return m_PacketStream; }
            set { m_PacketStream = value; }
        }
        /// <summary>
        /// Builds a 128-byte ASCII header of pipe-separated fields, padded with spaces, followed by
        /// Stream and then PacketStream. The first field is the total length minus five as five
        /// digits; for example, 128 + 200 + 50 bytes gives 00373. A header text longer than 128
        /// characters is cut to 128 by the copy.
        /// </summary>
        public byte[] ToBinary()
        {
            Int32 HeaderSize = 128;
            Byte[] packet = new Byte[this.Stream.Length + this.PacketStream.Length + HeaderSize];
            // The 00000 format sets a minimum of five digits only, so values above 99999 print
            // longer and push the header text toward the 128-character limit.
            String _data = (packet.Length - 5).ToString("00000") + "|" + DateTime.Now.ToString("HH:mm:ss.fff") + "|"
            + this.IPAddress + "|" + this.Port.ToString("00000") + "|";
            _data +=
            this.StreamPosition.ToString("00000") + "|" + this.LastWrittenIndex.ToString("00000") + "|";
            _data +=
            this.PacketSize.ToString("00000") + "|" + this.Stream.Length.ToString("00000") + "|";
            _data +=
            this.PacketStream.Length.ToString("00000");
            _data = _data.PadRight(HeaderSize);
            Byte[] Header = Encoding.ASCII.GetBytes(_data);
            Buffer.BlockCopy(Header, 0, packet, 0, HeaderSize);
            int iStreamPos = HeaderSize;
            Buffer.BlockCopy(this.Stream, 0, packet, iStreamPos, this.Stream.Length);
            iStreamPos += this.Stream.Length;
            Buffer.BlockCopy(this.PacketStream, 0, packet, iStreamPos, this.PacketStream.Length);
            return packet;
        }
    }
}
