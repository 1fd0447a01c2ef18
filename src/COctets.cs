/*
 * Keeps a growable byte buffer in which only the first Size() bytes are valid, while the array
 * behind it can be longer, up to Capacity(). Every write goes through Reserve, which rounds the
 * needed size up with _FrobSize and copies the valid bytes into the larger array. Insert does the
 * shifting for all PushBack and Assign calls, and Erase shifts the tail back. Marshal and
 * UnMarshal move the bytes through a COctetsStream as a compact length followed by the raw bytes.
 */
using System;
using System.Text;

namespace OBBENOR
{
    // 对COctets的简单包装类
    public class COctets : IMarshallable
    {

        //构造函数
        public COctets()
        {
            _Init();
        }

        //拷贝构造函数
        public COctets(COctets roOctets)
        {
            _Init();
            Clear();
            // Reserving the source's capacity first means the appended copy needs no further
            // growth. If the source is empty, Data() is null and PushBack returns without copying.
            Reserve(roOctets.Capacity());
            PushBack(roOctets.Data(), roOctets.Size());
        }

        public byte[] Data()
        {
            return Begin();
        }

        //有足够空间则直接返回
        public void Reserve(uint dwSize)
        {
            if (dwSize <= m_dwCapacity)
                return;
            // Example: a request for 100 bytes goes 16, 32, 64 and stops at 128, so repeated
            // appends grow the array geometrically instead of once per call.
            dwSize = _FrobSize(dwSize);
            byte[] pData = new byte[dwSize];               //先扩容byte数组
            if (m_dwSize > 0)
                Array.Copy(m_pData, 0, pData, 0, m_dwSize);//拷贝原来数据
            m_dwCapacity = dwSize;                     //扩充容量
            m_pData = pData;
        }

        //COctects赋值新数据
        public void Assign(byte[] pBeg, uint dwLen)
        {
            Clear();
            Insert(0, pBeg, dwLen);
        }

        //对COctets某位置拷贝新数据
        public bool Copy(uint dwPos, byte[] pBeg, uint dwLen)
        {
            if (dwPos > m_dwSize)
                return false;

            Reserve(dwPos + dwLen);
            Clear();
            Array.Copy(pBeg, 0, m_pData, dwPos, dwLen);
            if (dwPos + dwLen > m_dwSize)
                m_dwSize = dwPos + dwLen;
            return true;
        }

        //对COctets某位置设置新数据
        public bool Set(uint dwPos, byte[] pBeg, uint dwLen)
        {
            // Set only overwrites bytes inside the valid range and never grows it. A position at
            // or past Size() is refused even when the length is zero.
            if (dwPos >= m_dwSize)
                return false;

            if (dwPos + dwLen > m_dwSize)
                return false;
            Array.Copy(pBeg, 0, m_pData, dwPos, dwLen);
            return true;
        }

        /// <summary>
        /// Hands out the internal array itself. Its Length is the capacity, so callers must stop at
        /// Size(). An empty buffer yields null even when an array is allocated.
        /// </summary>
        public byte[] Begin()
        {
            if (m_dwSize == 0 || m_pData == null)
                return null;
            return m_pData;
        }

        public uint Size()
        {
            return m_dwSize;
        }

        public uint Capacity()
        {
            return m_dwCapacity;
        }

        public void Clear()   //清空数据
        {
            m_dwSize = 0;
        }

        public bool Erase(uint dwPos, uint dwLen)
        {

            if (dwPos >= m_dwSize)
                return false;

            if (dwPos + dwLen > m_dwSize)
                return false;
            if (dwLen == 0)
                return true;

            // Moves the tail left over the erased bytes. For example, Size 10, dwPos 2 and dwLen 3
            // copy bytes 5..9 to 2..6 and leave Size 7.
            Array.Copy(m_pData, dwPos + dwLen, m_pData, dwPos, m_dwSize - (dwPos + dwLen));
            m_dwSize -= dwLen;
            return true;
        }

