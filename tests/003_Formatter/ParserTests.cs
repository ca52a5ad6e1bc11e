using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RENBEMEX.OMS.DeliveryAgent.Common;
using RENBEMEX.OMS.DeliveryAgent.Formatter;
using Xunit;

namespace Tests.Formatter
{
    public class ParserTests
    {
        static readonly LargeMemoryPool Pool = new LargeMemoryPool(8192, 4);
        static readonly string[] Messages = { "first message, first message, first message", "second" };

        static Parser NewParser(CompressionType c, PackingType p)
        {
            return new Parser(Pool, AbstractCompressor.GetCompressorInstance(c, 8192, 8192), 8192, 8192, p);
        }

        static byte[] B(string s) { return Encoding.ASCII.GetBytes(s); }

        static byte[] Join(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (byte[] p in parts) all.AddRange(p);
            return all.ToArray();
        }

        static string Text(object o)
        {
            var item = Assert.IsAssignableFrom<ILargeMemoryItem>(o);
            byte[] b = new byte[item.Length];
            item.CopyMemoryTo(b, 0, item.Length);
            return Encoding.ASCII.GetString(b);
        }

        static byte[] Wire(Parser sender, params string[] messages)
        {
            byte[] dest = new byte[8192];
            var wire = new List<byte>();
            int len;
            foreach (string m in messages)
            {
                byte[] b = B(m);
                sender.FragmentStart(b, 0, b.Length);
            }
            sender.FragmentEnd(dest, 0, out len);
            for (int i = 0; i < len; i++) wire.Add(dest[i]);
            return wire.ToArray();
        }

        static List<object> Read(Parser receiver, byte[] wire, int offset, int count)
        {
            var list = new ArrayList();
            receiver.DeFragment(wire, offset, count, list);
            return new List<object>(list.ToArray());
        }

        [Theory]
        [InlineData(CompressionType.None, PackingType.MULTIPACKING)]
        [InlineData(CompressionType.None, PackingType.SINGLEPACKING)]
        [InlineData(CompressionType.LZO, PackingType.MULTIPACKING)]
        [InlineData(CompressionType.LZO, PackingType.SINGLEPACKING)]
        public void MessagesComeBackFromAFrameSplitAcrossTwoReads(CompressionType c, PackingType p)
        {
            byte[] wire = Wire(NewParser(c, p), Messages);
            Parser receiver = NewParser(c, p);
            int split = wire.Length - 3;

            List<object> got = Read(receiver, wire, 0, split);
            Assert.True(got.Count < Messages.Length);
            got.AddRange(Read(receiver, wire, split, wire.Length - split));

            Assert.Equal(Messages, got.ConvertAll(Text).ToArray());
        }

        [Fact]
        public void OnlyHeaderReadsOneMessagePerFrame()
        {
            byte[] stream = B("00010HELLO-ONLY00009SECOND-ON");
            List<object> got = Read(NewParser(CompressionType.None, PackingType.ONLYHEADER), stream, 0, stream.Length);

            Assert.Equal(new[] { "HELLO-ONLY", "SECOND-ON" }, got.ConvertAll(Text).ToArray());
        }

        [Fact]
        public void RecoveryParserReadsFramesWithBinaryLengthHeaders()
        {
            byte[] wire = Wire(NewParser(CompressionType.LZO, PackingType.MULTIPACKING), Messages);
            byte[] payload = new byte[wire.Length - 5];
            Buffer.BlockCopy(wire, 5, payload, 0, payload.Length);
            var recovery = new RecoveryParser(Pool, AbstractCompressor.GetCompressorInstance(CompressionType.LZO, 8192, 8192),
                8192, 8192, PackingType.MULTIPACKING);

            byte[] frames = Join(BitConverter.GetBytes(payload.Length), payload);
            List<object> got = Read(recovery, frames, 0, frames.Length);

            Assert.Equal(Messages, got.ConvertAll(Text).ToArray());
        }

        [Theory]
        [InlineData(CompressionType.None)]
        [InlineData(CompressionType.LZO)]
        public void NoHeaderParserUnpacksOneNoHeaderBlock(CompressionType c)
        {
            byte[] message = B("<<" + Messages[0] + ">>"), dest = new byte[8192];
            int len;
            NewParser(c, PackingType.NOHEADER).Fragment(message, 2, message.Length - 4, dest, 0, out len);
            var receiver = new NoHeaderParser(Pool, AbstractCompressor.GetCompressorInstance(c, 8192, 8192), 8192, 8192, PackingType.NOHEADER);

            Assert.Equal(Messages[0], Text(Assert.Single(Read(receiver, dest, 0, len))));
        }

