/*
 * Searches the cells of a CBlockInfo block map, optionally seen through a
 * CTileBaseDynamicBlockProxy, for routes and for free cells. Each public search clears the node
 * hash table and node cache, seeds COpenTable with the source node, then repeatedly pops a node,
 * tests its own stop rule, closes the node and scores the neighbours that GetAroundBlock8 returns.
 * Most searches score a node as moved distance plus BlockDefine.GetEstimateDistance to the target,
 * and its father link records the best parent so far. On success _OutputPath turns the father
 * chain into a CPathInfo list from source to end, and URectIndex packs each cell's x and y into
 * the key nodes are stored under.
 */
using System;
using System.Collections.Generic;
using LevelEditor;
namespace OBBENOR
{
    /// <summary>
    /// One reusable searcher: besides the node store it keeps the neighbour buffers and the path
    /// buffer in fields, so each call overwrites what the previous call left there.
    /// </summary>
    public class CAStar
    {
        const int sm_nInitOpenTableSize = 0;
        /// <summary>
        /// Upper bound on search distances: Navigate caps its limit at this value, AdientNavigate
        /// at half of it, and FindCanMoveRectIndex stops opening nodes past it; being public and
        /// static, a change affects every instance.
        /// </summary>
        public static uint sm_nMaxDistance = 2000;
        /// <summary>
        /// Passed to the hash table's Init in the constructor, so a change only reaches instances
        /// built afterwards.
        /// </summary>
        public static uint sm_SearchNodeHashTableCount = 21911;
        /// <summary>
        /// Seeded with the source by Init at the start of each search; the loops pop from it until
        /// it yields null or a stop rule fires.
        /// </summary>
        private COpenTable m_oOpenTable = new COpenTable(0);
        /// <summary>
        /// Maps m_dwRectIndex to the search node for that cell, so a cell has one node per search.
        /// </summary>
        private CHashTable<CSearchNode> m_oSearchNodeHashTable = new CHashTable<CSearchNode>();
        private CQuickCacheObjMgr<CSearchNode> m_oQuickCacheSearchNodeMgr = new CQuickCacheObjMgr<CSearchNode>();
        /// <summary>
        /// Reset at the start of each search; m_nVisitNodeNum rises for each node pushed into the
        /// open table, m_nInvolveGetBlock8Count for each node expanded.
        /// </summary>
        private int m_nVisitNodeNum;
        private int m_nInvolveGetBlock8Count;
        /// <summary>
        /// Scratch list that _OutputPath fills from the end node back to the source and then
        /// reverses.
        /// </summary>
        private List<CSearchNode> oVecPathSearchNode = new List<CSearchNode>();
        /// <summary>
        /// The field initializer of aAroundBlock, declared below, runs before this body, so the
        /// array exists when the loop fills its eight slots.
        /// </summary>
        public CAStar()
        {
            m_oSearchNodeHashTable.Init(CAStar.sm_SearchNodeHashTableCount);
            for (int nSearchNode = 0; nSearchNode < 8; nSearchNode++)
                aAroundBlock[nSearchNode] = new CSearchNode();
        }
        /// <summary>
        /// GetAroundBlock8 overwrites only the first dwBlockNum slots, so the searches read just
        /// that many; later slots keep nodes from earlier calls.
        /// </summary>
        CSearchNode[] aAroundBlock = new CSearchNode[8];
        CAroundRectInfo[] aoRectIndexAround = new CAroundRectInfo[8];
        /// <summary>
        /// Collects the up to eight neighbours of pCurNode that pass IsLegealRectIndex, classifies
        /// each one not yet seen, and returns in aoSearchNode those that are movable, or all of
        /// them when bOnlyCanMove is false, with their count in dwBlockNum.
        /// </summary>
        void GetAroundBlock8(CBlockInfo pBlockInfo, CSearchNode pCurNode, CSearchNode[] aoSearchNode, 
            ref uint dwBlockNum, CTileBaseDynamicBlockProxy poDynamicBlockInfo, bool bBigBlock, bool bOnlyCanMove = true)
        {
            // A null node yields a count of 0 and leaves the output array untouched.
            if (pCurNode == null)
            {
                dwBlockNum = 0;
                return;
            }
            URectIndex curPos = pCurNode.m_oBlockIndex;
            // With a proxy, the current cell is mapped through Get3DRectIndex, or
            // Get3DBigRectIndex for big blocks, and each neighbour is mapped again below; the
            // mapped index is the one whose height is compared and whose node is looked up.
            URectIndex CurRect = poDynamicBlockInfo == null ? curPos : bBigBlock ? poDynamicBlockInfo.Get3DBigRectIndex(curPos):poDynamicBlockInfo.Get3DRectIndex(curPos);
            ushort wRectNum = 0;
            // Neighbours are listed edges first (up, left, right, down, where up is y minus 1) and
            // then the four diagonals; at x or y of 0 the ushort cast wraps, e.g. 0 - 1 gives
            // 65535, and such an index is kept only if IsLegealRectIndex accepts it.
            aoRectIndexAround[0] = new CAroundRectInfo(CurRect.m_dwX, (ushort)(CurRect.m_dwY - 1), EPathDirection.EPD_UP);
            aoRectIndexAround[1] = new CAroundRectInfo((ushort)(CurRect.m_dwX - 1), CurRect.m_dwY, EPathDirection.EPD_LEFT);
            aoRectIndexAround[2] = new CAroundRectInfo((ushort)(CurRect.m_dwX + 1), CurRect.m_dwY, EPathDirection.EPD_RIGHT);
            aoRectIndexAround[3] = new CAroundRectInfo(CurRect.m_dwX, (ushort)(CurRect.m_dwY + 1), EPathDirection.EPD_DOWN);
            aoRectIndexAround[4] = new CAroundRectInfo((ushort)(CurRect.m_dwX - 1), (ushort)(CurRect.m_dwY + 1), EPathDirection.EPD_LEFT_DOWN);
            aoRectIndexAround[5] = new CAroundRectInfo((ushort)(CurRect.m_dwX + 1), (ushort)(CurRect.m_dwY - 1), EPathDirection.EPD_RIGHT_UP);
            aoRectIndexAround[6] = new CAroundRectInfo((ushort)(CurRect.m_dwX - 1), (ushort)(CurRect.m_dwY - 1), EPathDirection.EPD_LEFT_UP);
            aoRectIndexAround[7] = new CAroundRectInfo((ushort)(CurRect.m_dwX + 1), (ushort)(CurRect.m_dwY + 1), EPathDirection.EPD_RIGHT_DOWN);
            wRectNum = 8;
            dwBlockNum = 0;

            for (ushort i = 0; i < wRectNum; i++)
            {
                URectIndex NewRect = poDynamicBlockInfo == null ? aoRectIndexAround[i].m_oRectIndex : bBigBlock ? poDynamicBlockInfo.Get3DBigRectIndex(aoRectIndexAround[i].m_oRectIndex) : poDynamicBlockInfo.Get3DRectIndex(aoRectIndexAround[i].m_oRectIndex);
                if (pBlockInfo.IsLegealRectIndex(NewRect))
                {
                    CSearchNode pSearchNode = this._GetSearchNode(NewRect);
                    // A node ranked below NODE_STATE_HAS_DATA has not been classified in this
                    // search; one already classified keeps its flag.
                    if ((int)pSearchNode.m_eNodeState < (int)ENodeState.NODE_STATE_HAS_DATA)
                    {
                        bool bCanMove = false;
                        // The local takes the result of HasBlockRectIndex or HasBigBlockRectIndex,
                        // and SetHeight below stores its negation as m_bCanMove.
                        if (!bBigBlock)
                            bCanMove = pBlockInfo.HasBlockRectIndex(NewRect, poDynamicBlockInfo);
                        else
                            bCanMove = pBlockInfo.HasBigBlockRectIndex(NewRect, poDynamicBlockInfo);
                        // A cell the map does not block is still treated as blocked when
                        // BlockDefine.zero does not accept the difference between its height and
                        // the current cell's height.
                        if (!bCanMove && !BlockDefine.zero(NewRect.m_fHeight - CurRect.m_fHeight))
                            bCanMove = true;
                        pSearchNode = this._GetSearchNode(NewRect);
                        this.SetHeight(pSearchNode, !bCanMove);
                    }
                    // A node is listed whether new or seen before, so callers also receive open
                    // and closed neighbours and sort them out by state.
                    if (pSearchNode.m_bCanMove || !bOnlyCanMove)
                        aoSearchNode[dwBlockNum++] = pSearchNode;
                }
            }
        }


