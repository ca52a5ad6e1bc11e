/*
 * Combinable bit flags naming what a data source allows, each member on its own bit.
 */
using System;

namespace RENBEMEX.OMS.CustomDataSource
{
    [Flags]
    public enum DataSourceBehaviour
    {
        None = 0,
        AllowEdit = 2,
        AllowNew = 4,
        AllowRemove = 8,
        ISSorted = 16,
        ISFixedSize = 32,
        IsSynchronized = 64
    }
}
