/*
 * Pairs an item with an IComparable key so that a sorted list orders the holders by the key rather
 * than by the item; SortedItemStore wraps items this way before adding them.
 */
using System;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ItemHolder.
	/// </summary>
	public class ItemHolder: System.IComparable
	{
		private object m_Item;
		private IComparable m_ComparerObject;

		public object Item
		{
			get { return m_Item; }
		}
		public IComparable ComparerObject
		{
			get { return m_ComparerObject; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal ItemHolder()
		{
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		internal ItemHolder(object item, IComparable comparerObject)
		{
			m_Item = item;
			m_ComparerObject = comparerObject;
		}
			
		/// <summary>
		/// CompareTo 
		/// </summary>
		public int CompareTo(object obj)
		{
			// Only another ItemHolder can be compared; null or any other type throws, and the
			// order comes solely from the two keys' CompareTo.
			if(obj == null	|| !(obj is ItemHolder))
			{
				throw new InvalidCastException("object is not a ItemHolder/Null.");
			}

			ItemHolder holder = (ItemHolder)obj;
			return ComparerObject.CompareTo(holder.ComparerObject);
		}
	}
}
