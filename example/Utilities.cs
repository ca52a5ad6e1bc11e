using System;
using System.Text;
using RENBEMEX.Utilities;

namespace Example
{
    public static partial class Program
    {
        // 008 RENBEMEX.Utilities: frame a message with LZO1X compression and read it back from two reads.
        static void Utilities()
        {
            Defragmentor defragmentor = new Defragmentor(1, 0);   // COMPRESSOR_LZO
            byte[] frame = defragmentor.FragmentServerMessage(Encoding.ASCII.GetBytes("price update price update price update"));
            Console.WriteLine("Utilities: frame of {0} bytes, header {1}", frame.Length, Encoding.ASCII.GetString(frame, 0, 5));

            byte[] head = new byte[7], tail = new byte[frame.Length - 7];
            Buffer.BlockCopy(frame, 0, head, 0, head.Length);
            Buffer.BlockCopy(frame, head.Length, tail, 0, tail.Length);
            byte[] pending = null;
            string error = null;
            defragmentor.DefragMessage(head, ref pending, ref error);
            foreach (byte[] message in defragmentor.DefragMessage(tail, ref pending, ref error))
                Console.WriteLine("Utilities: read \"{0}\"", Encoding.ASCII.GetString(message));
        }
    }
}
