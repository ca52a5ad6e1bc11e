using System;
using System.Collections;
using RENBEMEX.OMS.Common;
using Xunit;

namespace Tests.OmsCommon
{
    // A store item keyed by a string, as the sorted key list takes it (not an IArrayItem).
    public class KeyedItem : IComparable, IComparableItem
    {
        public string Key; public int Value;
        public KeyedItem(string key, int value) { Key = key; Value = value; }
        public int KeyEquals(object key) { return string.CompareOrdinal(Key, key is KeyedItem ? ((KeyedItem)key).Key : (string)key); }
        public int CompareTo(object o) { return KeyEquals(o); }
        public int Compare(object x, object y) { return ((KeyedItem)x).KeyEquals(y); }
    }

    // The same item usable by every store (array, sorted and keyed ones).
    public class Item : KeyedItem, IArrayItem
    {
        public Item(string key, int value) : base(key, value) { }
    }

    // A fixed store's item: equal to another of the same Id.
    public class Slot : ItemKeyComparer
    {
        public int Id;
        public Slot(int id) { Id = id; }
        public bool Equals(ItemKeyComparer other) { return ((Slot)other).Id == Id; }
    }

    public class Reverse : IComparer
    {
        public int Compare(object x, object y) { return ((IComparable)y).CompareTo(x); }
    }

    public class StoreTests
    {
        static IStoreDict MakeDict(string kind)
        {
            switch (kind)
            {
                case "dict": return StoreFactory.CreateDictStore("d", false, typeof(Item));
                case "dictsync": return StoreFactory.CreateDictStore("d", true, typeof(Item));
                case "hash": return StoreFactory.CreateHashStore("h", false, 4, typeof(Item));
                case "hashsync": return StoreFactory.CreateHashStore("h", true, typeof(Item));
                case "hashlock": return StoreFactory.CreateHashLockStore("h", typeof(Item));
                case "hybrid": return StoreFactory.CreateHybridDictStore("y", false, typeof(Item));
                case "hybridsync": return StoreFactory.CreateHybridDictStore("y", true, 4, typeof(Item));
                case "array": return StoreFactory.CreateArrayDictStore("a", false, 4, typeof(Item));
                default: return StoreFactory.CreateSortedDictionaryStore(typeof(Item));
            }
        }

        [Theory]
        [InlineData("dict")] [InlineData("dictsync")] [InlineData("hash")] [InlineData("hashsync")] [InlineData("hashlock")]
        [InlineData("hybrid")] [InlineData("hybridsync")] [InlineData("array")] [InlineData("sorteddictionary")]
        public void KeyedStoreAddsGetsAndRemoves(string kind)
        {
            IStoreDict s = MakeDict(kind);
            Item a = new Item("a", 1), b = new Item("b", 2), b2 = new Item("b", 3);
            s.Add("a", a);
            s["b"] = b;
            Assert.Same(a, s.Get("a"));
            Assert.Same(b, s["b"]);
            s["b"] = b2;                          // the indexer replaces the item under its key
            Assert.Same(b2, s.Get("b"));
            Assert.True(s.Contains("a"));
            Assert.Equal(2, s.Count());
            object[] items = s.GetItemList();
            Assert.IsType<Item[]>(items);
            Assert.Equal(new[] { 1, 3 }, Array.ConvertAll(items, i => ((Item)i).Value).OrderBy());
            s.Remove("a");
            Assert.False(s.Contains("a"));
            Assert.Null(s["a"]);
            Assert.Equal(1, s.Count());
            s.Clear();
            Assert.Equal(0, s.Count());
        }

        [Fact]
        public void StoresMatchKeysAsTheirItemsDo()
        {
            var f = new FixedDictStore("f", typeof(Slot), 2);
            Slot b = new Slot(1);
            f.add(new Slot(1));
            f.add(b);                     // an equal key replaces the item, so a second slot stays free
            f.add(new Slot(2));
            Assert.Same(b, f.Get(new Slot(1)));
            f.Remove(new Slot(1));
            Assert.Null(f.Get(new Slot(1)));

            IStoreDict sorted = StoreFactory.CreateSortedDictionaryStore(typeof(Item));
            sorted.Add(1, new Item("a", 1));
            sorted.Remove(1);             // a key that is not a string
            Assert.Equal(0, sorted.Count());
        }

