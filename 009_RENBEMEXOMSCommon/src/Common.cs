/*
 * Holds two small pieces of data: event arguments carrying a text string plus whether it should
 * end with a new line, and a wrapper around one untyped converter parameter.
 */
using System;
using System.Data.Odbc;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace RENBEMEX.OMS.Common
{
    public class ConsoleDataArgs : EventArgs
    {
        private bool m_NewLine;
        private string m_Data;
        
        public bool NewLine
        {
            get
            {
                return m_NewLine;
            }
            set
            {
                m_NewLine = value;
            }
        }

        public string Data
        {
            get
            {
                return m_Data;
            }
            set
            {
                m_Data = value;
            }
        }

        /// <summary>
        /// NewLine defaults to true when only the data is given.
        /// </summary>
        public ConsoleDataArgs(string data)
            : this(data, true)
        {
            this.Data = data;
        }
        public ConsoleDataArgs(string data, bool newline)
        {
            this.Data = data;
            this.m_NewLine = newline;
        }
    }
    
    public class ConverterParameterInfo
    {
        private object m_Parameter;

        /// <summary>
        /// Each read returns a new empty object, so two reads never share a Parameter value.
        /// </summary>
        public static ConverterParameterInfo Instance
        {
            get
            {
                return new ConverterParameterInfo();
            }
        }

        public object Parameter
        {
            get
            {
                return m_Parameter;
            }

            set
            {
                m_Parameter = value;
            }
        }
    }
}
