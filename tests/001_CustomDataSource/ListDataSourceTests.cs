using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RENBEMEX.OMS.Common;
using RENBEMEX.OMS.CustomDataSource;
using Xunit;

namespace Tests.CustomDataSource
{
    public class ListDataSourceTests
    {
        const DataSourceBehaviour Edit = DataSourceBehaviour.AllowEdit | DataSourceBehaviour.AllowNew | DataSourceBehaviour.AllowRemove;

        static Product[] Items()
        {
            return new[] {
                new Product(3, "Pear", 4.0, "Fruit"), new Product(1, "Apple", 2.0, "Fruit"),
                new Product(4, "Leek", 3.0, "Veg"), new Product(2, "Apricot", 5.0, "Fruit") };
        }

        static ProductSource Source() { return new ProductSource(Edit, Items()); }

        static string Names(IEnumerable source) { return string.Join(",", source.Cast<Product>().Select(p => p.Name)); }

        static List<ListChangedEventArgs> Watch(ProductSource ds)
        {
            var events = new List<ListChangedEventArgs>();
            ds.ListChanged += (s, e) => events.Add(e);
            return events;
        }

        [Fact]
        public void BuildsFromCollectionAndReadsRowsAndCells()
        {
            var ds = Source();
            Assert.Equal(4, ds.Count);
            Assert.Equal("Pear,Apple,Leek,Apricot", Names(ds));
            Assert.Equal("Apple", ((Product)ds[1]).Name);
            Assert.Equal(3.0, ds[2, "Price"]);
            ds[2, "Price"] = 3.5;
            Assert.Equal(3.5, ((Product)ds[2]).Price);
        }

