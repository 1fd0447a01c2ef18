/*
 * Maps UInt32 keys to values in a fixed number of buckets, each a list searched linearly. Each
 * bucket carries the sequence number that was current when it was last written. Clear only bumps
 * the table's sequence, so buckets stamped earlier read as empty and are emptied lazily on the
 * next Add. Init must run with a non-zero size before Get or Add, since the bucket index is the
 * key modulo the bucket count.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    public class CHashTable<T> where T: new()
    {
        struct Node
        {
            public UInt32 key;
            public T val;
        }

        public void Init(UInt32 dwSize)
        {
            for (UInt32 i = 0; i < dwSize; ++i)
            {
                m_oVecHashTable.Add(null);
                m_oVecCurSeq.Add(0);
            }
            m_dwCurSeq = 1;
        }

        public Boolean Get(UInt32 key, ref T roResult)
        {
            UInt32 hash_index = _HashIndex(key);
            CArrayList<Node> node = m_oVecHashTable[(int)hash_index];
            if (null == node)
            {
                return false;
            }
            // A stamp older than the current sequence means the bucket was last written before the
            // latest Clear, so its entries are ignored.
            if (m_oVecCurSeq[(int)hash_index] < m_dwCurSeq)
            {
                return false;
            }
            Int32 node_index = node.BeginIndex();
            while (0 <= node_index)
            {
                if (node[node_index].key == key)
                {
                    break;
                }
                node_index = node.NextIndex();
            }
            // A negative index means the walk ran past the last entry without a match.
            if (0 > node_index)
            {
                return false;
            }
            roResult = node[node_index].val;
            return true;
        }

        public Boolean Add(UInt32 key, T val)
        {
            UInt32 hash_index = _HashIndex(key);
            CArrayList<Node> node = m_oVecHashTable[(int)hash_index];
            if (null == node)
            {
                node = new CArrayList<Node>();
                m_oVecHashTable[(int)hash_index] = node;
                m_oVecCurSeq[(int)hash_index] = m_dwCurSeq;
            }
            else if (m_oVecCurSeq[(int)hash_index] < m_dwCurSeq)
            {
                // This is the first write since a Clear. After Init the sequence is 1, and an Add
                // stamps the bucket 1; Clear makes the sequence 2, Get then sees 1 < 2 and misses,
                // and the next Add here empties the list and stamps it 2.
                m_oVecCurSeq[(int)hash_index] = m_dwCurSeq;
                node.clear();
            }
            Int32 node_index = node.BeginIndex();
            while (0 <= node_index)
            {
                if (node[node_index].key == key)
                {
                    break;
                }
                node_index = node.NextIndex();
            }

            Node new_node;
            new_node.key = key;
            new_node.val = val;

            // An existing key is overwritten in place, so Add always returns true.
            if (0 <= node_index)
            {
                node[node_index] = new_node;
            }
            else
            {
                node.push_back(new_node);
            }
            return true;
        }

        private UInt32 _HashIndex(UInt32 dwKey)
        {
            // With 100 buckets, key 205 lands in bucket 5.
            return (UInt32)(dwKey % m_oVecHashTable.Count);
        }

        public void Clear()
        {
            ++m_dwCurSeq;
        }

        private List<CArrayList<Node>> m_oVecHashTable = new List<CArrayList<Node>>();
        private List<UInt32> m_oVecCurSeq = new List<UInt32>();
        private UInt32 m_dwCurSeq;
    }
}
