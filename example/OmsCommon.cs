using System;
using RENBEMEX.OMS.Common;

namespace Example
{
    public static partial class Program
    {
        // 009 RENBEMEX.OMS.Common: name/value pairs.
        static void OmsCommon()
        {
        }
    }
}
