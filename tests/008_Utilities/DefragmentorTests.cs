using System.Collections;
using System.Collections.Generic;
using System.Text;
using RENBEMEX.Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class DefragmentorTests
    {
        // Constants: NONE 0, LZO 1, XCEED 2, 1F_LZO 3
        static byte[] B(string s) { return Encoding.ASCII.GetBytes(s); }
        static string S(object o) { return Encoding.ASCII.GetString((byte[])o); }

        [Theory]
        [InlineData((short)0)]
        [InlineData((short)1)]
        [InlineData((short)3)]
        public void ClientFramingRoundTripsAcrossSplitReads(short type)
        {
            var d = new Defragmentor(type, 0);
            byte[] a = d.FragmentClientMessage(B("hello hello hello hello"));
            byte[] b = d.FragmentClientMessage(B("second"));
            byte[] stream = new byte[a.Length + b.Length];
            a.CopyTo(stream, 0);
            b.CopyTo(stream, a.Length);
            byte[] first = new byte[a.Length + 2], rest = new byte[b.Length - 2];
            System.Buffer.BlockCopy(stream, 0, first, 0, first.Length);
            System.Buffer.BlockCopy(stream, first.Length, rest, 0, rest.Length);

            byte[] pending = null; string err = null;
            ArrayList got = d.DefragClientMessage(first, ref pending, ref err);
            Assert.Single(got);
            Assert.Equal("hello hello hello hello", S(got[0]));
            Assert.Equal(2, pending.Length);
            got = d.DefragClientMessage(rest, ref pending, ref err);
            Assert.Equal("second", S(Assert.Single(got)));
            Assert.Null(pending);
        }
    }
}
