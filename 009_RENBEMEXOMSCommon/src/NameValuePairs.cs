/*
 * Extends NameValueCollection to read and write text such as k1=v1;k2=v2; using field and row
 * delimiters chosen at construction. Parse sets each key through the indexer, so a later duplicate
 * replaces an earlier one. A row without a field delimiter throws inside the try and silently ends
 * parsing, keeping the rows before it.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace RENBEMEX.OMS.Common
{

    public class NameValuePairs : NameValueCollection
    {
        public NameValuePairs(char fieldDelimiter, char rowDelimiter)
        {
            m_FieldDelim = fieldDelimiter;
            m_RowDelim = rowDelimiter;
        }
        public char m_FieldDelim;
        public char m_RowDelim;
        private void ParseObject(string source)
        {
            if (source == null || source.Trim().Length == 0)
                return;
            char[] delimiters = new char[2] { m_RowDelim, m_FieldDelim };
            // Splits on both delimiters at once, so tokens must alternate key, value. "a=1;b=2"
            // gives A=1 and B=2, but "a=1;b=2;" leaves a trailing empty token, and the odd count
            // adds nothing. Add appends, so a repeated key keeps both values.
            string[] items = source.Split(delimiters);
            if (items.Length % 2 != 0)
                return;
            for (int i = 0; i < items.Length - 1; i += 2)
            {
                if (items[i] != null && items[i + 1] != null)
                {
                    this.Add(items[i].Trim().ToUpper(), items[i + 1].Trim());
                }
            }
        }
        public void Parse(string s)
        {
            try
            {
                string[] rows = s.Split(m_RowDelim);
                foreach (string row in rows)
                {
                    if (row.Trim().Length == 0)
                        continue;
                    string[] fields = row.Split(m_FieldDelim);
                    // Fields after the second are ignored, so "k=a=b" stores "a" under "k".
                    this[fields[0]] = fields[1];
                }
            }
            catch (Exception)
            {
            }
        }

        public void Parse(string[] s)
        {
            try
            {
                // Unlike Parse(string), this overload does not skip blank rows, so an empty
                // element ends parsing.
                foreach (string row in s)
                {
                    string[] fields = row.Split(m_FieldDelim);
                    this[fields[0]] = fields[1];
                }
            }
            catch (Exception)
            {
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in this.AllKeys)
            {
                sb.Append(item);
                sb.Append(m_FieldDelim);
                // A key holding several values writes them comma-joined, as the indexer returns
                // them.
                sb.Append(this[item]);
                sb.Append(m_RowDelim);
            }
            return sb.ToString();
        }
    } //End-Class NameValuePairs
} //End-Namespace RENBEMEX.OMS.Common
