/*
 * Holds a fixed number of Boolean flags, all false at first, set by index, by a name mapped to an
 * index, or in sequence. IsAllTrue reports whether every flag is true, and it is also true when
 * count is 0.
 */
using System.Collections.Specialized;

namespace RENBEMEX.OMS.Common
{
    public class MultiBoolean
    {
        public MultiBoolean(int count)
        {
            m_Conditions = new bool[count];
        }

        public void Set(int index, bool value)
        {
            m_Conditions[index] = value;
        }

        public void Set(string name, bool value)
        {
            // An unknown name returns null from ListDictionary, and unboxing null to int throws
            // NullReferenceException.
            int index = (int)m_Names[name];
            m_Conditions[index] = value;
        }

        public bool Get(int index)
        {
            return m_Conditions[index];

        }

        public int SetItemName(string name)
        {
            // Names get indices 0, 1, 2 in call order, with no check against the array size.
            // Registering the same name again maps it to the next index.
            int item = count;
            m_Names[name] = item;
            count++;
            return item;
        }

        /// <summary>
        /// Uses its own counter, separate from the names, so after Count calls the next one throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void Set(bool value)
        {
            m_Conditions[m_CurrentIndex] = value;
            m_CurrentIndex++;
        }

        public bool IsAllTrue
        {
            get
            {
                foreach (bool boolvalue in m_Conditions)
                {
                    if (boolvalue == false)
                        return false;
                }
                return true;
            }
        }
        public int Count
        {
            get
            {
                return m_Conditions.Length;
            }
        }

        int m_CurrentIndex = 0;
        bool[] m_Conditions = null;
        ListDictionary m_Names = new ListDictionary();
        int count = 0;
    }
}