        /// <summary>
        /// A* from roSrcIndex to roDestIndex: both ends must be free of blocks (big blocks when
        /// bBigBlock), the route goes to roVecBlockPath from source to destination, and a node
        /// whose moved distance plus estimate exceeds dwMaxArriveDistance is never opened.
        /// </summary>
        public bool Navigate(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, URectIndex roSrcIndex, URectIndex roDestIndex,
            List<CPathInfo> roVecBlockPath, uint dwMaxArriveDistance, bool bBigBlock)
        {
            // With the default sm_nMaxDistance, a limit of 5000 becomes 2000.
            if (dwMaxArriveDistance > sm_nMaxDistance)
                dwMaxArriveDistance = sm_nMaxDistance;
            m_oSearchNodeHashTable.Clear();
            m_oQuickCacheSearchNodeMgr.Clear();

            if (!bBigBlock)
            {
                if (pBlockInfo.HasBlockRectIndex(roSrcIndex, poDynamicBlockInfo))
                    return false;
                if (pBlockInfo.HasBlockRectIndex(roDestIndex, poDynamicBlockInfo))
                    return false;
            }
            else
            {
                if (pBlockInfo.HasBigBlockRectIndex(roSrcIndex, poDynamicBlockInfo))
                    return false;
                if (pBlockInfo.HasBigBlockRectIndex(roDestIndex, poDynamicBlockInfo))
                    return false;
            }

            // The list is cleared only after both block checks pass, so a rejected search leaves
            // the caller's old contents in it.
            roVecBlockPath.Clear();

            // Equal packed indices give a one-entry path holding the source; height is not part of
            // the comparison.
            if (roSrcIndex.m_dwRectIndex == roDestIndex.m_dwRectIndex)
            {
                CPathInfo PathInfo = new CPathInfo();
                PathInfo.m_oRectIndex = roSrcIndex;
                roVecBlockPath.Add(PathInfo);
                return true;
            }
            m_nVisitNodeNum = 0;
            m_nInvolveGetBlock8Count = 0;

            CSearchNode pSrcNode = this._GetSearchNode(roSrcIndex);
            if (pSrcNode == null)
                return false;
            CSearchNode pDestNode = this._GetSearchNode(roDestIndex);
            if (pDestNode == null)
                return false;

            pSrcNode.m_dwMoveDistance = 0;
            // The source's total is just its estimate to the destination; if even that exceeds the
            // limit, no search starts.
            pSrcNode.m_dwTotalDistance = BlockDefine.GetEstimateDistance(pSrcNode.m_oBlockIndex, pDestNode.m_oBlockIndex);
            if (pSrcNode.m_dwTotalDistance > dwMaxArriveDistance)
                return false;
            pSrcNode.m_pFather = null;
            m_oOpenTable.Init(pSrcNode);
            if (!this.SetHeight(pSrcNode, true))
                return false;
            pSrcNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
            m_nVisitNodeNum += 1;
            CSearchNode pOneNode = null;
            // Nodes are expanded in the order COpenTable.Pop yields them, using the totals handed
            // to Push and Adjust; running out of nodes means no route within the limit.
            while ((pOneNode = m_oOpenTable.Pop()) != null)
            {
                if (pOneNode == pDestNode)
                {
                    if (pDestNode.m_oBlockIndex.m_dwRectIndex == roDestIndex.m_dwRectIndex)
                    {
                        this._OutputPath(pSrcNode, pDestNode, roVecBlockPath);
                        return true;
                    }
                    return false;
                }
                // Closing before the neighbours are scored keeps this node from being reopened
                // through them.
                pOneNode.m_eNodeState = ENodeState.NODE_STATE_IN_CLOSE;
                uint dwAroundNodeNum = 0;
                this.GetAroundBlock8(pBlockInfo, pOneNode, this.aAroundBlock, ref dwAroundNodeNum, poDynamicBlockInfo, bBigBlock);
                m_nInvolveGetBlock8Count++;
                uint i = 0;
                CSearchNode pSearchNode = null;
                for(i=0; i<dwAroundNodeNum; ++i)
                {
                    pSearchNode = aAroundBlock[i];
                    if (pSearchNode != null)
                    {
                        uint dwMoveDistance = 0;
                        uint dwTotalDistance = 0;
                        // Moved distance is the parent's plus the estimate for one step; the total
                        // adds the estimate from the neighbour to the destination.
                        dwMoveDistance = pOneNode.m_dwMoveDistance + BlockDefine.GetEstimateDistance(pOneNode.m_oBlockIndex, pSearchNode.m_oBlockIndex);
                        dwTotalDistance = dwMoveDistance + BlockDefine.GetEstimateDistance(pSearchNode.m_oBlockIndex, roDestIndex);
                        switch (pSearchNode.m_eNodeState)
                        {
                            // First reach: distances and father are stored before the limit check,
                            // so a node over the limit stays in this state and is scored afresh if
                            // another parent reaches it.
                            case ENodeState.NODE_STATE_HAS_DATA:
                                {
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    if (pSearchNode.m_dwTotalDistance > dwMaxArriveDistance)
                                        break;
                                    pSearchNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
                                    m_oOpenTable.Push(pSearchNode);
                                    m_nVisitNodeNum += 1;
                                    break;
                                }
                            // An open node takes the new parent only when its total strictly
                            // drops; on a tie the earlier parent stays, and Adjust lets the open
                            // table reposition it.
                            case ENodeState.NODE_STATE_IN_OPEN:
                                {
                                    if (pSearchNode.m_dwTotalDistance <= dwTotalDistance)
                                        break;
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    m_oOpenTable.Adjust(pSearchNode);
                                    break;
                                }
                            // Closed nodes are never reopened.
                            case ENodeState.NODE_STATE_IN_CLOSE:
                                {
                                    break;
                                }
                        }
                    }
                }
               
            }

            return false;
        }

