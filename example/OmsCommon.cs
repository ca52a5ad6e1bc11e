using System;
using System.IO;
using RENBEMEX.OMS.Common;

namespace Example
{
    public static partial class Program
    {
        // 009 RENBEMEX.OMS.Common: name/value pairs.
        static void OmsCommon()
        {
            NameValuePairs pairs = new NameValuePairs('=', ';');
            pairs.Parse("Symbol=ABC;Qty=100;");
            pairs["Price"] = "12.5";
            Console.WriteLine("009 pairs: " + pairs + " (Qty " + pairs["Qty"] + ")");

            // A keyed store and a sorted list made by the factory.
            IStoreDict orders = StoreFactory.CreateHashStore("orders", true);
            orders.Add(1, "buy ABC");
            ISortedList prices = StoreFactory.CreateBinarySortedList("prices", false);
            foreach (string p in new[] { "12.5", "11.0", "13.2" })
                prices.Add(p);
            Console.WriteLine("009 store: " + orders[1] + "; sorted: " + string.Join(" ", prices.GetItemList()));
        }
    }
}
