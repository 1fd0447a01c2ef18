/*
 * The A* open list: a binary min-heap of search nodes on m_dwTotalDistance. Each node keeps its
 * heap slot in m_oOpenTalePostion.m_dwNodeIndex (one table, so m_dwTableIndex stays 0), so Adjust
 * can move a node whose distance changed without searching for it. Init empties the list and opens
 * it with the start node; Pop hands out the nearest node, or null when the list is empty.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    internal class COpenTable
    {
        private List<CSearchNode> m_oVecNode;

        public COpenTable(int nInitSize)
        {
            m_oVecNode = new List<CSearchNode>(nInitSize);
        }

        public void Init(CSearchNode pNode)
        {
            m_oVecNode.Clear();
            Push(pNode);
        }

        public void Push(CSearchNode pNode)
        {
            m_oVecNode.Add(pNode);
            _SetPos(pNode, m_oVecNode.Count - 1);
            _SiftUp(m_oVecNode.Count - 1);
        }

        public CSearchNode Pop()
        {
            if (m_oVecNode.Count == 0)
            {
                return null;
            }
            CSearchNode pTop = m_oVecNode[0];
            CSearchNode pLast = m_oVecNode[m_oVecNode.Count - 1];
            m_oVecNode.RemoveAt(m_oVecNode.Count - 1);
            if (m_oVecNode.Count > 0)
            {
                m_oVecNode[0] = pLast;
                _SetPos(pLast, 0);
                _SiftDown(0);
            }
            return pTop;
        }

        public void Adjust(CSearchNode pNode)
        {
            _SiftDown(_SiftUp((int)pNode.m_oOpenTalePostion.m_dwNodeIndex));
        }

        private int _SiftUp(int nIndex)
        {
            while (nIndex > 0)
            {
                int nParent = (nIndex - 1) / 2;
                if (m_oVecNode[nParent].m_dwTotalDistance <= m_oVecNode[nIndex].m_dwTotalDistance)
                {
                    break;
                }
                _Swap(nIndex, nParent);
                nIndex = nParent;
            }
            return nIndex;
        }

        private void _SiftDown(int nIndex)
        {
            while (true)
            {
                int nLeast = nIndex;
                int nLeft = nIndex * 2 + 1;
                int nRight = nLeft + 1;
                if (nLeft < m_oVecNode.Count && m_oVecNode[nLeft].m_dwTotalDistance < m_oVecNode[nLeast].m_dwTotalDistance)
                {
                    nLeast = nLeft;
                }
                if (nRight < m_oVecNode.Count && m_oVecNode[nRight].m_dwTotalDistance < m_oVecNode[nLeast].m_dwTotalDistance)
                {
                    nLeast = nRight;
                }
                if (nLeast == nIndex)
                {
                    return;
                }
                _Swap(nIndex, nLeast);
                nIndex = nLeast;
            }
        }

        private void _Swap(int nA, int nB)
        {
            CSearchNode pNode = m_oVecNode[nA];
            m_oVecNode[nA] = m_oVecNode[nB];
            m_oVecNode[nB] = pNode;
            _SetPos(m_oVecNode[nA], nA);
            _SetPos(m_oVecNode[nB], nB);
        }

        private static void _SetPos(CSearchNode pNode, int nIndex)
        {
            pNode.m_oOpenTalePostion.m_dwTableIndex = 0;
            pNode.m_oOpenTalePostion.m_dwNodeIndex = (uint)nIndex;
        }
    }
}
