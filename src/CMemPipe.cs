/*
 * A growable byte circular queue. Its array is one byte larger than its capacity, so head == tail
 * always means empty. Each public method optionally takes a CThreadLock around an underscore twin
 * that does the work and assumes the lock is held. A reader takes a contiguous view with
 * TryFirstSerialRead, consumes it, then calls Discard to advance the head. A write that overflows
 * the capacity reallocates and linearizes the data, growing up to m_nMaxSize, and Init must come
 * before any other call.
 */
using System;
using System.Linq;

namespace OBBENOR
{
    //内存管道，循环队列实现
    public class CMemPipe
    {
        /// <summary>
        /// m_nLength is this array's length, capacity plus one; the spare slot keeps a full queue
        /// distinguishable from an empty one.
        /// </summary>
        private byte[] m_pQueue;
        /// <summary>
        /// Index of the oldest stored byte, in [0, m_nLength).
        /// </summary>
        private int m_nHead;
        /// <summary>
        /// Index where the next byte is written, in [0, m_nLength).
        /// </summary>
        private int m_nTail;
        private int m_nLength;
        /// <summary>
        /// Upper bound on stored bytes; growth is clipped to it.
        /// </summary>
        private int m_nMaxSize;
        /// <summary>
        /// Stays null when Init gets bLock false, and every public method then skips locking.
        /// </summary>
        private CThreadLock m_pLock;

        /// <summary>
        /// Rounds up to a power of two no smaller than 16: 0 becomes 16, 16 stays 16, and 20
        /// becomes 32.
        /// </summary>
        public static uint _FrobSize(uint dwSize)
        {
            uint _modulus = 16;
            while (dwSize > _modulus)
            {
                _modulus <<= 1;
            }

            return _modulus;
        }
        public CMemPipe()
        {
            m_pQueue = null;
            m_nHead = 0;
            m_nTail = 0;
            m_nLength = 0;
            m_pLock = null;
        }

        /// <summary>
        /// nSize is the initial capacity and must lie in (0, nMaxSize]; re-initializing resets head
        /// and tail, so stored bytes are lost.
        /// </summary>
        public bool Init(int nSize, int nMaxSize, bool bLock)
        {
            if (nSize <= 0)
            {
                return false;
            }

            if (nSize > nMaxSize)
            {
                return false;
            }
            if (!this._Init(nSize))
            {
                return false;
            }
            this.m_nMaxSize = nMaxSize;
            // The lock is created only after _Init, because _Init calls UnInit, which nulls
            // m_pLock.
            if (bLock == true)
            {
                m_pLock = new CThreadLock();
            }

            return true;
        }

        public void UnInit()
        {
            _UnInit();

            if (m_pLock != null)
            {
                m_pLock = null;
            }
        }

        /// <summary>
        /// Copies from index 0. It fails with nothing written when nLen &lt;= 0, the range exceeds
        /// the array, or the total would pass m_nMaxSize.
        /// </summary>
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

            bool bRes = _Write(pvData, 0, nLen);

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return bRes;
        }

        public bool Write(byte[] pvData , int nBegin, int nLen)
        {
            if (nLen <= 0)
            {
                return false;
            }

            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            bool bRes = _Write(pvData, nBegin, nLen);

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return bRes;
        }

        /// <summary>
        /// A negative length fails, and zero succeeds without locking; asking for more than is
        /// stored fails and discards nothing.
        /// </summary>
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

        /// <summary>
        /// Returns a view into the internal array, not a copy, so a later write can overwrite or
        /// reallocate under it. When the data wraps, the view stops at the array end; after
        /// Discard, a second call returns the rest.
        /// </summary>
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

        public int Capacity()
        {
            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            int nSize = _Capacity();

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return nSize;
        }

        public bool Empty()
        {
            if (m_pLock != null)
            {
                m_pLock.Lock();
            }

            bool bRes = _Empty();

            if (m_pLock != null)
            {
                m_pLock.UnLock();
            }

            return bRes;
        }

        private void _UnInit()
        {
            m_pQueue = null;
            m_pLock = null;
        }

        private bool _Init(int nSize)
        {
            if (nSize <= 0)
            {
                return false;
            }

            // The existing array is reused only when it already has length nSize + 1.
            if (m_pQueue == null || m_nLength != nSize + 1)
            {
                UnInit();
                m_pQueue = new byte[nSize + 1];
            }

            m_nHead = 0;
            m_nTail = 0;
            m_nLength = nSize + 1;

            return true;
        }

