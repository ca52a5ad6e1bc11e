using System;
using System.Collections;
using System.ComponentModel;

using RENBEMEX.OMS.Common;

namespace RENBEMEX.OMS.CustomDataSource
{
    /// <summary>
    /// Base of the bindable data sources: holds the name, item type, behaviour, shown columns and current sort,
    /// raises ListChanged, and answers the binding questions from the behaviour flags. The list itself is the subclass's.
    /// </summary>
    public abstract class BaseDataSource : ICustomDataSource
    {
        #region Private Fields

        private string m_Name;
        private Type m_ItemType;
        private DataSourceBehaviour m_Behaviour;
        private PropertyDescriptorCollection m_ItemProperties;
        private PropertyDescriptor m_SortProperty;
        private ListSortDirection m_SortDirection = ListSortDirection.Ascending;
        private object m_SyncRoot = new object();

        #endregion

        public event ListChangedEventHandler ListChanged;

        protected BaseDataSource(string name, Type type, DataSourceBehaviour behaviour)
        {
            m_Name = name;
            m_ItemType = type;
            m_Behaviour = behaviour;
        }

        #region Properties

        public string Name
        {
            get { return m_Name; }
        }

        public Type ItemType
        {
            get { return m_ItemType; }
        }

        public DataSourceBehaviour Behaviour
        {
            get { return m_Behaviour; }
        }

        /// <summary>
        /// The shown columns, as binding sees them through ITypedList.
        /// </summary>
        public PropertyDescriptorCollection ItemProperties
        {
            get { return m_ItemProperties; }
            set { m_ItemProperties = value; }
        }

        public ListSortDirection SortDirection
        {
            get { return m_SortDirection; }
        }

        public PropertyDescriptor SortProperty
        {
            get { return m_SortProperty; }
        }

        public bool IsSorted
        {
            get { return m_SortProperty != null; }
        }

        public bool IsReadOnly
        {
            get { return (m_Behaviour & (DataSourceBehaviour.AllowEdit | DataSourceBehaviour.AllowNew | DataSourceBehaviour.AllowRemove)) == DataSourceBehaviour.None; }
        }

        public object SyncRoot
        {
            get { return m_SyncRoot; }
        }

        public bool AllowEdit
        {
            get { return (m_Behaviour & DataSourceBehaviour.AllowEdit) == DataSourceBehaviour.AllowEdit; }
        }

        public bool AllowNew
        {
            get { return (m_Behaviour & DataSourceBehaviour.AllowNew) == DataSourceBehaviour.AllowNew; }
        }

        public bool AllowRemove
        {
            get { return (m_Behaviour & DataSourceBehaviour.AllowRemove) == DataSourceBehaviour.AllowRemove; }
        }

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        #endregion

        #region Protected Methods

        protected void ONListChange(ListChangedEventArgs e)
        {
            ListChangedEventHandler handler = ListChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void ONSortChanged(PropertyDescriptor property, ListSortDirection direction)
        {
            m_SortProperty = property;
            m_SortDirection = direction;
        }

        #endregion

        #region IBindingList / ITypedList

        public object AddNew()
        {
            if (!AllowNew)
                throw new NotSupportedException("DataSourceBehaviour.AllowNew is not set.");

            object item = Activator.CreateInstance(m_ItemType);
            AddNewItem(item);
            return item;
        }

        // Searching walks the list, so no index is kept for a property.
        public void AddIndex(PropertyDescriptor property)
        {
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return m_ItemProperties;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return m_Name;
        }

        #endregion

        #region Abstract Members

        public abstract int Add(object value);
        public abstract void Clear();
        public abstract bool Contains(object value);
        public abstract int IndexOf(object value);
        public abstract void Insert(int index, object value);
        public abstract void Remove(object value);
        public abstract void RemoveAt(int index);
        public abstract object this[int index] { get; set; }
        public abstract object this[int index, string column] { get; set; }
        public abstract bool IsFixedSize { get; }
        public abstract void CopyTo(Array array, int index);
        public abstract int Count { get; }
        public abstract bool IsSynchronized { get; }
        public abstract IEnumerator GetEnumerator();

        public abstract bool SupportsSorting { get; }
        public abstract bool SupportsSearching { get; }
        public abstract int AddNewItem(object value);
        public abstract void ApplySort(string column);
        public abstract void ApplySort(string column, ListSortDirection direction);
        public abstract void ApplySort(PropertyDescriptor property, ListSortDirection direction);
        public abstract void RemoveSort();
        public abstract int Find(string column, object key);
        public abstract int Find(PropertyDescriptor property, object key);
        public abstract int Find(string propertyName, int pos, string partialKey);
        public abstract int Find(PropertyDescriptor property, int pos, string partialKey);
        public abstract int Find(int startPos, string cond, params object[] values);
        public abstract object Search(string column, object key);

        public abstract object[] ToArray();
        public abstract object[] ToArray(bool fromFiltered);
        public abstract object[] ToArray(string column);
        public abstract object[] ToArray(string column, bool fromFiltered);
        public abstract object[] ToColumnArray(string column);
        public abstract object[] ToColumnArray(string column, bool fromFiltered);

        public abstract double Sum(string column);
        public abstract double Sum(string column, string filter, params object[] values);
        public abstract double Avg(string column);
        public abstract double Avg(string column, string filter, params object[] values);
        public abstract double Max(string column);
        public abstract double Max(string column, string filter, params object[] values);
        public abstract double Min(string column);
        public abstract double Min(string column, string filter, params object[] values);

        public abstract void FilterCopy(ArrayList list, string filter, params object[] values);
        public abstract void FilterCopy(ICustomDataSource dataSource, string filter, params object[] values);
        public abstract int ApplyFilter(string filter, params object[] values);
        public abstract void RemoveFilter();

        public abstract bool ValidateItemForCurrentFilter(object obj);
        public abstract void ItemUpdated(object obj);
        public abstract object Get(string column, object key);
        public abstract void HandleItemUpdate(string column, object key, bool isVisibleBeforeUpdate, bool isVisibleAfterUpdate);

        public abstract ICustomDataSource CreateInstance();

        #endregion
    }
}
