/*
 * Provides lock-free pools that hand out reused instances and take them back. A pool of size n
 * keeps one fast slot plus n - 1 array slots, so size 20 holds at most 20 idle objects. Allocate
 * claims a stored instance with Interlocked.CompareExchange, or creates one through the subclass's
 * CreateInstance when none is stored.
 */
using System;
using System.Threading;

namespace OBBENOR
{
    public class DelegateObjectPool<T> : ObjectPool<T> where T : class
    {
        private readonly Func<T> _factory;
        public DelegateObjectPool(Func<T> factory, int size) : base(size)
        {
            _factory = factory;
        }

        protected override T CreateInstance()
        {
            return _factory.Invoke();
        }
    }

    public class NewObjectPool<T> : ObjectPool<T> where T : class, new()
    {
        public NewObjectPool(int size)
            : base(size)
        {
        }

        protected override T CreateInstance()
        {
            return new T();
        }
    }

    public abstract class ObjectPool<T> where T : class
    {
        private T _firstItem;
        private readonly Element[] _items;

        protected abstract T CreateInstance();

        /// <summary>
        /// Every pool registers itself in ObjectPoolController.Pools, which keeps it reachable.
        /// </summary>
        public ObjectPool()
        {
            ObjectPoolController.Pools.Add(this);
        }

        public ObjectPool(int size)
            : this()
        {
            // size must be at least 1; a smaller value gives a negative array length, which
            // throws.
            _items = new Element[size - 1];
        }

        public T Allocate()
        {

            T inst = _firstItem;
            // CompareExchange succeeds only if _firstItem still holds inst, so when two threads
            // race, one gets it and the other falls through to the array scan.
            if (inst == null || inst != System.Threading.Interlocked.CompareExchange(ref _firstItem, null, inst))
            {
                inst = AllocateSlow();
            }

            return inst;
        }

        private T AllocateSlow()
        {
            Element[] items = _items;
            for (int i = 0; i < items.Length; i++)
            {
                T inst = items[i].Value;
                if (inst != null)
                {
                    if (inst == System.Threading.Interlocked.CompareExchange(ref items[i].Value, null, inst))
                    {
                        return inst;
                    }
                }
            }

            return CreateInstance();
        }

        public void Free(T obj)
        {
            if (_firstItem == null)
            {
                _firstItem = obj;
            }
            else
            {
                FreeSlow(obj);
            }
        }

        public void FreeAndNull(ref T obj)
        {
            Free(obj);
            obj = null;
        }

        /// <summary>
        /// When the fast slot and every array slot are full, nothing is stored and the object is
        /// left to the garbage collector.
        /// </summary>
        private void FreeSlow(T obj)
        {
            Element[] items = _items;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Value == null)
                {
                    items[i].Value = obj;
                    break;
                }
            }
        }

        /// <summary>
        /// Wrapping T in a struct lets CompareExchange take ref items[i].Value, and stores into a
        /// struct array avoid the covariance check a reference-type T[] needs.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Value,nq}")]
        private struct Element
        {
            internal T Value;
        }
    }
}
