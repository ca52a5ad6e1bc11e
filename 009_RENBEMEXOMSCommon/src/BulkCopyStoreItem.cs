/*
 * Groups, under one table name, a list store of items, an array of column names and a DataSet; the
 * constructor creates only the empty item list, leaving the column array and DataSet null until a
 * caller assigns them.
 */
using System.Data;

namespace RENBEMEX.OMS.Common
{
    public class BulkCopyStoreItem
    {
        string m_TableName;

        IStoreList m_ItemList;

        string[] m_datacolumnarray;

        DataSet m_DataSet;

        public string TableName
        {
            get
            {
                return m_TableName;
            }
            set
            {
                m_TableName = value;
            }
        }

        public IStoreList ItemList
        {
            get
            {
                return m_ItemList;
            }
            set
            {
                m_ItemList = value;
            }
        }

        public string[] Datacolumnarray
        {
            get
            {
                return m_datacolumnarray;
            }
            set
            {
                m_datacolumnarray = value;
            }
        }

        public DataSet DataSet
        {
            get
            {
                return m_DataSet;
            }
            set
            {
                m_DataSet = value;
            }
        }

        public BulkCopyStoreItem(string tablename)
        {
            m_TableName = tablename;
            // A new list for each instance, so items for different tables never share a list.
            m_ItemList = StoreFactory.CreateListStore("", false, typeof(object));
        }
    }
}