        [Fact]
        public void BuildsFromDataReader()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int)); table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Price", typeof(double)); table.Columns.Add("Category", typeof(string));
            table.Rows.Add(7, "Plum", 1.5, "Fruit");
            table.Rows.Add(5, "Kale", 2.5, "Veg");
            using (IDataReader reader = table.CreateDataReader())
            {
                var ds = new ProductSource(Edit | DataSourceBehaviour.ISSorted, reader);
                Assert.Equal("Kale,Plum", Names(ds)); // ISSorted sorts by the comparer's property (Id)
                Assert.Equal("Plum", ds[1, "Name"]);
            }
        }

        [Fact]
        public void AddInsertRemoveRaiseListChanged()
        {
            var ds = Source();
            var events = Watch(ds);
            var fig = new Product(9, "Fig", 1.0, "Fruit");
            int added = ds.Add(fig);
            Assert.Same(fig, ds[added]);
            ds.Insert(0, new Product(8, "Date", 6.0, "Fruit"));
            Assert.Equal("Date", ((Product)ds[0]).Name);
            ds.Remove(fig);
            Assert.False(ds.Contains(fig));
            Assert.Equal(5, ds.Count);
            Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemAdded, ListChangedType.ItemDeleted }, events.Select(e => e.ListChangedType).ToArray());
            Assert.Equal(0, events[1].NewIndex);
            Assert.ThrowsAny<ArgumentException>(() => ds.Remove(fig));

            var view = Source(); // removing from a filtered view that is not sorted by the comparer
            var pear = (Product)view[0];
            var leek = (Product)view[2];
            view.ApplyFilter("Category = {0}", "Fruit");
            var viewEvents = Watch(view);
            view.Remove(pear);
            Assert.Equal("Apple,Apricot", Names(view));
            view.Remove(leek);   // hidden by the filter: removed, no event
            view.RemoveAt(1);
            Assert.Equal(2, viewEvents.Count);
            view.RemoveFilter();
            Assert.Equal("Apple", Names(view));

            var sorted = new ProductSource(Edit | DataSourceBehaviour.ISSorted, Items());
            Assert.Throws<Exception>(() => sorted.Insert(0, fig));
            Assert.Equal(0, sorted.Add(new Product(0, "Kiwi", 1.0, "Fruit"))); // added in the sorted order
        }

        [Fact]
        public void ApplySortByColumnAndDescriptorBothWays()
        {
            var ds = Source();
            var events = Watch(ds);
            ds.ApplySort("Name", ListSortDirection.Ascending);
            Assert.Equal("Apple,Apricot,Leek,Pear", Names(ds));
            Assert.Equal("Name", ds.SortedColumn);

            ds.ApplySort(TypeDescriptor.GetProperties(typeof(Product))["Price"], ListSortDirection.Descending);
            Assert.Equal("Apricot,Pear,Leek,Apple", Names(ds));
            Assert.Equal(ListSortDirection.Descending, ds.SortDirection);
            ds.ApplySort("Id"); // keeps the current direction
            Assert.Equal("Leek,Pear,Apricot,Apple", Names(ds));
            Assert.All(events, e => Assert.Equal(ListChangedType.Reset, e.ListChangedType));

            ds.Add(new Product(0, "Zero", 0, "Veg")); // added into its sorted place
            Assert.Equal("Zero", ((Product)ds[4]).Name);
        }

        [Fact]
        public void ApplyFilterAndRemoveFilterRestoresRowsAndSort()
        {
            var ds = Source();
            ds.ApplySort("Name", ListSortDirection.Descending);
            var events = Watch(ds);
            Assert.Equal(2, ds.ApplyFilter("Category = {0} AND Price > {1}", "Fruit", 2.5));
            Assert.Equal("Pear,Apricot", Names(ds));
            Assert.Equal(ListChangedType.Reset, events.Last().ListChangedType);

            Assert.Equal(1, ds.ApplyFilter("Price < {0}", 3)); // a second filter works on all rows
            Assert.Equal("Apple", Names(ds));
            ds.Add(new Product(6, "Cress", 1.0, "Veg"));   // passes the filter: shown
            ds.Add(new Product(7, "Melon", 9.0, "Fruit")); // fails it: kept for later
            Assert.Equal(2, ds.Count);

            ds.RemoveFilter();
            Assert.Equal("Pear,Melon,Leek,Cress,Apricot,Apple", Names(ds));
            Assert.Equal(ListChangedType.Reset, events.Last().ListChangedType);
        }

        [Fact]
        public void FindSearchAndGet()
        {
            var ds = Source();
            Assert.Equal(2, ds.Find("Name", "Leek"));
            Assert.Equal(-1, ds.Find("Name", "Kiwi"));
            Assert.Equal(1, ds.Find("Name", 0, "Ap"));
            Assert.Equal(3, ds.Find("Name", 2, "Ap"));
            Assert.Equal(3, ds.Find(0, "Category = {0} AND Price >= {1}", "Fruit", 5));
            Assert.Equal(-1, ds.Find(0, "Price > {0}", 10));
            Assert.Equal("Leek", ((Product)ds.Search("Id", 4)).Name);

            ds.ApplyFilter("Category = {0}", "Veg");
            Assert.Equal("Pear", ((Product)ds.Get("Id", 3)).Name); // Get sees the rows the filter hides
            Assert.Null(ds.Get("Id", 99));
            Assert.Null(ds.Get("NoSuchColumn", 3));

            var blank = Source();
            ((Product)blank[0]).Name = null; // a row whose name is not set yet, as AddNew leaves it
            var events = Watch(blank);
            Assert.Equal(2, blank.Find("Name", "Leek"));
            Assert.Equal(3, blank.Find("Name", 0, "Apr"));
            Assert.Same(blank[2], blank.Search("Name", "Leek"));
            blank.HandleItemUpdate("Name", "Leek", true, true);
            Assert.Equal(2, events.Single().NewIndex);
        }

        [Fact]
        public void ToArrayAndToColumnArray()
        {
            var ds = Source();
            Assert.IsType<Product[]>(ds.ToArray());
            Assert.Equal("Fruit,Veg", string.Join(",", ds.ToArray("Category").Cast<Product>().Select(p => p.Category)));

            ds.ApplyFilter("Price >= {0}", 4);
            Assert.Equal(4, ds.ToArray().Length);
            Assert.Equal("Pear,Apricot", Names(ds.ToArray(true)));
            Assert.Single(ds.ToArray("Category", true));
            Assert.Equal(new object[] { 3, 1, 4, 2 }, ds.ToColumnArray("Id"));
            Assert.Equal(new object[] { 3, 2 }, ds.ToColumnArray("Id", true));
        }

        [Fact]
        public void AggregatesWithAndWithoutFilter()
        {
            var ds = Source();
            Assert.Equal(14.0, ds.Sum("Price"));
            Assert.Equal(3.5, ds.Avg("Price"));
            Assert.Equal(5.0, ds.Max("Price"));
            Assert.Equal(2.0, ds.Min("Price"));

            Assert.Equal(11.0, ds.Sum("Price", "Category = {0}", "Fruit"));
            Assert.Equal(11.0 / 3, ds.Avg("Price", "Category = {0}", "Fruit"), 10);
            Assert.Equal(4.0, ds.Max("Price", "Name <> {0} AND Category = {1}", "Apricot", "Fruit"));
            Assert.Equal(4.0, ds.Min("Price", "Price > {0}", 3.5));

            ds.ApplyFilter("Category = {0}", "Veg"); // the aggregates still see every row
            Assert.Equal(14.0, ds.Sum("Price"));
            Assert.Equal(2.0, ds.Min("Price"));

            Assert.Equal(2.5, ds.Avg("Id")); // whole-number columns
            Assert.Equal(1.0, ds.Min("Id", "Category = {0}", "Fruit"));
            foreach (Product p in ds.ToArray())
                p.Price = -p.Price;
            Assert.Equal(-2.0, ds.Max("Price"));
            Assert.Equal(-2.0, ds.Max("Price", "Category = {0}", "Fruit"));
        }

        [Fact]
        public void FilterCopyIntoListAndDataSource()
        {
            var ds = Source();
            var list = new ArrayList { "stale" };
            ds.FilterCopy(list, "Category = {0} OR Price < {1}", "Veg", 2.5);
            Assert.Equal("Apple,Leek", string.Join(",", list.Cast<Product>().OrderBy(p => p.Name).Select(p => p.Name)));

            var target = (ProductSource)ds.CreateInstance();
            ds.FilterCopy(target, "Category = {0}", "Fruit");
            Assert.Equal("Apple,Apricot,Pear", Names(target)); // added in the comparer's order (Id)
        }

        [Fact]
        public void ItemUpdateKeepsFilteredViewRight()
        {
            var ds = Source();
            ds.ApplyFilter("Price > {0}", 3.5);
            var events = Watch(ds);
            var leek = (Product)ds.Get("Id", 4);
            var pear = (Product)ds.Get("Id", 3);

            bool before = ds.ValidateItemForCurrentFilter(leek);
            leek.Price = 8.0;
            ds.HandleItemUpdate("Id", 4, before, ds.ValidateItemForCurrentFilter(leek));
            Assert.Contains(leek, ds.ToArray(true));

            before = ds.ValidateItemForCurrentFilter(pear);
            pear.Price = 1.0;
            ds.HandleItemUpdate("Id", 3, before, ds.ValidateItemForCurrentFilter(pear));
            Assert.DoesNotContain(pear, ds.ToArray(true));

            ds.HandleItemUpdate("Id", 4, true, true);
            Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemDeleted, ListChangedType.ItemChanged }, events.Select(e => e.ListChangedType).ToArray());

            pear.Price = 9.0;
            ds.ItemUpdated(pear);
            leek.Price = 0.5;
            ds.ItemUpdated(leek);
            Assert.Equal("Apricot,Pear", string.Join(",", ds.ToArray(true).Cast<Product>().OrderBy(p => p.Name).Select(p => p.Name)));

            ds.ApplySort("Name", ListSortDirection.Ascending);
            var apple = (Product)ds.Get("Id", 1);
            apple.Price = 7.0;
            ds.ItemUpdated(apple);   // shown again in its sorted place
            Assert.Equal("Apple,Apricot,Pear", Names(ds));
        }

        class Clash
        {
            [PropertyUsage(true, 1)] public int A { get; set; }
            [PropertyUsage(false, 1)] public int B { get; set; }
        }

        [Fact]
        public void ShownPropertiesFollowIndexAndRefuseDuplicates()
        {
            Assert.Equal(new[] { "Id", "Price", "Name", "Category" }, PropertyUsage.GetShownProperties(typeof(Product)).Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal(5, PropertyUsage.GetShownProperties(typeof(Product), true).Count);
            Assert.Single(PropertyUsage.GetShownProperties(typeof(Clash)));
            Assert.Throws<PropertyUsageException>(() => PropertyUsage.GetShownProperties(typeof(Clash), true));
        }

        [Fact]
        public void BindsThroughBindingListAndTypedList()
        {
            var ds = Source();
            ITypedList typed = ds;
            Assert.Equal(new[] { "Id", "Price", "Name", "Category" }, typed.GetItemProperties(null).Cast<PropertyDescriptor>().Select(p => p.Name));

            IBindingList binding = ds;
            PropertyDescriptor name = typed.GetItemProperties(null)["Name"];
            binding.ApplySort(name, ListSortDirection.Descending);
            Assert.Same(name, binding.SortProperty);
            Assert.Equal(0, binding.Find(name, "Pear"));

            object added = binding.AddNew();
            Assert.IsType<Product>(added);
            Assert.True(ds.Contains(added));
            Assert.Throws<NotSupportedException>(() => ((IBindingList)new ProductSource(DataSourceBehaviour.None)).AddNew());
        }

        [Fact]
        public void FilterConditionRules()
        {
            var ds = Source();
            // AND binds before OR; values are converted to the property's type
            Assert.Equal(3, ds.ApplyFilter("Category = {0} AND Price > {1} OR Id = {2}", "Fruit", "3", "4"));
            Assert.Equal(1, ds.ApplyFilter("Name >= {0} and Name < {1}", "B", "M"));
            Assert.Throws<ArgumentException>(() => ds.ApplyFilter("Weight > {0}", 1));
            Assert.Throws<ArgumentException>(() => ds.ApplyFilter("Price >> {0}", 1));
            Assert.Throws<ArgumentException>(() => ds.Find(0, "Price > {1}", 1));
        }
    }
}
