/*
 * Keeps a layer of dynamic obstacles on top of a static CBlockInfo grid, and answers the base
 * proxy's height, movement and navigation queries by shifting world coordinates into grid
 * coordinates and delegating to that grid. Obstacles come from three sources: rotated templates
 * loaded by name, rotated boxes rasterised row by row, or an editor file. Each one becomes a
 * CDynamicMouldBlockInfo that holds an ID and the list of cells it touched. _AddBlock and
 * _RemoveBlock keep three things per cell: a bit in a packed bitset, an occupancy count, and the
 * highest block's height and ground type. The other overlapping blocks are kept in side lists, on
 * the small grid and, when big-block mode is valid, on the big grid. RemoveDynamicBlock replays a
 * block's recorded cells through _RemoveBlock, so every change must pass through these methods for
 * bits, counts and lists to stay in step.
 */
using System.Collections.Generic;
using GroundType = LevelEditor.LevelEditorBlock.GroundType;
using LevelEditorDynamicBlockInfo = LevelEditor.LevelEditorBlock.LevelEditorDynamicBlockInfo;

namespace OBBENOR
{
    /// <summary>
    /// Each override below subtracts the scene offset, the `_GetSceneXOffset()/_GetSceneYOffset() /
    /// 10 * 100L` expression, from positions it receives. Where it hands positions back, it adds
    /// the same amount again. Callers therefore work in world coordinates, while m_pBlockInfo only
    /// ever sees grid coordinates with the origin at the lower left.
    /// </summary>
    public class CTileBaseDynamicBlockProxy : CDynamicBlockProxy
    {
        /// <summary>
        /// Builds empty occupancy bitsets sized from the grid, one bit per cell, rounded up to
        /// whole 32-bit words. For example, a 100 x 50 grid has 5000 cells: 5000 / 32 = 156
        /// remainder 8, so 157 words are allocated. The big bitset exists only when
        /// IsBigBlockModeValid() is true. Otherwise m_pBigBlockData stays null, and every big-grid
        /// path below checks that mode first.
        /// </summary>
        public CTileBaseDynamicBlockProxy(CSceneBase pSceneBase, CBlockInfo pBlockInfo)
        {
            m_pSceneBase = pSceneBase;
            m_pBlockInfo = pBlockInfo;

            uint dwRTotalNum = pBlockInfo.GetRectNumX() * pBlockInfo.GetRectNumY();
            uint dwDWordNum = dwRTotalNum / 32;
            if (dwRTotalNum % 32 != 0)
            {
                dwDWordNum++;
            }
            m_pBlockData = new uint[dwDWordNum];
            if (pBlockInfo.IsBigBlockModeValid())
            {
                uint dwBigRTotalNum = pBlockInfo.GetBigRectNumX() * pBlockInfo.GetBigRectNumY();
                uint dwBigDWordNum = dwBigRTotalNum / 32;
                if (dwBigRTotalNum % 32 != 0)
                {
                    dwBigDWordNum++;
                }
                m_pBigBlockData = new uint[dwBigDWordNum];
            }
            // IDs start at 1 because the add methods treat an ID argument of 0 as "assign the next
            // one", and they return 0 for failure.
            m_dwNextDynamicMouldBlockID = 1;
        }

        /// <summary>
        /// Resolves the template through the name cache in AddDynamicBlockInfo, then delegates to
        /// the template overload. If the template fails to load, that overload receives null and
        /// returns 0 without using up an ID.
        /// </summary>
        public uint AddBoundBoxMouldBlock(CSceneBase pScene, uint dwDynamicMouldBlockID, double fCenterPosX, double fCenterPosY,
            string strBmpDynamicBlockInfo, double fRotationAngle, float fHeight, GroundType eGroundType, string strBlockName = null)
        {
            CBlockInfo pDynamicBlockInfo = AddDynamicBlockInfo(pScene, strBmpDynamicBlockInfo);

            return AddBoundBoxMouldBlock(dwDynamicMouldBlockID, fCenterPosX, fCenterPosY, pDynamicBlockInfo, fRotationAngle, fHeight, eGroundType, strBlockName);
        }


        /// <summary>
        /// 增加长宽包围盒加模版动态障碍
        /// </summary>
        public uint AddBoundBoxMouldBlock(
            uint dwDynamicMouldBlockID, double fCenterPosX, double fCenterPosY, CBlockInfo pDynamicBlockInfo,
            double fRotationAngle, float fHeight, GroundType eGroundType, string strBlockName = null)
        {
            // No template means nothing to stamp. The return value of 0 doubles as the failure
            // marker, since real IDs start at 1.
            if (pDynamicBlockInfo == null)
            {
                return 0;
            }

            if (m_pBlockInfo == null || m_pBlockData == null)
            {
                return 0;
            }

            // 转换到坐标系（都是以左下角为原点的坐标系）
            fCenterPosX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            // The check below needs the centre in grid coordinates. The rotated cell centres later
            // in this method are built from the shifted centre, so they are already in the grid
            // frame.
            fCenterPosY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;

            URectIndex uCenterRectIndex;
            // A centre outside the grid rejects the whole block. This happens before any ID is
            // assigned, so a failed call leaves m_dwNextDynamicMouldBlockID unchanged.
            if (!m_pBlockInfo.GetRectIndex(fCenterPosX, fCenterPosY, out uCenterRectIndex))
            {
                return 0;
            }

            // 增加MouldID信息并根据IDIndex添加相应的障碍
            CDynamicMouldBlockInfo MouldBlockInfo = new CDynamicMouldBlockInfo();
            // Passing 0 takes the next free ID. An explicit ID raises the counter past itself so
            // later automatic IDs cannot collide with it. For example, with the counter at 3 and
            // an explicit ID of 10, the counter becomes 11.
            if (dwDynamicMouldBlockID == 0)
            {
                MouldBlockInfo.m_dwDynamicMouldBlockID = m_dwNextDynamicMouldBlockID;
                m_dwNextDynamicMouldBlockID++;
            }
            else
            {
                MouldBlockInfo.m_dwDynamicMouldBlockID = dwDynamicMouldBlockID;
                if (m_dwNextDynamicMouldBlockID < dwDynamicMouldBlockID + 1)
                {
                    m_dwNextDynamicMouldBlockID = dwDynamicMouldBlockID + 1;
                }
            }

            // 获取模版的中心点, 以整数的方式存储
            CFloatVector2 uMouldCenterPos = new CFloatVector2();

            // The template is rotated about the midpoint of its own bounds. Each occupied cell is
            // therefore placed relative to that point, not relative to the template's origin.
            uMouldCenterPos.m_fX = (pDynamicBlockInfo.GetMinX() + pDynamicBlockInfo.GetMaxX()) / 2.0f;
            uMouldCenterPos.m_fY = (pDynamicBlockInfo.GetMinY() + pDynamicBlockInfo.GetMaxY()) / 2.0f;

            // The loop below applies the usual 2D rotation to each cell offset (x, y): x' = x·cos
            // − y·sin, y' = x·sin + y·cos. BlockDefine supplies the sine and cosine. With sin = 1
            // and cos = 0, an offset of (2, 0) becomes (0, 2).
            double fFactorSin = BlockDefine.PolarSin(fRotationAngle);
            double fFactorCos = BlockDefine.PolarCos(fRotationAngle);
            // 遍历该模版内的所有矩形
            for (int i = 0; i < pDynamicBlockInfo.GetRectNumX(); i++)
            {
                for (int j = 0; j < pDynamicBlockInfo.GetRectNumY(); j++)
                {
                    URectIndex uMouldIndex;
                    uMouldIndex.m_dwX = (ushort)(i);
                    uMouldIndex.m_dwY = (ushort)(j);
                    uMouldIndex.m_fHeight = fHeight;
                    uMouldIndex.m_eGroundType = eGroundType;

                    // Only occupied template cells are copied. Empty cells inside the template's
                    // bounding rectangle add nothing.
                    if (pDynamicBlockInfo.HasBlockRectIndex(uMouldIndex, null))
                    {
                        CFloatVector2 roCenterPos;
                        pDynamicBlockInfo.GetCenterPoint(uMouldIndex, out roCenterPos);

                        roCenterPos.m_fX = (float)(roCenterPos.m_fX - uMouldCenterPos.m_fX);
                        roCenterPos.m_fY = (float)(roCenterPos.m_fY - uMouldCenterPos.m_fY);

                        double fTmpX = 0f;
                        double fTmpY = 0f;

                        fTmpX = roCenterPos.m_fX * fFactorCos - roCenterPos.m_fY * fFactorSin;
                        fTmpY = roCenterPos.m_fX * fFactorSin + roCenterPos.m_fY * fFactorCos;

                        CFloatVector2 roRectOffPos = new CFloatVector2();

                        roRectOffPos.m_fX = (float)(fTmpX + fCenterPosX);
                        roRectOffPos.m_fY = (float)(fTmpY + fCenterPosY);

                        URectIndex uDestRectIndex;
                        // After rotation, a cell centre that falls outside the scene grid is
                        // dropped silently. The rest of the block is still added.
                        if (m_pBlockInfo.GetRectIndex(roRectOffPos, out uDestRectIndex))
                        {
                            uDestRectIndex.m_eGroundType = uMouldIndex.m_eGroundType;
                            uDestRectIndex.m_fHeight = uMouldIndex.m_fHeight;
                            // The destination index is stored in m_oVecRectIndex so that
                            // RemoveDynamicBlock can later release exactly the cells this call
                            // counted.
                            _AddBlock(MouldBlockInfo, uDestRectIndex);
                            MouldBlockInfo.m_oVecRectIndex.Add(uDestRectIndex);
                        }
                    }
                }
            }

            // The block is registered under its ID even if no cell landed on the grid. An existing
            // entry with the same ID is replaced in this map.
            m_oMapDynamicMouldBlockInfo[MouldBlockInfo.m_dwDynamicMouldBlockID] = MouldBlockInfo;
            // The first block to use a name keeps it. A later block with a duplicate name is still
            // added and still gets an ID, but it is only logged, never mapped by name.
            if (strBlockName != null)
            {
                if (!m_oMapBlockNameToDynamicMouldBlockID.ContainsKey(strBlockName))
                {
                    m_oMapBlockNameToDynamicMouldBlockID[strBlockName] = MouldBlockInfo.m_dwDynamicMouldBlockID;
                    m_oMapDynamicMouldBlockIDToBlockName[MouldBlockInfo.m_dwDynamicMouldBlockID] = strBlockName;
                }
                else
                {
                    CLogProcessor.Instance().LOG_CRI("Block{0} exists already", strBlockName);
                }
            }
            return MouldBlockInfo.m_dwDynamicMouldBlockID;
        }