        //在队尾添加新的数据
        public bool PushBack(byte[] pBeg)
        {
            if (pBeg == null)
                return false;
            return Insert(Size(), pBeg, (uint)pBeg.Length);
        }

        public bool PushBack(byte[] pBeg, uint dwLen)
        {
            return Insert(Size(), pBeg, dwLen);
        }

        //添加新数据到队尾
        public bool PushBack(byte[] pBeg, uint dwBeginIndex, uint dwLen)
        {
            return Insert(Size(), pBeg, dwBeginIndex, dwLen);
        }

        //插入数据
        public bool Insert(uint dwPos, byte[] pBeg, uint dwBegIndex, uint dwLen)
        {
            if (dwPos > m_dwSize)
                return false;

            // A null source is treated as nothing to insert and counts as success. A dwPos equal
            // to Size() appends.
            if (pBeg == null)
                return true;

            if (dwBegIndex + dwLen > pBeg.Length)
                return false;

            if (dwLen == 0)
                return true;

            Reserve(m_dwSize + dwLen);

            // Shifts the existing bytes right to open a gap of dwLen at dwPos. For example, Size 5
            // with 2 bytes inserted at 1 moves bytes 1..4 to 3..6, and the new bytes then land at
            // 1..2.
            if (dwPos < m_dwSize)
                Array.Copy(m_pData, dwPos, m_pData, dwPos + dwLen, m_dwSize - dwPos);

            Array.Copy(pBeg, dwBegIndex, m_pData, dwPos, dwLen);

            m_dwSize += dwLen;          //记录有效数据长度
            return true;
        }

        public bool Insert(uint dwPos, byte[] pBeg, uint dwLen)
        {
            return Insert(dwPos, pBeg, 0, dwLen);
        }

        public void Resize(uint dwSize)
        {
            Reserve(dwSize);
            m_dwSize = dwSize;
        }

        private byte[] m_pData;       //数据首指针
        private uint m_dwCapacity;    //容量大小
        private uint m_dwSize;        //有效数据长度

        private void _Init()
        {
            m_pData = null;
            m_dwCapacity = 0;
            m_dwSize = 0;
        }

        private uint _FrobSize(uint dwSize)
        {
            uint dwCap = 16;
            while (dwSize > dwCap)
            {
                // Stops doubling before the shift would overflow uint, and returns the exact
                // request instead of a power of two.
                if (dwCap >= 0x80000000u)
                    return dwSize;
                dwCap <<= 1;
            }
            return dwCap;
        }

        public override string ToString()
        {
            using (PooledObject<StringBuilder> os = SharedPools.Default<StringBuilder>().GetPooledObject())
            {
                StringBuilder builder = os.Object;
                builder.Append('[');
                // Prints at most the first 8 bytes as hex. For 16 or more bytes it also prints the
                // last 8, with "..." between them only above 16. For example, 20 bytes give bytes
                // 0..7, "..." and then 12..19.
                for (uint i = 0; i < m_dwSize && i < 8; i++)
                    builder.AppendFormat("{0:x2}", m_pData[i]);
                if (m_dwSize > 16)
                    builder.Append("...");
                for (uint i = m_dwSize - 8; m_dwSize >= 16 && i < m_dwSize; i++)
                    builder.AppendFormat("{0:x2}", m_pData[i]);
                builder.Append(']');

                return builder.ToString();
            }
        }

        public COctetsStream Marshal(COctetsStream os)
        {
            os.PushBackCompactUint32(Size());
            os.PushBack(Begin(), Size());

            return os;
        }

        public COctetsStream UnMarshal(COctetsStream os)
        {
            uint dwSize = 0;
            os.PopFrontCompactUint32(ref dwSize);
            if (dwSize == 0)
            {
                Clear();
                return os;
            }
            // A length larger than what remains unread in the stream throws before any resize
            // happens.
            if (dwSize > os.Size() - os.GetCurReadPos())
            {
                throw new Exception("Octets::UnMarshal, can't pop any more data\n");
            }
            Resize(dwSize);
            os.PopFront(Begin(), dwSize);

            return os;
        }

    }
}
