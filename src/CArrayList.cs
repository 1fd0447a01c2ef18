/*
 * A list walked with a cursor: BeginIndex gives the first index and NextIndex the following ones,
 * both -1 past the end.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class CArrayList<T> : List<T>
    {
        private int m_nCursor = -1;

        public int BeginIndex()
        {
            m_nCursor = 0;
            return Count > 0 ? 0 : -1;
        }

        public int NextIndex()
        {
            ++m_nCursor;
            return m_nCursor < Count ? m_nCursor : -1;
        }

        public void clear()
        {
            Clear();
        }

        public void push_back(T oData)
        {
            Add(oData);
        }
    }
}
