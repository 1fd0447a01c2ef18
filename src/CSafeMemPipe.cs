/*
 * A variable-length byte buffer made of a linked list of CMemPipe segments. Each segment's maximum
 * equals its capacity, so segments never reallocate. Writes fill the last segment and put any
 * overflow into a new, larger segment appended to the list. Reads and discards work from the first
 * segment, and drained segments are removed unless one empty segment would remain. m_nCurSize
 * tracks the total bytes, and an optional CThreadLock guards the public methods.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    //安全的内存管道，能够动态伸缩，理论上讲，只要内存够，相当于一个可变长度的缓冲区
    public class CSafeMemPipe
    {
        /// <summary>
        /// Segments in write order; the first holds the oldest data.
        /// </summary>
        private LinkedList<CMemPipe> m_oListMemPipe = new LinkedList<CMemPipe>();
        private CThreadLock m_pLock;
        /// <summary>
        /// Total bytes across all segments, kept by _Write and _Discard instead of summing the
        /// segments.
        /// </summary>
        private int m_nCurSize;
        private int m_nMaxSize;

        public CSafeMemPipe()
        {
            m_pLock = null;
            m_nMaxSize = 0;
        }
        /// <summary>
        /// Clears any previous state and starts with one segment whose capacity and maximum are
        /// both nSize.
        /// </summary>
        public bool Init(int nSize, int nMaxSize, bool bLock)
        {
            UnInit();

            CMemPipe pMem = new CMemPipe();
            // The segment gets no lock of its own; this class's lock covers it.
            if (!pMem.Init(nSize, nSize, false))
            {
                return false;
            }
            m_oListMemPipe.AddLast(pMem);

            if (bLock)
            {
                m_pLock = new CThreadLock();
            }

            m_nCurSize = 0;
            m_nMaxSize = nMaxSize;
            return true;
        }

        public void UnInit()
        {
            m_oListMemPipe.Clear();
            m_pLock = null;
            m_nCurSize = 0;
        }

        public bool Write(byte[] pvData, int nLen)
        {
            if (nLen <= 0)
            {
                return false;
            }

            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            bool bRes = _Write(pvData, nLen);

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return bRes;
        }

        public bool Discard(int nLen)
        {
            if (nLen < 0)
            {
                return false;
            }

            if (nLen == 0)
            {
                return true;
            }

            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            bool bRes = _Discard(nLen);

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return bRes;
        }

        public ArraySegment<byte> TryFirstSerialRead()
        {
            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            ArraySegment<byte> oRes = _TryFirstSerialRead();

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return oRes;
        }

        public int Size()
        {
            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            int nSize = _Size();

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return nSize;
        }

        private bool _Write(byte[] pvData,  int nLen)
        {
            if (nLen <= 0)
            {
                return false;
            }

            if (m_oListMemPipe.Count == 0)
            {
                return false;
            }

            CMemPipe pMem = m_oListMemPipe.Last.Value;

            //如果达到最大长度，则不能超出范围了
            if (nLen > m_nMaxSize || (pMem.Capacity() >= m_nMaxSize && pMem.Capacity() - pMem.Size() < nLen))
            {
                return false;
            }

            // The segment's Write fails as a whole when it lacks room, so the data is split: the
            // segment's free space is filled first, and the rest goes to a new segment.
            if (!pMem.Write(pvData,  nLen))
            {
                //表示数据太长导致CMemPipe空间不够
                int nRemain = pMem.Capacity() - pMem.Size();
                int nWrite = nLen - nRemain;

                pMem.Write(pvData, nRemain);
                

                // Starts at twice the last capacity and doubles, rounding to a power of two, until
                // the size covers nWrite, then clips to m_nMaxSize. Example: a full-capacity-16
                // segment holding 10 bytes takes a 30-byte write as 6 bytes there and 24 in a new
                // 32-byte segment.
                int nSegLen = 2 * pMem.Capacity();
                while (nWrite > nSegLen)
                {
                    nSegLen = 2 * nSegLen; //指数级的增长，直到达到处理范围
                    nSegLen = (int)CMemPipe._FrobSize((uint)nSegLen); //这里要求大于等于，因此可能会造成数据多余的情况
                }

                if (nSegLen > m_nMaxSize)
                {
                    nSegLen = m_nMaxSize;
                }

                CMemPipe pSeg = new CMemPipe();
                pSeg.Init(nSegLen, nSegLen, false);

                ArraySegment<byte> seg = new ArraySegment<byte>(pvData, nRemain, nWrite);
                // The bytes from offset nRemain onward go to the new segment.
                pSeg.Write(pvData,  nRemain, nWrite);

                m_oListMemPipe.AddLast(pSeg);
            }

            m_nCurSize += nLen;

            return true;
        }

        private bool _Discard(int nLen)
        {
            if (nLen <= 0)
            {
                return false;
            }

            //检查是否足够长
            if (_Size() < nLen)
            {
                return false;
            }

            // nRemain counts the bytes discarded so far.
            int nRemain = 0; //剩余的用于丢弃的数值

            LinkedListNode<CMemPipe> pfirst = m_oListMemPipe.First;
            for (; nRemain < nLen && pfirst != null;)
            {
                LinkedListNode<CMemPipe> pTmp = pfirst;
                pfirst = pfirst.Next;

                CMemPipe pMemPipe = pTmp.Value;
                // A segment holding enough absorbs the rest of the discard and ends the loop;
                // otherwise it is drained and the loop moves on. With segments of 6 and 24 bytes,
                // Discard(10) drains the first, then takes 4 from the second.
                if (pMemPipe.Size() >= (nLen - nRemain))
                {
                    //CMemPipe足够大，可以丢弃所有剩余大小
                    pMemPipe.Discard(nLen - nRemain);
                    nRemain = nLen; //表示已经足够，可以退出循环了
                }
                else
                {
                    //CMemPipe不够大，那么就需要
                    int nSize = pMemPipe.Size();
                    pMemPipe.Discard(nSize);
                    nRemain += nSize;
                }

                //如果当前CMemPipe已经空了，则先把它删除
                //同时，如果当前不是唯一一个CMemPipe，那么也要删除它
                if (!_Empty() && pMemPipe.Empty())
                {
                    m_oListMemPipe.Remove(pTmp);
                }
            }

            //调整大小
            m_nCurSize -= nLen;

            return true;
        }

        /// <summary>
        /// Only the first segment's first contiguous run is returned, so the result can be shorter
        /// than Size(); callers discard it and read again.
        /// </summary>
        private ArraySegment<byte> _TryFirstSerialRead()
        {
            if (m_oListMemPipe.Count == 0)
            {
                // Returns an empty view when the list is empty, which happens before Init or after
                // UnInit.
                return new ArraySegment<byte>(new byte[0], 0, 0);
            }

            return m_oListMemPipe.First.Value.TryFirstSerialRead();
        }

        private int _Size()
        {
            return m_nCurSize;
        }

        private bool _Empty()
        {
            if (m_oListMemPipe.Count == 0)
            {
                return true;
            }

            CMemPipe pFirst = m_oListMemPipe.First.Value;

            if (m_oListMemPipe.Count == 1 && pFirst.Size() == 0)
            {
                return true;
            }

            return false;
        }
    }
}