        [Fact]
        public void FixedAndSortedStoresFindItemsByKeyAndPosition()
        {
            IStoreDict f = StoreFactory.CreateFixedArrayDictStore("f", false, 3, typeof(Item));
            Item a = new Item("a", 1), b = new Item("b", 2);
            f.Add("a", a); f.Add("b", b);         // each goes to the last free slot, so slot 0 stays empty
            f.Remove("a");
            Assert.Null(f.Get("a"));
            Assert.Same(b, f.Get("b"));

            IStoreDict s = StoreFactory.CreateSortedDictionaryStore(typeof(Item));
            s.Add("b", b); s.Add("a", a);
            var byPosition = s.GetType().GetProperty("Item", new[] { typeof(int) });
            Assert.Same(a, byPosition.GetValue(s, new object[] { 0 }));
            Assert.Same(b, byPosition.GetValue(s, new object[] { 1 }));
        }

        // On its first comparison, reads the list from another thread and notes whether that read got through.
        class ReadDuringSort : IComparer
        {
            public Func<int> Read; public bool ReadGotThrough; bool started;
            public int Compare(object x, object y)
            {
                if (!started) { started = true; var t = new System.Threading.Thread(() => Read()); t.Start(); ReadGotThrough = t.Join(500); }
                return Comparer.Default.Compare(x, y);
            }
        }

        [Theory]
        [InlineData(false)] [InlineData(true)]
        public void SyncListSortKeepsReadersOut(bool sortedList)
        {
            IStoreList l = StoreFactory.CreateListStore("l", true, typeof(string));
            ISortedList b = StoreFactory.CreateBinarySortedList("b", true, typeof(string));
            foreach (string i in new[] { "3", "1", "2" }) { l.Add(i); b.Add(i); }
            ReadDuringSort cmp = new ReadDuringSort();
            cmp.Read = () => sortedList ? b.Count() : l.Count();
            if (sortedList) b.Sort(cmp); else l.Sort(cmp);
            Assert.False(cmp.ReadGotThrough);
            Assert.Equal(new object[] { "1", "2", "3" }, sortedList ? b.GetItemList() : l.GetItemList());
        }

        [Fact]
        public void ArrayStoreTakesOnlyArrayItems()
        {
            IStoreDict s = StoreFactory.CreateArrayDictStore("a", false, 4);
            Assert.Throws<InvalidCastException>(() => s.Add("x", "not an item"));
            Assert.Throws<NullReferenceException>(() => s["x"] = null);
            Assert.Null(StoreFactory.CreateArrayDictStore("a", true, 4));   // there is no synchronized array store
        }

        [Theory]
        [InlineData("list")] [InlineData("listsync")] [InlineData("listlock")]
        public void ListStoreSortsSearchesAndCopies(string kind)
        {
            IStoreList s = kind == "list" ? StoreFactory.CreateListStore("l", false, typeof(string))
                : kind == "listsync" ? StoreFactory.CreateListStore("l", true, typeof(string))
                : StoreFactory.CreateListLockStore("l", typeof(string));
            IComparer cmp = Comparer.Default;
            foreach (string i in new[] { "5", "1", "4", "1", "3" })
                s.Add(i, cmp);                    // sorted add
            Assert.Equal(new object[] { "1", "1", "3", "4", "5" }, s.GetItemList());
            Assert.Equal(2, s.BinarySearch("3"));
            Assert.True(s.BinarySearch("2") < 0);
            Assert.Equal(3, s.Search("4", cmp));
            Assert.Equal(-1, s.Search("1", cmp, 2));
            Assert.Equal(new object[] { "4", "5" }, s.GetItemList(3));
            s.Add("9");                             // plain add appends
            s.Sort(new Reverse());
            Assert.Equal(new object[] { "9", "5", "4", "3", "1", "1" }, s.GetItemList());
            Assert.Equal(0, s.Remove("9"));
            Assert.Equal(-1, s.Remove("42"));

            IStoreList copy = StoreFactory.CreateListStore("c", false, typeof(string));
            copy.CopyFrom(s, 3);
            Assert.Equal(new object[] { "1", "1" }, copy.GetItemList());
            string[] arr = new string[6];
            s.CopyTo(arr, 1);
            Assert.Equal(new[] { null, "5", "4", "3", "1", "1" }, arr);
            Assert.Throws<ArgumentNullException>(() => s.Add(null, cmp));
            Assert.Throws<ArgumentNullException>(() => s.Add("1", null));
        }

