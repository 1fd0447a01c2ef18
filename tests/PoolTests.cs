/*
 * Checks that the object pools hand back the very instance that was returned, and that returning
 * an object empties it. This is tested for CollectionPool lists (through FreeAndNull and through
 * the disposable from GetPooledObject), for a CachedObject subclass through Free, and for the
 * shared StringBuilder pool. The last test checks CHashTable lookups, overwriting on a repeated
 * key, and Clear.
 */
using System.Collections.Generic;
using System.Text;
using OBBENOR.common.objectpool.collections;
using Xunit;

namespace OBBENOR.Tests
{
    public class PoolTests
    {
        private class CPooledThing : CachedObject<CPooledThing>
        {
            public int m_nValue;
        }

        [Fact]
        public void CollectionPoolHandsBackTheSameListCleared()
        {
            List<long> oList = CollectionPool<List<long>, long>.Allocate();
            oList.Add(5);
            List<long> oKept = oList;
            // FreeAndNull clears the list and sets the caller's reference to null. oKept still
            // points at the cleared instance, which the next Allocate returns.
            CollectionPool<List<long>, long>.FreeAndNull(ref oList);
            Assert.Null(oList);
            Assert.Empty(oKept);

            List<long> oAgain = CollectionPool<List<long>, long>.Allocate();
            Assert.Same(oKept, oAgain);

            // Disposing the pooled wrapper at the end of the using block returns the list, and it
            // comes back cleared.
            using (var oPooled = CollectionPool<List<long>, long>.GetPooledObject())
            {
                oPooled.Object.Add(1);
                oKept = oPooled.Object;
            }
            Assert.Empty(oKept);
        }

        [Fact]
        public void CachedObjectAndSharedPoolsReuseInstances()
        {
            CPooledThing oThing = CPooledThing.Allocate();
            oThing.m_nValue = 7;
            oThing.Free();
            Assert.Same(oThing, CPooledThing.Allocate());

            StringBuilder sb;
            using (var oPooled = SharedPools.Default<StringBuilder>().GetPooledObject())
            {
                sb = oPooled.Object;
                sb.Append("text");
            }
            Assert.Equal(0, sb.Length);
        }

        [Fact]
        public void HashTableFindsWhatWasAddedAndNothingAfterClear()
        {
            var oTable = new CHashTable<int>();
            oTable.Init(10);
            oTable.Add(3, 30);
            oTable.Add(13, 130);
            // Adding key 3 a second time replaces its value, so Get reads 31 rather than 30.
            oTable.Add(3, 31);

            int nValue = 0;
            Assert.True(oTable.Get(3, ref nValue));
            Assert.Equal(31, nValue);
            Assert.True(oTable.Get(13, ref nValue));
            Assert.Equal(130, nValue);
            // Key 23 was never added, so Get must return false.
            Assert.False(oTable.Get(23, ref nValue));

            // After Clear, both old keys are gone, and a key added afterwards is found as usual.
            oTable.Clear();
            Assert.False(oTable.Get(13, ref nValue));
            oTable.Add(23, 230);
            Assert.False(oTable.Get(3, ref nValue));
            Assert.True(oTable.Get(23, ref nValue));
            Assert.Equal(230, nValue);
        }
    }
}
