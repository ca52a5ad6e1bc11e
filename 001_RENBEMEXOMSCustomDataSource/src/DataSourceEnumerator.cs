using System;
using System.Collections;

using RENBEMEX.OMS.Common;

namespace RENBEMEX.OMS.CustomDataSource
{
    /// <summary>
    /// Walks a data source by index, from its first item to its last.
    /// </summary>
    public class DataSourceEnumerator : ICustomEnumerator
    {
        private IList m_DataSource;
        private int m_Position = -1;

        public DataSourceEnumerator(IList dataSource)
        {
            m_DataSource = dataSource;
        }

        public int Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public object Current
        {
            get
            {
                if (m_Position < 0 || m_Position >= m_DataSource.Count)
                    throw new InvalidOperationException("The enumerator is not positioned on an item.");

                return m_DataSource[m_Position];
            }
        }

        public bool MoveNext()
        {
            if (m_Position < m_DataSource.Count)
                m_Position++;

            return m_Position < m_DataSource.Count;
        }

        public void Reset()
        {
            m_Position = -1;
        }
    }
}
