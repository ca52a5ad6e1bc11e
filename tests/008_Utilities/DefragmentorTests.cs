using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RENBEMEX.Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class DefragmentorTests
    {
        // Constants: COMPRESSOR_NONE 0, COMPRESSOR_LZO 1, COMPRESSOR_XCEED 2, COMPRESSOR_1F_LZO 3
        const string First = "hello hello hello hello hello", Second = "second";

        static byte[] B(string s) { return Encoding.ASCII.GetBytes(s); }
        static string S(object o) { return Encoding.ASCII.GetString((byte[])o); }

        static byte[] Join(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (byte[] p in parts) all.AddRange(p);
            return all.ToArray();
        }

        static byte[] Slice(byte[] b, int from, int count)
        {
            byte[] r = new byte[count];
            Buffer.BlockCopy(b, from, r, 0, count);
            return r;
        }

        delegate ArrayList Defrag(byte[] data, ref byte[] pending, ref string error);

        // Feeds the stream in two reads split inside the second frame; returns the texts of both reads.
        static List<string> ReadSplit(Defrag defrag, byte[] stream, int split)
        {
            byte[] pending = null;
            string error = null;
            var got = new List<string>();
            foreach (object o in defrag(Slice(stream, 0, split), ref pending, ref error)) got.Add(S(o));
            Assert.Single(got);
            Assert.NotNull(pending);
            foreach (object o in defrag(Slice(stream, split, stream.Length - split), ref pending, ref error)) got.Add(S(o));
            Assert.Null(pending);
            return got;
        }

        [Theory]
        [InlineData((short)0, false)]
        [InlineData((short)1, false)]
        [InlineData((short)3, false)]
        [InlineData((short)0, true)]
        [InlineData((short)1, true)]
        [InlineData((short)3, true)]
        public void FramesComeBackAcrossSplitReads(short type, bool server)
        {
            var d = new Defragmentor(type, 0);
            Func<byte[], byte[]> fragment = server ? (Func<byte[], byte[]>)d.FragmentServerMessage : d.FragmentClientMessage;
            byte[] a = fragment(B(First));
            byte[] stream = Join(a, fragment(B(Second)));

            Defrag defrag = server ? (Defrag)d.DefragServerMessage : d.DefragClientMessage;
            Assert.Equal(new[] { First, Second }, ReadSplit(defrag, stream, a.Length + 2));
        }

        [Fact]
        public void DefragMessageTellsServerFramesFromClientFrames()
        {
            var d = new Defragmentor(1, 0);
            byte[] server = Join(d.FragmentServerMessage(B(First)), d.FragmentServerMessage(B(Second)));
            byte[] client = Join(d.FragmentClientMessage(B(First)), d.FragmentClientMessage(B(Second)));
            byte[] pending = null;
            string error = null;

            foreach (byte[] stream in new[] { server, client })
            {
                ArrayList got = d.DefragMessage(stream, ref pending, ref error);
                Assert.Equal(new[] { First, Second }, new[] { S(got[0]), S(got[1]) });
            }
            // with multipacking on, the server reading; a driver of type 1 always reads client frames
            Assert.Equal(2, d.DefragMessage(server, ref pending, ref error, true).Count);
            ArrayList byDriver = new Defragmentor(1, 1).DefragMessage(client, ref pending, ref error, true);
            Assert.Equal(new[] { First, Second }, new[] { S(byDriver[0]), S(byDriver[1]) });
            Assert.Null(pending);
        }

        [Fact]
        public void InvalidLengthGivesNullAndItsError()
        {
            var d = new Defragmentor(1, 0);
            byte[] pending = null;
            string error = null;
            byte[] bad = B("abcde12345");

            Assert.Null(d.DefragServerMessage(bad, ref pending, ref error));
            Assert.Equal("DefragMessage->Invalid Message Length = 0", error);
            error = null;
            Assert.Null(d.DefragMessage(B("00000abc"), ref pending, ref error));
            Assert.Equal("DefragMessage->Invalid Message Length = 0", error);
            Assert.Null(d.DefragClientMessage(new byte[0], ref pending, ref error));
            Assert.Equal("Message Bytes sent for defragmentaion is null !", error);
        }

        [Theory]
        [InlineData((short)0)]
        [InlineData((short)1)]
        [InlineData((short)3)]
        public void MsmqMessagesRoundTrip(short type)
        {
            var d = new Defragmentor(type, 0);
            var list = new List<byte[]>();

            string error = d.DefragMSMQMessage(d.FragmentMSMQMessage(new List<byte[]> { B(First), B(Second) }), ref list);

            Assert.Equal("", error);
            Assert.Equal(new[] { First, Second }, list.ConvertAll(S).ToArray());
            Assert.Equal("0 length received in messageToDefrag.", d.DefragMSMQMessage(new byte[0], ref list));
        }

        [Fact]
        public void MsmqMessagesWithBinaryLengthsAreSplit()
        {
            var d = new Defragmentor(1, 0);
            // each message: a type byte, then its whole length as a network-order short
            byte[] raw = Join(new byte[] { 7, 0, 6 }, B("abc"), new byte[] { 8, 0, 4 }, B("d"));

            ArrayList got = d.DefragMSMQMessage(d.FTCompressor.Compress(raw), 1);

            Assert.Equal(2, got.Count);
            Assert.Equal(Slice(raw, 0, 6), got[0]);
            Assert.Equal(Slice(raw, 6, 4), got[1]);
        }

        [Fact]
        public void CompressorRoundTripsEachLzoTypeAndXceedIsRefused()
        {
            byte[] data = B(new string('x', 300) + First);
            foreach (short type in new short[] { 0, 1, 3 })
            {
                var c = new Compressor(type);
                Assert.Equal(data, c.UnCompress(c.Compress(data)));
            }
            Assert.NotEqual(new Compressor(1).Compress(data), new Compressor(3).Compress(data));
            Assert.Null(new Compressor(1).UnCompress(Slice(new Compressor(1).Compress(data), 0, 10)));

            var xceed = new Compressor(2);
            Assert.Equal("Error While Performing Compression with Statuscode(1)", Assert.Throws<Exception>(() => xceed.Compress(data)).Message);
            Assert.Equal("Error While Performing Uncompression with Statuscode(1)", Assert.Throws<Exception>(() => xceed.UnCompress(data)).Message);
            Assert.Throws<Exception>(() => new Defragmentor().FragmentClientMessage(data));
        }
    }
}
