using System;

namespace RENBEMEX.OMS.Common
{
    /// <summary>
    /// Class which contains all the Constants used in the application
    /// </summary>
    public class AppConstants
    {
        /// <summary>
        /// These are compile-time constants, so callers in other assemblies keep the old values
        /// until they are rebuilt.
        /// </summary>
        public const Int16 MAX_SCENEPARAMETERS = 16;
        public const Int16 SIZEOF_OMSPANVALUE = 8;
        public const Int32 COMPONENT_ID = 39;
        public const Int32 COMPONENT_ID_RMS = 2;
        public const Int16 MAX_ALERTPARAMETERS = 3;
        public const Int32 DEFAULT_EXCHANGE_ID = 1;
        public const Int32 SECONDARY_EXCHANGE_ID = 2;
        public  const Int32 DEFAULT_SETTLEMENTNO = -1;
    }
}
