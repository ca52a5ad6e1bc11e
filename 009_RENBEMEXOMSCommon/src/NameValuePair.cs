/*
 * Pairs a name with a value of any type, both empty strings by default. ToString returns only the
 * name, so list and combo controls display the name.
 */
using System;

namespace RENBEMEX.OMS.Common
{
    public class NameValuePair
    {
        public NameValuePair()
        {
        }

        public NameValuePair(string name, object value)
        {
            m_Name = name;
            m_Value = value;
        }

        private string m_Name = "";
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        object m_Value = "";
        public object Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }
        public override String ToString()
        {
            return m_Name;
        }

    }
}
