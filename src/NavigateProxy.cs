/*
 * Finds paths on a block grid by turning positions into grid cells, running CAStar searches over
 * them and reducing the resulting cell chains to lists of waypoints. FindCanMovePos and Navigate
 * subtract a scene offset before using the grid, and Navigate adds it back to every point it
 * outputs. In big-block mode a path is built from three parts joined at big-cell centers: a
 * small-cell escape from the start's blocked big cell, a big-cell A* route, and a small-cell
 * escape around the destination. The searches share list fields that are reused between calls. A
 * small data class at the end groups a named set of cell indices.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class CNavigateProxy
    {
        public CNavigateProxy(CSceneBase sceneBase)
        {
            m_pNavigateExecutor = new CAStar();
            m_pSceneBase = sceneBase;
        }

        /// <summary>
        /// Returns a free position near oSrcPos. roDestPos is set first, so it has a value on every
        /// early exit. The call returns false for a null grid, a point outside the grid, or when
        /// CAStar finds no free cell. If the source cell is not blocked, the call succeeds at once
        /// without searching. Otherwise the result is the center of the cell CAStar picks, moved
        /// back into scene coordinates.
        /// </summary>
        public bool FindCanMovePos(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, CFloatVector2 oSrcPos, out CFloatVector2 roDestPos)
        {
            roDestPos = oSrcPos;

            if (pBlockInfo == null)
            {
                return false;
            }

            // Converts scene coordinates to grid coordinates. If the offset getter returns an
            // integer type, the division truncates before the multiply, so an offset of 25 becomes
            // 200, not 250.
            oSrcPos.m_fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100;
            oSrcPos.m_fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100;

            URectIndex rstSrc;

            if (!pBlockInfo.GetRectIndex(oSrcPos, out rstSrc))
            {
                return false;
            }

            if (!pBlockInfo.HasBlockRectIndex(rstSrc, poDynamicBlockInfo))
            {
                return true;
            }

            URectIndex rstDest;
            if (!m_pNavigateExecutor.FindCanMoveRectIndex(pBlockInfo, poDynamicBlockInfo, rstSrc, out rstDest))
            {
                return false;
            }

            // GetCenterPoint works in grid coordinates, so the next two lines add the same offset
            // back.
            pBlockInfo.GetCenterPoint(rstDest, out roDestPos);

            roDestPos.m_fX += m_pSceneBase._GetSceneXOffset() / 10 * 100;
            roDestPos.m_fY += m_pSceneBase._GetSceneYOffset() / 10 * 100;

            return true;
        }

        /// <summary>
        /// Public entry point for a full path. Both endpoints are moved into grid space here, and
        /// IsBigBlockModeValid chooses the search mode. After the search, every point left in
        /// roVecResultPath is shifted back by the offset, whether the search succeeded or failed.
        /// pBlockInfo must not be null, because it is used here before the private methods check
        /// it.
        /// </summary>
        public bool Navigate(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, CFloatVector2 oSrcPos, CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMaxArriveDistance, bool bOptimizerPath)
        {
            CFloatVector2 srcPos = new CFloatVector2(oSrcPos.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100, oSrcPos.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100);
            CFloatVector2 destPos = new CFloatVector2(oDestPos.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100, oDestPos.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100);

            if (pBlockInfo.IsBigBlockModeValid())
            {
                bool bRes1 = _NavigateByBigBlock(pBlockInfo, poDynamicBlockInfo, srcPos, destPos, roVecResultPath, dwMaxArriveDistance, bOptimizerPath);
                for (int i = 0; i < roVecResultPath.Count; i++)
                {
                    roVecResultPath[i] = roVecResultPath[i] + new CFloatVector2(m_pSceneBase._GetSceneXOffset() / 10 * 100, m_pSceneBase._GetSceneYOffset() / 10 * 100);
                }
                return bRes1;
            }
            else
            {
                bool bRes2 = _NavigateBySmallBlock(pBlockInfo, poDynamicBlockInfo, srcPos, destPos, roVecResultPath, dwMaxArriveDistance, bOptimizerPath);
                for (int i = 0; i < roVecResultPath.Count; i++)
                {
                    roVecResultPath[i] = roVecResultPath[i] + new CFloatVector2(m_pSceneBase._GetSceneXOffset() / 10 * 100, m_pSceneBase._GetSceneYOffset() / 10 * 100);
                }
                return bRes2;
            }
        }

        /// <summary>
        /// Builds a path in big-block mode. The call fails for a null grid, equal endpoints, an
        /// endpoint outside the grid, or a blocked start cell. Endpoints in the same small cell
        /// give a direct two-point path. Otherwise the route joins three parts: a start segment
        /// ending at a free big-cell center, a big-cell A* route, and a destination segment
        /// starting at a free big-cell center. Points that would repeat at the joins are dropped.
        /// </summary>
        private bool _NavigateByBigBlock(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, CFloatVector2 oSrcPos, CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMaxArriveDistance, bool bOptimizerPath)
        {
            if (pBlockInfo == null)
            {
                return false;
            }

            if (oSrcPos == oDestPos)
            {
                return false;
            }

            roVecResultPath.Clear();

            //先得到原始起始终止位置
            URectIndex rstSrc;
            if (!pBlockInfo.GetRectIndex(oSrcPos, out rstSrc))
            {
                return false;
            }

            // A blocked start cell makes the call fail here. FindCanMovePos is the method that
            // looks for a free cell near such a point.
            if (pBlockInfo.HasBlockRectIndex(rstSrc, poDynamicBlockInfo))
            {
                return false;
            }

            URectIndex rstDest;
            if (!pBlockInfo.GetRectIndex(oDestPos, out rstDest))
            {
                return false;
            }

            if (rstSrc.m_dwRectIndex == rstDest.m_dwRectIndex)
            {
                roVecResultPath.Add(oSrcPos);
                roVecResultPath.Add(oDestPos);
                return true;
            }

            URectIndex rstSrcBig = CBlockInfo.ToBigRectIndex(rstSrc);
            //寻找原始起始点到大涂块外的路径(大涂块路径)
            if (pBlockInfo.HasBigBlockRectIndex(rstSrcBig, poDynamicBlockInfo))
            {
                // The start's big cell holds blocks, so a small-cell search leads out of it toward
                // rstDest. When bRes is true, the result is taken as a complete path and the
                // method returns early.
                oVecPathInfo.Clear();
                bool bRes = m_pNavigateExecutor.FindCanMoveBigRectIndex(pBlockInfo, poDynamicBlockInfo, rstSrc, rstDest, oVecPathInfo, dwMaxArriveDistance);
                if (oVecPathInfo.Count == 0)
                {
                    return false;
                }

                _QuickOutputPath(pBlockInfo, bRes, ref oSrcPos, ref oDestPos, oVecPathInfo, roVecResultPath, poDynamicBlockInfo, false);

                if (bRes)
                {
                    if (bOptimizerPath)
                    {
                        _OptimizerPath(pBlockInfo, roVecResultPath, poDynamicBlockInfo);
                    }
                    return true;
                }

                // For a partial escape, the big cell of the last cell reached becomes the start of
                // the big-cell stage. oVecPathInfo is read here, before the destination side
                // clears it.
                rstSrcBig = CBlockInfo.ToBigRectIndex(oVecPathInfo[oVecPathInfo.Count - 1].m_oRectIndex);
            }
            else
            {
                roVecResultPath.Add(oSrcPos);
            }

            CFloatVector2 oSrcContactPos;
            // The start segment ends at this big-cell center. The check below keeps it from
            // repeating a point that is already last.
            pBlockInfo.GetBigCenterPoint(rstSrcBig, out oSrcContactPos);
            if (oSrcContactPos != roVecResultPath[roVecResultPath.Count - 1])
            {
                roVecResultPath.Add(oSrcContactPos);
            }

            //寻找原始终止点到大涂块外的路径(大涂块路径)
            oVecDestResultPath.Clear();
            URectIndex rstDestBig = CBlockInfo.ToBigRectIndex(rstDest);
            if (pBlockInfo.HasBigBlockRectIndex(rstDestBig, poDynamicBlockInfo))
            {
                oVecPathInfo.Clear();
                // Mirrors the start side. The search runs from rstDest toward rstSrc and writes to
                // oVecDestResultPath, so that list begins at the destination.
                bool bRes = m_pNavigateExecutor.FindCanMoveBigRectIndex(pBlockInfo, poDynamicBlockInfo, rstDest, rstSrc, oVecPathInfo, dwMaxArriveDistance);
                if (oVecPathInfo.Count == 0)
                {
                    return false;
                }

                _QuickOutputPath(pBlockInfo, bRes, ref oDestPos, ref oSrcPos, oVecPathInfo, oVecDestResultPath, poDynamicBlockInfo, false);

                if (bRes)
                {
                    // A complete search from the destination side is reversed so it runs from
                    // start to end. It then replaces whatever the start side had written.
                    oVecDestResultPath.Reverse();
                    roVecResultPath.Clear();
                    roVecResultPath.AddRange(oVecDestResultPath);
                    if (bOptimizerPath)
                    {
                        _OptimizerPath(pBlockInfo, roVecResultPath, poDynamicBlockInfo);
                    }
                    return true;
                }

                rstDestBig = CBlockInfo.ToBigRectIndex(oVecPathInfo[oVecPathInfo.Count - 1].m_oRectIndex);
            }
            else
            {
                oVecDestResultPath.Add(oDestPos);
            }

            CFloatVector2 oDestContactPos;
            pBlockInfo.GetBigCenterPoint(rstDestBig, out oDestContactPos);
            if (oDestContactPos != oVecDestResultPath[oVecDestResultPath.Count - 1])
            {
                oVecDestResultPath.Add(oDestContactPos);
            }
            // After this reverse, the list runs from the destination big-cell center, when it was
            // added, to oDestPos.
            oVecDestResultPath.Reverse();

            //测试起始涂块和终止涂块是否能直达
            int dwBeginIndex = 0;
            if (rstSrcBig.m_dwRectIndex == rstDestBig.m_dwRectIndex)//若直达
            {
                // Both segments meet in the same big cell. Index 0 holds the shared center that
                // already ends roVecResultPath, so it is skipped.
                dwBeginIndex = 1;
                for (; dwBeginIndex < oVecDestResultPath.Count; dwBeginIndex++)
                {
                    roVecResultPath.Add(oVecDestResultPath[dwBeginIndex]);
                }
                if (bOptimizerPath)
                {
                    _OptimizerPath(pBlockInfo, roVecResultPath, poDynamicBlockInfo);
                }
                return true;
            }

            //其他进行a*寻路
            oVecPathInfo.Clear();
            // Big-cell A* search. The distance limit is divided by BlockDefine.sm_dwBigRectCount;
            // with integer division, a limit of 100 and a count of 8 gives 12.
            if (!m_pNavigateExecutor.Navigate(pBlockInfo, poDynamicBlockInfo, rstSrcBig, rstDestBig, oVecPathInfo, dwMaxArriveDistance / BlockDefine.sm_dwBigRectCount, true) || oVecPathInfo.Count == 0)
            {
                return false;
            }

            CFloatVector2 oLastPos = roVecResultPath[roVecResultPath.Count - 1];
            CFloatVector2 oFirstPos = oVecDestResultPath[0];

            oVecMidResultPath.Clear();
            // oLastPos and oFirstPos are the two join points. _QuickOutputPath puts them at the
            // ends of the middle list if the big-cell centers differ from them.
            _QuickOutputPath(pBlockInfo, true, ref oLastPos, ref oFirstPos, oVecPathInfo, oVecMidResultPath, poDynamicBlockInfo, true);

            dwBeginIndex = 1;
            // The first and last middle points are left out because they repeat the join points
            // already held by the two segments.
            for (; dwBeginIndex < oVecMidResultPath.Count - 1; dwBeginIndex++)
            {
                roVecResultPath.Add(oVecMidResultPath[dwBeginIndex]);
            }

            roVecResultPath.AddRange(oVecDestResultPath);

            if (bOptimizerPath)
            {
                _OptimizerPath(pBlockInfo, roVecResultPath, poDynamicBlockInfo);
            }

            return true;
        }

        /// <summary>
        /// Small-block mode runs the same endpoint checks as big-block mode, then one CAStar search
        /// over small cells. A search that returns false fails the whole call, so no partial path
        /// is returned.
        /// </summary>
        private bool _NavigateBySmallBlock(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, CFloatVector2 oSrcPos, CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMaxArriveDistance, bool bOptimizerPath)
        {
            if (pBlockInfo == null)
            {
                return false;
            }

            if (oSrcPos == oDestPos)
            {
                return false;
            }

            roVecResultPath.Clear();

            URectIndex rstSrc;
            if (!pBlockInfo.GetRectIndex(oSrcPos, out rstSrc))
            {
                return false;
            }

            if (pBlockInfo.HasBlockRectIndex(rstSrc, poDynamicBlockInfo))
            {
                return false;
            }

            URectIndex rstDest;
            if (!pBlockInfo.GetRectIndex(oDestPos, out rstDest))
            {
                return false;
            }

            if (rstSrc.m_dwRectIndex == rstDest.m_dwRectIndex)
            {
                roVecResultPath.Add(oSrcPos);
                roVecResultPath.Add(oDestPos);
                return true;
            }

            oVecPathInfo.Clear();
            bool bRes = m_pNavigateExecutor.Navigate(pBlockInfo, poDynamicBlockInfo, rstSrc, rstDest, oVecPathInfo, dwMaxArriveDistance, false);
            if (!bRes || oVecPathInfo.Count == 0)
            {
                return false;
            }

            _QuickOutputPath(pBlockInfo, bRes, ref oSrcPos, ref oDestPos, oVecPathInfo, roVecResultPath, poDynamicBlockInfo, false);
            if (bOptimizerPath)
            {
                _OptimizerPath(pBlockInfo, roVecResultPath, poDynamicBlockInfo);
            }

            return true;
        }

        /// <summary>
        /// Passes the minimum, maximum and adient distances to CAStar.AdientNavigate and turns the
        /// cell chain it returns into waypoints. Unlike Navigate, it uses the positions as given
        /// and applies no scene offset.
        /// </summary>
        public bool AdientNavigate(CBlockInfo pBlockInfo, CTileBaseDynamicBlockProxy poDynamicBlockInfo, ref CFloatVector2 oSrcPos, ref CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMinMoveDistance, uint dwMaxMoveDistance, uint dwAdientDistance, bool bOptimizerPath)
        {
            roVecResultPath.Clear();

            if (pBlockInfo == null)
            {
                return false;
            }

            if (oSrcPos == oDestPos)
            {
                return false;
            }

            URectIndex rstSrc;
            if (!pBlockInfo.GetRectIndex(oSrcPos, out rstSrc))
            {
                return false;
            }

            if (pBlockInfo.HasBlockRectIndex(rstSrc, poDynamicBlockInfo))
            {
                return false;
            }

            URectIndex rstDest;
            if (!pBlockInfo.GetRectIndex(oDestPos, out rstDest))
            {
                return false;
            }

            if (rstSrc.m_dwRectIndex == rstDest.m_dwRectIndex)
            {
                roVecResultPath.Add(oSrcPos);
                roVecResultPath.Add(oDestPos);
                return true;
            }

            oVecPathInfo.Clear();
            bool bRes = m_pNavigateExecutor.AdientNavigate(pBlockInfo, poDynamicBlockInfo, rstSrc, rstDest, oVecPathInfo, dwMinMoveDistance, dwMaxMoveDistance, dwAdientDistance);
            if (!bRes || oVecPathInfo.Count == 0)
            {
                return false;
            }

            URectIndex rstTmp = oVecPathInfo[oVecPathInfo.Count - 1].m_oRectIndex;
            if (rstTmp.m_dwRectIndex == rstDest.m_dwRectIndex)
            {
                _QuickOutputPath(pBlockInfo, bRes, ref oSrcPos, ref oDestPos, oVecPathInfo, roVecResultPath, poDynamicBlockInfo, false);
            }
            else
            {
                // The chain stopped short of the destination cell. The center of the last cell
                // reached is used as the end point, so _QuickOutputPath appends that center
                // instead of oDestPos.
                CFloatVector2 oDestPos1;
                pBlockInfo.GetCenterPoint(rstTmp, out oDestPos1);
                _QuickOutputPath(pBlockInfo, bRes, ref oSrcPos, ref oDestPos1, oVecPathInfo, roVecResultPath, poDynamicBlockInfo, false);
            }

            if (bOptimizerPath)
            {
                _OptimizerPath(pBlockInfo, roVecResultPath, poDynamicBlockInfo);
            }

            return true;
        }

        /// <summary>
        /// Names the step from rstFrom to rstTo as one of eight directions, with larger Y treated
        /// as down. Only a pure row, a pure column or an exact 45-degree diagonal gets a direction.
        /// Equal cells and any other offset give EPD_INVALID. For example, from (2,3) to (5,6)
        /// gives EPD_RIGHT_DOWN, and to (5,7) gives EPD_INVALID. The length of the step is not
        /// checked.
        /// </summary>
        private EPathDirection _GetDirection(URectIndex rstFrom, URectIndex rstTo)
        {
            if (rstFrom.m_dwX < rstTo.m_dwX)
            {
                //目标点在起始点的下方区域
                if (rstFrom.m_dwY < rstTo.m_dwY)
                {
                    // Each subtraction in this method takes the smaller coordinate from the larger
                    // one, so the result is never negative, even if the fields are unsigned.
                    if (rstTo.m_dwX - rstFrom.m_dwX == rstTo.m_dwY - rstFrom.m_dwY)
                    {
                        return EPathDirection.EPD_RIGHT_DOWN;
                    }
                    else
                    {
                        return EPathDirection.EPD_INVALID;
                    }
                }
                //目标点在起始点的中间区域
                else if (rstFrom.m_dwY == rstTo.m_dwY)
                {
                    return EPathDirection.EPD_RIGHT;
                }
                //目标点在起始点的上方区域
                else
                {
                    if (rstTo.m_dwX - rstFrom.m_dwX == rstFrom.m_dwY - rstTo.m_dwY)
                    {
                        return EPathDirection.EPD_RIGHT_UP;
                    }
                    else
                    {
                        return EPathDirection.EPD_INVALID;
                    }
                }
            }
            else if (rstFrom.m_dwX == rstTo.m_dwX)
            {
                if (rstFrom.m_dwY < rstTo.m_dwY)
                {
                    return EPathDirection.EPD_DOWN;
                }
                else if (rstFrom.m_dwY == rstTo.m_dwY)
                {
                    return EPathDirection.EPD_INVALID;
                }
                else
                {
                    return EPathDirection.EPD_UP;
                }
            }
            else
            {
                //目标点在起始点的下方区域
                if (rstFrom.m_dwY < rstTo.m_dwY)
                {
                    if (rstFrom.m_dwX - rstTo.m_dwX == rstTo.m_dwY - rstFrom.m_dwY)
                    {
                        return EPathDirection.EPD_LEFT_DOWN;
                    }
                    else
                    {
                        return EPathDirection.EPD_INVALID;
                    }
                }
                //目标点在起始点的中间区域
                else if (rstFrom.m_dwY == rstTo.m_dwY)
                {
                    return EPathDirection.EPD_LEFT;
                }
                //目标点在起始点的上方区域
                else
                {
                    if (rstFrom.m_dwX - rstTo.m_dwX == rstFrom.m_dwY - rstTo.m_dwY)
                    {
                        return EPathDirection.EPD_LEFT_UP;
                    }
                    else
                    {
                        return EPathDirection.EPD_INVALID;
                    }
                }

            }
        }

        /// <summary>
        /// Reduces a cell chain to its first cell, each cell where the direction changes, and its
        /// last cell. Chains shorter than three are appended whole, and the output is not cleared
        /// first. For example, (0,0),(1,0),(2,0),(2,1) keeps (0,0),(2,0),(2,1), because the middle
        /// step repeats RIGHT.
        /// </summary>
        private void _GetInflectionBlock(List<CPathInfo> roVecPathInfo, List<CPathInfo> roInflectionPath)
        {
            if (roVecPathInfo.Count < 3)
            {
                roInflectionPath.AddRange(roVecPathInfo);
                return;
            }

            roInflectionPath.Clear();

            //计算三个点的走向,若不是直线则进行记录
            int dwIndex1 = 0;
            int dwIndex2 = dwIndex1 + 1;
            int dwIndex3 = dwIndex2 + 1;
            roInflectionPath.Clear();
            roInflectionPath.Add(roVecPathInfo[dwIndex1]);//最开始添加第一个点

            EPathDirection command1;
            command1 = _GetDirection(roVecPathInfo[dwIndex1].m_oRectIndex, roVecPathInfo[dwIndex2].m_oRectIndex);

            CPathInfo rstPrePathInfo = roVecPathInfo[dwIndex2];
            for (; dwIndex3 != roVecPathInfo.Count; dwIndex3++)
            {
                EPathDirection command2;
                command2 = _GetDirection(rstPrePathInfo.m_oRectIndex, roVecPathInfo[dwIndex3].m_oRectIndex);
                // An invalid direction on either side always keeps the corner, so jumps that are
                // neither straight nor diagonal are never merged.
                if (command2 == EPathDirection.EPD_INVALID || command1 == EPathDirection.EPD_INVALID ||
                    command2 != command1)
                {
                    roInflectionPath.Add(rstPrePathInfo);
                    command1 = command2;
                }
                rstPrePathInfo = roVecPathInfo[dwIndex3];
            }
            // The last cell is always kept, whatever its direction.
            roInflectionPath.Add(rstPrePathInfo);
        }

        /// <summary>
        /// Turns a cell chain into points. Corners from _GetInflectionBlock become small-cell
        /// centers, or big-cell centers when bBigBlock is set. The exact source is put in front,
        /// and the exact destination is added at the end only when bRes is true. roVecPathInfo must
        /// not be empty, because roVecResultPath[0] is read after the loop; every caller checks
        /// Count first.
        /// </summary>
        private void _QuickOutputPath(CBlockInfo pBlockInfo, bool bRes, ref CFloatVector2 roSrcPos, ref CFloatVector2 roDestPos, List<CPathInfo> roVecPathInfo, List<CFloatVector2> roVecResultPath, CDynamicBlockProxy poDynamicBlockInfo, bool bBigBlock)
        {
            roVecResultPath.Clear();

            oVecInflectionPath.Clear();
            _GetInflectionBlock(roVecPathInfo, oVecInflectionPath);

            uint dwIndex = 0;
            for (dwIndex = 0; dwIndex < oVecInflectionPath.Count; dwIndex++)
            {
                CFloatVector2 oCenterPos;

                if (!bBigBlock)
                {
                    if (!pBlockInfo.GetCenterPoint(oVecInflectionPath[(int)dwIndex].m_oRectIndex, out oCenterPos))
                    {
                        // If a center lookup fails, the method stops here. It keeps the points
                        // gathered so far and adds neither the source nor the destination.
                        return;
                    }
                }
                else
                {
                    if (!pBlockInfo.GetBigCenterPoint(oVecInflectionPath[(int)dwIndex].m_oRectIndex, out oCenterPos))
                    {
                        return;
                    }
                }
                roVecResultPath.Add(oCenterPos);
            }

            if (roSrcPos != roVecResultPath[0])
            {
                roVecResultPath.Insert(0, roSrcPos);
            }

            //若寻路成功则为了精度将目标点添加到路径的结尾 若寻路不成功则不需要添加终点
            if (bRes)
            {
                if (roDestPos != roVecResultPath[roVecResultPath.Count - 1])
                {
                    roVecResultPath.Add(roDestPos);
                }
            }
        }

        /// <summary>
        /// Thins a waypoint list in one pass using CheckLineMove. From the last kept point, it
        /// tests a straight move to the point two ahead. If the move is clear, that point is kept,
        /// the point between is dropped, and the loop skips one further. If not, the point between
        /// is kept. For example, four points that can all see each other, P0,P1,P2,P3, become
        /// P0,P2,P3. Lists of two or fewer points are left as they are.
        /// </summary>
        private void _OptimizerPath(CBlockInfo pBlockInfo, List<CFloatVector2> roVecPath, CTileBaseDynamicBlockProxy poDynamicBlockInfo)
        {
            if (roVecPath.Count <= 2)
            {
                return;
            }

            // The oVecPath field is used as a scratch list; its contents are copied back into
            // roVecPath at the end.
            List<CFloatVector2> oVecFiltedPath = oVecPath;
            oVecFiltedPath.Clear();
            oVecFiltedPath.Add(roVecPath[0]);

            uint dwIndex = 2;
            for (; dwIndex < roVecPath.Count; dwIndex++)
            {
                CFloatVector2 oPreDestPos = roVecPath[(int)dwIndex - 1];
                CFloatVector2 oSrcPos = oVecFiltedPath[oVecFiltedPath.Count - 1];
                if (pBlockInfo.CheckLineMove(oSrcPos, 0, roVecPath[(int)dwIndex], BlockDefine.sm_fMinCheckDistance, poDynamicBlockInfo, false))
                {
                    oVecFiltedPath.Add(roVecPath[(int)dwIndex]);
                    dwIndex++;
                }
                else
                {
                    oVecFiltedPath.Add(oPreDestPos);
                }
            }
            // After a clear jump, the loop can step past the last point. This adds the last point
            // when the final pass did not add it. For example, three points with a blocked line
            // give idx 3, so P2 is added here.
            if (dwIndex - 1 < roVecPath.Count)
            {
                oVecFiltedPath.Add(roVecPath[(int)dwIndex - 1]);
            }

            roVecPath.Clear();
            roVecPath.AddRange(oVecFiltedPath);
        }

        /// <summary>
        /// The CAStar instance is created in the constructor and used for every search. The scene
        /// base supplies the offsets.
        /// </summary>
        private CAStar m_pNavigateExecutor;
        private CSceneBase m_pSceneBase;
        //寻路中使用的变量 为提升效率封装到类内
        List<CPathInfo> oVecPathInfo = new List<CPathInfo>();
        /// <summary>
        /// Like oVecPathInfo, these lists are reused scratch space. Each is cleared before it is
        /// filled, so nothing carries over between calls, but two calls on one instance must not
        /// run at the same time.
        /// </summary>
        List<CPathInfo> oVecInflectionPath = new List<CPathInfo>();
        List<CFloatVector2> oVecPath = new List<CFloatVector2>();
        List<CFloatVector2> oVecDestResultPath = new List<CFloatVector2>();
        List<CFloatVector2> oVecMidResultPath = new List<CFloatVector2>();
    }

    /// <summary>
    /// Data holder with no behavior of its own. It gives an id and a name to a set of grid cell
    /// indices, and is enabled by default.
    /// </summary>
    public class CDynamicMouldBlockInfo
    {
        public uint m_dwDynamicMouldBlockID;
        public string m_strBlockName;
        public List<URectIndex> m_oVecRectIndex = new List<URectIndex>();
        public bool m_bIsEnable = true;

    }


}
