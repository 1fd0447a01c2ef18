/*
 * Lets a type pool its own instances. Foo : CachedObject<Foo> gets static Allocate and Free backed
 * by SharedPools.Default<Foo>(), and Free or Dispose on an instance returns it. The Big and Small
 * variants use the 50- and 10-slot pools. Nothing here resets an instance's state.
 */
using System;

namespace OBBENOR
{
    public class CachedObject<T> : IDisposable where T : class, new()
    {
        public static T Allocate()
        {
            return SharedPools.Default<T>().Allocate();
        }

        public static void Free(T obj)
        {
            if (obj != null)
                SharedPools.Default<T>().Free(obj);
        }

        public static void FreeAndNull(ref T obj)
        {
            // The pool's FreeAndNull receives the caller's own reference, so the variable passed
            // in ends up null.
            if (obj != null)
                SharedPools.Default<T>().FreeAndNull(ref obj);
        }

        public virtual void Dispose()
        {
            Free();
        }

        public virtual void Free()
        {
            // this as T is null when the runtime type is not T itself, and the static Free then
            // ignores it.
            CachedObject<T>.Free(this as T);
        }
    }

    public class BigCachedObject<T> : IDisposable where T : class, new()
    {
        public static T Allocate()
        {
            return SharedPools.BigDefault<T>().Allocate();
        }

        public static void Free(T obj)
        {
            if (obj != null)
                SharedPools.BigDefault<T>().Free(obj);
        }

        public static void FreeAndNull(ref T obj)
        {
            if (obj != null)
                SharedPools.BigDefault<T>().FreeAndNull(ref obj);
        }

        public virtual void Dispose()
        {
            Free();
        }

        public virtual void Free()
        {
            BigCachedObject<T>.Free(this as T);
        }
    }

    public class SmallCachedObject<T> : IDisposable where T : class, new()
    {
        public static T Allocate()
        {
            return SharedPools.SmallDefault<T>().Allocate();
        }

        public static void Free(T obj)
        {
            if (obj != null)
                SharedPools.SmallDefault<T>().Free(obj);
        }

        public static void FreeAndNull(ref T obj)
        {
            if (obj != null)
                SharedPools.SmallDefault<T>().FreeAndNull(ref obj);
        }

        public virtual void Dispose()
        {
            Free();
        }

        public virtual void Free()
        {
            SmallCachedObject<T>.Free(this as T);
        }
    }
}
