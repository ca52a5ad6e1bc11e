namespace RENBEMEX.OMS.CustomDataSource
{
    /// <summary>
    /// The filter currently applied to a data source: the filter, its positional values and whether it was unique.
    /// </summary>
    public class FilterInfo
    {
        private IDataFilter m_DataFilter;
        private object[] m_FilterValues;
        private bool m_Unique;

        public IDataFilter DataFilter
        {
            get { return m_DataFilter; }
            set { m_DataFilter = value; }
        }

        public object[] FilterValues
        {
            get { return m_FilterValues; }
            set { m_FilterValues = value; }
        }

        public bool Unique
        {
            get { return m_Unique; }
            set { m_Unique = value; }
        }
    }
}
