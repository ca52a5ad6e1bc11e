using System;
using RENBEMEX.OMS.DeliveryAgent.Common;

namespace Example
{
    public static partial class Program
    {
        // 002 RENBEMEX.OMS.DeliveryAgent.Common: 5-digit length fields and pooled message buffers.
        static void DeliveryAgentCommon()
        {
            byte[] header = new byte[5];
            Methods.PadLeft(42, header, 0);
            Console.WriteLine("002 length field: " + Methods.ConvertToString(header) + " -> " + Methods.isLength(header, 0, 5));

            LargeMemoryPool pool = new LargeMemoryPool(1024, 16);
            using (ILargeMemoryItem item = pool.GetMemory(8))
            {
                item.CopyMemory(BitConverter.GetBytes(123456789L), 0, 8);
                Console.WriteLine("002 pooled item: " + item.ToInt64(0) + " in " + item.Capacity + " bytes");
            }
        }
    }
}
