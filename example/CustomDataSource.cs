using System;
using System.Collections;
using System.Data;
using RENBEMEX.OMS.Common;
using RENBEMEX.OMS.CustomDataSource;

namespace Example
{
    public static partial class Program
    {
        // 001 RENBEMEX.OMS.CustomDataSource: a sortable, filterable list of items with [PropertyUsage] columns.
        static void CustomDataSource()
        {
            var stock = new StockSource(new[] {
                new StockItem { Code = "B2", Price = 12.5 }, new StockItem { Code = "A1", Price = 7.0 },
                new StockItem { Code = "C3", Price = 3.25 } });

            stock.ApplySort("Code", System.ComponentModel.ListSortDirection.Ascending);
            stock.ApplyFilter("Price > {0}", 5);
            Console.WriteLine("CustomDataSource: " + stock.Count + " of 3 priced over 5, first " + stock[0, "Code"]
                + "; over all rows min price " + stock.Min("Price") + ", average " + stock.Avg("Price"));
        }

        public class StockItem
        {
            [PropertyUsage(true, 0)] public string Code { get; set; }
            [PropertyUsage(true, 1)] public double Price { get; set; }
        }

        class StockComparer : PropertyComparer
        {
            public StockComparer(string property) : base(typeof(StockItem), property) { }
            public override int CompareResult(object x, object y) { return Comparer.Default.Compare(Property.GetValue(x), Property.GetValue(y)); }
            public override PropertyComparer CreateInstance() { return new StockComparer(Property.Name); }
        }

        class StockSource : ListDataSource
        {
            public StockSource(ICollection items)
                : base("stock", DataSourceBehaviour.AllowEdit | DataSourceBehaviour.AllowNew, typeof(StockItem), new StockComparer("Code"), items) { }
            protected override ArrayList BuildData(IDataReader dataReader)
            {
                var list = new ArrayList();
                while (dataReader.Read())
                    list.Add(new StockItem { Code = dataReader.GetString(0), Price = dataReader.GetDouble(1) });
                return list;
            }
            protected override ArrayList BuildData(ListDataSource dataSource) { return new ArrayList(dataSource.ToArray()); }
            public override ICustomDataSource CreateInstance() { return new StockSource(new StockItem[0]); }
        }
    }
}