        /// <summary>
        /// 增加宽度包围盒加模版动态障碍
        /// </summary>
        public uint AddBoundBoxMouldBlock(
            uint dwDynamicMouldBlockID, double fCenterPosX, double fCenterPosY, double fBoundBoxWidthX, double fBoundBoxWidthY,
            double fRotationAngle, float fHeight, GroundType eGroundType, string strBlockName = null)
        {
            // 校验
            if (0.0 >= fBoundBoxWidthX || 0.0 >= fBoundBoxWidthY)
            {
                // A zero or negative side gives no area, so the call returns 0 before consuming an
                // ID.
                return 0;
            }


            if (m_pBlockInfo == null || m_pBlockData == null)
            {
                return 0;
            }

            // 转换到坐标系（都是以左下角为原点的坐标系）
            fCenterPosX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            fCenterPosY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;

            URectIndex uCenterRectIndex;
            if (!m_pBlockInfo.GetRectIndex(fCenterPosX, fCenterPosY, out uCenterRectIndex))
            {
                return 0;
            }

            int xStart = (int)(fCenterPosX / m_pBlockInfo.GetWidth());
            int yStart = (int)(fCenterPosY / m_pBlockInfo.GetWidth());

            // 得到包围盒的四个顶点，需要先将坐标系转换到包围盒的中点
            oBoundBoxPoint[0].x = fBoundBoxWidthX / 2;
            oBoundBoxPoint[0].y = fBoundBoxWidthY / 2;
            oBoundBoxPoint[1].x = fBoundBoxWidthX / -2;
            oBoundBoxPoint[1].y = fBoundBoxWidthY / 2;
            oBoundBoxPoint[2].x = fBoundBoxWidthX / -2;
            oBoundBoxPoint[2].y = fBoundBoxWidthY / -2;
            oBoundBoxPoint[3].x = fBoundBoxWidthX / 2;
            oBoundBoxPoint[3].y = fBoundBoxWidthY / -2;

            // 将四个顶点转换到世界坐标系中
            double fFactorSin = BlockDefine.PolarSin(fRotationAngle);
            double fFactorCos = BlockDefine.PolarCos(fRotationAngle);
            int i = 0;
            // Each corner is rotated about the box centre and then moved by the centre position,
            // which puts it in grid coordinates.
            for (i = 0; i < 4; ++i)
            {
                double fRotPosX = 0d;
                double fRotPosY = 0d;
                fRotPosX = oBoundBoxPoint[i].x * fFactorCos - oBoundBoxPoint[i].y * fFactorSin;
                fRotPosY = oBoundBoxPoint[i].x * fFactorSin + oBoundBoxPoint[i].y * fFactorCos;

                oBoundBoxPoint[i].x = fRotPosX + fCenterPosX;
                oBoundBoxPoint[i].y = fRotPosY + fCenterPosY;
            }

            // Rect为包围矩形（就是这几个点构成的矩形），以矩阵最小（x, y）开始到最大（x, y）
            double fRectMinX = oBoundBoxPoint[0].x;
            double fRectMaxX = oBoundBoxPoint[0].x;
            double fRectMinY = oBoundBoxPoint[0].y;
            double fRectMaxY = oBoundBoxPoint[0].y;

            for (i = 1; i < 4; i++)
            {
                if (fRectMinX > oBoundBoxPoint[i].x)
                    fRectMinX = oBoundBoxPoint[i].x;
                if (fRectMaxX < oBoundBoxPoint[i].x)
                    fRectMaxX = oBoundBoxPoint[i].x;
                if (fRectMinY > oBoundBoxPoint[i].y)
                    fRectMinY = oBoundBoxPoint[i].y;
                if (fRectMaxY < oBoundBoxPoint[i].y)
                    fRectMaxY = oBoundBoxPoint[i].y;
            }

            // The bounds are turned into cell columns and rows. For example, with a cell width of
            // 100, x from 250 to 430 gives columns 2 to 4.
            int xMin = (int)(fRectMinX / m_pBlockInfo.GetWidth());
            int xMax = (int)(fRectMaxX / m_pBlockInfo.GetWidth());
            int yMin = (int)(fRectMinY / m_pBlockInfo.GetWidth());
            int yMax = (int)(fRectMaxY / m_pBlockInfo.GetWidth());

            // oVecMouldBlockGridHead and the point and line arrays are instance fields that every
            // call reuses. Because of that, two box additions on the same proxy must not run at
            // the same time.
            oVecMouldBlockGridHead.Clear();

            // 如果包围盒矩形只占一行
            if (yMin == yMax)
            {
                for (i = xMin; i <= xMax; ++i)
                {
                    UMouldBlockGridHead Grid;
                    Grid.X = (short)(i - xStart);
                    Grid.Y = (short)(yMin - yStart);
                    oVecMouldBlockGridHead.Add(Grid);
                }
            }
            // 包围盒矩形占多行
            else
            {
                oBoundBoxLines[0].a = oBoundBoxPoint[0];
                oBoundBoxLines[0].b = oBoundBoxPoint[1];
                oBoundBoxLines[1].a = oBoundBoxPoint[1];
                oBoundBoxLines[1].b = oBoundBoxPoint[2];
                oBoundBoxLines[2].a = oBoundBoxPoint[2];
                oBoundBoxLines[2].b = oBoundBoxPoint[3];
                oBoundBoxLines[3].a = oBoundBoxPoint[3];
                oBoundBoxLines[3].b = oBoundBoxPoint[0];

                double fFrontIntersectionPointMin = 0d;
                double fFrontIntersectionPointMax = 0d;

                bool bFrontRectSubsistent = false;
                double fIntersectionPointMin = 0d;
                double fIntersectionPointMax = 0d;
                bool bCurRectSubsistent = false;

                // Row i's scanline lies on the row's top edge, at (i + 1) · width. The span used
                // for row i is the union of where the box crosses that line and where it crossed
                // the previous row's top line, which is this row's bottom edge. That previous
                // crossing is carried in fFrontIntersectionPoint*.
                for (i = yMin; i <= yMax; ++i)
                {
                    line lCheck;    // 横向扫描线
                    lCheck.a.x = fRectMinX - 100;   // 稍微扩展一下左右范围，就可以避免扫描线刚好与多边形的顶点相交的情况
                    lCheck.b.x = fRectMaxX + 100;
                    lCheck.a.y = (i + 1) * 1d * m_pBlockInfo.GetWidth();
                    lCheck.b.y = (i + 1) * 1d * m_pBlockInfo.GetWidth();

                    // 当前横向扫描线与包围盒直线的交点
                    int nIntersectionPointCount = 0;

                    // Edges that run along the scanline are skipped, because they have no single
                    // crossing point. A rectangle has four edges, so at most four crossings are
                    // written into the four-slot aIntersectPoint.
                    for (int j = 0; j < 4; ++j)
                    {
                        if (CGeometry2D.intersect_in(lCheck, oBoundBoxLines[j]) &&
                            !CGeometry2D.parallel(lCheck, oBoundBoxLines[j]))
                        {
                            point pIntersection = CGeometry2D.intersection(lCheck, oBoundBoxLines[j]);
                            this.aIntersectPoint[nIntersectionPointCount++] = pIntersection;
                        }
                    }
                    double fScanPointMin = 0d;
                    double fScanPointMax = 0d;
                    bCurRectSubsistent = false;
                    // These sentinels are overwritten by the first crossing. When a line has no
                    // crossing, bCurRectSubsistent stays false and the sentinels are never used.
                    fIntersectionPointMin = 1.7e+308;
                    fIntersectionPointMax = -1.7e+308;
                    // 找出与当前扫描线相交的最小值和最大值
                    for (int j = 0; j < nIntersectionPointCount; ++j)
                    {
                        bCurRectSubsistent = true;
                        if (fIntersectionPointMin > aIntersectPoint[j].x)
                        {
                            fIntersectionPointMin = aIntersectPoint[j].x;
                        }
                        if (fIntersectionPointMax < aIntersectPoint[j].x)
                        {
                            fIntersectionPointMax = aIntersectPoint[j].x;
                        }
                    }

                    if (bCurRectSubsistent || bFrontRectSubsistent) // bCucRectSubsistent是指当前扫描线存在相交，bFrontRectSubsistent指前面几行有相交
                    {
                        // This is the lowest row with a crossing, so there is no earlier line to
                        // merge with.
                        if (!bFrontRectSubsistent)  // 如果前面的扫描线没有相交则交点赋初值
                        {
                            fScanPointMin = fIntersectionPointMin;
                            fScanPointMax = fIntersectionPointMax;
                        }
                        else if (!bCurRectSubsistent)
                        {
                            fScanPointMin = fFrontIntersectionPointMin;
                            fScanPointMax = fFrontIntersectionPointMax;
                        }
                        else
                        {
                            fScanPointMin = fFrontIntersectionPointMin < fIntersectionPointMin ? fFrontIntersectionPointMin : fIntersectionPointMin;
                            fScanPointMax = fFrontIntersectionPointMax > fIntersectionPointMax ? fFrontIntersectionPointMax : fIntersectionPointMax;
                        }

                        // The current crossing is saved before the narrowing and the possible
                        // continue below. The next row therefore still merges with this line even
                        // when this row itself is skipped.
                        if (bCurRectSubsistent)
                        {
                            fFrontIntersectionPointMin = fIntersectionPointMin;
                            fFrontIntersectionPointMax = fIntersectionPointMax;
                            bFrontRectSubsistent = true;
                        }
                        else
                        {
                            bFrontRectSubsistent = false;
                        }

                        // The span is pulled in by 0.1 on each side, so an edge that ends exactly
                        // on a cell boundary does not claim the neighbouring cell. For example, a
                        // span from 200 to 300 with width 100 becomes 200.1 to 299.9, which is
                        // only column 2.
                        fScanPointMin += 0.1;
                        fScanPointMax -= 0.1;
                        if (fScanPointMin >= fScanPointMax)
                        {
                            continue;   // 表示只与边线当中某段线相交了
                        }

                        // 将世界坐标系转换到模块部分的坐标系（即空间按XY划分后，左下角为000 的局部坐标系）
                        int nGridHeadX1 = (int)(fScanPointMin / m_pBlockInfo.GetWidth());
                        int nGridHeadX2 = (int)(fScanPointMax / m_pBlockInfo.GetWidth());

                        for (int j = nGridHeadX1; j <= nGridHeadX2; ++j)
                        {
                            UMouldBlockGridHead Grid;
                            Grid.X = (short)(j - xStart);
                            Grid.Y = (short)(i - yStart);
                            oVecMouldBlockGridHead.Add(Grid);
                        }
                    }
                }
            }

            // 增加MouldID信息并根据IDIndex添加相应的障碍
            CDynamicMouldBlockInfo MouldBlockInfo = new CDynamicMouldBlockInfo();
            if (dwDynamicMouldBlockID == 0)
            {
                MouldBlockInfo.m_dwDynamicMouldBlockID = m_dwNextDynamicMouldBlockID;
                m_dwNextDynamicMouldBlockID++;
            }
            else
            {
                MouldBlockInfo.m_dwDynamicMouldBlockID = dwDynamicMouldBlockID;
                if (m_dwNextDynamicMouldBlockID < dwDynamicMouldBlockID + 1)
                {
                    m_dwNextDynamicMouldBlockID = dwDynamicMouldBlockID + 1;
                }
            }

            for (i = 0; i < oVecMouldBlockGridHead.Count; i++)
            {
                UMouldBlockGridHead head = oVecMouldBlockGridHead[i];
                URectIndex uDestRectIndex;
                uDestRectIndex.m_dwX = (ushort)(uCenterRectIndex.m_dwX + head.X);
                uDestRectIndex.m_dwY = (ushort)(uCenterRectIndex.m_dwY + head.Y);
                uDestRectIndex.m_fHeight = fHeight;
                uDestRectIndex.m_eGroundType = eGroundType;
                _AddBlock(MouldBlockInfo, uDestRectIndex);
                MouldBlockInfo.m_oVecRectIndex.Add(uDestRectIndex);
            }

            // Registration and name handling work the same as in the template overload. A
            // duplicate name is logged and left unmapped, while the block is still kept.
            m_oMapDynamicMouldBlockInfo[MouldBlockInfo.m_dwDynamicMouldBlockID] = MouldBlockInfo;
            if (strBlockName != null)
            {
                if (!m_oMapBlockNameToDynamicMouldBlockID.ContainsKey(strBlockName))
                {
                    m_oMapBlockNameToDynamicMouldBlockID[strBlockName] = MouldBlockInfo.m_dwDynamicMouldBlockID;
                    m_oMapDynamicMouldBlockIDToBlockName[MouldBlockInfo.m_dwDynamicMouldBlockID] = strBlockName;
                }
                else
                {
                    CLogProcessor.Instance().LOG_CRI("Block {0} exists already", strBlockName);
                }
            }
            return MouldBlockInfo.m_dwDynamicMouldBlockID;
        }

