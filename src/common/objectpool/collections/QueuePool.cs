/*
 * Hides the base Allocate and FreeAndNull so a cached Queue is cleared both when taken and when
 * returned; a null reference is ignored and never reaches the base class.
 */
using System.Collections.Generic;

namespace OBBENOR.common.objectpool.collections
{
	public abstract class QueuePool<T> : CachedObject<Queue<T>>
	{
		new public static Queue<T> Allocate()
		{
			Queue<T> obj = CachedObject<Queue<T>>.Allocate();
			obj.Clear();
			return obj;
		}

		new public static void FreeAndNull(ref Queue<T> container)
		{
			if (container != null)
			{
				container.Clear();
				CachedObject<Queue<T>>.FreeAndNull(ref container);
			}
		}
	}
}
