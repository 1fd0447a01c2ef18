/*
 * Wraps the shared Stack cache so every stack is cleared when taken and again before it is
 * returned, through either Free or FreeAndNull; both skip a null stack and never pass it to the
 * base class.
 */
using System.Collections.Generic;

namespace OBBENOR.common.objectpool.collections
{
	public abstract class StackPool<T> : CachedObject<Stack<T>>
	{
		new public static Stack<T> Allocate()
		{
			Stack<T> obj = CachedObject<Stack<T>>.Allocate();
			obj.Clear();
			return obj;
		}

		new public static void Free(Stack<T> container)
		{
			if (container != null)
			{
				container.Clear();
				CachedObject<Stack<T>>.Free(container);
			}
		}

		new public static void FreeAndNull(ref Stack<T> container)
		{
			if (container != null)
			{
				container.Clear();
				CachedObject<Stack<T>>.FreeAndNull(ref container);
			}
		}
	}
}