        /// <summary>
        /// A* towards roDestIndex that may stop short: it returns true with a partial route once a
        /// node has moved at least dwMinMoveDistance and is estimated at least dwAdientDistance
        /// closer to the destination than the source was. Only the source must be free, small
        /// blocks are used throughout, and nodes are pruned by moved distance, not total.
        /// </summary>
        public bool AdientNavigate(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, URectIndex roSrcIndex, URectIndex roDestIndex,
            List<CPathInfo> roVecBlockPath, uint dwMinMoveDistance, uint dwMaxMoveDistance, uint dwAdientDistance)
        {
            // With the default sm_nMaxDistance of 2000, the moved-distance cap is 1000.
            if (dwMaxMoveDistance > sm_nMaxDistance / 2)
                dwMaxMoveDistance = sm_nMaxDistance / 2;
            m_oSearchNodeHashTable.Clear();
            m_oQuickCacheSearchNodeMgr.Clear();
            if (pBlockInfo.HasBlockRectIndex(roSrcIndex, poDynamicBlockInfo))
                return false;
            roVecBlockPath.Clear();

            if (roSrcIndex.m_dwRectIndex == roDestIndex.m_dwRectIndex)
            {
                CPathInfo PathInfo = new CPathInfo();
                PathInfo.m_oRectIndex = roSrcIndex;
                roVecBlockPath.Add(PathInfo);
                return true;
            }
            m_nVisitNodeNum = 0;
            m_nInvolveGetBlock8Count = 0;
            CSearchNode pSrcNode = this._GetSearchNode(roSrcIndex);
            if (pSrcNode == null)
                return false;
            pSrcNode.m_dwMoveDistance = 0;
            pSrcNode.m_dwTotalDistance = BlockDefine.GetEstimateDistance(pSrcNode.m_oBlockIndex, roDestIndex);

            pSrcNode.m_pFather = null;
            m_oOpenTable.Init(pSrcNode);
            if (!this.SetHeight(pSrcNode, true))
                return false;
            pSrcNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
            m_nVisitNodeNum += 1;
            CSearchNode pOneNode = null;
            while ((pOneNode = m_oOpenTable.Pop()) != null)
            {
                if (pOneNode.m_oBlockIndex.m_dwRectIndex == roDestIndex.m_dwRectIndex)
                {
                    this._OutputPath(pSrcNode, pOneNode, roVecBlockPath);
                    return true;
                }
                // Total minus moved is the node's remaining estimate. Example: source estimate
                // 100, dwAdientDistance 30, dwMinMoveDistance 20; a node with moved 40 and
                // remaining 60 passes, as 40 >= 20 and 60 + 30 = 90 < 100, so the route to it is
                // returned.
                if (pOneNode.m_dwMoveDistance >= dwMinMoveDistance
                    && pOneNode.m_dwTotalDistance - pOneNode.m_dwMoveDistance + dwAdientDistance < pSrcNode.m_dwTotalDistance)
                {
                    this._OutputPath(pSrcNode, pOneNode, roVecBlockPath);
                    return true;
                }
                pOneNode.m_eNodeState = ENodeState.NODE_STATE_IN_CLOSE;
                uint dwAroundNodeNum = 0;
                this.GetAroundBlock8(pBlockInfo, pOneNode, this.aAroundBlock, ref dwAroundNodeNum, poDynamicBlockInfo, false);
                m_nInvolveGetBlock8Count++;
                uint i = 0;
                CSearchNode pSearchNode = null;
                for (i = 0; i < dwAroundNodeNum; ++i )
                {
                    pSearchNode = aAroundBlock[i];
                    if (pSearchNode != null)
                    {
                        uint dwMoveDistance = 0;
                        uint dwTotalDistance = 0;
                        dwMoveDistance = pOneNode.m_dwMoveDistance + BlockDefine.GetEstimateDistance(pOneNode.m_oBlockIndex, pSearchNode.m_oBlockIndex);
                        dwTotalDistance = dwMoveDistance + BlockDefine.GetEstimateDistance(pSearchNode.m_oBlockIndex, roDestIndex);
                        switch (pSearchNode.m_eNodeState)
                        {
                            case ENodeState.NODE_STATE_HAS_DATA:
                                {
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    // Pruning uses moved distance, so a large remaining estimate
                                    // never keeps a node from opening.
                                    if (pSearchNode.m_dwMoveDistance > dwMaxMoveDistance)
                                        break;
                                    pSearchNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
                                    m_oOpenTable.Push(pSearchNode);
                                    m_nVisitNodeNum += 1;
                                    break;
                                }
                            case ENodeState.NODE_STATE_IN_OPEN:
                                {
                                    if (pSearchNode.m_dwTotalDistance <= dwTotalDistance)
                                        break;
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    m_oOpenTable.Adjust(pSearchNode);
                                    break;
                                }
                            case ENodeState.NODE_STATE_IN_CLOSE:
                                {
                                    break;
                                }
                        }
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Finds the nearest free cell to roSrcIndex, searching outward by moved distance alone. A
        /// free source comes back unchanged with true; otherwise roDestIndex gets the first movable
        /// node popped, or stays equal to roSrcIndex when the method returns false.
        /// </summary>
        public bool FindCanMoveRectIndex(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, 
            URectIndex roSrcIndex, out URectIndex roDestIndex)
        {
            roDestIndex = roSrcIndex;
            m_oSearchNodeHashTable.Clear();
            m_oQuickCacheSearchNodeMgr.Clear();
            // Only small blocks are checked here; a free source ends the call before any node is
            // made.
            if (!pBlockInfo.HasBlockRectIndex(roSrcIndex, poDynamicBlockInfo))
                return true;
            
            m_nVisitNodeNum = 0;
            m_nInvolveGetBlock8Count = 0;
            CSearchNode pSrcNode = this._GetSearchNode(roSrcIndex);
            if (pSrcNode == null)
                return false;
            pSrcNode.m_dwMoveDistance = 0;
            pSrcNode.m_dwTotalDistance = pSrcNode.m_dwMoveDistance;

            pSrcNode.m_pFather = null;
            m_oOpenTable.Init(pSrcNode);
            // The blocked source is marked not movable, so the loop does not stop on it at once.
            if (!this.SetHeight(pSrcNode, false))
                return false;
            pSrcNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
            m_nVisitNodeNum += 1;
            CSearchNode pOneNode = null;
            while ((pOneNode = m_oOpenTable.Pop()) != null)
            {
                if (pOneNode.m_bCanMove)
                {
                    roDestIndex = pOneNode.m_oBlockIndex;
                    return true;
                }
                pOneNode.m_eNodeState = ENodeState.NODE_STATE_IN_CLOSE;
                uint dwAroundNodeNum = 0;
                // Passing false for bOnlyCanMove returns blocked neighbours too, so the search can
                // cross blocked cells to reach a free one.
                this.GetAroundBlock8(pBlockInfo, pOneNode, this.aAroundBlock, ref dwAroundNodeNum, poDynamicBlockInfo, false, false);
                m_nInvolveGetBlock8Count++;
                uint i = 0;
                CSearchNode pSearchNode = null;
                for (i = 0; i < dwAroundNodeNum; ++i)
                {
                    pSearchNode = aAroundBlock[i];
                    if (pSearchNode != null)
                    {
                        uint dwMoveDistance = 0;
                        uint dwTotalDistance = 0;
                        dwMoveDistance = pOneNode.m_dwMoveDistance + BlockDefine.GetEstimateDistance(pOneNode.m_oBlockIndex, pSearchNode.m_oBlockIndex);
                        // No estimate is added: the total equals the moved distance, so no
                        // direction is favoured.
                        dwTotalDistance = dwMoveDistance;
                        switch (pSearchNode.m_eNodeState)
                        {
                            case ENodeState.NODE_STATE_HAS_DATA:
                                {
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    // Nodes farther than sm_nMaxDistance are not opened, so a
                                    // source buried deeper than that gives false.
                                    if (pSearchNode.m_dwTotalDistance > sm_nMaxDistance)
                                        break;
                                    pSearchNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
                                    m_oOpenTable.Push(pSearchNode);
                                    m_nVisitNodeNum += 1;
                                    break;
                                }
                            case ENodeState.NODE_STATE_IN_OPEN:
                                {
                                    if (pSearchNode.m_dwTotalDistance <= dwTotalDistance)
                                        break;
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    m_oOpenTable.Adjust(pSearchNode);
                                    break;
                                }
                            case ENodeState.NODE_STATE_IN_CLOSE:
                                {
                                    break;
                                }
                        }
                    }
                }

            }

            return false;
        }


        /// <summary>
        /// Searches small cells from roSrcIndex towards roDestIndex and stops at the first popped
        /// cell whose big cell, from CBlockInfo.ToBigRectIndex, HasBigBlockRectIndex reports free;
        /// that route goes into roVecBlockPath with a false return. True comes only when the
        /// destination is popped first or equals the source.
        /// </summary>
        public bool FindCanMoveBigRectIndex(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo,
            URectIndex roSrcIndex, URectIndex roDestIndex, List<CPathInfo> roVecBlockPath, uint dwMaxMoveDistance)
        {
            m_oSearchNodeHashTable.Clear();
            m_oQuickCacheSearchNodeMgr.Clear();

            // A blocked source gives false with the path list left as it was.
            if (pBlockInfo.HasBlockRectIndex(roSrcIndex, poDynamicBlockInfo))
                return false;
            roVecBlockPath.Clear();

            if (roSrcIndex.m_dwRectIndex == roDestIndex.m_dwRectIndex)
            {
                CPathInfo PathInfo = new CPathInfo();
                PathInfo.m_oRectIndex = roSrcIndex;
                roVecBlockPath.Add(PathInfo);
                return true;
            }
            m_nVisitNodeNum = 0;
            m_nInvolveGetBlock8Count = 0;

            CSearchNode pSrcNode = this._GetSearchNode(roSrcIndex);
            if (pSrcNode == null)
                return false;
            pSrcNode.m_dwMoveDistance = 0;
            pSrcNode.m_dwTotalDistance = BlockDefine.GetEstimateDistance(pSrcNode.m_oBlockIndex, roDestIndex);
            pSrcNode.m_pFather = null;
            m_oOpenTable.Init(pSrcNode);
            if (!this.SetHeight(pSrcNode, true))
                return false;
            pSrcNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
            m_nVisitNodeNum += 1;
            CSearchNode pOneNode = null;
            while ((pOneNode = m_oOpenTable.Pop()) != null)
            {
                // The destination test comes before the big-block test, so reaching it returns
                // true even when its big cell is free.
                if (pOneNode.m_oBlockIndex.m_dwRectIndex == roDestIndex.m_dwRectIndex)
                {
                    this._OutputPath(pSrcNode, pOneNode, roVecBlockPath);
                    return true;
                }
                // The source is the first node popped, so a source whose big cell is free yields a
                // one-entry route at once.
                URectIndex OneBlockIndex = CBlockInfo.ToBigRectIndex(pOneNode.m_oBlockIndex);
                if (!pBlockInfo.HasBigBlockRectIndex(OneBlockIndex, poDynamicBlockInfo))
                {
                    this._OutputPath(pSrcNode, pOneNode, roVecBlockPath);
                    return false;
                }
                pOneNode.m_eNodeState = ENodeState.NODE_STATE_IN_CLOSE;
                uint dwAroundNodeNum = 0;
                this.GetAroundBlock8(pBlockInfo, pOneNode, this.aAroundBlock, ref dwAroundNodeNum, poDynamicBlockInfo, false);
                m_nInvolveGetBlock8Count++;
                uint i = 0;
                CSearchNode pSearchNode = null;
                for (i = 0; i < dwAroundNodeNum; ++i)
                {
                    pSearchNode = aAroundBlock[i];
                    if (pSearchNode != null)
                    {
                        uint dwMoveDistance = 0;
                        uint dwTotalDistance = 0;
                        dwMoveDistance = pOneNode.m_dwMoveDistance + BlockDefine.GetEstimateDistance(pOneNode.m_oBlockIndex, pSearchNode.m_oBlockIndex);
                        dwTotalDistance = dwMoveDistance + BlockDefine.GetEstimateDistance(pSearchNode.m_oBlockIndex, roDestIndex);
                        switch (pSearchNode.m_eNodeState)
                        {
                            case ENodeState.NODE_STATE_HAS_DATA:
                                {
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    // Nodes are pruned when their moved distance exceeds
                                    // dwMaxMoveDistance; this method applies no cap from
                                    // sm_nMaxDistance to that limit.
                                    if (pSearchNode.m_dwMoveDistance > dwMaxMoveDistance)
                                        break;
                                    pSearchNode.m_eNodeState = ENodeState.NODE_STATE_IN_OPEN;
                                    m_oOpenTable.Push(pSearchNode);
                                    m_nVisitNodeNum += 1;
                                    break;
                                }
                            case ENodeState.NODE_STATE_IN_OPEN:
                                {
                                    if (pSearchNode.m_dwTotalDistance <= dwTotalDistance)
                                        break;
                                    pSearchNode.m_dwMoveDistance = dwMoveDistance;
                                    pSearchNode.m_dwTotalDistance = dwTotalDistance;
                                    pSearchNode.m_pFather = pOneNode;
                                    m_oOpenTable.Adjust(pSearchNode);
                                    break;
                                }
                            case ENodeState.NODE_STATE_IN_CLOSE:
                                {
                                    break;
                                }
                        }
                    }
                }

            }

            return false;
        }
        /// <summary>
        /// Follows m_pFather links from pDestNode up to the source, whose father is null, then
        /// reverses, so roVecBlockPath runs from the source to pDestNode with each cell's moved
        /// distance.
        /// </summary>
        void _OutputPath(CSearchNode pSrcNode, CSearchNode pDestNode, List<CPathInfo> roVecBlockPath)
        {
            roVecBlockPath.Clear();
            CSearchNode pSearchNode = pDestNode;
            oVecPathSearchNode.Clear();
            while (pSearchNode != null)
            {
                oVecPathSearchNode.Add(pSearchNode);
                pSearchNode = pSearchNode.m_pFather;
            }
            oVecPathSearchNode.Reverse();
            uint i = 0;
            // CPathInfo is a struct, since its fields are assigned without a constructor call, so
            // each Add stores a copy and the one local can be reused.
            CPathInfo PathInfo;
            PathInfo.m_dwMoveDistance = oVecPathSearchNode[0].m_dwMoveDistance;
            PathInfo.m_oRectIndex = oVecPathSearchNode[0].m_oBlockIndex;
            roVecBlockPath.Add(PathInfo);
            for (i = 1; i < oVecPathSearchNode.Count; i++)
            {
                PathInfo.m_dwMoveDistance = oVecPathSearchNode[(int)i].m_dwMoveDistance;
                PathInfo.m_oRectIndex = oVecPathSearchNode[(int)i].m_oBlockIndex;
                roVecBlockPath.Add(PathInfo);
            }
        }

        /// <summary>
        /// Classifies a node the first time it is seen in a search: sets its movable flag, clears
        /// its father and raises it to NODE_STATE_HAS_DATA. A node ranked at or above that state is
        /// left unchanged, and true is returned on both paths.
        /// </summary>
        bool SetHeight(CSearchNode pSearchNode, bool bCanMove)
        {
            if (pSearchNode.m_eNodeState >= ENodeState.NODE_STATE_HAS_DATA)
                return true;
            pSearchNode.m_pFather = null;
            pSearchNode.m_bCanMove = bCanMove;
            pSearchNode.m_eNodeState = ENodeState.NODE_STATE_HAS_DATA;
            return true;
        }
        /// <summary>
        /// On the first request for a key in a search, takes a node from the cache, initialises it
        /// and stores it under the cell's packed index; later requests with the same m_dwRectIndex
        /// get that node even if the requested index carries a different height or ground type.
        /// </summary>
        CSearchNode _GetSearchNode(URectIndex roRectIndex)
        {
            CSearchNode pSearchNode = null;
            if (m_oSearchNodeHashTable.Get(roRectIndex.m_dwRectIndex, ref pSearchNode)
                && pSearchNode != null)
            {
                return pSearchNode;
            }
            pSearchNode = m_oQuickCacheSearchNodeMgr.GetObj();
            pSearchNode.Init();
            pSearchNode.m_oBlockIndex = roRectIndex;
            m_oSearchNodeHashTable.Add(roRectIndex.m_dwRectIndex, pSearchNode);
            return pSearchNode;
        }
    };
    /// <summary>
    /// Cell index of the block map: x and y as 16-bit values plus the cell's height and ground
    /// type, which travel with the index but are not part of m_dwRectIndex.
    /// </summary>
    public struct URectIndex
    {
        /// <summary>
        /// Packs x into the high 16 bits and y into the low 16, e.g. x = 3, y = 5 gives 3 * 65536 +
        /// 5 = 196613; setting 196613 splits it back into y = 5 and x = 3.
        /// </summary>
        public uint m_dwRectIndex
        {
            get { return ((uint)(m_dwX) << 16) + (m_dwY); }
            set { m_dwY = (ushort)(value & 0xFFFF); m_dwX = (ushort)(value >> 16); }
        }
        public ushort m_dwY;
        public ushort m_dwX;
        public float m_fHeight;
        public LevelEditorBlock.GroundType m_eGroundType;

        public float Height
        {
            get { return m_fHeight; }
        }

        public LevelEditorBlock.GroundType GroundType
        {
            get { return m_eGroundType; }
        }
    }
}
