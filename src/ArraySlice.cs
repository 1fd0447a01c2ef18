/*
 * A window of count elements of an array starting at offset; index 0 is array[offset]. Writes go
 * to the array itself, so a cipher can work on a slice of a buffer in place.
 */
namespace OBBENOR
{
    public struct ArraySlice<T>
    {
        private T[] m_aArray;
        private int m_nOffset;
        private int m_nCount;

        public ArraySlice(T[] aArray, int nOffset, int nCount)
        {
            m_aArray = aArray;
            m_nOffset = nOffset;
            m_nCount = nCount;
        }

        public int Count
        {
            get { return m_nCount; }
        }

        public T this[int nIndex]
        {
            get { return m_aArray[m_nOffset + nIndex]; }
            set { m_aArray[m_nOffset + nIndex] = value; }
        }
    }
}