        [Theory]
        [InlineData(false)] [InlineData(true)]
        public void BinarySortedListKeepsOrder(bool synchronized)
        {
            ISortedList s = StoreFactory.CreateBinarySortedList("b", synchronized, typeof(string));
            foreach (string i in new[] { "7", "2", "9", "2", "5" })
                s.Add(i);
            Assert.Equal(new object[] { "2", "2", "5", "7", "9" }, s.GetItemList());
            Assert.Equal(3, s.BinarySearch("7"));
            Assert.Equal(4, s.SequentialSearch("9", Comparer.Default));
            Assert.Equal(2, s.Remove("5"));
            Assert.Equal(-1, s.Remove("6"));
            s.Sort(new Reverse());
            Assert.Equal(new object[] { "9", "7", "2", "2" }, s.GetItemList());
            s.RemoveRange(0, 2);
            Assert.Equal(2, s.Count());
        }

        [Fact]
        public void BinarySortedListKeepsItsComparersOrder()
        {
            ISortedList s = StoreFactory.CreateBinarySortedList("b", false, 8, typeof(string), new Reverse());
            foreach (string i in new[] { "5", "3", "4", "1", "2" })
                s.Add(i);
            Assert.Equal(new object[] { "5", "4", "3", "2", "1" }, s.GetItemList());
            ISortedList t = StoreFactory.CreateBinarySortedList("t", true, typeof(string));
            foreach (string i in new[] { "5", "1", "3" })
                t.Add(i);
            t.Sort(new Reverse());
            t.Add("4"); t.Add("2");
            Assert.Equal(new object[] { "5", "4", "3", "2", "1" }, t.GetItemList());
        }

        [Fact]
        public void SortedKeyListFindsAllItemsOfAKey()
        {
            ISortedKeyList s = StoreFactory.CreateBinarySortedKeyList("k", false, 4);
            KeyedItem b1 = new KeyedItem("b", 1), a = new KeyedItem("a", 2), c = new KeyedItem("c", 3), b2 = new KeyedItem("b", 4);
            s.Add("b", b1); s.Add("a", a); s.Add("c", c); s.Add("b", b2); s.Add("b", new KeyedItem("b", 5));
            Assert.Equal(new[] { "a", "b", "b", "b", "c" }, Array.ConvertAll(s.GetItemList(), i => ((KeyedItem)i).Key));
            Assert.Same(a, s.ItemAt(0));
            Assert.Equal(3, s.GetAll("b").Length);
            Assert.Empty(s.GetAll("x"));
            Assert.Same(c, s["c"]);
            Assert.False(s.Contains("x"));
            s.Remove("a");
            Assert.Null(s.Get("a"));
            Assert.Throws<ArgumentNullException>(() => s.Add("d", null));
            Assert.Throws<ArgumentOutOfRangeException>(() => s.ItemAt(4));
            Assert.Null(StoreFactory.CreateBinarySortedKeyList("k", true, 4));
        }
    }

    static class Seq
    {
        public static int[] OrderBy(this int[] a) { Array.Sort(a); return a; }
    }
}
