/*
 * Keeps one pool list per type in a static dictionary. Registering a type adds its list, takes one
 * object out of it and disposes it, so the list builds its first batch at registration time.
 * Registering the same type twice throws. The SIZE_ fields are public pool sizes that callers can
 * pass in.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    public class ObjectPool
    {
        public static int SIZE_OF_BPPI_POOL = 10000;
        public static int SIZE_OF_PPI_POOL = 1000;
        public static int SIZE_OF_ORDER_ITEM_POOL = 10000;
        public static int SIZE_OF_ORDER_MESSAGE_POOL = 100;
        public static int SIZE_OF_PP_MESSAGE_POOL = 100;
        public static int SIZE_OF_TRADE_MESSAGE_POOL = 100;
        public static int SIZE_OF_OI_MESSAGE_POOL = 100;

        static IDictionary<Type,ObjectPoolList> PoolDict = new Dictionary<Type,ObjectPoolList>();

        public static void RegisterType<T>(ObjectPoolList poolList)
        {
            Type type = typeof(T);
            if (PoolDict.ContainsKey(type) == false)
            {
                PoolDict.Add(type, poolList);
                IPoolee p = (IPoolee)poolList.Resurrect();
                p.Dispose();
            }
            else
            {
                throw new Exception("Type already registered for pooling");
            }
        }

        /// <summary>
        /// Returns each registered pool's statistics, one line per type.
        /// </summary>
        public static string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<Type, ObjectPoolList> _item in PoolDict)
            {
                sb.AppendLine(_item.Value.ToString()); 
            }

            return sb.ToString();
        }

    }
}
