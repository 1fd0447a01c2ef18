/*
 * Hides the base Allocate and FreeAndNull so a cached collection is cleared both when taken and
 * when returned; a null reference is ignored and never reaches the base class. GetPooledObject
 * wraps one allocation for a using block.
 */
using System.Collections.Generic;

namespace OBBENOR.common.objectpool.collections
{
	public abstract class CollectionPool<TCollection, T> : CachedObject<TCollection> where TCollection : class, ICollection<T>, new()
	{
		new public static TCollection Allocate()
		{
			TCollection obj = CachedObject<TCollection>.Allocate();
			obj.Clear();
			return obj;
		}

		new public static void FreeAndNull(ref TCollection container)
		{
			if (container != null)
			{
				container.Clear();
				CachedObject<TCollection>.FreeAndNull(ref container);
			}
		}

		public static PooledObject<TCollection> GetPooledObject()
		{
			return new PooledObject<TCollection>(SharedPools.Default<TCollection>(), pool => Allocate(), (pool, container) => FreeAndNull(ref container));
		}
	}
}
