/*
 * Holds up to size items in a fixed array and matches them with Equals on ItemKeyComparer. add
 * replaces an equal item or fills the first null slot, and Remove sets a slot to null so later
 * adds can reuse it.
 */
using System;

namespace RENBEMEX.OMS.Common
{
	public class FixedDictStore
	{
	private Object[] m_StoreItemList = null;

	public FixedDictStore( String name, System.Type type, int size )
	{
		m_StoreItemList = ( Object[] ) Array.CreateInstance( type, size );
	}

	public void add( ItemKeyComparer storeItem )
	{
		int freeSpot = -1;
		for ( int i = 0; i < m_StoreItemList.Length; i++ )
		{
			if ( m_StoreItemList[ i ] == null )
			{
				// Only the first free slot is recorded, but the loop runs to the end so an equal
				// item anywhere is replaced rather than stored twice; for example, [A, null, B]
				// with a new unequal C puts C in slot 1.
				if ( freeSpot == -1 )
					freeSpot = i;
				continue;
			}

			if ( ( ( ItemKeyComparer ) m_StoreItemList[ i ] ).Equals( storeItem ) )
			{
				m_StoreItemList[ i ] = storeItem;
				return;
			}
		}
		if ( freeSpot != -1 )
		{
			m_StoreItemList[ freeSpot ] = storeItem;
			return;
		}

		// Reached only when no stored item is equal and no slot is null.
		throw new Exception( "Cannot Add" );
	}

	public Object Get( ItemKeyComparer key )
	{
		for ( int i = 0; i < m_StoreItemList.Length; i++ )
		{
			if ( m_StoreItemList[ i ] != null && ( ( ItemKeyComparer ) m_StoreItemList[ i ] ).Equals( key ) )
			{
				return m_StoreItemList[ i ];
			}
		}

		return null;
	}

	public void Remove( ItemKeyComparer key )
	{
		for ( int i = 0; i < m_StoreItemList.Length; i++ )
		{
			if ( m_StoreItemList[ i ] != null && ( ( ItemKeyComparer ) m_StoreItemList[ i ] ).Equals( key ) )
			{
				m_StoreItemList[ i ] = null;
				return;
			}
		}
	}
	}
}
