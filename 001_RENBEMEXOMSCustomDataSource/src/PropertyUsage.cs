/*
 * An attribute that marks properties with a visibility switch, an ordering index and a display
 * name. The static GetShownProperties overloads read it through TypeDescriptor and return the
 * marked properties of a type, ordered by Index. Properties without the attribute are always left
 * out. The one-argument overload keeps only properties with Show set. Two collected properties
 * that share an Index raise a PropertyUsageException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace RENBEMEX.OMS.CustomDataSource
{
    public class PropertyUsage : Attribute
    {
        bool m_Show;
        /// <summary>
        /// Sort key for GetShownProperties, so it must be unique among the properties collected
        /// from one type.
        /// </summary>
        int m_Index;
        /// <summary>
        /// No constructor sets this, so it can only come from a named argument on the attribute.
        /// </summary>
        string m_DisplayName;

        public bool Show
        {
            get { return m_Show; }
            set { m_Show = value; }
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }


        /// <summary>
        /// Index stays 0 here, so two collected properties declared this way collide.
        /// </summary>
        public PropertyUsage(bool show)
        {
            this.Show = show;
        }

        public PropertyUsage(bool show, int index)
        {
            this.Show = show;
            this.Index = index;
        }

        public static PropertyDescriptorCollection GetShownProperties(Type type)
        {
            PropertyDescriptorCollection output;

            #region "Get Pd"
            Dictionary<int, PropertyDescriptor> byIndex = new Dictionary<int, PropertyDescriptor>();

            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(type))
            {
                if (pd.Attributes.Count > 0)
                {
                    // The null check skips properties that have attributes but not this one.
                    PropertyUsage attr = (PropertyUsage)pd.Attributes[typeof(PropertyUsage)];
                    if (attr != null && attr.Show)
                    {
                        try
                        {
                            // Dictionary.Add throws on a repeated key, for example two shown
                            // properties both at Index 1, and that error is wrapped below.
                            byIndex.Add(attr.Index, pd);
                        }
                        catch (Exception ex)
                        {
                            throw new PropertyUsageException("Error while adding Index " + attr.Index + " for property " + pd.Name, ex);
                        }
                    }
                }
            }
            #endregion

            // Dictionary enumeration order is not guaranteed, so entries are ordered explicitly:
            // indices 3, 0, 7 come out as 0, 3, 7.
            var ordered = from entry in byIndex
                          orderby entry.Key ascending
                          select entry.Value;


            var shownList = new List<PropertyDescriptor>();
            foreach (var pd in ordered)
            {
                shownList.Add(pd);
            }

            // If no property qualifies, the result is an empty collection.
            output = new PropertyDescriptorCollection(shownList.ToArray());

            return output;
        }

        public static PropertyDescriptorCollection GetShownProperties(Type type, bool hidden)
        {
            PropertyDescriptorCollection output;
            // With hidden true, every attributed property is returned whatever its Show value.
            if (hidden == false)
            { output = GetShownProperties(type); }
            else
            {
                #region "Get Pd"
                // SortedList keeps its keys ascending, so no separate sort is needed, and a
                // duplicate key also throws on Add.
                SortedList<int, PropertyDescriptor> sortedList = new SortedList<int, PropertyDescriptor>();
                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(type))
                {
                    if (pd.Attributes.Count > 0)
                    {
                        PropertyUsage attr = (PropertyUsage)pd.Attributes[typeof(PropertyUsage)];
                        if (attr != null)
                        {
                            try
                            {
                                sortedList.Add(attr.Index, pd);
                            }
                            catch (Exception ex)
                            {
                                throw new PropertyUsageException("Error while adding Index " + attr.Index + " for property " + pd.Name, ex);
                            }
                        }
                    }
                }
                #endregion

                PropertyDescriptor[] descriptors = new PropertyDescriptor[sortedList.Count];
                for (int i = 0; i < sortedList.Count; i++)
                {
                    descriptors[i] = sortedList[sortedList.Keys[i]];
                }

                output = new PropertyDescriptorCollection(descriptors);
            }
            return output;
        }
    }
}