        [Fact]
        public void BadBytesBeforeAFrameAreSkippedAndABadInnerLengthIsReported()
        {
            Parser receiver = NewParser(CompressionType.None, PackingType.MULTIPACKING);
            byte[] stream = B("XY" + "00011" + "00006second" + "00012" + "00099abcdefg");

            List<object> got = Read(receiver, stream, 0, stream.Length);

            Assert.Equal(2, got.Count);
            Assert.Equal("second", Text(got[0]));
            var error = Assert.IsType<ClientRequestParseError>(got[1]);
            Assert.Equal("iPacketSize exceeds the remaining data", error.Exception.Message);
        }

        [Fact]
        public void ParseErrorToBinaryHoldsHeaderStreamAndPacket()
        {
            var error = new ClientRequestParseError
            {
                IPAddress = "127.0.0.1", Port = 7001, StreamPosition = 5, LastWrittenIndex = 21,
                PacketSize = 22, Stream = B("0001200099abcdefg"), PacketStream = B("00099abcdefg")
            };

            byte[] binary = error.ToBinary();

            Assert.Equal(128 + 17 + 12, binary.Length);
            string[] header = Encoding.ASCII.GetString(binary, 0, 128).TrimEnd().Split('|');
            Assert.Equal(new[] { (binary.Length - 5).ToString("00000"), "127.0.0.1", "07001", "00005", "00021", "00022", "00017", "00012" },
                new[] { header[0], header[2], header[3], header[4], header[5], header[6], header[7], header[8] });
            Assert.Equal("0001200099abcdefg00099abcdefg", Encoding.ASCII.GetString(binary, 128, binary.Length - 128));
        }

        [Theory]
        [InlineData(CompressionType.None)]
        [InlineData(CompressionType.LZO)]
        public void CompressorInstanceRoundTrips(CompressionType c)
        {
            AbstractCompressor compressor = AbstractCompressor.GetCompressorInstance(c, 8192, 8192);
            byte[] src = B("zz" + new string('a', 500) + "zz"), packed = new byte[1024], back = new byte[1024];
            int packedLen, backLen;

            compressor.Compress(src, 2, src.Length - 2, packed, 3, out packedLen);
            compressor.Uncompress(packed, 3, packedLen, back, 1, out backLen);

            Assert.Equal(src.Length - 2, backLen);
            Assert.Equal(Encoding.ASCII.GetString(src, 2, src.Length - 2), Encoding.ASCII.GetString(back, 1, backLen));
        }

        [Fact]
        public void LzoUncompressOfCutDataThrowsTheLzoError()
        {
            AbstractCompressor lzo = AbstractCompressor.GetCompressorInstance(CompressionType.LZO, 8192, 8192);
            byte[] src = B(new string('a', 100) + "bcdefghij"), packed = new byte[512], back = new byte[512];
            int len;
            lzo.Compress(src, 0, src.Length, packed, 0, out len);

            var ex = Assert.Throws<IndexOutOfRangeException>(() => lzo.Uncompress(packed, 0, len - 4, back, 0, out len));
            Assert.StartsWith("The decompressor requested more bytes", ex.Message);
        }

        [Fact]
        public void XceedCompressorIsRefusedByTheLicenceCheck()
        {
            AbstractCompressor xceed = AbstractCompressor.GetCompressorInstance(CompressionType.XCEED, 1024, 1024);
            byte[] src = B("payload"), dest = new byte[64];
            int len;

            var ex = Assert.Throws<Exception>(() => xceed.Compress(src, 0, src.Length, dest, 0, out len));
            Assert.Equal("Error While Performing Compression with Statuscode(1)", ex.Message);

            var receiver = new Parser(Pool, xceed, 1024, 1024, PackingType.SINGLEPACKING);
            byte[] frame = B("00007payload");
            var error = Assert.IsType<ClientRequestParseError>(Assert.Single(Read(receiver, frame, 0, frame.Length)));
            Assert.Equal("Error While Performing Uncompression with Statuscode(1)", error.Exception.Message);
            xceed.Dispose();
        }

        [Fact]
        public void XceedCompressorDisposedTwiceFreesItsBuffersOnce()
        {
            AbstractCompressor xceed = AbstractCompressor.GetCompressorInstance(CompressionType.XCEED, 1024, 1024);
            xceed.Dispose();
            xceed.Dispose(); // a second free of the native buffers aborts the process
        }
    }
}
