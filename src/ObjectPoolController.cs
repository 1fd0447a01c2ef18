/*
 * Keeps a list that every object pool joins on construction; ReleaseAllPools swaps in an empty
 * list.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public static class ObjectPoolController
    {
        public static bool EnablePool = true;

        public static List<object> Pools = new List<object>();

        public static void ReleaseAllPools()
        {
            Pools = new List<object>();
        }
    }
}
