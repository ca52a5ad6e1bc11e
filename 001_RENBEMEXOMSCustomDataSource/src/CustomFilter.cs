using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RENBEMEX.OMS.CustomDataSource
{
    /// <summary>
    /// A filter over the items of a data source, built from a condition such as "Price > {0} AND Name = {1}":
    /// comparisons (= &lt;&gt; &lt; &lt;= &gt; &gt;=) of an item property with a positional value, joined by AND / OR
    /// (AND binds first). Each value is converted to the property's type before comparing.
    /// </summary>
    public class CustomFilter : IDataFilter
    {
        private static readonly Regex OrSplit = new Regex(@"\s+OR\s+", RegexOptions.IgnoreCase);
        private static readonly Regex AndSplit = new Regex(@"\s+AND\s+", RegexOptions.IgnoreCase);
        private static readonly Regex Comparison = new Regex(@"^\s*(\w+)\s*(<=|>=|<>|=|<|>)\s*\{(\d+)\}\s*$");

        private class Term
        {
            public PropertyDescriptor Property;
            public string Operator;
            public int ValueIndex;
        }

        private string m_FilterString;

        // Terms joined by AND within each group; the groups joined by OR.
        private Term[][] m_Groups;

        public string FilterString
        {
            get { return m_FilterString; }
        }

        private CustomFilter(string condition, Term[][] groups)
        {
            m_FilterString = condition;
            m_Groups = groups;
        }

        public static IDataFilter GetFilter(Type itemType, string condition)
        {
            if (condition == null || condition.Trim().Length == 0)
                throw new ArgumentException("Filter condition cannot be empty.", "condition");

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(itemType);
            string[] orParts = OrSplit.Split(condition.Trim());
            Term[][] groups = new Term[orParts.Length][];

            for (int orIndex = 0; orIndex < orParts.Length; orIndex++)
            {
                string[] andParts = AndSplit.Split(orParts[orIndex]);
                groups[orIndex] = new Term[andParts.Length];

                for (int andIndex = 0; andIndex < andParts.Length; andIndex++)
                {
                    Match match = Comparison.Match(andParts[andIndex]);
                    if (!match.Success)
                        throw new ArgumentException("Invalid filter condition near '" + andParts[andIndex] + "'.", "condition");

                    Term term = new Term();
                    term.Property = properties[match.Groups[1].Value];
                    if (term.Property == null)
                        throw new ArgumentException("Unknown property '" + match.Groups[1].Value + "' in filter condition.", "condition");

                    term.Operator = match.Groups[2].Value;
                    term.ValueIndex = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
                    groups[orIndex][andIndex] = term;
                }
            }

            return new CustomFilter(condition, groups);
        }

        public bool Filter(object x, params object[] values)
        {
            foreach (Term[] group in m_Groups)
            {
                bool groupResult = true;
                foreach (Term term in group)
                {
                    if (!Compare(term, x, values))
                    {
                        groupResult = false;
                        break;
                    }
                }

                if (groupResult)
                    return true;
            }

            return false;
        }

        private static bool Compare(Term term, object item, object[] values)
        {
            if (values == null || term.ValueIndex >= values.Length)
                throw new ArgumentException("No value given for {" + term.ValueIndex + "} in filter condition.", "values");

            object itemValue = term.Property.GetValue(item);
            object value = ConvertValue(values[term.ValueIndex], term.Property.PropertyType);

            if (itemValue == null || value == null)
            {
                bool bothNull = itemValue == null && value == null;
                if (term.Operator == "=")
                    return bothNull;
                if (term.Operator == "<>")
                    return !bothNull;
                return false;
            }

            int result = Comparer.Default.Compare(itemValue, value);
            switch (term.Operator)
            {
                case "=": return result == 0;
                case "<>": return result != 0;
                case "<": return result < 0;
                case "<=": return result <= 0;
                case ">": return result > 0;
                default: return result >= 0;
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
                return null;

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return value;

            if (type.IsEnum)
                return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
