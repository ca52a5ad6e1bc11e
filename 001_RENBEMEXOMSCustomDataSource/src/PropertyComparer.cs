/*
 * Orders items by one property that is chosen through PropertyUsage metadata. SetComparerProperty
 * checks the property against the item type, then stores its descriptor and its PropertyUsage
 * Index; subclasses provide CompareResult for the raw ascending order and CreateInstance for a
 * fresh comparer, and Compare negates the result for descending order. The constructor resolves
 * its property before ComparerType is assigned, so the one-argument SetComparerProperty can only
 * be used once construction has finished.
 */
using System;

using RENBEMEX.OMS.Common;

namespace RENBEMEX.OMS.CustomDataSource
{
    public abstract class PropertyComparer : IPropertyComparer, System.Collections.IComparer
    {
        #region Public Constants

        /// <summary>
        /// Returned by both SetComparerProperty overloads when a property cannot be used; callers
        /// test for it instead of catching an exception.
        /// </summary>
        public const int INVALID_PROPERTYID = -1;

        #endregion

        #region Public Methods

        public abstract int CompareResult(object x, object y);

        public abstract PropertyComparer CreateInstance();

        #endregion

        #region Public Properties

        public int PropertyIndex 
        {
            get
            {
                return m_PropertyIndex;
            }
        }

        public System.ComponentModel.PropertyDescriptor Property
        {
            get
            {
                return m_Property;
            }
        }

        public System.ComponentModel.ListSortDirection SortDirection
        {
            get
            {
                return m_SortDirection;
            }
            set 
            {
                m_SortDirection = value;
            }
        }

        public System.Type ComparerType
        {
            get
            {
                return m_ComparerType;
            }
        }

        public bool RestrictSecondSorting
        {
            get
            {
                return m_RestrictSecondSorting;
            }
            set
            {
                m_RestrictSecondSorting = value;
            }
        }

        #endregion

        #region Private

        private int m_PropertyIndex = PropertyComparer.INVALID_PROPERTYID;
		
        private System.ComponentModel.PropertyDescriptor m_Property;
        
        private System.ComponentModel.ListSortDirection m_SortDirection;
        
        private System.Type m_ComparerType;

        private bool m_RestrictSecondSorting;

        #endregion

        public PropertyComparer(System.Type type, string comparerProperty)
        {
            // The name is trimmed first, so " Price " resolves as Price.
            comparerProperty = comparerProperty.Trim();
            if (SetComparerProperty(type, comparerProperty) == PropertyComparer.INVALID_PROPERTYID)
                throw new System.ArgumentException("Invalid Property to compare", comparerProperty);

            m_ComparerType = type;
        }

        private System.ComponentModel.PropertyDescriptor GetPropertyDescriptor(string comparerProperty, System.Type type)
        {
            System.ComponentModel.PropertyDescriptorCollection propertyDescriptorCollection = PropertyUsage.GetShownProperties(type);
            return propertyDescriptorCollection[comparerProperty];
        }

        public int SetComparerProperty(System.Type type, string comparerProperty)
        {
            // A usable property must exist, carry a PropertyUsage attribute and have a
            // non-negative Index; any failure returns before the stored property and index are
            // touched.
            if (type.GetProperty(comparerProperty) == null)
                return PropertyComparer.INVALID_PROPERTYID;

            object[] attributes = type.GetProperty(comparerProperty).GetCustomAttributes(typeof(PropertyUsage), true);

            if (attributes.Length == 0)
                return PropertyComparer.INVALID_PROPERTYID;

            PropertyUsage propertyUsage = (PropertyUsage)attributes[0];

            if (propertyUsage.Index < 0)
                return PropertyComparer.INVALID_PROPERTYID;
            
            m_Property = GetPropertyDescriptor(comparerProperty, type);

            m_PropertyIndex = propertyUsage.Index;
            return PropertyIndex;
        }

        public int SetComparerProperty(string comparerProperty)
        {
            System.Type type = this.ComparerType;
            object[] attributes = type.GetProperty(comparerProperty).GetCustomAttributes(typeof(PropertyUsage), true);

            if (attributes.Length == 0)
                return PropertyComparer.INVALID_PROPERTYID;

            PropertyUsage propertyUsage = (PropertyUsage)attributes[0];

            if (propertyUsage.Index < 0)
                return PropertyComparer.INVALID_PROPERTYID;

            m_Property = GetPropertyDescriptor(comparerProperty, type);

            m_PropertyIndex = propertyUsage.Index;
            return PropertyIndex;
        }

        //used for IList.Sort
        public int Compare(object x, object y)
        {
            // CompareResult gives ascending order; Descending negates it, so 1 becomes -1.
            int compareResult = CompareResult(x, y);

            if (SortDirection == System.ComponentModel.ListSortDirection.Descending)
                compareResult *= -1;

            return compareResult;
        }

    }
}
