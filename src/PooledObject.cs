/*
 * Adds pooled helpers for StringBuilder and COctetsStream: allocating clears the object, and
 * freeing clears it and returns it to its pool. PooledObject wraps one allocation for a using
 * block, pairing the pool with the matching allocate and free methods.
 */
using System;
using System.Text;

namespace OBBENOR
{
    public static class ObjectPoolExtensions
    {
        public static PooledObject<StringBuilder> GetPooledObject(this ObjectPool<StringBuilder> pool)
        {
            return PooledObject<StringBuilder>.Create(pool);
        }
        public static PooledObject<COctetsStream> GetPooledObject(this ObjectPool<COctetsStream> pool)
        {
            return PooledObject<COctetsStream>.Create(pool);
        }


        public static StringBuilder AllocateAndClear(this ObjectPool<StringBuilder> pool)
        {
            var sb = pool.Allocate();
            sb.Clear();
            return sb;
        }
        public static COctetsStream AllocateAndClear(this ObjectPool<COctetsStream> pool)
        {
            var os = pool.Allocate();
            os.Clear();
            os.UserDefineFlag = 0;
            return os;
        }

        public static void ClearAndFree(this ObjectPool<StringBuilder> pool, StringBuilder sb)
        {
            if (sb == null)
                return;

            // Clear must come first, because setting Capacity below the current Length throws.
            sb.Clear();

            // limit the maximum size that we store.
            if (sb.Capacity > 512)
                sb.Capacity = 512;

            pool.Free(sb);
        }

        public static void ClearAndFree(this ObjectPool<COctetsStream> pool, COctetsStream os)
        {
            if (os == null)
                return;

            os.Clear();
            os.UserDefineFlag = 0;
            
            pool.Free(os);
        }
    }


    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly Action<ObjectPool<T>, T> _releaser;
        private readonly ObjectPool<T> _pool;
        private T _pooledObject;

        public PooledObject(ObjectPool<T> pool, Func<ObjectPool<T>, T> allocator, Action<ObjectPool<T>, T> releaser)
        {
            this = new PooledObject<T>();
            _pool = pool;
            _pooledObject = allocator.Invoke(pool);
            _releaser = releaser;
        }

        public T Object { get { return _pooledObject; } }

        /// <summary>
        /// Nulling the field makes a second Dispose on the same variable do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_pooledObject != null)
            {
                _releaser.Invoke(_pool, _pooledObject);
                _pooledObject = null;
            }
        }

        /// <summary>
        /// Declared on the generic struct but returning a fixed type, so it is called as
        /// PooledObject&lt;StringBuilder&gt;.Create(pool) or through GetPooledObject.
        /// </summary>
        public static PooledObject<StringBuilder> Create(ObjectPool<StringBuilder> pool)
        {
            return new PooledObject<StringBuilder>(pool, Allocator, Releaser);
        }

        public static PooledObject<COctetsStream> Create(ObjectPool<COctetsStream> pool)
        {
            return new PooledObject<COctetsStream>(pool, Allocator, Releaser);
        }

        private static StringBuilder Allocator(ObjectPool<StringBuilder> pool)
        {
            return pool.AllocateAndClear();
        }

        private static void Releaser(ObjectPool<StringBuilder> pool, StringBuilder sb)
        {
            pool.ClearAndFree(sb);
        }

        private static COctetsStream Allocator(ObjectPool<COctetsStream> pool)
        {
            return pool.AllocateAndClear();
        }

        private static void Releaser(ObjectPool<COctetsStream> pool, COctetsStream sb)
        {
            pool.ClearAndFree(sb);
        }
    }
}
