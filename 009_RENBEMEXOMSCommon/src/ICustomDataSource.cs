/*
 * Contract for a bindable list of typed items that data-bound controls can use through IList,
 * IBindingList and ITypedList, with single cells reached by row index and column name. On top of
 * that it adds filtering, sorting, searching, array and column extraction, sum, average, max and
 * min aggregates, copying of filtered items, and CreateInstance to produce another source of the
 * same contract.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Summary description for ICustomDataSource.
	/// </summary>
	public interface ICustomDataSource : IList, IBindingList, ITypedList
	{
		object this[int index, string column]
		{ 
			get;				
			set;
		}
		System.Type ItemType{get;}

		int AddNewItem(object value);
		/// <summary>
		/// ApplyFilter, the filtered aggregates, both FilterCopy overloads and one Find overload
		/// take a filter string together with a params array of values.
		/// </summary>
		int ApplyFilter(string filter, params object[] values);
		void RemoveFilter();
		void ApplySort(string column, ListSortDirection direction);
		int Find(string column, object key);
		object[] ToArray();
		object[] ToArray(bool fromFiltered);
		object[] ToArray(string column);
		object[] ToArray(string column, bool fromFiltered);
		object[] ToColumnArray(string column);
		object[] ToColumnArray(string column, bool fromFiltered);
		double Sum(string column, string filter, params object[] values);
		double Sum(string column);
		double Avg(string column, string filter, params object[] values);
		double Avg(string column);
		double Max(string column, string filter, params object[] values);
		double Max(string column);
		double Min(string column, string filter, params object[] values);
		double Min(string column);
		void FilterCopy(ArrayList list, string filter, params object[] values);
		void FilterCopy(ICustomDataSource dataSource, string filter, params object[] values);
		int Find(PropertyDescriptor property, int pos, string partialKey);
		int Find(string propertyName, int pos, string partialKey);
		int Find(int startPos, string cond, params object[] values);
		ICustomDataSource CreateInstance();
		object Search(string column, object key);
	}
}
