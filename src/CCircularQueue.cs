/*
 * Ring buffers. CVariableCircularQueue starts at one capacity and doubles up to a maximum; Push
 * refuses an element when the maximum is reached. CCircularQueue is one whose capacity is its
 * maximum, so it never grows: Index2Pos turns an index counted from the front into a slot of the
 * ring and Pos2Index turns it back, and a stored slot stays valid while Pop and Push rotate it.
 */
using System;

namespace OBBENOR
{
    public class CCircularQueue<T> : CVariableCircularQueue<T>
    {
        public CCircularQueue() : base(1, 1)
        {
        }

        public bool Init(int nCapacity)
        {
            return Init((uint)nCapacity, (uint)nCapacity);
        }

        public int Index2Pos(int nIndex)
        {
            return (m_nHead + nIndex) % m_aData.Length;
        }

        public int Pos2Index(int nPos)
        {
            return (nPos - m_nHead + m_aData.Length) % m_aData.Length;
        }
    }

    public class CVariableCircularQueue<T>
    {
        protected T[] m_aData;
        protected int m_nHead;
        private int m_nSize;
        private uint m_dwMaxSize;

        public CVariableCircularQueue(uint dwInitSize, uint dwMaxSize)
        {
            Init(dwInitSize, dwMaxSize);
        }

        public bool Init(uint dwInitSize, uint dwMaxSize)
        {
            m_aData = new T[Math.Max(1u, Math.Min(dwInitSize, dwMaxSize))];
            m_nHead = 0;
            m_nSize = 0;
            m_dwMaxSize = dwMaxSize;
            return true;
        }

        public int Size()
        {
            return m_nSize;
        }

        public int MaxSize()
        {
            return (int)Math.Min(m_dwMaxSize, (uint)int.MaxValue);
        }

        public bool Empty()
        {
            return m_nSize == 0;
        }

        public bool Full()
        {
            return m_nSize >= MaxSize();
        }

        public bool Push(T oData)
        {
            if (Full())
            {
                return false;
            }
            if (m_nSize == m_aData.Length)
            {
                T[] aData = new T[(int)Math.Min((long)m_aData.Length * 2, MaxSize())];
                for (int i = 0; i < m_nSize; ++i)
                {
                    aData[i] = this[i];
                }
                m_aData = aData;
                m_nHead = 0;
            }
            m_aData[(m_nHead + m_nSize) % m_aData.Length] = oData;
            ++m_nSize;
            return true;
        }

        public void Pop()
        {
            if (m_nSize == 0)
            {
                return;
            }
            m_aData[m_nHead] = default(T);
            m_nHead = (m_nHead + 1) % m_aData.Length;
            --m_nSize;
        }

        public void PopBack()
        {
            if (m_nSize == 0)
            {
                return;
            }
            --m_nSize;
            m_aData[(m_nHead + m_nSize) % m_aData.Length] = default(T);
        }

        public T Front
        {
            get { return m_aData[m_nHead]; }
        }

        public T Back
        {
            get { return this[m_nSize - 1]; }
        }

        public T this[int nIndex]
        {
            get { return m_aData[(m_nHead + nIndex) % m_aData.Length]; }
            set { m_aData[(m_nHead + nIndex) % m_aData.Length] = value; }
        }
    }
}
