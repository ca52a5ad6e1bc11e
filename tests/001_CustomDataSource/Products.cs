using System;
using System.Collections;
using System.Data;
using RENBEMEX.OMS.CustomDataSource;

namespace Tests.CustomDataSource
{
    // The caller's side of the library: an item type with [PropertyUsage] columns, a comparer and a ListDataSource.
    public class Product
    {
        public Product() { }
        public Product(int id, string name, double price, string category) { Id = id; Name = name; Price = price; Category = category; }

        [PropertyUsage(true, 0)] public int Id { get; set; }
        [PropertyUsage(true, 2)] public string Name { get; set; }
        [PropertyUsage(true, 1)] public double Price { get; set; }
        [PropertyUsage(true, 3)] public string Category { get; set; }
        [PropertyUsage(false, 4)] public string Note { get; set; }
        public override string ToString() { return Name; }
    }

    public class ProductComparer : PropertyComparer
    {
        public ProductComparer(string property) : base(typeof(Product), property) { }
        public override int CompareResult(object x, object y) { return Comparer.Default.Compare(Property.GetValue(x), Property.GetValue(y)); }
        public override PropertyComparer CreateInstance() { return new ProductComparer(Property.Name); }
    }

    public class ProductSource : ListDataSource
    {
        public ProductSource(DataSourceBehaviour behaviour, ICollection items)
            : base("products", behaviour, typeof(Product), new ProductComparer("Id"), items) { }
        public ProductSource(DataSourceBehaviour behaviour, IDataReader reader)
            : base("products", behaviour, typeof(Product), new ProductComparer("Id"), reader) { }
        public ProductSource(DataSourceBehaviour behaviour)
            : base("products", behaviour, typeof(Product), new ProductComparer("Id")) { }

        protected override ArrayList BuildData(IDataReader dataReader)
        {
            ArrayList list = new ArrayList();
            while (dataReader.Read())
                list.Add(new Product((int)dataReader["Id"], (string)dataReader["Name"], (double)dataReader["Price"], (string)dataReader["Category"]));
            return list;
        }

        protected override ArrayList BuildData(ListDataSource dataSource) { return new ArrayList(dataSource.ToArray()); }

        public override RENBEMEX.OMS.Common.ICustomDataSource CreateInstance() { return new ProductSource(Behaviour); }
    }
}
