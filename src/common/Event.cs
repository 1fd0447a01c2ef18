/*
 * Multicast events of one to three arguments. They are delegates, so they are raised as e(x) or
 * e.Invoke(x) and combined with += and -=. Free and FreeAndNull let an owner drop every handler:
 * a delegate holds nothing else to release, so freeing comes down to dropping the reference.
 */
namespace OBBENOR.common
{
    public delegate void Event<T1>(T1 arg1);
    public delegate void Event<T1, T2>(T1 arg1, T2 arg2);
    public delegate void Event<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);

    public static class Event
    {
        public static void Free<T1>(this Event<T1> e)
        {
        }

        public static void Free<T1, T2>(this Event<T1, T2> e)
        {
        }

        public static void Free<T1, T2, T3>(this Event<T1, T2, T3> e)
        {
        }

        public static void FreeAndNull<T1, T2>(ref Event<T1, T2> e)
        {
            e = null;
        }

        public static void FreeAndNull<T1, T2, T3>(ref Event<T1, T2, T3> e)
        {
            e = null;
        }

        // Called as Event.FreeAndNull(ref e) or, naming the event type, Event<CUnitBase>.FreeAndNull(ref e).
        extension<T1>(Event<T1>)
        {
            public static void FreeAndNull(ref Event<T1> e)
            {
                e = null;
            }
        }
    }
}