        /// <summary>
        /// 获取模块障碍加入ID
        /// </summary>
        public int GetDynamicMouldBlockIDByName(string strBlockName)
        {
            // Returns −1 when the name is absent. Names assigned in InitDynamicToCollision are
            // held only in m_markDict, so GetBlockID is the lookup for those.
            if (m_oMapBlockNameToDynamicMouldBlockID.ContainsKey(strBlockName))
            {
                return (int)m_oMapBlockNameToDynamicMouldBlockID[strBlockName];
            }
            return -1;
        }
        /// <summary>
        /// 增加矩阵地块占用个数
        /// </summary>
        private void _AddBlock(CDynamicMouldBlockInfo pDynamicMouldBlockInfo, URectIndex uRectIndex)
        {
            // Indices outside the grid are ignored. Nothing is counted for them, even though
            // callers may still record them.
            if (!m_pBlockInfo.IsLegealRectIndex(uRectIndex))
            {
                return;
            }

            if (pDynamicMouldBlockInfo == null)
            {
                return;
            }

            // 小矩阵添加
            BlockInfoDetail uDetail;
            // The first block on a cell becomes the top entry with count 1. The cell's bit is set
            // only for Normal ground, so cells of other types are tracked in the maps but not in
            // the bitset.
            if (!m_oMapRectIndex2Count.TryGetValue(uRectIndex.m_dwRectIndex, out uDetail))
            {
                //如果小矩阵不存在的话，那么就直接添加
                uint dwBlockIndex = m_pBlockInfo.GetRectNumX() * uRectIndex.m_dwY + uRectIndex.m_dwX;

                uint dwDWordIndex = dwBlockIndex / 32;
                uint dwBitIndex = dwBlockIndex % 32;

                if (uRectIndex.GroundType == GroundType.Normal)
                {
                    m_pBlockData[dwDWordIndex] |= (uint)((1 << (int)dwBitIndex));
                }

                uDetail = default(BlockInfoDetail);
                uDetail.uRectIndex = uRectIndex;
                uDetail.dwDynamicMouldBlockID = pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID;
                uDetail.dwCount = 1;
                m_oMapRectIndex2Count.Add(uRectIndex.m_dwRectIndex, uDetail);
            }
            else
            {
                uint dwCount = ((uint)(m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex].dwCount)) + 1;
                // If the cell's top entry already belongs to this block, the call changes nothing,
                // and the count does not rise for a repeat add. The same holds when this block is
                // already in the overlap list, since the if at 475 then skips the update.
                if (m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex].dwDynamicMouldBlockID != pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID)
                {
                    if (!m_oMapRectIndexOverlap.ContainsKey(uRectIndex.m_dwRectIndex))
                    {
                        m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex] = new List<BlockInfoDetail>();
                    }
                    float fMinFloat = float.MinValue;
                    int nMobb = 0;
                    bool bExistMobbID = false;
                    // The scan finds the highest entry in the overlap list and stops early if this
                    // block is already listed.
                    for (int i = 0; i < m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Count; i++)
                    {
                        float tmpFloat = m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][i].uRectIndex.m_fHeight;
                        if (tmpFloat > fMinFloat)
                        {
                            fMinFloat = tmpFloat;
                            nMobb = i;
                        }

