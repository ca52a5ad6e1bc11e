using System;
using System.Collections;
using System.Text;
using RENBEMEX.OMS.DeliveryAgent.Common;
using RENBEMEX.OMS.DeliveryAgent.Formatter;

namespace Example
{
    public static partial class Program
    {
        // 003 RENBEMEX.OMS.DeliveryAgent.Formatter: pack two messages into one LZO frame and parse them back.
        static void Formatter()
        {
            LargeMemoryPool pool = new LargeMemoryPool(8192, 4);
            AbstractCompressor lzo = AbstractCompressor.GetCompressorInstance(CompressionType.LZO, 8192, 8192);
            Parser sender = new Parser(pool, lzo, 8192, 8192, PackingType.MULTIPACKING);
            Parser receiver = new Parser(pool, lzo, 8192, 8192, PackingType.MULTIPACKING);

            foreach (string text in new[] { "BUY 100 ABC @ 12.50", "SELL 50 XYZ @ 7.25" })
            {
                byte[] message = Encoding.ASCII.GetBytes(text);
                sender.FragmentStart(message, 0, message.Length);
            }
            byte[] frame = new byte[8192];
            int frameLen;
            sender.FragmentEnd(frame, 0, out frameLen);
            Console.WriteLine("Formatter: frame of {0} bytes, header {1}", frameLen, Encoding.ASCII.GetString(frame, 0, 5));

            ArrayList messages = new ArrayList();
            receiver.DeFragment(frame, 0, frameLen, messages);
            foreach (ILargeMemoryItem item in messages)
            {
                byte[] text = new byte[item.Length];
                item.CopyMemoryTo(text, 0, item.Length);
                Console.WriteLine("Formatter: parsed \"{0}\"", Encoding.ASCII.GetString(text));
            }
        }
    }
}
