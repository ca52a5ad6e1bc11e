/*
 * Marks a property for TextSerializer: ColumnIndex picks the split column that fills it, and a
 * non-null OptionalProperty lets a blank column leave the property unset.
 */
using System;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ColumnUsageAttribute.
	/// </summary>
	public class ColumnUsageAttribute : Attribute
	{
		private int nColumnIndex;
		private string m_OptionalProperty;

		public int ColumnIndex
		{
			get{ return this.nColumnIndex;}
			set{ this.nColumnIndex = value;}
		}

		public string OptionalProperty
		{
			get{ return m_OptionalProperty; }
			set{ m_OptionalProperty = value; }
		}
	}
}