                        if (pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID == m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][i].dwDynamicMouldBlockID)
                        {
                            bExistMobbID = true;
                            break;
                        }
                    }

                    // The new block is appended to the overlap list. If the highest overlap entry
                    // is now taller than the current top, the two swap places. The top entry then
                    // takes the raised count. For example, top A (height 2, count 1) plus a new B
                    // (height 5) leaves B on top with count 2 and A in the list.
                    if (!bExistMobbID)
                    {
                        uDetail = default(BlockInfoDetail);
                        uDetail.uRectIndex = uRectIndex;
                        uDetail.dwDynamicMouldBlockID = pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID;
                        m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Add(uDetail);
                        float fValue = m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Count - 1].uRectIndex.m_fHeight;
                        if (fValue > fMinFloat)
                        {
                            fMinFloat = fValue;
                            nMobb = m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Count - 1;
                        }

                        if (m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][nMobb].uRectIndex.m_fHeight > m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex].uRectIndex.m_fHeight)
                        {
                            BlockInfoDetail change = m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex];
                            m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex] = m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][nMobb];
                            m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][nMobb] = change;
                        }
                        BlockInfoDetail oTop = m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex];
                        oTop.dwCount = dwCount;
                        m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex] = oTop;
                    }
                }
            }

            // 大矩阵的添加
            if (m_pBlockInfo.IsBigBlockModeValid())
            {
                // The big grid keeps the same top-and-overlap scheme, keyed by the big cell that
                // ToBigRectIndex maps to. Unlike the small grid, its bit is set whatever the
                // ground type.
                URectIndex tmpBigRectIndex = CBlockInfo.ToBigRectIndex(uRectIndex);
                BlockInfoDetail tmpDetail = default(BlockInfoDetail);
                if (!m_oMapBigRectIndex2Count.TryGetValue(tmpBigRectIndex.m_dwRectIndex, out tmpDetail))
                {
                    //如果大矩阵不存在的话，那么就直接添加
                    uint dwBlockIndex = m_pBlockInfo.GetBigRectNumX() * tmpBigRectIndex.m_dwY + tmpBigRectIndex.m_dwX;

                    uint dwDWordIndex = dwBlockIndex / 32;
                    uint dwBitIndex = dwBlockIndex % 32;


                    m_pBigBlockData[dwDWordIndex] |= (uint)((1 << (int)dwBitIndex));

                    tmpDetail.uRectIndex = uRectIndex;
                    tmpDetail.dwDynamicMouldBlockID = pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID;
                    tmpDetail.dwCount = 1;
                    m_oMapBigRectIndex2Count.Add(tmpBigRectIndex.m_dwRectIndex, tmpDetail);
                }
                else
                {
                    uint dwCount = ((uint)(m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex].dwCount)) + 1;
                    if (m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex].dwDynamicMouldBlockID != pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID)
                    {
                        if (!m_oMapBigRectIndexOverlap.ContainsKey(tmpBigRectIndex.m_dwRectIndex))
                        {
                            m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex] = new List<BlockInfoDetail>();
                        }
                        float fMinFloat = float.MinValue;
                        int nMobb = 0;
                        bool bExistMobbID = false;
                        for (int i = 0; i < m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Count; i++)
                        {
                            float tmpFloat = m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][i].uRectIndex.m_fHeight;
                            if (tmpFloat > fMinFloat)
                            {
                                fMinFloat = tmpFloat;
                                nMobb = i;
                            }

                            if (pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID == m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][i].dwDynamicMouldBlockID)
                            {
                                bExistMobbID = true;
                                break;
                            }
                        }

                        if (!bExistMobbID)
                        {
                            tmpDetail = default(BlockInfoDetail);
                            tmpDetail.uRectIndex = tmpBigRectIndex;
                            tmpDetail.dwDynamicMouldBlockID = pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID;
                            m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Add(tmpDetail);
                            float fValue = m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Count - 1].uRectIndex.m_fHeight;
                            if (fValue > fMinFloat)
                            {
                                fMinFloat = fValue;
                                nMobb = m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Count - 1;
                            }

                            if (m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][nMobb].uRectIndex.m_fHeight > m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex].uRectIndex.m_fHeight)
                            {
                                BlockInfoDetail change = m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex];
                                m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex] = m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][nMobb];
                                m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][nMobb] = change;
                            }
                            BlockInfoDetail oTop = m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex];
                            oTop.dwCount = dwCount;
                            m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex] = oTop;
                        }

                    }

                }

            }

        }

        /// <summary>
        /// 减少矩阵地块占用个数
        /// </summary>
        private void _RemoveBlock(CDynamicMouldBlockInfo pDynamicMouldBlockInfo, URectIndex uRectIndex)
        {
            // Removal undoes _AddBlock on the cell: it lowers the count and re-elects the tallest
            // remaining block as top. The values set here are overwritten by TryGetValue.
            BlockInfoDetail uDetail = default(BlockInfoDetail);
            uDetail.uRectIndex = uRectIndex;
            uDetail.dwCount = 0;
            // 小矩阵的移除
            if (m_oMapRectIndex2Count.TryGetValue(uRectIndex.m_dwRectIndex, out uDetail))
            {
                if (uDetail.dwCount > 0)
                {
                    uDetail.dwCount--;
                    BlockInfoDetail tem = m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex];
                    tem.dwCount = uDetail.dwCount;
                    // The last block has left the cell, so the entry is dropped. The Normal-ground
                    // bit is cleared, matching the condition under which _AddBlock set it.
                    if (uDetail.dwCount == 0)
                    {
                        uint dwBlockIndex = m_pBlockInfo.GetRectNumX() * uRectIndex.m_dwY + uRectIndex.m_dwX;

                        uint dwDWordIndex = dwBlockIndex / 32;
                        uint dwBitIndex = dwBlockIndex % 32;

                        if (uRectIndex.GroundType == GroundType.Normal)
                        {
                            m_pBlockData[dwDWordIndex] &= (uint)(~(1 << (int)dwBitIndex));
                        }

                        m_oMapRectIndex2Count.Remove(uRectIndex.m_dwRectIndex);
                    }
                    else
                    {
                        // The current top is pushed into the overlap list. The entry carrying this
                        // block's ID is removed, taking the last match; if none matches, nMobb
                        // stays 0 and the first entry goes. Then the tallest remaining entry is
                        // promoted.
                        uint dwCount = ((uint)(m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex].dwCount)) - 1;
                        m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Add(m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex]);
                        float fMinFloat = float.MinValue;
                        int nMobb = 0;
                        int i1;
                        for (i1 = 0; i1 < m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Count; i1++)
                        {
                            if (m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][i1].dwDynamicMouldBlockID == pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID)
                            {
                                nMobb = i1;
                            }
                        }
                        // Worked example: top B (5) with count 2 and list [A (2)]. Removing A
                        // gives [A, B], then [B], then B is promoted with count 1. Removing B
                        // instead gives [A, B], then [A], then A is promoted with count 1.
                        m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].RemoveAt(nMobb);

                        int i;
                        for (i = 0; i < m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Count; i++)
                        {
                            float tmpFloat = m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][i].uRectIndex.m_fHeight;
                            if (tmpFloat > fMinFloat)
                            {
                                fMinFloat = tmpFloat;
                                nMobb = i;
                            }
                        }
                        m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex] = m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex][nMobb];
                        m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].RemoveAt(nMobb);
                        if (m_oMapRectIndexOverlap[uRectIndex.m_dwRectIndex].Count == 0)
                        {
                            m_oMapRectIndexOverlap.Remove(uRectIndex.m_dwRectIndex);
                        }
                        tem = m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex];
                        tem.dwCount = dwCount;
                        m_oMapRectIndex2Count[uRectIndex.m_dwRectIndex] = tem;
                    }

                }
            }

            // 大矩阵的移除
            if (m_pBlockInfo.IsBigBlockModeValid())
            {
                // The big-grid counterpart follows the same steps on the cell given by
                // ToBigRectIndex. It clears that cell's bit whatever the ground type.
                BlockInfoDetail tmpDetail = default(BlockInfoDetail);
                URectIndex tmpBigRectIndex = CBlockInfo.ToBigRectIndex(uRectIndex);
                tmpDetail.uRectIndex = uRectIndex;
                tmpDetail.dwCount = 0;
                if (m_oMapBigRectIndex2Count.TryGetValue(tmpBigRectIndex.m_dwRectIndex, out tmpDetail))
                {
                    if (tmpDetail.dwCount > 0)
                    {
                        tmpDetail.dwCount--;
                        BlockInfoDetail tmp = m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex];
                        tmp.dwCount = tmpDetail.dwCount;

                        if (tmpDetail.dwCount == 0)
                        {
                            // 当前计数已经完全等于0，直接从矩阵中移除占用位
                            uint dwBigBlockIndex = m_pBlockInfo.GetBigRectNumX() * tmpBigRectIndex.m_dwY + tmpBigRectIndex.m_dwX;

                            uint dwDWordIndex = dwBigBlockIndex / 32;
                            uint dwBitIndex = dwBigBlockIndex % 32;


                            m_pBigBlockData[dwDWordIndex] &= (uint)(~(1 << (int)dwBitIndex));
                            m_oMapBigRectIndex2Count.Remove(tmpBigRectIndex.m_dwRectIndex);
                        }
                        else
                        {
                            // 如果当前索引还是有引用计数，那么还需要将当前的量推入备份列表中去
                            uint dwCount = ((uint)(m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex].dwCount)) - 1;
                            m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Add(m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex]);
                            float fMinFloat = float.MinValue;
                            int nMobb = 0;
                            int i1;
                            for (i1 = 0; i1 < m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Count; i1++)
                            {
                                if (m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][i1].dwDynamicMouldBlockID == pDynamicMouldBlockInfo.m_dwDynamicMouldBlockID)
                                {
                                    nMobb = i1;
                                }
                            }
                            m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].RemoveAt(nMobb);

                            int i;
                            for (i = 0; i < m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Count; i++)
                            {
                                float tmpFloat = m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][i].uRectIndex.m_fHeight;
                                if (tmpFloat > fMinFloat)
                                {
                                    fMinFloat = tmpFloat;
                                    nMobb = i;
                                }
                            }
                            m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex] = m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex][nMobb];
                            m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].RemoveAt(nMobb);


                            if (m_oMapBigRectIndexOverlap[tmpBigRectIndex.m_dwRectIndex].Count == 0)
                            {
                                m_oMapBigRectIndexOverlap.Remove(tmpBigRectIndex.m_dwRectIndex);
                            }



                            tmp = m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex];
                            tmp.dwCount = dwCount;
                            m_oMapBigRectIndex2Count[tmpBigRectIndex.m_dwRectIndex] = tmp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 移除动态障碍
        /// </summary>
        public bool RemoveDynamicBlock(uint dwDynamicBlockID)
        {
            // Returns false for an unknown ID, with no side effects.
            CDynamicMouldBlockInfo pDynamicMouldBlockInfo = null;
            if (!m_oMapDynamicMouldBlockInfo.TryGetValue(dwDynamicBlockID, out pDynamicMouldBlockInfo))
            {
                return false;
            }
            // m_strBlockName is set only by InitDynamicToCollision here, so this clears the
            // m_markDict entry used by GetBlockID for editor-loaded blocks.
            if (pDynamicMouldBlockInfo.m_strBlockName != null)
            {
                m_markDict.Remove(pDynamicMouldBlockInfo.m_strBlockName);
            }
            // Cells are released only when m_bIsEnable is set. Each recorded index is passed once
            // to _RemoveBlock, matching the single _AddBlock call made when it was recorded.
            if (pDynamicMouldBlockInfo.m_bIsEnable)
            {
                // 根据索引信息减少矩阵个数
                for (uint i = 0; i < pDynamicMouldBlockInfo.m_oVecRectIndex.Count; i++)
                {
                    URectIndex uDestRectIndex = pDynamicMouldBlockInfo.m_oVecRectIndex[(int)i];
                    _RemoveBlock(pDynamicMouldBlockInfo, uDestRectIndex);
                }
            }
            pDynamicMouldBlockInfo = null;
            m_oMapDynamicMouldBlockInfo.Remove(dwDynamicBlockID);

            // Both name maps are cleared together so that the name and the ID stay a matched pair.
            if (m_oMapDynamicMouldBlockIDToBlockName.ContainsKey(dwDynamicBlockID))
            {
                string strName = m_oMapDynamicMouldBlockIDToBlockName[dwDynamicBlockID];
                m_oMapDynamicMouldBlockIDToBlockName.Remove(dwDynamicBlockID);
                m_oMapBlockNameToDynamicMouldBlockID.Remove(strName);
            }

            return true;
        }

        /// <summary>
        /// 查询大矩阵块中是否存在地块（1，0）
        /// </summary>
        public bool HasBigBlockRectIndex(ushort wBigIndexX, ushort wBigIndexY)
        {
            // When big-block mode is not valid, the same coordinates are checked against the small
            // grid.
            if (!m_pBlockInfo.IsBigBlockModeValid())
            {
                return HasBlockRectIndex(wBigIndexX, wBigIndexY);
            }

            if (m_pBigBlockData == null)
            {
                return false;
            }
            // Coordinates outside the big grid count as blocked.
            if (wBigIndexX >= m_pBlockInfo.GetBigRectNumX() || wBigIndexY >= m_pBlockInfo.GetBigRectNumY())
            {
                return true;
            }

            // Cells are numbered row by row (index = y · width + x), then split into a 32-bit word
            // and a bit within it.
            uint dwBigBlockIndex = m_pBlockInfo.GetBigRectNumX() * wBigIndexY + wBigIndexX;

            // 得到某个索引对应的bit位置
            uint dwDWordIndex = dwBigBlockIndex / 32;
            uint dwBitIndex = dwBigBlockIndex % 32;

            return ((m_pBigBlockData[dwDWordIndex] & (1 << (int)dwBitIndex)) != 0);
        }

        public bool HasBlockRectIndex(ushort wIndexX, ushort wIndexY)
        {
            if (m_pBlockData == null)
            {
                return false;
            }
            // Coordinates outside the grid count as blocked.
            if (wIndexX >= m_pBlockInfo.GetRectNumX() || wIndexY >= m_pBlockInfo.GetRectNumY())
            {
                return true;
            }

            uint dwBlockIndex = m_pBlockInfo.GetRectNumX() * wIndexY + wIndexX;

            uint dwDWordIndex = dwBlockIndex / 32;
            uint dwBitIndex = dwBlockIndex % 32;

            // An empty cell still counts as blocked if the linear index just before or after it is
            // set. This test only looks inside the same 32-bit word. For example, index 65 is word
            // 2, bit 1: if it is clear, bits 0 and 2 (indices 64 and 66) are tested. Index 64 (bit
            // 0) never looks at index 63.
            uint dwValue = (m_pBlockData[dwDWordIndex] & 1u << (int)dwBitIndex);
            ///@Demand
            ///自动障碍之间的细小缝隙导致障碍缺失
            ///使用两个临近的障碍
            if (dwValue == 0 && dwBitIndex > 0)
            {
                dwValue = (m_pBlockData[dwDWordIndex] & 1u << ((int)dwBitIndex - 1));
            }
            if (dwValue == 0 && dwBitIndex + 1 < 32)
            {
                dwValue = (m_pBlockData[dwDWordIndex] & 1u << ((int)dwBitIndex + 1));
            }

            return dwValue != 0;
        }

        /// <summary>
        /// Draws the four edges of every cell that has a top entry, including non-Normal cells that
        /// have no bit set. Each cell index is rebuilt from its key through m_dwRectIndex.
        /// Coordinates are divided by 100 before drawing, and the method always returns true.
        /// </summary>
        public bool ShowBlock(int nColor, double height)
        {
            List<line> addList = new List<line>();
            // 循环小矩阵，画小矩形
            foreach (KeyValuePair<uint, BlockInfoDetail> kvp in m_oMapRectIndex2Count)
            {
                URectIndex rect = new URectIndex();
                rect.m_dwRectIndex = kvp.Key;
                SRectangle sRect = m_pBlockInfo.GetRectangleByIdx(rect.m_dwX, rect.m_dwY);

                // line is a value type, since lCheck is filled in without new. Each Add stores a
                // copy, so reusing tmpLine for the next edge does not change edges already added.
                line tmpLine = new line();
                tmpLine.a.x = sRect.m_fLeft / 100f;
                tmpLine.a.y = sRect.m_fBottom / 100f;
                tmpLine.b.x = sRect.m_fLeft / 100f;
                tmpLine.b.y = sRect.m_fTop / 100f;
                addList.Add(tmpLine);

                tmpLine.a.x = sRect.m_fLeft / 100f;
                tmpLine.a.y = sRect.m_fBottom / 100f;
                tmpLine.b.x = sRect.m_fRight / 100f;
                tmpLine.b.y = sRect.m_fBottom / 100f;
                addList.Add(tmpLine);

                tmpLine.a.x = sRect.m_fRight / 100f;
                tmpLine.a.y = sRect.m_fBottom / 100f;
                tmpLine.b.x = sRect.m_fRight / 100f;
                tmpLine.b.y = sRect.m_fTop / 100f;
                addList.Add(tmpLine);

                tmpLine.a.x = sRect.m_fLeft / 100f;
                tmpLine.a.y = sRect.m_fTop / 100f;
                tmpLine.b.x = sRect.m_fRight / 100f;
                tmpLine.b.y = sRect.m_fTop / 100f;
                addList.Add(tmpLine);
            }
            // The group name "DynamicBlockData" is the key that HideBlock removes, so both methods
            // must use the same string.
            CDebugLineMgr.Instance().AddLine("DynamicBlockData", addList, nColor, height);
            return true;
        }
        public void HideBlock()
        {
            CDebugLineMgr.Instance().RemoveLine("DynamicBlockData");
        }


        /// <summary>
        /// 增加动态阻挡数据
        /// </summary>
        public CBlockInfo AddDynamicBlockInfo(CSceneBase pScene, string strName)
        {
            // Templates are cached by name and loaded with the main grid's cell width, so template
            // cells match scene cells in size. A failed Init caches nothing, so a later call tries
            // to load it again.
            CBlockInfo tmpInfo = null;
            if (!m_oMapDynamicBlockInfo.TryGetValue(strName, out tmpInfo))
            {
                tmpInfo = new CBlockInfo();
                if (!tmpInfo.Init(pScene.FileReader, strName, m_pBlockInfo.GetWidth(), 0f, 0f))
                {
                    tmpInfo = null;
                    return null;
                }
                m_oMapDynamicBlockInfo.Add(strName, tmpInfo);
            }
            tmpInfo = m_oMapDynamicBlockInfo[strName];
            return tmpInfo;
        }

        /// <summary>
        /// Shifts a world position into grid coordinates and asks the static grid for the cell.
        /// </summary>
        public override bool GetRectIndex(CFloatVector2 roPos, out URectIndex rstRectIndex)
        {
            roPos.m_fX -= this.m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            roPos.m_fY -= this.m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            return m_pBlockInfo.GetRectIndex(roPos, out rstRectIndex);
        }

        /// <summary>
        /// Takes grid coordinates, with no offset shift. If dynamic blocks occupy the cell, the top
        /// entry's height and ground type, which belong to the tallest block, replace what
        /// GetRectIndex returned.
        /// </summary>
        public URectIndex Get3DRectIndex(float fX, float fY)
        {
            URectIndex u = new URectIndex();
            u.m_fHeight = 0f;  // 默认可以站立的高度
            BlockInfoDetail uDetail;
            if (m_pBlockInfo.GetRectIndex(fX, fY, out u) && m_oMapRectIndex2Count.TryGetValue(u.m_dwRectIndex, out uDetail))
            {
                u.m_fHeight = uDetail.uRectIndex.m_fHeight;
                u.m_eGroundType = uDetail.uRectIndex.m_eGroundType;
            }
            return u;
        }

        /// <summary>
        /// Same lookup as the overload above, but for an index the caller already has.
        /// </summary>
        public URectIndex Get3DRectIndex(URectIndex uSrc)
        {
            URectIndex u = new URectIndex();
            u = uSrc;
            BlockInfoDetail uDetail;
            if (m_oMapRectIndex2Count.TryGetValue(u.m_dwRectIndex, out uDetail))
            {
                u.m_fHeight = uDetail.uRectIndex.m_fHeight;
                u.m_eGroundType = uDetail.uRectIndex.m_eGroundType;
            }
            return u;
        }

        /// <summary>
        /// Shifts world coordinates into the grid frame, then reads the ground type from the top
        /// dynamic block on that cell, if there is one.
        /// </summary>
        public override GroundType GetGroundType(CUnitBase pUnit, float fX, float fY)
        {
            fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            return Get3DRectIndex(fX, fY).m_eGroundType;
        }

        /// <summary>
        /// Expects a big-grid index, because the lookup is keyed in m_oMapBigRectIndex2Count.
        /// </summary>
        public URectIndex Get3DBigRectIndex(URectIndex uSrc)
        {
            URectIndex u = new URectIndex();
            u = uSrc;
            BlockInfoDetail uDetail;
            if (m_oMapBigRectIndex2Count.TryGetValue(u.m_dwRectIndex, out uDetail))
            {
                u.m_fHeight = uDetail.uRectIndex.m_fHeight;
                u.m_eGroundType = uDetail.uRectIndex.m_eGroundType;
            }
            return u;
        }
        /// <summary>
        /// 获取点的高度
        /// </summary>
        public override float Get3DRectHeight(int nSampleNpcType, float fX, float fY)
        {
            // Shifts the position into the grid frame before the lookup.
            fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;

            // A static block reports float.MaxValue as its height. This check passes null as the
            // proxy, while HasBlock below passes this.
            if (m_pBlockInfo.HasBlock(fX, fY, null))
            {
                return float.MaxValue;
            }

            return Get3DRectIndex(fX, fY).Height;
        }

        /// <summary>
        /// 判断给定点是否在地面以下，主要用于非自由移动状态的坐骑行走的判定
        /// </summary>
        public override bool IsUnderGrounded(int nSampleNpcType, float fX, float fY, float fAirHeight)
        {
            // Shifts the point into the grid frame and passes this proxy to the grid's own test.
            fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            return m_pBlockInfo.IsUnderGrounded(fX, fY, fAirHeight, this);
        }

        /// <summary>
        /// 根据npc自身情况判断，寻找某个方向在可行走方向上，寻找一个最远的移动点
        /// </summary>
        public override bool GetMaxLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, float fDirection, float fDistance, out CFloatVector2 roPosTo, float fMinCheckDistance)
        {
            // Moves the start point into the grid frame, then moves the returned end point back to
            // world coordinates.
            roPosFrom.m_fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            roPosFrom.m_fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            bool bSrcFlag = m_pBlockInfo.GetMaxLineMove(roPosFrom, fAirHeight, fDirection, fDistance, out roPosTo, fMinCheckDistance, this);
            roPosTo.m_fX += m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            roPosTo.m_fY += m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            return bSrcFlag;
        }

        /// <summary>
        /// 根据npc自身情况判断，寻找某两点的可行走的目标点
        /// </summary>
        public override bool GetMaxLineMove(int nSampleNpcType, ref CFloatVector2 roPosFrom, float fAirHeight, ref CFloatVector2 roPosTo, float fMinCheckDistance)
        {
            // Both ends are copied and shifted into the grid frame. Only roPosTo is written back,
            // shifted to world coordinates again, and roPosFrom is left as the caller gave it.
            CFloatVector2 fromPos = new CFloatVector2(roPosFrom.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100L, roPosFrom.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100L);
            CFloatVector2 toPos = new CFloatVector2(roPosTo.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100L, roPosTo.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100L);

            bool bSrcFlag = m_pBlockInfo.GetMaxLineMove(ref fromPos, fAirHeight, ref toPos, fMinCheckDistance, this);
            roPosTo = toPos + new CFloatVector2(m_pSceneBase._GetSceneXOffset() / 10 * 100L, m_pSceneBase._GetSceneYOffset() / 10 * 100L);
            return bSrcFlag;
        }

        /// <summary>
        /// 检查某一个特定数据是否有阻挡
        /// </summary>
        public override bool HasBlock(int nSampleNpcType, ref CFloatVector2 roPos, float fHeight)
        {
            // The copy is shifted into the grid frame, so roPos itself is not modified here.
            CFloatVector2 blockPos = new CFloatVector2(roPos.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100L, roPos.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100L);
            return m_pBlockInfo.HasBlock(ref blockPos, this);
        }

        public override bool HasBlock(int nSampleNpcType, float fX, float fY, float fHeight)
        {
            fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;

            return m_pBlockInfo.HasBlock(fX, fY, this);
        }
        /// <summary>
        /// 检查排斥碰撞检测的离散移动
        /// </summary>
        public override int CheckDiscreteLineMove(int nSampleNpcType, float fPosXFrom, float fPosYFrom, float fAirHeight, double fDiscreteSegmentDeltaX, double fDiscreteSegmentDeltaY, int nFromIndex, int nToIndex)
        {
            // Only the start point is shifted. The step deltas and the from and to indices are
            // relative values, so they pass through unchanged.
            fPosXFrom -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            fPosYFrom -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;

            return m_pBlockInfo.CheckDiscreteLineMove(fPosXFrom, fPosYFrom, fAirHeight, fDiscreteSegmentDeltaX, fDiscreteSegmentDeltaY, nFromIndex, nToIndex, this);
        }

        /// <summary>
        /// 检查某一个线段上的移动是否存在可移动性
        /// </summary>
        public override bool CheckLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, CFloatVector2 roPosTo, float fMinCheckDistance, bool bNotCheckFrom)
        {
            // Both ends move into the grid frame before the check. The result is a bool, so
            // nothing needs shifting back.
            roPosFrom.m_fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            roPosFrom.m_fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            roPosTo.m_fX -= m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            roPosTo.m_fY -= m_pSceneBase._GetSceneYOffset() / 10 * 100L;
            return m_pBlockInfo.CheckLineMove(roPosFrom, fAirHeight, roPosTo, fMinCheckDistance, this, bNotCheckFrom);
        }

        /// <summary>
        /// 以一个点为中心寻找一个可以站立的点
        /// </summary>
        public override bool GetCanStandPoint(CUnitBase pUnit, ref CFloatVector2 roPosFrom, float fAirHeight, out CFloatVector2 roPosTo, float fAngle, double dDistance, float fMinCheckDistance)
        {
            // The start is shifted into the grid frame on a copy. The found point is shifted back
            // so the caller receives world coordinates.
            CFloatVector2 tmpVec2 = new CFloatVector2(roPosFrom.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100L, roPosFrom.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100L);
            bool bSrc = m_pBlockInfo.GetCanStandPoint(ref tmpVec2, fAirHeight, out roPosTo, fAngle, dDistance, fMinCheckDistance, this);
            roPosTo.m_fX += m_pSceneBase._GetSceneXOffset() / 10 * 100L;
            roPosTo.m_fY += m_pSceneBase._GetSceneYOffset() / 10 * 100L;

            return bSrc;
        }

        /// <summary>
        /// 寻径算法，在当前的阻挡地图上寻找从点src到点dest的最好路径
        /// 1) 特殊情况下，阻挡地图没有的话不需要寻径
        /// 2) 如果src和dest是相连的，则将dest直接加入；否则找到一条路径
        /// 3) src和dest是归一化坐标
        /// </summary>
        public override bool AdientNavigate(CUnitBase pUnit, ref CFloatVector2 oSrcPos, ref CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMinMoveDistance, uint dwMaxMoveDistance, uint dwAdientDistance, bool bOptimizerPath)
        {
            // The navigator works in grid coordinates. Every path point it appends is shifted back
            // to world coordinates below, while oSrcPos and oDestPos are left as given.
            CFloatVector2 src = new CFloatVector2(
                oSrcPos.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100L,
                oSrcPos.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100L);
            CFloatVector2 dest = new CFloatVector2(
                oDestPos.m_fX - m_pSceneBase._GetSceneXOffset() / 10 * 100L,
                oDestPos.m_fY - m_pSceneBase._GetSceneYOffset() / 10 * 100L);

            bool result = m_pSceneBase.NavigateProxy.AdientNavigate(m_pBlockInfo, this, ref src, ref dest,
                roVecResultPath, dwMinMoveDistance, dwMaxMoveDistance, dwAdientDistance, bOptimizerPath);
            for (int i = 0; i < roVecResultPath.Count; ++i)
            {
                roVecResultPath[i] = new CFloatVector2(
                    roVecResultPath[i].m_fX +
                    m_pSceneBase._GetSceneXOffset() / 10 * 100L,
                    roVecResultPath[i].m_fY +
                    m_pSceneBase._GetSceneYOffset() / 10 * 100L);
            }
            return result;
        }
        /// <summary>
        /// 初始化地图
        /// </summary>
        public void InitDynamicToCollision(IFileReader fileReader, string pszDatBinFileName)
        {
            // A missing or unreadable file returns silently, leaving no editor blocks loaded.
            COctetsStream roOctetsFileReader = new COctetsStream();
            if (!fileReader.ReadOctetsFile(pszDatBinFileName + ".bin", roOctetsFileReader))
            {
                return;
            }
            SortedDictionary<sbyte, LevelEditorDynamicBlockInfo> m_oDynamicBlockInfo;
            LevelEditor.LevelEditorBlock.UnMarshal(ref roOctetsFileReader, out m_oDynamicBlockInfo);


            foreach (KeyValuePair<sbyte, LevelEditorDynamicBlockInfo> kvp in m_oDynamicBlockInfo)
            {
                // Each editor entry takes the next counter value, narrowed to sbyte. That value
                // serves as the ID, as the map key (cast back to uint) and as the m_markDict
                // value, so the three agree only while the counter fits in sbyte.
                sbyte strBlockName = (sbyte)m_dwNextDynamicMouldBlockID++;

                CDynamicMouldBlockInfo MouldBlockInfo = new CDynamicMouldBlockInfo();
                m_oMapDynamicMouldBlockInfo[(uint)strBlockName] = MouldBlockInfo;
                m_oMapDynamicMouldBlockInfo[(uint)strBlockName].m_strBlockName = kvp.Value.strBlockName;
                m_oMapDynamicMouldBlockInfo[(uint)strBlockName].m_dwDynamicMouldBlockID = (uint)strBlockName;
                // 根据索引信息增加矩阵个数

                foreach (KeyValuePair<int, int> v in kvp.Value.oVecRect)
                {
                    URectIndex uDestRectIndex = new URectIndex();
                    uDestRectIndex.m_dwX = (ushort)v.Key;
                    uDestRectIndex.m_dwY = (ushort)v.Value;
                    uDestRectIndex.m_fHeight = kvp.Value.fHeight;
                    uDestRectIndex.m_eGroundType = (GroundType)kvp.Value.wGroundTypeID;

                    // The editor's height and ground type apply to every cell of the entry. Each
                    // index is recorded so RemoveDynamicBlock can undo it.
                    _AddBlock(MouldBlockInfo, uDestRectIndex);
                    MouldBlockInfo.m_oVecRectIndex.Add(uDestRectIndex);
                }
                // SortedDictionary.Add throws if two editor entries share a name. These names go
                // only into m_markDict, not into the name maps used by the add methods.
                m_markDict.Add(kvp.Value.strBlockName, (sbyte)strBlockName);
            }
        }
        //定点障碍的increId从1开始
        public uint GetBlockID(string strBlockName)
        {
            // Returns uint.MaxValue when the name was not loaded by InitDynamicToCollision.
            if (m_markDict.ContainsKey(strBlockName))
            {
                return (uint)m_markDict[strBlockName];
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// These are the bitsets sized in the constructor, one bit per cell at y · RectNumX + x. A
        /// bit is set while a counted block occupies the cell, with the Normal-ground rule applying
        /// to the small grid.
        /// </summary>
        private readonly uint[] m_pBlockData;      //!< 阻挡数据标志
        private readonly uint[] m_pBigBlockData;   //!< 大的阻挡数据标志母数据

        // 动态障碍
        private uint m_dwNextDynamicMouldBlockID;   //!< 生成的下一个动态障碍ID

        // 地块编号索引信息
        Dictionary<uint, BlockInfoDetail> m_oMapRectIndex2Count = new Dictionary<uint, BlockInfoDetail>();  //!< 地块索引到阻挡个数映射
        /// <summary>
        /// Per cell, the blocks that overlap the top entry in m_oMapRectIndex2Count. Their own
        /// counts are not used, because the running total lives on the top entry.
        /// </summary>
        Dictionary<uint, List<BlockInfoDetail>> m_oMapRectIndexOverlap = new Dictionary<uint, List<BlockInfoDetail>>();
        /// <summary>
        /// The big-grid counterparts of the two maps above, keyed by the big cell index.
        /// </summary>
        Dictionary<uint, BlockInfoDetail> m_oMapBigRectIndex2Count = new Dictionary<uint, BlockInfoDetail>();  //!< 地块索引到阻挡个数映射
        Dictionary<uint, List<BlockInfoDetail>> m_oMapBigRectIndexOverlap = new Dictionary<uint, List<BlockInfoDetail>>();

        /// <summary>
        /// Every block added by any path, keyed by ID. RemoveDynamicBlock reads each block's cell
        /// list from here.
        /// </summary>
        Dictionary<uint, CDynamicMouldBlockInfo> m_oMapDynamicMouldBlockInfo = new Dictionary<uint, CDynamicMouldBlockInfo>(); //!< 地块编号到动态障碍映射
        Dictionary<string, uint> m_oMapBlockNameToDynamicMouldBlockID = new Dictionary<string, uint>();  //!< 动态阻挡的唯一ID标识与动态阻挡的名字映射
        Dictionary<uint, string> m_oMapDynamicMouldBlockIDToBlockName = new Dictionary<uint, string>(); //!< 动态阻挡的唯一ID标识到动态阻挡的名字映射

        // 辅助地图临时使用区域
        List<UMouldBlockGridHead> oVecMouldBlockGridHead = new List<UMouldBlockGridHead>();  //!< 以包围盒矩阵构成的图形为辅助标准计算包含的地块索引映射表

        /// <summary>
        /// Scratch space for the box overload: the rotated corners, the four edges joining them,
        /// and up to four scanline crossings.
        /// </summary>
        point[] oBoundBoxPoint = new point[4];
        line[] oBoundBoxLines = new line[4];
        point[] aIntersectPoint = new point[4];

        CSceneBase m_pSceneBase = null;     //!< 当前阻挡对应的场景
        CBlockInfo m_pBlockInfo = null;     //!< 地块信息描述

        /// <summary>
        /// Templates loaded by AddDynamicBlockInfo, keyed by the name passed to Init.
        /// </summary>
        SortedDictionary<string, CBlockInfo> m_oMapDynamicBlockInfo = new SortedDictionary<string, CBlockInfo>(); //!< 静态阻挡图
        /// <summary>
        /// Names from the editor file mapped to their sbyte IDs. GetBlockID reads it, and
        /// RemoveDynamicBlock clears it.
        /// </summary>
        SortedDictionary<string, sbyte> m_markDict = new SortedDictionary<string, sbyte>();
    }
}
