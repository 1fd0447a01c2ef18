/*
 * Provides process-wide pools: fixed ones for string sets and byte buffers, plus per-type default
 * pools of 50, 20 or 10 slots for any class with a public parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    public static class SharedPools
    {
        /// <summary>
        /// The pool does not clear a set when it is freed, so callers must empty it themselves.
        /// </summary>
        public static readonly ObjectPool<HashSet<string>> StringIgnoreCaseHashSet = new DelegateObjectPool<HashSet<string>>(() => new HashSet<string>(StringComparer.OrdinalIgnoreCase), 20);

        public static readonly ObjectPool<HashSet<string>> StringHashSet = new DelegateObjectPool<HashSet<string>>(() => new HashSet<string>(StringComparer.Ordinal), 20);


        // static pool for long living byte[]
        public static readonly ObjectPool<byte[]> ByteArray = new DelegateObjectPool<byte[]>(() => new byte[4096], 512);

        /// <summary>
        /// Each closed type T gets its own static field, and so its own pool of each size.
        /// </summary>
        private static class DefaultBigPool<T> where T : class, new()
        {
            /// <summary>
            /// Held through a weak reference; the accessors below recreate the pool when
            /// TryGetTarget finds nothing. Every pool also sits in ObjectPoolController.Pools, so
            /// it can be collected only after ReleaseAllPools drops that list.
            /// </summary>
            public static readonly WeakReference<NewObjectPool<T>> Instance = new WeakReference<NewObjectPool<T>>(new NewObjectPool<T>(50));
        }

        private static class DefaultNormalPool<T> where T : class, new()
        {
            public static readonly WeakReference<NewObjectPool<T>> Instance = new WeakReference<NewObjectPool<T>>(new NewObjectPool<T>(20));
        }

        private static class DefaultSmallPool<T> where T : class, new()
        {
            public static readonly WeakReference<NewObjectPool<T>> Instance = new WeakReference<NewObjectPool<T>>(new NewObjectPool<T>(10));
        }

        /// <summary>
        /// Big: pool of 50
        /// </summary>
        public static ObjectPool<T> BigDefault<T>() where T : class, new()
        {
            NewObjectPool<T> pool = null;

            DefaultBigPool<T>.Instance.TryGetTarget(out pool);
            if (pool == null)
            {
                pool = new NewObjectPool<T>(50);
                DefaultBigPool<T>.Instance.SetTarget(pool);
            }

            return pool;
        }

        /// <summary>
        /// Normal: pool of 20
        /// </summary>
        public static ObjectPool<T> Default<T>() where T : class, new()
        {
            NewObjectPool<T> pool = null;
            DefaultNormalPool<T>.Instance.TryGetTarget(out pool);
            if (pool == null)
            {
                pool = new NewObjectPool<T>(20);
                DefaultNormalPool<T>.Instance.SetTarget(pool);
            }
            return pool;
        }

        /// <summary>
        /// Small: pool of 10
        /// </summary>
        public static ObjectPool<T> SmallDefault<T>() where T : class, new()
        {
            NewObjectPool<T> pool = null;
            DefaultSmallPool<T>.Instance.TryGetTarget(out pool);
            if (pool == null)
            {
                pool = new NewObjectPool<T>(10);
                DefaultSmallPool<T>.Instance.SetTarget(pool);
            }
            return pool;
        }
    }
}
