/*
 * Keeps a bindable, sortable and filterable list of typed items in a store list and raises
 * list-change notifications for edits. While no filter is active ItemList holds all items;
 * applying a filter snapshots everything into ItemListCopy and leaves in ItemList only the items
 * that pass, so edits made under a filter update both lists and RemoveFilter restores ItemList
 * from the copy. Sorting, sorted insertion and distinct-value extraction go through a
 * PropertyComparer whose property is resolved from the item type's PropertyUsage attributes. Key
 * searches, aggregates and copy functions read the full copy while filtered, whereas positional
 * access and Count use the visible list. Constructors build the store before sorting and create
 * the filter record last, and most members read that record.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;

using RENBEMEX.OMS.Common;

namespace RENBEMEX.OMS.CustomDataSource
{
    /// <summary>
    /// Subclasses supply the BuildData overloads that turn a data reader or another source into
    /// items; the reader overload feeds the reader constructor, and the rest of the list behaviour
    /// is implemented here on top of the store lists.
    /// </summary>
    public abstract class ListDataSource : BaseDataSource
    {
        #region Protected Fields

        /// <summary>
        /// Used for ordered insertion in AddNewItem, ItemUpdated and HandleItemUpdate and for
        /// ApplySort; ApplySortCore changes its property and direction, so later inserts follow the
        /// latest sort.
        /// </summary>
        protected PropertyComparer DataComparer;

        #endregion

        #region Private Fields

        /// <summary>
        /// All property descriptors of the item type, looked up by column name by the indexers,
        /// Find, Get, aggregates and sorting; PropertyDescriptorCollection returns null for a name
        /// it does not hold.
        /// </summary>
        private PropertyDescriptorCollection ItemAllProperties = null;

        /// <summary>
        /// The visible items: every item when unfiltered, only passing items when a filter is
        /// active. Indexes sent to listeners in change events refer to this list.
        /// </summary>
        private IStoreList ItemList = null;

        /// <summary>
        /// Secondary sorted lists keyed by the comparer that ordered them, managed by AddIndex and
        /// RemoveIndex.
        /// </summary>
        private IStoreDict Indexes = null;

        // Filter Implementation
        private FilterInfo DataFilterInfo = null;
        /// <summary>
        /// The full unfiltered item set, created by the first filter and kept in step by Add,
        /// Insert, Remove, RemoveAt and Clear only while a filter is active; RemoveFilter empties
        /// it again.
        /// </summary>
        private IStoreList ItemListCopy = null;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Called by the data-reader constructor before the store is created, so ItemList is still
        /// null while it runs.
        /// </summary>
        protected abstract System.Collections.ArrayList BuildData(IDataReader dataReader);

        protected abstract System.Collections.ArrayList BuildData(ListDataSource dataSource);

        #endregion

        #region IList Implementation

        public override int Add(object value)
        {
            // Shares AddNewItem so both entry points get the same filter and sort handling and
            // return the same index.
            return AddNewItem(value);
        }

        public override void Clear()
        {
            // When filtered the copy is cleared too, otherwise the items would come back on
            // RemoveFilter; a single Reset replaces per-item notifications.
            ItemList.Clear();

            if (DataFilterInfo.DataFilter != null)
                ItemListCopy.Clear();

            ONListChange(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public override bool Contains(object value)
        {
            return ItemList.Contains(value);
        }

        public override int IndexOf(object value)
        {
            return ItemList.IndexOf(value);
        }

        public override void Insert(int index, object value)
        {
            // A positional insert could break the order of a sorted source, so it is refused when
            // the ISSorted flag is set.
            if ((this.Behaviour & DataSourceBehaviour.ISSorted) == DataSourceBehaviour.ISSorted)
                throw new Exception("The method or operation is not implemented for DataSourceBehaviour.ISSorted.");

            if (DataFilterInfo.DataFilter == null)
            {
                ItemList.Insert(index, value);
                ONListChange(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
                return;
            }
            
            // Under a filter the item is shown at the requested index only if it passes, but it is
            // appended to the end of the copy either way so it survives RemoveFilter.
            if (DataFilterInfo.DataFilter.Filter(value, DataFilterInfo.FilterValues))
            {
                ItemList.Insert(index, value);
                ONListChange(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
            }
            ItemListCopy.Add(value);
        }

        public override void Remove(object value)
        {
            // Starts at -1 so that a value hidden by the filter is removed from the copy alone and
            // raises no event.
            int removeIndex = -1;

            if (DataFilterInfo.DataFilter == null)
            {
                removeIndex = ItemList.IndexOf(value);                
                ItemList.RemoveAt(removeIndex);
            }
            else
            {
                if (DataFilterInfo.DataFilter.Filter(value, DataFilterInfo.FilterValues))
                {
                    if (DataComparer == null)
                    {
                        removeIndex = ItemList.IndexOf(value);
                    }
                    else
                    {
                        removeIndex = ItemList.IndexOf(value);        
                    }
                                        
                    ItemList.RemoveAt(removeIndex);
                }

                // The copy holds every item regardless of visibility, so the value is removed from
                // it in both the passing and the hidden case.
                int remIndex = ItemListCopy.IndexOf(value);
                ItemListCopy.RemoveAt(remIndex);                

                // Hidden by the filter: removed, but nothing in view changed.
                if (removeIndex < 0)
                    return;
            }

            if (removeIndex >= 0)
            {
                // The event carries the position the item had in the visible list before it was
                // removed.
                ONListChange(new ListChangedEventArgs(ListChangedType.ItemDeleted, removeIndex));
                return;
            }

            throw new ArgumentException("value not found", "value");
        }

        public override void RemoveAt(int index)
        {
            // The copy entry is found by reading ItemList[index] before that entry is removed
            // below; swapping the two steps would look up a different item.
            if (DataFilterInfo.DataFilter != null)
                ItemListCopy.RemoveAt(ItemListCopy.IndexOf(ItemList[index]));

            ItemList.RemoveAt(index);
            ONListChange(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        /// <summary>
        /// Reads or writes one column of the visible item at index through its property descriptor,
        /// resolved by name in ItemAllProperties.
        /// </summary>
        public override object this[int index, string column]
        {
            get
            {
                PropertyComparer propComp = DataComparer.CreateInstance();
                propComp.SetComparerProperty(column);
                propComp.RestrictSecondSorting = true;

                return ItemAllProperties[column].GetValue(ItemList[index]);
            }
            set
            {
                PropertyComparer propComp = DataComparer.CreateInstance();
                propComp.SetComparerProperty(column);
                propComp.RestrictSecondSorting = true;

                ItemAllProperties[column].SetValue(ItemList[index], value);
            }
        }

        /// <summary>
        /// Plain positional access on the visible list; setting an entry does not touch the copy or
        /// raise a change event.
        /// </summary>
        public override object this[int index]
        {
            get
            {
                return ItemList[index];
            }
            set
            {
                ItemList[index] = value;
            }
        }

        public override bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region ICollection Implementation

        public override void CopyTo(System.Array array, int index)
        {
            ItemList.CopyTo(array, index);
        }

        /// <summary>
        /// Returns the total number of items in the DataSource.
        /// </summary>
        public override int Count
        {
            get
            {
                // Counts only visible items; ToString reports the unfiltered total next to it.
                return ItemList.Count();
            }
        }

        public override bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IEnumerable Implementation

        /// <summary>
        /// Returns an IEnumerator for this DataSource instance.
        /// </summary>
        /// <returns>An IEnumerator instance.</returns>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            // The enumerator receives this data source rather than the underlying store.
            return new DataSourceEnumerator(this);
        }

        #endregion

        #region IBindingList implementation

        #region SuppportsProperties

        public override bool SupportsSorting
        {
            get
            {
                return true;
            }
        }
        		
        public override bool SupportsSearching
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Returns the position in the visible list, placing the item through DataComparer when one
        /// is set, and raises ItemAdded for a non-negative result. Under a filter a failing item
        /// goes only into the copy and the result is its negated copy position, so if the copy's
        /// Add returns 5 the method returns -5 and raises no event.
        /// </summary>
        public override int AddNewItem(object value)
        {
            int	changeIndex = -1;
            if (DataFilterInfo.DataFilter == null)
            {
                if (DataComparer == null)
                    changeIndex = ItemList.Add(value);
                else
                    changeIndex = ItemList.Add(value, DataComparer);
            }
            else
            {
                if (DataFilterInfo.DataFilter.Filter(value, DataFilterInfo.FilterValues))
                {
                    if (DataComparer != null)
                        changeIndex = ItemList.Add(value, DataComparer);
                    else
                        changeIndex = ItemList.Add(value);

                    // A passing item is also appended to the copy, so both lists carry it and
                    // RemoveFilter keeps it.
                    ItemListCopy.Add(value);
                }
                else
                    changeIndex  = (-1) * ItemListCopy.Add(value);
            }
            
            if (changeIndex >= 0)
            {
                ONListChange(new ListChangedEventArgs(ListChangedType.ItemAdded, changeIndex));
            }

            return changeIndex;
        }
				
        public override void ApplySort(string column)
        {
            // Reuses the direction currently reported by the base class's SortDirection.
            ApplySort(column, SortDirection);
        }

        public override void ApplySort(string column, System.ComponentModel.ListSortDirection direction)
        {
            // The column name is resolved against the full descriptor set, not only the displayed
            // columns.
            PropertyDescriptor property = ItemAllProperties[column];
            ApplySort(property, direction);
        }

        public override void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            ApplySortCore(property, direction);
        }

        private void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            // Re-targets the shared DataComparer at the property by name on the item type; a
            // property that is missing, has no PropertyUsage attribute or has a negative Index is
            // rejected here.
            if (DataComparer.SetComparerProperty(this.ItemType, property.Name) == PropertyComparer.INVALID_PROPERTYID)
                throw new ArgumentException("Invalid Sort property while ApplySort", "property");

            DataComparer.SortDirection = direction;
            // Only the visible list is sorted; while filtered the copy keeps its order until
            // RemoveFilter restores it and sorts again.
            ItemList.Sort(DataComparer);

            this.ONSortChanged(property, direction);
            // One Reset follows the sort because any item may have moved.
            this.ONListChange(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.Reset, -1, -1));
        }

        public override void RemoveSort()
        {
            //the sort is fixed on the data source.
        }

        public override int Find(string column, object key)
        {
            PropertyDescriptor property = ItemAllProperties[column];
            return Find(property, key);
        }

        public override object Search(string column, object key)
        {
            // Search returns the item itself through Get, while Find returns a position.
            return Get(column, key);
        }

        /// <summary>
        /// Linear scan of the visible list with object.Equals, so boxed values match by value and
        /// type: an int key does not match a long property. Returns the first matching position or
        /// -1.
        /// </summary>
        public override int Find(PropertyDescriptor property, object key)
        {
            int recordCount = ItemList.Count();
            for (int searchIndex=0; searchIndex<recordCount; searchIndex++)
            {
                if (object.Equals(property.GetValue(ItemList[searchIndex]), key))
                    return searchIndex;
            }

            return -1;
        }

        public override int Find(string propertyName, int pos, string partialKey)
        {
            PropertyDescriptor property = ItemAllProperties[propertyName];
            return Find(property, pos, partialKey);
        }

        /// <summary>
        /// Prefix match on each value's string form starting at pos, with a negative pos treated as
        /// 0 and null values read as an empty string. For values "AB1" and "AB2" with partialKey
        /// "AB", pos 1 returns 1. StartsWith compares case-sensitively.
        /// </summary>
        public override int Find(PropertyDescriptor property, int pos, string partialKey)
        {
            if (pos < 0)
                pos = 0;

            int totalCount = ItemList.Count();
            for (int posIndex=pos; posIndex<totalCount; posIndex++)
            {
                if (Convert.ToString(property.GetValue(ItemList[posIndex])).StartsWith(partialKey))
                    return posIndex;
            }

            return -1;
        }

        /// <summary>
        /// Parses cond into a filter on every call and scans from startPos; while a source filter
        /// is active it scans the unfiltered copy, so the returned position refers to the copy, not
        /// to the visible list.
        /// </summary>
        public override int Find(int startPos, string cond, params object[] values)
        {
            if (startPos < 0)
                startPos = 0;

            // Get the filter
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, cond);
            IStoreList outputList = null;
            if (DataFilterInfo.DataFilter == null)
                outputList = ItemList;
            else
                outputList = ItemListCopy;

            int listCount = outputList.Count();

            for (int index=startPos; index < listCount; index++)
            {
                if (dataFilter.Filter(outputList[index], values))
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Virtual so subclasses can choose other columns; both collections come from the
        /// PropertyUsage metadata of the item type.
        /// </summary>
        protected virtual void BuildColumnProfile(System.Type type)
        {
            // Get the nonvolatile & non-hidden properties which will form the columns of the table
            ItemProperties = PropertyUsage.GetShownProperties(type);

            // Get the volatile & hidden properties also, for search purpose
            ItemAllProperties = PropertyUsage.GetShownProperties(type, true);
        }

        #endregion

        #region Filter implementation

        /// <summary>
        /// A fresh record has a null DataFilter, which every member treats as unfiltered; all
        /// constructors call this last.
        /// </summary>
        private void BuildFilterInfo()
        {
            // Initialize Filter
            DataFilterInfo = new FilterInfo();
        }

        #endregion

        protected void ItemChanged()
        {
            System.Console.WriteLine(" changed");
        }

        public void OnPropertyChange(string propertyName, object oldValue, object newValue)
        {
        }

        private object[] ToArrayCore(IStoreList storeList)
        {
            return storeList.GetItemList();
        }

        /// <summary>
        /// While filtered this returns the full item set, because the copy is chosen whenever a
        /// filter is active.
        /// </summary>
        public override object[] ToArray()
        {
            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            return ToArrayCore(storeList);
        }

        public override object[] ToArray(bool fromFiltered)
        {
            // true returns only the visible items; false defers to ToArray(), which yields all
            // items.
            if (!fromFiltered)
                return ToArray();

            return ToArrayCore(ItemList);
        }

        /// <summary>
        /// Returns one item per distinct value of column, skipping null items and items whose value
        /// is null. A fresh comparer keyed on column checks each item against those already kept
        /// and adds new ones through that comparer; for values B, A, B, null the result holds the
        /// first B item and the A item.
        /// </summary>
        private object[] ToArrayCore(IStoreList storeList, string column)
        {
            PropertyComparer propComp = DataComparer.CreateInstance();
            propComp.SetComparerProperty(column);
            propComp.RestrictSecondSorting = true;

            PropertyDescriptor property = ItemAllProperties[column];

            IStoreList cloneStoreList = StoreFactory.CreateListStore("", false, 10, ItemType);

            int listCount = storeList.Count();
            for (int index=0; index<listCount; index++)
            {
                if (storeList[index] == null)
                    continue;

                if (property.GetValue(storeList[index]) == null)
                    continue;

                if (cloneStoreList.Search(storeList[index], propComp) == -1)
                    cloneStoreList.Add(storeList[index], propComp);
            }

            return cloneStoreList.GetItemList();
        }

        public override object[] ToArray(string column)
        {
            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            return ToArrayCore(storeList, column);
        }

        public override object[] ToArray(string column, bool fromFiltered)
        {
            if (!fromFiltered)
                return ToArray(column);

            return ToArrayCore(ItemList, column);
        }

        /// <summary>
        /// Projects column from every item in list order, nulls included, so the result has exactly
        /// one entry per item.
        /// </summary>
        private object[] ToColumnArrayCore(IStoreList storeList, string column)
        {
            PropertyComparer propComp = DataComparer.CreateInstance();
            propComp.SetComparerProperty(column);
            propComp.RestrictSecondSorting = true;

            PropertyDescriptor property = ItemAllProperties[column];

            IStoreList cloneStoreList = StoreFactory.CreateListStore("", false, 10);

            int listCount = storeList.Count();
            for (int index=0; index< listCount; index++)
            {
                cloneStoreList.Add(property.GetValue(storeList[index]));
            }

            return cloneStoreList.GetItemList();
        }

        public override object[] ToColumnArray(string column)
        {
            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            return ToColumnArrayCore(storeList, column);
        }

        public override object[] ToColumnArray(string column, bool fromFiltered)
        {
            if (!fromFiltered)
                return ToColumnArray(column);

            return ToColumnArrayCore(ItemList, column);
        }

        #region Aggregation operators implementation

        public override double Sum(string column)
        {
            double result = 0;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();

            for (int index=0; index < listCount; index++)
            {
                result = result + Convert.ToDouble(property.GetValue(storeList[index]));
            }

            return result;
        }

        public override double Sum(string column, string filter, params object[] values)
        {
            // The filter passed here is parsed for this call only and is separate from the applied
            // filter; a value counts only when its item passes it.
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);

            double result = 0;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();

            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(storeList[index], values))
                    result = result + Convert.ToDouble(property.GetValue(storeList[index]));
            }

            return result;
        }

        /// <summary>
        /// Divides the total by the item count; with no items this is 0.0 divided by 0, which
        /// yields NaN rather than an exception.
        /// </summary>
        public override double Avg(string column)
        {
            double result = 0;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();

            for (int index=0; index < listCount; index++)
            {                
                result = result + Convert.ToDouble(property.GetValue(storeList[index]));
            }

            return (result/storeList.Count());
        }
		
        /// <summary>
        /// Only matching items enter the total and filteredCount, so values 4 and 8 on two matches
        /// give 6, and no matches give NaN.
        /// </summary>
        public override double Avg(string column, string filter, params object[] values)
        {
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);

            double result = 0;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();

            int filteredCount = 0;
            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(storeList[index], values))
                {
                    result = result + Convert.ToDouble(property.GetValue(storeList[index]));
                    filteredCount++;
                }
            }

            return (result/filteredCount);
        }

        /// <summary>
        /// Starts at double.MinValue, which is returned when there are no items. Each value is
        /// parsed from its ToString text, so it has to read as a number in the current culture.
        /// </summary>
        public override double Max(string column)
        {
            double result = double.MinValue;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();

            object propValue = null;
            for (int index=0; index < listCount; index++)
            {
                propValue = property.GetValue(storeList[index]);
                result = System.Math.Max(result, double.Parse(propValue.ToString()));
            }

            return result;
        }

        public override double Max(string column, string filter, params object[] values)
        {
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);

            double result = double.MinValue;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();
            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(storeList[index], values))
                    result = System.Math.Max(result, Convert.ToDouble(property.GetValue(storeList[index])));
            }

            return result;
        }

        /// <summary>
        /// Starts at double.MaxValue, which is returned for an empty list; nulls convert to 0 and
        /// so become the minimum for non-negative data.
        /// </summary>
        public override double Min(string column)
        {
            double result = double.MaxValue;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();
            for (int index=0; index < listCount; index++)
            {
                result = System.Math.Min(result, Convert.ToDouble(property.GetValue(storeList[index])));
            }

            return result;
        }

        public override double Min(string column, string filter, params object[] values)
        {
            // Returns double.MaxValue when no item passes the filter.
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);

            double result = double.MaxValue;

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            PropertyDescriptor property = ItemAllProperties[column];

            int listCount = storeList.Count();

            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(storeList[index], values))
                    result = System.Math.Min(result, Convert.ToDouble(property.GetValue(storeList[index])));
            }

            return result;
        }

        #endregion

        #region  Copy Functions

        public override void FilterCopy(System.Collections.ArrayList list, string filter, params object[] values)
        {
            // Empties the caller's list first, then appends matching items in source order; while
            // filtered it draws from all items, not only the visible ones.
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);
            
            // Clear the list
            list.Clear();

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            int listCount = storeList.Count();
            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(storeList[index], values))
                    list.Add(storeList[index]);
            }
        }

        public override void FilterCopy(ICustomDataSource dataSource, string filter, params object[] values)
        {
            // The target is not cleared, and each match goes through the target's AddNewItem, so
            // the target's own add rules decide where it lands.
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);

            IStoreList storeList = null;
            if (DataFilterInfo.DataFilter == null)
                storeList = ItemList;
            else
                storeList = ItemListCopy;

            int listCount = storeList.Count();
            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(storeList[index], values))
                    dataSource.AddNewItem(storeList[index]);
            }
        }

        #endregion

        /// <summary>
        /// Empty when no sort property is set; RemoveFilter looks this name up, and an empty name
        /// finds no descriptor, so no re-sort takes place.
        /// </summary>
        public string SortedColumn
        {
            get
            {
                if (this.SortProperty == null)
                    return "";
                else
                    return this.SortProperty.Name;
            }
        }

        /// <summary>
        /// Constructs an instance of ListDataSource using the parameters specified
        /// </summary> <param name="name">Name of the DataSource</param>
        /// <param name="behaviour">Instance Behaviour</param> 
        /// <param name="type">Type of the items which this DataSource will hold</param>
        /// <param name="comparer">PropertyComparer for sorting</param>
        public ListDataSource(string name, DataSourceBehaviour behaviour, System.Type type, PropertyComparer comparer) : base(name, type, behaviour)
        {
            // The comparer is required because sorting, sorted inserts and distinct extraction all
            // call it.
            if (comparer == null)
                throw new System.ArgumentNullException("comparer", "PropertyComparer cannot be null.");

            if (type == null)
                throw new System.ArgumentNullException("type", "Type cannot be null.");

            DataComparer = comparer;

            // The store has to exist before ApplySort below, which sorts it; it starts with a
            // capacity of 100.
            ItemList = StoreFactory.CreateListStore(name, false, 100, type);
            
            // This path uses only DataComparer, ItemType and ItemList, so it runs before the
            // column profile and the filter record exist.
            if ((behaviour & DataSourceBehaviour.ISSorted) == DataSourceBehaviour.ISSorted)
            {
                ApplySort(comparer.Property, comparer.SortDirection);
            }

            // Index store created with an initial size of 3, keyed by comparer.
            Indexes = StoreFactory.CreateHybridDictStore(name, false, 3, typeof(IStoreList));
            
            BuildColumnProfile(type);

            BuildFilterInfo();
        }

        /// <summary>
        /// Constructs an instance of ListDataSource using the parameters specified
        /// </summary> <param name="name">Name of the DataSource</param>
        /// <param name="behaviour">Instance Behaviour</param> 
        /// <param name="type">Type of the items which this DataSource will hold</param>
        /// <param name="comparer">PropertyComparer for sorting</param>
        /// <param name="dataReader">IDataReader containing data</param>
        public ListDataSource(string name, DataSourceBehaviour behaviour, System.Type type, PropertyComparer comparer, IDataReader dataReader) : base(name, type, behaviour)
        {
            if (comparer == null)
                throw new System.ArgumentNullException("comparer", "PropertyComparer cannot be null.");

            if (type == null)
                throw new System.ArgumentNullException("type", "Type cannot be null.");

            if (dataReader == null)
                throw new System.ArgumentNullException("dataReader", "IDataReader cannot be null.");

            DataComparer = comparer;

            // Items are built from the reader first and handed to the store factory, so the store
            // starts already filled.
            System.Collections.ArrayList details = BuildData(dataReader);
            ItemList = StoreFactory.CreateListStore(name, false, type, details);

            if ((behaviour & DataSourceBehaviour.ISSorted) == DataSourceBehaviour.ISSorted)
            {
                ApplySort(comparer.Property, comparer.SortDirection);
            }

            Indexes = StoreFactory.CreateHybridDictStore(name, false, 3, typeof(ISortedList));

            BuildColumnProfile(type);
            BuildFilterInfo();
        }

        /// <summary>
        /// Constructs a new ListDataSource using the specified parameters
        /// </summary> 
        /// <param name="name">Name of this DataSource</param>
        /// <param name="behaviour">Instance Behaviour</param> 
        /// <param name="type">reference to a Type object, representing the type of items stored</param>
        /// <param name="comparer">PropertyComparer for sorting</param>
        /// <param name="items">A collection of items to initialize this DataSource with.</param>
        public ListDataSource(string name, DataSourceBehaviour behaviour, System.Type type, PropertyComparer comparer, System.Collections.ICollection items) : base(name, type, behaviour)
        {
            if (comparer == null)
                throw new System.ArgumentNullException("comparer", "PropertyComparer cannot be null.");

            if (type == null)
                throw new System.ArgumentNullException("type", "Type cannot be null.");

            if (items == null)
                throw new System.ArgumentNullException("items", "ICollection cannot be null.");

            DataComparer = comparer;

            // The given collection seeds the store directly before any sort.
            ItemList = StoreFactory.CreateListStore(name, false, type, items);
            if ((behaviour & DataSourceBehaviour.ISSorted) == DataSourceBehaviour.ISSorted)
            {
                ApplySort(comparer.Property, comparer.SortDirection);
            }

            Indexes = StoreFactory.CreateHybridDictStore(name, false, 3, typeof(ISortedList));

            BuildColumnProfile(type);
            BuildFilterInfo();
        }

        #region Filter implementation
        public override int ApplyFilter(string filter, params object[] values)
        {
            // Filters do not stack: a new filter is applied to the full copy, not to the current
            // view.
            return FilterItems(filter, false, values);
        }

        public override void RemoveFilter()
        {   
            // Calling this while unfiltered does nothing and raises no event.
            if (DataFilterInfo.DataFilter == null)
                return;
            
            ItemList.Clear();
            // Restores every item, including those added or removed while filtered, because those
            // edits were mirrored into the copy.
            ItemList.CopyFrom(ItemListCopy);
            
            // Reset Filter Info
            DataFilterInfo.DataFilter = null;
            DataFilterInfo.FilterValues = null;
            // The copy object is kept for reuse by the next filter and only emptied.
            ItemListCopy.Clear();

            // Reapply the current sorting
            PropertyDescriptor property = ItemAllProperties[SortedColumn];
            if (property != null)
                this.ApplySortCore(property, SortDirection);

            ONListChange(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        #endregion

        /// <summary>
        /// Snapshots ItemList into the copy only on the change from unfiltered to filtered; when a
        /// filter is already active the copy still holds the full set, so the new filter starts
        /// from all items. The copy is created sized to the current count. Returns the visible
        /// count afterwards, so 4 passing out of 10 gives 4.
        /// </summary>
        private int FilterItems(string filter, bool unique, params object[] values)
        {
            // Get the filter
            IDataFilter dataFilter = CustomFilter.GetFilter(this.ItemType, filter);

            // If the current list is not actually being filtered
            if (DataFilterInfo.DataFilter == null)
            {
                // Initialize the Unfiltered Copy
                if (ItemListCopy == null)
                {
                    ItemListCopy = StoreFactory.CreateListStore(this.Name, false, ItemList.Count(), this.ItemType);
                }
                else
                {
                    if (ItemListCopy.Count() > 0)
                        ItemListCopy.Clear();
                }

                ItemListCopy.CopyFrom(ItemList);
            }

            // Update Current Filter
            DataFilterInfo.DataFilter = dataFilter;
            DataFilterInfo.FilterValues = values;
            // The unique flag is recorded here and read nowhere else in this class.
            DataFilterInfo.Unique = unique;            

            // Clear the current list
            ItemList.Clear();

            // Filter Elements
            int listCount = ItemListCopy.Count();
            // Passing items keep the copy's order, which is the order the list had when it was
            // snapshot.
            for (int index=0; index < listCount; index++)
            {
                if (dataFilter.Filter(ItemListCopy[index], values))
                    ItemList.Add(ItemListCopy[index]);
            }

            // One Reset tells bound controls to reread the whole list.
            ONListChange(new ListChangedEventArgs(ListChangedType.Reset, -1));
            return ItemList.Count();
        }

        /// <summary>
        /// Builds a secondary index by sorting a snapshot of the visible items with comparer and
        /// stores it under that comparer; a second index for a comparer already registered is
        /// refused. Returns the number of items indexed.
        /// </summary>
        private int AddIndex(PropertyComparer comparer)
        {
            if (Indexes.Contains(comparer))
                throw new System.ArgumentException("Index already exists.", "comparer");

            object[] itemList = ItemList.GetItemList();
            Array.Sort(itemList, comparer);

            ISortedList newIndex = StoreFactory.CreateBinarySortedList(this.Name, false, ItemList.Count(), ItemType, comparer, itemList);
            Indexes[comparer] = newIndex;
            return newIndex.Count();
        }

        private void RemoveIndex(PropertyComparer comparer)
        {
            // An unknown comparer raises an exception rather than being ignored.
            if (!Indexes.Contains(comparer))
            {
                throw new System.ArgumentException("Invalid Index specified", "comparer");
            }

            Indexes.Remove(comparer);
        }

        public override bool ValidateItemForCurrentFilter(object obj)
        {
            // With no filter every item counts as valid.
            if (DataFilterInfo == null || DataFilterInfo.DataFilter == null)
                return true;

            if (DataFilterInfo.DataFilter.Filter(obj, DataFilterInfo.FilterValues))
                return true;

            return false;
        }        

        /// <summary>
        /// For use after an item's values change while filtered: a passing item that is not yet
        /// shown is inserted, in comparer order when DataComparer is set, and a failing one is
        /// taken out of the view. The copy is left alone because it already holds the item; without
        /// a filter nothing happens.
        /// </summary>
        public override void ItemUpdated(object obj)
        {
            if (DataFilterInfo == null || DataFilterInfo.DataFilter == null)
                return;

            if (DataFilterInfo.DataFilter.Filter(obj, DataFilterInfo.FilterValues))
            { 
                if (ItemList.Contains(obj) == false)
                {
                    // Add it
                    int index;
                    if (DataComparer == null)
                        index = ItemList.Add(obj);
                    else
                        index = ItemList.Add(obj, DataComparer);
                    if (index >= 0)
                    {
                        ONListChange(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
                    }
                }
            }
            else 
            {
                int	index = ItemList.IndexOf(obj);
                if (index >= 0)
                {
                    ItemList.RemoveAt(index);
                    ONListChange(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
                }
            }
        }

        /// <summary>
        /// Returns the first item whose column equals key by object.Equals, scanning all items
        /// while filtered; an unknown column or no match gives null.
        /// </summary>
        public override object Get(string column, object key)
        {
            PropertyDescriptor searchProperty = ItemAllProperties[column];
            if (searchProperty == null)
                return null;

            IStoreList outputList = null;
            if (DataFilterInfo.DataFilter == null)
                outputList = ItemList;
            else
                outputList = ItemListCopy;

            int listCount = outputList.Count();
            for (int index=0; index<listCount; index++)
            {
                if (object.Equals(searchProperty.GetValue(outputList[index]), key))
                    return outputList[index];
            }

            return null;
        }

        /// <summary>
        /// Turns a caller-reported visibility change into one list event. Visible before and after
        /// raises ItemChanged at the found position; visible then hidden removes the item from the
        /// view; hidden then visible fetches it by key from all items and inserts it. Without a
        /// filter only the visible-to-visible case does anything.
        /// </summary>
        public override void HandleItemUpdate(string column, object key, bool isVisibleBeforeUpdate, bool isVisibleAfterUpdate)
        {
            ListChangedType lstChangedType = ListChangedType.ItemChanged;

            if (isVisibleBeforeUpdate && isVisibleAfterUpdate)
            {
                // Item before and after updation was/is visible
                lstChangedType = ListChangedType.ItemChanged;
            }
            else
            {
                // No filter was applied then return
                if (DataFilterInfo.DataFilter == null)
                    return;

                if (isVisibleBeforeUpdate && isVisibleAfterUpdate == false)
                {
                    // Item was visible but after updation it may not be visible in the filtered list
                    lstChangedType = ListChangedType.ItemDeleted;
                }
                else if (isVisibleBeforeUpdate == false && isVisibleAfterUpdate)
                {
                    // Item before updation was not visible but after updation it will be visible
                    lstChangedType = ListChangedType.ItemAdded;
                }
            }

            int itemIndex = -1;
            object keyValue = null;
            PropertyDescriptor searchProperty = null;
            if (lstChangedType == ListChangedType.ItemChanged || lstChangedType == ListChangedType.ItemDeleted)
            {
                searchProperty = ItemAllProperties[column];
                if (searchProperty == null)
                    return;

                // Changed and deleted items are looked up in the visible list because the event
                // position must refer to it; a key that is not there ends the call with no event.
                IStoreList searchList = ItemList;

                int listCount = searchList.Count();
                for (int searchCounter=0; searchCounter<listCount; searchCounter++)
                {
                    keyValue = searchProperty.GetValue(searchList[searchCounter]);
                    if (object.Equals(keyValue, key))
                    {
                        itemIndex = searchCounter;
                        break;
                    }
                }

                if (itemIndex == -1)
                    return;
            }

            if (lstChangedType == ListChangedType.ItemChanged)
            {
                lstChangedType = ListChangedType.ItemChanged;
                ONListChange(new ListChangedEventArgs(lstChangedType, itemIndex, searchProperty));
            }
            else if (lstChangedType == ListChangedType.ItemDeleted)
            {
                ItemList.RemoveAt(itemIndex);
                ONListChange(new ListChangedEventArgs(ListChangedType.ItemDeleted, itemIndex));
            }
            else if (lstChangedType == ListChangedType.ItemAdded)
            {
                int index;
                // The item is fetched from the full set because it is not yet in the visible list.
                keyValue = Get(column, key);
                if (DataComparer == null)
                    index = ItemList.Add(keyValue);
                else
                    index = ItemList.Add(keyValue, DataComparer);
                
                if (index >= 0)
                    ONListChange(new ListChangedEventArgs(lstChangedType, index));
            }
        }

        /// <summary>
        /// Shows the visible count, plus the total while filtered, so 3 visible of 10 gives {Count
        /// 3/10}.
        /// </summary>
        public override string ToString()
        {
            if (DataFilterInfo.DataFilter == null)
                return base.ToString() + "{Count " + Count + "}";

            return base.ToString() + "{Count " + Count + "/" + ItemListCopy.Count() + "}";
        }
    }
}
