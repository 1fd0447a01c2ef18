/*
 * Hands out Hashtable instances from the shared cache and clears each one when it is taken and
 * again before it goes back. Allocate and FreeAndNull hide the base versions to add the clearing
 * step. GetPooledObject wraps the default shared pool with the AllocateAndClear and ClearAndFree
 * delegates.
 */
using System;
using System.Collections;

namespace OBBENOR.common.objectpool.collections
{
	// A convenient way to create a pooled object
	public abstract class HashtablePool : CachedObject<Hashtable>
	{
		/// <summary>
		/// Set on the first GetPooledObject call and reused afterwards, so later calls do not build
		/// a new delegate from the method group.
		/// </summary>
		static Func<ObjectPool<Hashtable>, Hashtable> allocator;
		static Action<ObjectPool<Hashtable>, Hashtable> releaser;

		new public static Hashtable Allocate()
		{
			Hashtable obj = CachedObject<Hashtable>.Allocate();
            obj.Clear();
			return obj;
		}

		new public static void FreeAndNull(ref Hashtable container)
		{
			if (container != null)
			{
				container.Clear();
				CachedObject<Hashtable>.FreeAndNull(ref container);
			}
		}

		public static PooledObject<Hashtable> GetPooledObject()
		{
			if (allocator == null)
			{
				allocator = AllocateAndClear;
			}

			if (releaser == null)
			{
				releaser = ClearAndFree;
			}

			return new PooledObject<Hashtable>(SharedPools.Default<Hashtable>(), allocator, releaser);
		}

		private static Hashtable AllocateAndClear(ObjectPool<Hashtable> pool)
		{
			Hashtable ret = pool.Allocate();
			ret.Clear();
			return ret;
		}

		public static void ClearAndFree(ObjectPool<Hashtable> pool, Hashtable collection)
		{
			if (collection != null)
			{
				collection.Clear();
				pool.Free(collection);
			}
		}
	}
}