        private bool _Write(byte[] pvData, int nBegin, int nLen)
        {
            if (nLen <= 0 || nBegin < 0)
            {
                return false;
            }

            if (nBegin + nLen > pvData.Length)
            {
                return false;
            }

            int nSize = _Size();

            // The maximum is checked before any growth, so a rejected write leaves the buffer
            // untouched.
            if (nSize + nLen > m_nMaxSize)
            {
                return false;
            }

            // Capacity doubles and is rounded up to a power of two until the data fits, then is
            // clipped to m_nMaxSize. Clipping still fits, because of the check above. For example,
            // with capacity 16 holding 10 bytes, a 30-byte write makes 32, then 64, and allocates
            // 65 bytes.
            if (nSize + nLen > _Capacity())
            {
                //需要重新调整空间
                int nCapacity = _Capacity();
                while (nSize + nLen > nCapacity)
                {
                    nCapacity = 2 * nCapacity;
                    nCapacity = (int)_FrobSize((uint)nCapacity);
                }

                if (nCapacity > m_nMaxSize)
                {
                    nCapacity = m_nMaxSize;
                }

                byte[] pvNew = new byte[nCapacity + 1];

                //复制
                //1. 读第一段，复制到新内存
                ArraySegment<byte> oSeg1 = _TryFirstSerialRead();
                if (oSeg1.Count > 0)
                {
                    Array.Copy(oSeg1.Array, oSeg1.Offset, pvNew, 0, oSeg1.Count);
                    _Discard(oSeg1.Count);
                }

                //2.读第二段
                ArraySegment<byte> oSeg2 = _TryFirstSerialRead();
                if (oSeg2.Count > 0)
                {
                    Array.Copy(oSeg2.Array, oSeg2.Offset, pvNew, oSeg1.Count, oSeg2.Count);
                    _Discard(oSeg2.Count);
                }

                //释放原来的内存
                m_pQueue = null;

                //切换到新内存
                m_pQueue = pvNew;

                //重置首尾指针
                m_nHead = 0;
                // After linearizing, the data occupies [0, nSize), so the tail sits just past it.
                m_nTail = nSize;

                //重置容量
                m_nLength = nCapacity + 1;
            }

            //接下来就是各种复制了

            if (m_nTail + nLen - 1 < m_nLength)
            {
                //处理正常情况
                Array.Copy(pvData, nBegin, m_pQueue, m_nTail, nLen);
            }
            else
            {
                //分两段处理
                int rightSize = m_nLength - m_nTail; //右边这段的长度
                Array.Copy(pvData, nBegin, m_pQueue, m_nTail, rightSize); //处理右边这段
                //处理左边这段
                Array.Copy(pvData, nBegin + rightSize, m_pQueue, 0, nLen - rightSize);
            }

            //调整尾指针
            m_nTail = (m_nTail + nLen) % m_nLength;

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

            //丢弃就是调整头指针
            m_nHead = (m_nHead + nLen) % m_nLength;

            return true;
        }

        private ArraySegment<byte> _TryFirstSerialRead()
        {
            int nLen = 0;
            // Adding m_nLength keeps the result non-negative when the tail has wrapped: head 15,
            // tail 3, length 17 gives 5.
            int nSize = (m_nTail - m_nHead + m_nLength) % m_nLength;

            if (nSize == 0)
            {
                nLen = 0;
                return new ArraySegment<byte>(m_pQueue, m_nHead, 0);
            }

            // This checks whether the data runs past the array end. If so, the view holds only the
            // bytes up to the end, e.g. 2 of 5 when head is 15 and the length is 17.
            if (m_nHead + nSize - 1 < m_nLength)
            {
                //头尾指针相对于0，m_nLength是顺序的
                nLen = nSize;
            }
            else
            {
                nLen = m_nLength - m_nHead;
            }

            return new ArraySegment<byte>(m_pQueue, m_nHead, nLen);
        }

        private int _Size()
        {
            return (m_nTail - m_nHead + m_nLength) % m_nLength;
        }
        private int _Capacity()
        {
            // One slot is reserved, so the capacity is one less than the array length.
            return m_nLength - 1;
        }
        private bool _Empty()
        {
            // The reserved slot stops the tail from ever catching the head when full, so equal
            // indices mean empty.
            return (m_nTail == m_nHead);
        }
    };
}
