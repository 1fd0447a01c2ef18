/*
 * Loads a walkability grid from an uncompressed 1-bit BMP, where each set bit marks a blocked
 * square cell of fixed world width placed from an offset, and answers position, cell and
 * line-of-movement queries against it. Init must run first: it loads the bitmap through _LoadBMP,
 * derives the world bounds, optionally packs a coarser grid whose cells merge sm_dwBigRectCount ×
 * sm_dwBigRectCount small cells, and flood-fills connected free cells into region numbers. Point
 * queries map a world position to a cell with GetRectIndex, then test the static bit and, when a
 * CTileBaseDynamicBlockProxy is passed, the proxy's own blocking. Line queries sample a segment at
 * fixed steps through CheckDiscreteLineMove and stop at samples that are blocked and for which
 * IsUnderGrounded holds. ChangeBWImage swaps one image's blocking for another's in place, and
 * ShowBlock/ShowBigBlock draw cell outlines through CDebugLineMgr.
 */
using System;
using System.IO;
using OBBENOR;
using System.Collections.Generic;
using LevelEditor;

namespace OBBENOR
{
    public class CBlockInfo
    {
        /// <summary>
        /// Path of the image last accepted by Init or ChangeBWImage; ChangeBWImage reloads it to
        /// learn which bits to remove.
        /// </summary>
        private string m_strImage;
        /// <summary>
        /// World width of one cell, used for both axes, so cells are square.
        /// </summary>
        private ushort m_wRectWidth;
        /// <summary>
        /// Column count; _LoadBMP rounds the header width up to a multiple of 32, so this can
        /// include padding columns beyond the drawn image, e.g. 100 pixels become 128 columns.
        /// </summary>
        private uint m_dwRectNumX;
        private uint m_dwRectNumY;
        /// <summary>
        /// World position of the grid corner that holds cell (0,0); every cell index is measured
        /// from here.
        /// </summary>
        private float m_fOffsetX;
        private float m_fOffsetY;
        /// <summary>
        /// Extent used by GetRectIndex as its exclusive upper bound; Init sets it to the full grid
        /// size through SetSize.
        /// </summary>
        private float m_fSizeX;
        private float m_fSizeY;
        /// <summary>
        /// Static blocking bits, one per cell in row-major order (offset = y * m_dwRectNumX + x),
        /// packed most significant bit first within each byte as the BMP stores them.
        /// </summary>
        private byte[] m_pData;
        /// <summary>
        /// Small width multiplied by BlockDefine.sm_dwBigRectCount.
        /// </summary>
        private ushort m_wBigRectWidth;
        private uint m_dwBigRectNumX;
        private uint m_dwBigRectNumY;
        /// <summary>
        /// Big-cell blocking bits, row-major but packed least significant bit first, unlike
        /// m_pData; null until _InitBigRectData builds it.
        /// </summary>
        private byte[] m_pBigData;
        /// <summary>
        /// World bounds of the grid, from the offset to the offset plus cell count times cell
        /// width.
        /// </summary>
        private float m_fMinX;
        private float m_fMinY;
        private float m_fMaxX;
        private float m_fMaxY;
        private double m_dMaxDistance;
        /// <summary>
        /// Region number per cell in the same row-major order as m_pData: 0 for blocked cells,
        /// otherwise a number shared by all free cells joined through the eight neighbour
        /// directions.
        /// </summary>
        private ushort[] m_pBlockNumberInfo;
        /// <summary>
        /// Eight neighbour steps as (dx, dy) pairs, the four edge neighbours first and then the
        /// four diagonals.
        /// </summary>
        private int[,] aBlockDir = new int[,] { { 0, -1 }, { -1, 0 }, { 1, 0 }, { 0, 1 }, { -1, 1 }, { 1, -1 }, { -1, -1 }, { 1, 1 } };
        /// <summary>
        /// Work queue shared by every flood fill in _InitBlockNumberInfo; each fill runs until it
        /// is empty, so nothing carries over between regions.
        /// </summary>
        private CVariableCircularQueue<URectIndex> Q = new CVariableCircularQueue<URectIndex>( 1u, 2147483647u );
        /// <summary>
        /// Set by _LoadBMP to the path of each file it opens, so GetName reflects the last opened
        /// image, including those opened by ChangeBWImage.
        /// </summary>
        private string m_strName = "";

        public CBlockInfo()
        {
            // Both bitmaps stay null until Init; queries that read them need Init to have
            // succeeded.
            m_pData = null;
            m_pBigData = null;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="pFileReader"></param>
        /// <param name="pszBmpFileName"></param>
        /// <param name="wRectWidth"></param>
        /// <param name="fOffsetX"></param>
        /// <param name="fOffsetY"></param>
        /// <param name="bNeedBigRectData"></param>
        /// <returns></returns>
        public bool Init( IFileReader pFileReader, string pszBmpFileName,
                              ushort wRectWidth, float fOffsetX, float fOffsetY, bool bNeedBigRectData = true )
        {

            // 加载格子文件
            if( !_LoadBMP( pszBmpFileName, pFileReader, out m_pData, out m_dwRectNumX, out m_dwRectNumY ) )
            {
                // m_pData and the cell counts are passed straight as out arguments, so a failed
                // load has already overwritten them with an empty array and zero counts when this
                // returns false.
                CLogProcessor.Instance().LOG_CRI( "CBlockInfo:Init, No File {0}", pszBmpFileName );
                return false;
            }

            // 设置名称
            m_strImage = pszBmpFileName;

            // 设置坐标
            m_fOffsetX = fOffsetX;
            m_fOffsetY = fOffsetY;

            // 设置大小
            m_wRectWidth = wRectWidth;
            _SetOffset( fOffsetX, fOffsetY );

            
            // 设置位置
            m_fMinX = GetOffsetX();
            m_fMinY = GetOffsetY();
            // Bounds span the whole padded grid: 128 × 64 cells of width 50 at offset (0,0) give a
            // max of (6400, 3200) and a diagonal of about 7155.4, and SetSize then stores the 6400
            // × 3200 extent that GetRectIndex uses as its upper limit.
            m_fMaxX = ( float )(m_fMinX + ( float )( m_dwRectNumX * m_wRectWidth ));
            m_fMaxY = ( float )(m_fMinY + ( float )( m_dwRectNumY * m_wRectWidth ));
            m_dMaxDistance = Math.Sqrt( ( double )( m_fMaxX - m_fMinX ) * ( m_fMaxX - m_fMinX ) + ( m_fMaxY - m_fMinY ) * ( m_fMaxY - m_fMinY ) );
            SetSize( m_fMaxX - m_fMinX, m_fMaxY - m_fMinY );

            // 创建Big数据
            if( bNeedBigRectData )
            {
                // When bNeedBigRectData is false, m_pBigData stays null, so with big mode on
                // HasBigBlockRectIndex has no bitmap to read and ChangeBWImage skips the rebuild.
                _InitBigRectData();
            }

            // 计算格子序号
            _InitBlockNumberInfo();

            return true;
        }

        /// <summary>
        /// 计算格子序号: 八方向相连的无阻挡格子同一序号(从1开始), 阻挡格子为0
        /// </summary>
        private void _InitBlockNumberInfo()
        {
            // Breadth-first flood fill: each unlabelled free cell, in row-major scan order, starts
            // a new region number, and every free cell reachable through the eight directions gets
            // that number. Cell (0,0) is always treated as free here because HasBlockRectIndex
            // reports it unblocked.
            m_pBlockNumberInfo = new ushort[ m_dwRectNumX * m_dwRectNumY ];
            ushort wNumber = 0;
            // The scan stops once 65535 regions have been numbered, so free cells in any later
            // region keep 0, the same value as blocked cells.
            for( uint dwOffset = 0; dwOffset < m_pBlockNumberInfo.Length && wNumber < ushort.MaxValue; ++dwOffset )
            {
                // Seed cell from the linear offset; with 128 columns, offset 300 is cell (44, 2).
                URectIndex uRectIndex = new URectIndex();
                uRectIndex.m_dwX = ( ushort )(dwOffset % m_dwRectNumX);
                uRectIndex.m_dwY = ( ushort )(dwOffset / m_dwRectNumX);
                if( m_pBlockNumberInfo[ dwOffset ] != 0 || HasBlockRectIndex( uRectIndex, null ) ) continue;

                m_pBlockNumberInfo[ dwOffset ] = ++wNumber;
                // URectIndex is a struct (its fields are assigned on unassigned locals elsewhere
                // in this class), so Push stores a copy, and reusing uRectIndex below as the
                // neighbour value leaves queued entries unchanged.
                Q.Push( uRectIndex );
                while( !Q.Empty() )
                {
                    URectIndex uCur = Q.Front;
                    Q.Pop();
                    for( int i = 0; i < aBlockDir.GetLength( 0 ); ++i )
                    {
                        // At column 0 a step of -1 wraps the ushort to 65535; IsLegealRectIndex
                        // rejects that, so the grid edges need no separate test.
                        uRectIndex.m_dwX = ( ushort )(uCur.m_dwX + aBlockDir[ i, 0 ]);
                        uRectIndex.m_dwY = ( ushort )(uCur.m_dwY + aBlockDir[ i, 1 ]);
                        if( !IsLegealRectIndex( uRectIndex ) || m_pBlockNumberInfo[ _GetArrayOffset( uRectIndex ) ] != 0 || HasBlockRectIndex( uRectIndex, null ) ) continue;

                        // Labelling on push rather than on pop keeps a cell from being queued
                        // twice.
                        m_pBlockNumberInfo[ _GetArrayOffset( uRectIndex ) ] = wNumber;
                        Q.Push( uRectIndex );
                    }
                }
            }
        }

        /// <summary>
        /// 初始化大块数据
        /// </summary>
        private void _InitBigRectData()
        {
            // 计算BigRect数据
            m_wBigRectWidth = ( ushort )(m_wRectWidth * BlockDefine.sm_dwBigRectCount);		//每个大格子的宽度
            // Big counts round up, so a partial big cell covers the leftover small cells; for
            // example, 50 rows with a factor of 4 give 13 big rows.
            m_dwBigRectNumX = m_dwRectNumX / BlockDefine.sm_dwBigRectCount;						//x方向上格子的数量
            if( m_dwRectNumX % BlockDefine.sm_dwBigRectCount != 0 ) m_dwBigRectNumX++;

            m_dwBigRectNumY = m_dwRectNumY / BlockDefine.sm_dwBigRectCount;						//y方向上格子的数量
            if( m_dwRectNumY % BlockDefine.sm_dwBigRectCount != 0 ) m_dwBigRectNumY++;

            // With a factor of 1 or less no big bitmap is built, and HasBigBlockRectIndex reads
            // small cells instead.
            if( IsBigBlockModeValid() )
            {
                // 创建新内存 格式与原不同 所以重创建数据
                int nSize = ( int )(m_dwBigRectNumX * m_dwBigRectNumY >> 3) + 1;
                // One bit per big cell plus a spare byte; a fresh zeroed array means bits from an
                // earlier build are gone when ChangeBWImage calls this again.
                m_pBigData = new byte[nSize];

                // 初始化大内存
                for( uint x = 0; x < m_dwRectNumX; x++ )
                {
                    uint dwBigX = x / BlockDefine.sm_dwBigRectCount;
                    for( uint y = 0; y < m_dwRectNumY; y++ )
                    {
                        uint dwBigY = y / BlockDefine.sm_dwBigRectCount;

                        // A big cell is marked blocked if any small cell inside it has a static
                        // block; dynamic blocks are left out (null proxy), and small cell (0,0)
                        // never counts because HasBlockRectIndex treats it as free.
                        if( HasBlockRectIndex( ( ushort )x, ( ushort )y, null ) )
                        {
                            // 大块数据的下标
                            uint dwmoffset = m_dwBigRectNumX * dwBigY + dwBigX;
                            uint dwByte = dwmoffset >> 3;
                            // Least significant bit first: big offset 10 sets bit 2 (mask 0x04) of
                            // byte 1.
                            uint dwBit = dwmoffset & 0x7;

                            // 设置大块数据
                            m_pBigData[ dwByte ] = ( byte )(m_pBigData[ dwByte ] | ( ( byte )1 << ( int )dwBit ));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 反初始化
        /// </summary>
        /// <returns></returns>
        public bool UnInit()
        {
            //清除数据
            m_pData = null;
            // Only the two bitmaps are dropped; region numbers and bounds remain, and block
            // queries need a new Init before they read m_pData again.
            m_pBigData = null;

            return true;
        }

        /// <summary>
        /// 是否阻挡
        /// </summary>
        /// <returns></returns>
        public bool HasBlock( ref CFloatVector2 roPos, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            return HasBlock( roPos.m_fX, roPos.m_fY, poDynamicBlockInfo );
        }
        /// <summary>
        /// 是否阻挡
        /// </summary>
        /// <returns></returns>
        public bool HasBlock( float fX, float fY, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            URectIndex rstRectIndex = new URectIndex();
            if( !GetRectIndex( fX, fY, out rstRectIndex ) )
            {
                // Positions off the grid are reported as blocked, so movement checks stop at the
                // grid edge.
                return true;
            }

            return HasBlockRectIndex( rstRectIndex.m_dwX, rstRectIndex.m_dwY, poDynamicBlockInfo );
        }
        /// <summary>
        /// 格子是否有阻挡
        /// </summary>
        /// <param name="roRectIndex"></param>
        /// <returns></returns>
        public bool HasBlockRectIndex( URectIndex uRectIndex, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            return HasBlockRectIndex( uRectIndex.m_dwX, uRectIndex.m_dwY, poDynamicBlockInfo );
        }
        /// <summary>
        /// 格子是否有阻挡
        /// </summary>
        /// <param name="wIndexX"></param>
        /// <param name="wIndexY"></param>
        /// <returns></returns>
        public bool HasBlockRectIndex( ushort wIndexX, ushort wIndexY, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            // 检查索引
            if( wIndexX >= m_dwRectNumX || wIndexY >= m_dwRectNumY )
            {
                // Indices outside the grid count as blocked, which also catches wrapped negatives
                // such as 65535.
                return true;
            }

            if( wIndexX == 0 && wIndexY == 0 )
            {
                // Cell (0,0) is always reported free, before either the static bit or the dynamic
                // proxy is read.
                return false;
            }

            // 先检查静态阻挡
            // 块内存下标
            uint dwmoffset = ( uint )(m_dwRectNumX * wIndexY + wIndexX);
            // With 128 columns, cell (10, 3) has offset 394, so byte 49 and bit 2, which is tested
            // with mask 1 << 5 = 0x20 because the bits are read most significant first.
            uint dwByte = dwmoffset / 8;
            uint dwBit = (dwmoffset % 8);

            if( ( m_pData[ dwByte ] & ( 1 << ( int )( 7 - dwBit ) ) ) != 0 )
            {
                return true;
            }

            // 检查动态阻挡
            if( poDynamicBlockInfo == null ) return false;
            // The proxy is asked only when the static bit is clear; with a null proxy the static
            // bitmap alone decides.
            return poDynamicBlockInfo.HasBlockRectIndex( wIndexX, wIndexY );
        }
        /// <summary>
        /// 取得byte格子下标
        /// </summary>
        /// <param name="roPos"></param>
        /// <param name="rstRectIndex"></param>
        /// <returns></returns>
        public bool GetBigRectIndex( CFloatVector2 roPos, out URectIndex rstBigRectIndex )
        {
            return GetBigRectIndex( roPos.m_fX, roPos.m_fY, out rstBigRectIndex );
        }
        /// <summary>
        /// 大格子是否有阻挡
        /// </summary>
        /// <param name="uBigRectIndex"></param>
        /// <returns></returns>
        public bool HasBigBlockRectIndex( URectIndex uBigRectIndex, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            return HasBigBlockRectIndex( uBigRectIndex.m_dwX, uBigRectIndex.m_dwY, poDynamicBlockInfo );
        }
        /// <param name="wBigIndexX"></param>
        /// <param name="wBigIndexY"></param>
        /// <returns></returns>
        public bool HasBigBlockRectIndex( ushort wBigIndexX, ushort wBigIndexY, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            // 如果不启用大格子功能 则底层小格子强行使用大格子
            if( !IsBigBlockModeValid() ) { return HasBlockRectIndex( wBigIndexX, wBigIndexY, poDynamicBlockInfo ); }

            // 检查索引
            if( wBigIndexX >= m_dwBigRectNumX || wBigIndexY >= m_dwBigRectNumY )
            {
                // Out-of-range big indices count as blocked, like small ones; with big mode off,
                // the indices were already passed unchanged to the small-cell test above.
                return true;
            }

            // 如果是0,0强行返回无阻挡 因为这是最外层大小格子
            if( wBigIndexX == 0 && wBigIndexY == 0 )
            {
                // Big cell (0,0) is free regardless of its bit, mirroring the small-cell rule.
                return false;
            }

            // 先检查静态阻挡
            // 块内存下标
            uint dwmoffset = ( uint )(m_dwBigRectNumX * wBigIndexY + wBigIndexX);
            uint dwByte = dwmoffset / 8;
            uint dwBit = dwmoffset % 8;
            // Bits are read least significant first, matching _InitBigRectData; this needs the
            // m_pBigData that Init builds.
            if( ( m_pBigData[ dwByte ] & ( 1 << ( int )dwBit ) ) != 0 ) return true;

            // 检查动态阻挡
            if( poDynamicBlockInfo == null ) return false;
            // Only a clear static bit reaches the proxy's own big-cell test.
            return poDynamicBlockInfo.HasBigBlockRectIndex( wBigIndexX, wBigIndexY );
        }
        /// <summary>
        /// 离散化判断直线移动
        /// </summary>
        /// <param name="fPosXFrom"></param> 起点位置
        /// <param name="fPosYFrom"></param> 
        /// <param name="fDiscreteSegmentDeltaX"></param> 每小段X的增量
        /// <param name="fDiscreteSegmentDeltaY"></param> 每小段Y的增量
        /// <param name="nFromIndex"></param> 检查起始段索引
        /// <param name="nToIndex"></param> 检查终止段索引
        /// <param name="poDynamicBlockInfo"></param> 动态阻挡信息
        /// <returns></returns>
        public int CheckDiscreteLineMove(
            float fPosXFrom,
            float fPosYFrom,
            float fAirHeight,
            double fDiscreteSegmentDeltaX,
            double fDiscreteSegmentDeltaY,
            int nFromIndex,
            int nToIndex,
            CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            // Holds the last sample index that passed, or -1 when none did, including when
            // nFromIndex > nToIndex or the first checked sample fails; with nFromIndex 1, a
            // failure at sample 1 also yields -1, not 0.
            int nLastMove = -1;
            for( int nIndex = nFromIndex; nIndex <= nToIndex; ++nIndex )
            {
                // Samples are measured from the start, not from the previous sample, so rounding
                // does not build up: sample 3 with step (100, 0) from (10, 20) is (310, 20).
                float fPosX = ( float )(fPosXFrom + fDiscreteSegmentDeltaX * nIndex);
                float fPosY = ( float )(fPosYFrom + fDiscreteSegmentDeltaY * nIndex);

                // 检查阻挡
                if( HasBlock( fPosX, fPosY, poDynamicBlockInfo ) && IsUnderGrounded( fPosX, fPosY, fAirHeight, poDynamicBlockInfo ) )
                {
                    // A sample stops the walk only when it is blocked and IsUnderGrounded also
                    // holds, which for a blocked point is true at any finite air height below
                    // float.MaxValue.
                    return nLastMove;
                }

                // 没有
                nLastMove = nIndex;
            }

            return nLastMove;
        }
        /// <summary>
        /// 从一点到一点，取最大可移动距离
        /// 不一定能达到最大距离，要再调用HasBlock
        /// 一定会返回true
        /// </summary>
        /// <param name="roPosFrom"></param>
        /// <param name="fDirection"></param>
        /// <param name="fDistance"></param>
        /// <param name="roPosTo"></param>
        /// <returns></returns>
        public bool GetMaxLineMove(
            CFloatVector2 roPosFrom,
            float fAirHeight,
            float fDirection,
            float fDistance,
            out CFloatVector2 roPosTo,
            float fMinCheckDistance,
            CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            // 这几个判断是冗余的
            roPosTo.m_fX = ( float )(roPosFrom.m_fX + fDistance * BlockDefine.Cos( fDirection ));
            // The full target is written before the step check, so a non-positive
            // fMinCheckDistance returns false with roPosTo at the unchecked target.
            roPosTo.m_fY = ( float )(roPosFrom.m_fY + fDistance * BlockDefine.Sin( fDirection ));

            // 如果检查距离太小
            if( fMinCheckDistance <= 0 )
            {
                return false;
            }

            // 每小段移动距离
            double fDirX = fMinCheckDistance * BlockDefine.Cos( fDirection );
            // Step vector of length fMinCheckDistance; sample n lies n steps from roPosFrom along
            // the same ray.
            double fDirY = fMinCheckDistance * BlockDefine.Sin( fDirection );

            // 每条线段数量
            int nSegment = ( int )(fDistance / fMinCheckDistance);

            // 检查
            int nLastMove = CheckDiscreteLineMove( roPosFrom.m_fX, roPosFrom.m_fY, fAirHeight, fDirX, fDirY, 0, nSegment, poDynamicBlockInfo );
            // The sample count is truncated: distance 250 with step 100 gives nSegment 2, so
            // samples at 0, 100 and 200 are checked, and the exact target at 250 is tested
            // separately here.
            if( nLastMove == nSegment )
            {
                // 终点判断
                if( !HasBlock( roPosTo.m_fX, roPosTo.m_fY, poDynamicBlockInfo ) || !IsUnderGrounded( roPosTo.m_fX, roPosTo.m_fY, fAirHeight, poDynamicBlockInfo ) )
                {
                    // Every sample and the target passed, so roPosTo keeps the full target.
                    return true;
                }
            }

            // 复位
            if( nLastMove <= 0 )
            {
                // Covers -1 (the start itself failed) and 0 (only the start passed): in both cases
                // the result stays at roPosFrom.
                roPosTo = roPosFrom;
            }
            else {
                // Otherwise stop at the last passing sample; in the 250/100 example, a blocked
                // target with all samples clear leaves roPosTo at distance 200.
                roPosTo.m_fX = ( float )(roPosFrom.m_fX + fDirX * nLastMove);
                roPosTo.m_fY = ( float )(roPosFrom.m_fY + fDirY * nLastMove);
            }

            // Every path after the step check returns true, so callers learn how far they got only
            // from roPosTo.
            return true;
        }

        /// <summary>
        /// 踩踏线段检测
        /// </summary>
        /// <param name="roPosFrom"></param>
        /// <param name="fAirHeight"></param>
        /// <param name="roPosTo"></param>
        /// <param name="fMinCheckDistance"></param>
        /// <param name="poDynamicBlockInfo"></param>
        /// <returns></returns>
        public bool GetCanStandPoint(
            ref CFloatVector2 roPosFrom,
            float fAirHeight,
            out CFloatVector2 roPosTo,
            float fAngle,
            double dDistance,
            float fMinCheckDistance,
            CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            // roPosTo starts at the origin, so the false return for a non-positive step leaves it
            // there.
            roPosTo = roPosFrom;

            // 如果检查距离太小
            if( fMinCheckDistance <= 0 )
            {
                return false;
            }

            // 每小段移动距离
            double fDirX = BlockDefine.Cos( fAngle );
            // Unlike the line methods, this uses a unit direction scaled by the distance being
            // tried, searching back from the far end.
            double fDirY = BlockDefine.Sin( fAngle );
            // Tried distances run dDistance, dDistance - step and so on while above 0.01: 250 with
            // step 100 tries 250, 150 and 50, never the start itself.
            for( double dCheckDistance = dDistance; dCheckDistance > 0.01; dCheckDistance -= fMinCheckDistance )
            {
                roPosTo.m_fX = ( float )(roPosFrom.m_fX + dCheckDistance * fDirX);
                roPosTo.m_fY = ( float )(roPosFrom.m_fY + dCheckDistance * fDirY);

                // 检查
                if( !HasBlock( ref roPosTo, poDynamicBlockInfo ) || !IsUnderGrounded( roPosTo.m_fX, roPosTo.m_fY, fAirHeight, poDynamicBlockInfo ) )
                {
                    // The first point, counted from the far end, that is free or not under ground
                    // is kept.
                    return true;
                }
            }

            // No candidate qualified, so the origin is returned; the result is still true, so
            // callers compare roPosTo with roPosFrom to detect this.
            roPosTo = roPosFrom;	// 失败 复位

            return true;
        }

        /// <summary>
        /// 从一点到一点移动，取最大可移动距离
        /// 不一定能达到最大距离，要再调用HasBlock
        /// 一定会返回true
        /// </summary>
        /// <param name="roPosFrom"></param>
        /// <param name="roPosTo"></param>
        /// <returns></returns>
        public bool GetMaxLineMove( ref CFloatVector2 roPosFrom, float fAirHeight, ref CFloatVector2 roPosTo, float fMinCheckDistance, CTileBaseDynamicBlockProxy poDynamicBlockInfo )
        {
            // 如果检查距离太小
            if( fMinCheckDistance <= 0 )
            {
                // Returns false before touching roPosTo, which then keeps the caller's target.
                return false;
            }

            // 原有检查
            float fAngle = BlockDefine.GetAngle( ref roPosFrom, ref roPosTo );

            // 每小段移动距离
            double fDirX = fMinCheckDistance * BlockDefine.Cos( fAngle );
            // Angle and distance come from the two points through BlockDefine; otherwise the walk
            // matches the direction-based overload.
            double fDirY = fMinCheckDistance * BlockDefine.Sin( fAngle );

            // 每条线段数量
            int nSegment = ( int )(BlockDefine.Distance( ref roPosFrom, ref roPosTo ) / fMinCheckDistance);

            // 检查
            int nLastMove = CheckDiscreteLineMove( roPosFrom.m_fX, roPosFrom.m_fY, fAirHeight, fDirX, fDirY, 0, nSegment, poDynamicBlockInfo );
            // When the distance is under one step, nSegment is 0, so only the start is sampled
            // before the exact target test.
            if( nLastMove == nSegment )
            {
                // 终点判断
                if( !HasBlock( roPosTo.m_fX, roPosTo.m_fY, poDynamicBlockInfo ) || !IsUnderGrounded( roPosTo.m_fX, roPosTo.m_fY, fAirHeight, poDynamicBlockInfo ) )
                {
                    // A clear path leaves roPosTo as the caller's original target.
                    return true;
                }
            }

            // 复位
            if( nLastMove <= 0 )
            {
                // The start failed or only the start passed, so there is no movement.
                roPosTo = roPosFrom;
            }
            else {
                // Clamp to the last passing sample on the segment.
                roPosTo.m_fX = ( float )(roPosFrom.m_fX + fDirX * nLastMove);
                roPosTo.m_fY = ( float )(roPosFrom.m_fY + fDirY * nLastMove);
            }

            return true;
        }
        /// <summary>
        /// 检查线段是否有阻挡
        /// 一定会返回true！
        /// </summary>
        /// <param name="roPosFrom"></param>
        /// <param name="roPosTo"></param>
        /// <param name="bNotCheckFrom"></param> 不检测起点
        /// <returns></returns>
        public bool CheckLineMove( CFloatVector2 roPosFrom, float fAirHeight, CFloatVector2 roPosTo, float fMinCheckDistance, CTileBaseDynamicBlockProxy poDynamicBlockInfo, bool bNotCheckFrom )
        {
            // 如果检查距离太小
            if( fMinCheckDistance <= 0 )
            {
                // A non-positive step returns false, the same value as a blocked line.
                return false;
            }

            // 先判断终点
            if( HasBlock( ref roPosTo, poDynamicBlockInfo ) && IsUnderGrounded( roPosTo.m_fX, roPosTo.m_fY, fAirHeight, poDynamicBlockInfo ) )
            {
                // Testing the target first rejects a blocked end without sampling the segment.
                return false;
            }

            // 原有检查
            float fAngle = BlockDefine.GetAngle( ref roPosFrom, ref roPosTo );

            // 每小段移动距离
            double fDirX = fMinCheckDistance * BlockDefine.Cos( fAngle );
            double fDirY = fMinCheckDistance * BlockDefine.Sin( fAngle );

            // 每条线段数量
            int nSegment = ( int )(BlockDefine.Distance( ref roPosFrom, ref roPosTo ) / fMinCheckDistance);
            // A segment shorter than one step is accepted on the target test alone, without
            // sampling the start.
            if( nSegment <= 0 ) return true;

            // With bNotCheckFrom the walk begins at sample 1; a failure there yields -1, which
            // also fails the nSegment comparison below.
            int nBegin = 0;
            if( bNotCheckFrom )
            {
                nBegin = 1;		// 是否再检测起始点 一般起始点在控制提交前已经检测过
            }

            // 检查
            int nLastMove = CheckDiscreteLineMove( roPosFrom.m_fX, roPosFrom.m_fY, fAirHeight, fDirX, fDirY, nBegin, nSegment, poDynamicBlockInfo );
            // The line passes only if every sample through nSegment passed and the target passes
            // its test; any earlier stop returns false.
            if( nLastMove == nSegment )
            {
                // 终点再判断一次
                if( !HasBlock( roPosTo.m_fX, roPosTo.m_fY, poDynamicBlockInfo ) || !IsUnderGrounded( roPosTo.m_fX, roPosTo.m_fY, fAirHeight, poDynamicBlockInfo ) ) return true;
            }

            return false;
        }


        /// <summary>
        /// 取得实际偏移位置
        /// </summary>
        /// <returns></returns>
        public float GetOffsetX() { return m_fOffsetX; }
        public float GetOffsetY() { return m_fOffsetY; }
        public ushort GetWidth() { return m_wRectWidth; }

        /// <summary>
        /// 取得格子数量
        /// </summary>
        /// <returns></returns>
        public uint GetRectNumX() { return m_dwRectNumX; }
        public uint GetRectNumY() { return m_dwRectNumY; }

        /// <summary>
        /// 取得大格子数量
        /// </summary>
        /// <returns></returns>
        public uint GetBigRectNumX() { return m_dwBigRectNumX; }
        /// <summary>
        /// Big counts are 0 until _InitBigRectData runs.
        /// </summary>
        public uint GetBigRectNumY() { return m_dwBigRectNumY; }

        /// <summary>
        /// 格子索引是否合法
        /// </summary>
        /// <param name="uRectIndex"></param>
        /// <returns></returns>
        public bool IsLegealBigRectIndex( URectIndex uBigRectIndex )
        {
            // Checks against the big counts, so every index fails before big data is computed.
            return IsBigLegealX( uBigRectIndex.m_dwX ) && IsBigLegealY( uBigRectIndex.m_dwY );
        }
        /// <summary>
        /// 格子索引是否合法
        /// </summary>
        /// <param name="uRectIndex"></param>
        /// <returns></returns>
        public bool IsLegealRectIndex( URectIndex uRectIndex )
        {
            return IsLegealX( uRectIndex.m_dwX ) && IsLegealY( uRectIndex.m_dwY );
        }
        /// <summary>
        /// 格子索引是否在边界内
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public bool IsLegealX( int x )
        {
            // With an empty grid, count minus one wraps to uint.MaxValue, which casts to -1, so
            // every index is rejected.
            return 0 <= x && x <= ( int )(GetRectNumX() - 1);
        }
        public bool IsLegealY( int y )
        {
            return 0 <= y && y <= ( int )(GetRectNumY() - 1);
        }
        /// <summary>
        /// 大格子索引是否合法
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public bool IsBigLegealX( int x )
        {
            return 0 <= x && x <= ( int )(GetBigRectNumX() - 1);
        }
        public bool IsBigLegealY( int y )
        {
            return 0 <= y && y <= ( int )(GetBigRectNumY() - 1);
        }

        /// <summary>
        /// 取得OurData Center
        /// 如果在BlockInfo中，该值为格子中心位置
        /// 如果在BigBlockInfo中，该值为大格子中心位置
        /// </summary>
        /// <returns></returns>
        public bool GetCenterPoint( URectIndex rstBlock, out CFloatVector2 roCenter )
        {
            // Zeroed first, so an invalid index returns false with (0,0).
            roCenter.m_fX = 0;
            roCenter.m_fY = 0;

            if( !IsLegealRectIndex( rstBlock ) )
            {
                return false;
            }

            // 取格子位置
            SRectangle rstRectRegion = GetRectangleByIdx( rstBlock.m_dwX, rstBlock.m_dwY );
            // Averages the opposite edges of the rectangle from GetRectangleByIdx.
            roCenter.m_fX = ( rstRectRegion.m_fLeft + rstRectRegion.m_fRight ) / 2;
            roCenter.m_fY = ( rstRectRegion.m_fTop + rstRectRegion.m_fBottom ) / 2;

            // 返回正确
            return true;
        }

        /// <summary>
        /// 获取格子中心点
        /// </summary>
        public bool GetBigCenterPoint( URectIndex rstBigRectIndex, out CFloatVector2 roCenter )
        {
            roCenter.m_fX = 0;
            roCenter.m_fY = 0;

            // Checks only the big counts, so this fails for every index when no big data was
            // computed.
            if( !IsLegealBigRectIndex( rstBigRectIndex ) )
            {
                return false;
            }

            // 取格子位置
            SRectangle rstRectRegion = GetBigRectangleByIdx( rstBigRectIndex.m_dwX, rstBigRectIndex.m_dwY );
            roCenter.m_fX = ( rstRectRegion.m_fLeft + rstRectRegion.m_fRight ) / 2;
            roCenter.m_fY = ( rstRectRegion.m_fTop + rstRectRegion.m_fBottom ) / 2;

            // 返回正确
            return true;
        }

        /// <summary>
        /// 取得格子下标
        /// </summary>
        /// <param name="roPos"></param>
        /// <param name="rstRectIndex"></param>
        /// <returns></returns>
        public bool GetRectIndex( CFloatVector2 roPos, out URectIndex rstRectIndex )
        {
            return GetRectIndex( roPos.m_fX, roPos.m_fY, out rstRectIndex );
        }
        /// <summary>
        /// 取得格子对应的大格子数据
        /// </summary>
        /// <param name="rstRectIndex"></param>
        /// <returns></returns>
        public static URectIndex ToBigRectIndex( URectIndex uRectIndex )
        {
            URectIndex uBigRectIndex;

            // Integer division maps small cells to big ones: with a factor of 4, small cell (9, 3)
            // falls in big cell (2, 0); height and ground type carry over unchanged.
            uBigRectIndex.m_dwX = ( ushort )(uRectIndex.m_dwX / BlockDefine.sm_dwBigRectCount);
            uBigRectIndex.m_dwY = ( ushort )(uRectIndex.m_dwY / BlockDefine.sm_dwBigRectCount);
            uBigRectIndex.m_fHeight = uRectIndex.m_fHeight;
            uBigRectIndex.m_eGroundType = uRectIndex.m_eGroundType;

            return uBigRectIndex;
        }
        /// <summary>
        /// 取得格子对应的大格子数据
        /// </summary>
        /// <param name="rstRectIndex"></param>
        /// <returns></returns>
        public bool GetBigRectIndex( double fPosX, double fPosY, out URectIndex rstBigRectIndex )
        {
            // Reset first, so a position off the grid returns false with a zeroed index.
            rstBigRectIndex = new URectIndex();
            URectIndex rstRectIndex;
            if( !GetRectIndex( fPosX, fPosY, out rstRectIndex ) )
            {
                return false;
            }
            rstBigRectIndex = ToBigRectIndex( rstRectIndex );

            return true;
        }

        /// <summary>
        /// 取得格子下标
        /// </summary>
        public bool GetRectIndex( double fPosX, double fPosY, out URectIndex rstRectIndex )
        {
            // Defaults are written before any test, so a false result still leaves index (0,0)
            // with Normal ground and height 0.
            rstRectIndex.m_fHeight = 0;
            rstRectIndex.m_eGroundType = LevelEditorBlock.GroundType.Normal;

            rstRectIndex.m_dwX = 0;
            rstRectIndex.m_dwY = 0;

            // 检查范围
            if( fPosX < m_fOffsetX - 0.01 || fPosY < m_fOffsetY - 0.01 ||
                 fPosX > m_fMaxX + 0.01 || fPosY > m_fMaxY + 0.01 )
            {
                // Positions more than 0.01 outside the bounds on any side are rejected here.
                return false;
            }
            // Indices come from positions relative to the grid corner; a position just below the
            // corner, such as -0.005, truncates toward zero and lands in cell 0.
            rstRectIndex.m_dwX = ( ushort )( _GetIndexX( fPosX - m_fOffsetX ) ); ;
            rstRectIndex.m_dwY = ( ushort )( _GetIndexY( fPosY - m_fOffsetY ) ); ;

            // 如果范围非法
            if( rstRectIndex.m_dwX < 0 || fPosX >= m_fOffsetX + m_fSizeX ||
                 rstRectIndex.m_dwY < 0 || fPosY >= m_fOffsetY + m_fSizeY )
            {
                // The upper edge is exclusive: a position at or past offset + m_fSizeX (or
                // m_fSizeY) is rejected even within the 0.01 tolerance, so with the extent from
                // Init the last valid x lies just below m_fMaxX.
                return false;
            }

            return true;
        }
        /// <summary>
        /// 取格子范围
        /// </summary>
        /// <param name="dwIdxX"></param>
        /// <param name="dwIdxY"></param>
        /// <returns></returns>
        public SRectangle GetRectangleByIdx( uint dwIdxX, uint dwIdxY )
        {
            // Out-of-range indices give an all-zero rectangle, with no failure flag.
            if( dwIdxX >= m_dwRectNumX || dwIdxY >= m_dwRectNumY )
            {
                return new SRectangle( 0, 0, 0, 0 );
            }

            // Each axis spans offset + index × width to offset + (index + 1) × width: cell (2, 3)
            // with width 50 and offset (10, 0) spans x 110 to 160 and y 150 to 200.
            return new SRectangle( dwIdxX * m_wRectWidth + m_fOffsetX,
                                    dwIdxY * m_wRectWidth + m_fOffsetY,
                                    ( dwIdxX + 1 ) * m_wRectWidth + m_fOffsetX,
                                    ( dwIdxY + 1 ) * m_wRectWidth + m_fOffsetY );
        }

        /// <summary>
        /// 取大格子范围
        /// </summary>
        /// <param name="dwIdxX"></param>
        /// <param name="dwIdxY"></param>
        /// <returns></returns>
        public SRectangle GetBigRectangleByIdx( uint dwBigIdxX, uint dwBigIdxY )
        {
            if( dwBigIdxX >= m_dwBigRectNumX || dwBigIdxY >= m_dwBigRectNumY )
            {
                return new SRectangle( 0, 0, 0, 0 );
            }

            // Same layout with the big width, so a partial big cell at the far edge extends past
            // m_fMaxX or m_fMaxY.
            return new SRectangle( dwBigIdxX * m_wBigRectWidth + m_fOffsetX,
                                    dwBigIdxY * m_wBigRectWidth + m_fOffsetY,
                                    ( dwBigIdxX + 1 ) * m_wBigRectWidth + m_fOffsetX,
                                    ( dwBigIdxY + 1 ) * m_wBigRectWidth + m_fOffsetY );
        }

        public float GetMinX()
        {
            return m_fMinX;
        }
        public float GetMinY()
        {
            return m_fMinY;
        }
        public float GetMaxX()
        {
            return m_fMaxX;
        }
        public float GetMaxY()
        {
            return m_fMaxY;
        }
        public String GetName()
        {
            return m_strName;
        }


        private void _SetOffset( float fOffsetX, float fOffsetY )
        {
            m_fOffsetX = fOffsetX;
            m_fOffsetY = fOffsetY;
        }

        /// <summary>
        /// Takes a position already relative to the offset: -1 below the 0.01 tolerance,
        /// m_dwRectNumX beyond it, the last column from the far edge through the tolerance, and
        /// otherwise position / width truncated (149.9 with width 50 gives 2).
        /// </summary>
        private int _GetIndexX( double fPosX )
        {
            if( fPosX + 0.01 < 0 ) return -1;

            if( fPosX > m_fMaxX - m_fOffsetX + 0.01 ) return ( int )m_dwRectNumX;

            if( fPosX >= m_fMaxX - m_fOffsetX && fPosX <= m_fMaxX - m_fOffsetX + 0.01 ) return ( int )(m_dwRectNumX - 1);

            return ( int )(fPosX / m_wRectWidth);
        }
        /// <summary>
        /// Same rules on the Y axis, using m_dwRectNumY and m_fMaxY.
        /// </summary>
        private int _GetIndexY( double fPosY )
        {
            if( fPosY + 0.01 < 0 ) return -1;

            if( fPosY > m_fMaxY - m_fOffsetY + 0.01 ) return ( int )m_dwRectNumY;

            if( fPosY >= m_fMaxY - m_fOffsetY && fPosY <= m_fMaxY - m_fOffsetY + 0.01 ) return ( int )(m_dwRectNumY - 1);

            return ( int )(fPosY / m_wRectWidth);
        }

        private bool _LoadBMP( string pszBmpFileName, IFileReader pFileReader, out byte[] pBitMapData, out uint dwRectNumX, out uint dwRectNumY )
        {
            // Outputs start as an empty array and zero counts, which is what callers get on most
            // failures; a short read of the pixel data returns false with the partly filled array
            // but still zero counts.
            pBitMapData = new byte[0];
            dwRectNumX = 0;
            dwRectNumY = 0;

            if( pszBmpFileName == null )
            {
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, null == pszBmpFileName" );
                return false;
            }

            // BMP文件名
            string strFilePath = pszBmpFileName;

            // 数据为空 直接返回
            if( strFilePath == "" )
            {
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, \"\" == strFilePath" );
                return false;
            }

            // 加载文件
            FileStream pFileStream = pFileReader.OpenFile( strFilePath );
            if( pFileStream == null )
            {
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, Open File {0} Fail!", strFilePath );
                return false;
            }

            // 取名字
            m_strName = strFilePath;

            // 取得文件大小
            uint dwFileSize = ( uint )pFileStream.Length;
            // 54 bytes cover the 14-byte file header and the 40-byte info header read below;
            // m_strName has already been set even though this or a later check may still fail.
            if( dwFileSize < 54 )
            {
                // Every return after OpenFile closes the stream through pFileReader.
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Format Error! FileSize < 54", strFilePath );
                return false;
            }

            // 取文件头
            byte[] aFileHeader = new byte[ 54 ];
            if( pFileStream.Read( aFileHeader, 0, 54 ) != 54 )
            {
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Read Error!", strFilePath );
                return false;
            }

            // 取得数据对应的文件位置
            uint dwDataOffset = System.BitConverter.ToUInt32( aFileHeader, 10 );
            // In the BMP header, byte 10 holds the pixel data offset, byte 18 the width and byte
            // 22 the height; here dwRow holds the width and becomes the column count, and dwWidth
            // holds the height and becomes the row count.
            uint dwRow = System.BitConverter.ToUInt32( aFileHeader, 18 );		// 取行数
            int dwWidth = System.BitConverter.ToInt32( aFileHeader, 22 );		// 取列数

            // 非0外返回
            if( dwWidth < 0 )
            {
                // A negative height is rejected without a log entry.
                pFileReader.CloseFile( pFileStream );
                return false;
            }

            // 判断单色位图
            ushort wBitCountPerPix = System.BitConverter.ToUInt16( aFileHeader, 28 );
            // Only 1 bit per pixel is accepted, so each cell maps to exactly one bit.
            if( wBitCountPerPix != 1 )
            {
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Format Error! BitCountPerPix != 1", strFilePath );
                return false;
            }

            // 判断颜色没有压缩
            uint dwBiCompression = System.BitConverter.ToUInt32( aFileHeader, 30 );
            if( dwBiCompression != 0 )
            {
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Format Error! 0 != dwBiCompression", strFilePath );
                return false;
            }

            // 取得使用色 应为处理颜色和没有处理颜色
            uint dwBiClrUsed = System.BitConverter.ToUInt32( aFileHeader, 46 );
            uint dwBiClrImportant = System.BitConverter.ToUInt32( aFileHeader, 50 );
            // A used-colour count of 0 is accepted as is; any other count needs exactly 2 used and
            // 2 important colours.
            if( dwBiClrUsed != 0 )
            {
                if( dwBiClrUsed != 2 || dwBiClrImportant != 2 )
                {
                    pFileReader.CloseFile( pFileStream );
                    CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Format Error! 0 != dwBiClrUsed", strFilePath );
                    return false;
                }
            }

            // 位图数据的大小是4的倍数
            if( dwRow % 32 != 0 )
            {
                // BMP rows are padded to 4-byte multiples, i.e. 32 pixels at 1 bit each, so
                // rounding the width up gives the stored row length and makes the column count
                // include the padding: 100 becomes 128, or 16 bytes per row.
                dwRow += 32 - (dwRow % 32);
            }
            uint dwSize = ( uint )(dwRow >> 3) * ( uint )dwWidth;
            // The whole pixel block must fit in the file: with 16 bytes per row and 64 rows, data
            // offset + 1024 must not exceed the file size.
            if( dwDataOffset + dwSize > dwFileSize )
            {
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Format Error! Bit Map Data Error", strFilePath );
                return false;
            }

            // 直接定位到位图数据
            if( dwDataOffset != pFileStream.Seek( dwDataOffset, SeekOrigin.Begin ) )
            {
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Seek Bit Map Error!", strFilePath );
                return false;
            }

            // 读取位图数据
            pBitMapData = new byte[ dwSize ];
            // Only the bytes the rows need are read; any data after them is ignored.
            if( pFileStream.Read( pBitMapData, 0, ( int )dwSize ) != dwSize )
            {
                pFileReader.CloseFile( pFileStream );
                CLogProcessor.Instance().LOG_CRI( "_LoadBMP Fail, File {0} Read Bit Map Error!", strFilePath );
                return false;
            }

            // 关闭文件
            pFileReader.CloseFile( pFileStream );

            // 设置格子数量
            dwRectNumX = ( uint )dwRow;
            // Counts are set only here, so any failed load leaves them at 0.
            dwRectNumY = ( uint )dwWidth;

            return true;
        }

        /// <summary>
        /// Swaps the current image's blocking for strNewImage's in place: both files are loaded
        /// again, and each cell bit is XORed with the old image's bit and then with the new one's,
        /// giving current XOR old XOR new.
        /// </summary>
        public void ChangeBWImage( IFileReader pFileReader, string strNewImage, float offsetX, float offsetY )
        {
            byte[] aOldData; uint dwOldX, dwOldY;
            // Load results are not checked: if both loads fail, both sizes are 0, the size test
            // passes, no bit changes, and the image name is still replaced.
            _LoadBMP( m_strImage, pFileReader, out aOldData, out dwOldX, out dwOldY );

            byte[] aNewData; uint dwNewX, dwNewY;
            _LoadBMP( strNewImage, pFileReader, out aNewData, out dwNewX, out dwNewY );

            // Only the two files' sizes are compared; the loop uses the current m_dwRectNumX as
            // its row stride, so both images are expected to match the grid from Init.
            if( dwOldX != dwNewX || dwOldY != dwNewY )
            {
                CLogProcessor.Instance().LOG_CRI( "BWImage size error!!!!" );
                return;
            }

            for( ushort x = 0; x < dwOldX; ++x )
            {
                for( ushort y = 0; y < dwOldY; ++y )
                {
                    uint dwBitOffset = m_dwRectNumX * y + x;
                    uint dwByte = dwBitOffset >> 3;
                    uint dwBit = ( dwBitOffset & 0x7 );

                    byte oldBlock = m_pData[ dwByte ];
                    uint dwMark = ( uint )(1 << ( 7 - ( int )dwBit ));

                    // 去掉老信息
                    if( (aOldData[ dwByte ] & dwMark) > 0 )
                    {
                        // Where m_pData still equals the old image's bit, the result equals the
                        // new image's bit: old 1 and new 0 clears it, old 0 and new 1 sets it, and
                        // 1 and 1 toggles twice and stays set.
                        m_pData[ dwByte ] = ( byte )(m_pData[ dwByte ] ^ dwMark);
                    }

                    // 添加新信息
                    if( (aNewData[ dwByte ] & dwMark) > 0 )
                    {
                        m_pData[ dwByte ] = ( byte )(m_pData[ dwByte ] ^ dwMark);
                    }
                }
            }

            // Recorded so that the next call removes this image's bits.
            m_strImage = strNewImage;

            // 重建大格子数据
            if( m_pBigData != null )
            {
                // Rebuilt only if big data existed; region numbers are computed only in Init and
                // are left as they were.
                _InitBigRectData();
            }
        }

        private uint _GetArrayOffset( URectIndex uRectIndex )
        {
            // Row-major index shared by m_pBlockNumberInfo and the bit offset into m_pData; (44,
            // 2) with 128 columns is 300.
            return GetRectNumX() * uRectIndex.m_dwY + uRectIndex.m_dwX;
        }
        /// <summary>
        /// 取得格子序号
        /// </summary>
        /// <param name="uRectIndex"></param>
        /// <returns></returns>
        public ushort GetBlockNumber( URectIndex uRectIndex )
        {
            // Invalid indices, blocked cells and free cells past the 65535-region cap all give 0;
            // two cells with the same nonzero number were connected when Init ran.
            if( !IsLegealRectIndex( uRectIndex ) )
            {
                return 0;
            }

            uint dwArrayOffset = _GetArrayOffset( uRectIndex );
            return m_pBlockNumberInfo[ dwArrayOffset ];
        }

        public bool ShowBlock( CFloatVector2 oCenterPoint, float fRange, int nColor, bool bVisualHasBlock, CTileBaseDynamicBlockProxy pDynamicBlockProxy, double height )
        {
            URectIndex centerIndex;
            // A center off the grid draws nothing and returns false.
            if( !GetRectIndex( oCenterPoint, out centerIndex ) ) return false;

            // Half-width of the square in cells, truncated: range 175 with width 50 gives 3, so a
            // 7 × 7 block of cells is examined; a range under one cell returns false.
            int nLen = ( int )(fRange / m_wRectWidth);
            if( nLen <= 0 ) return false;

            List<line> vecLines = new List<line>();
            for( int x = -nLen; x <= nLen; ++x )
            {
                URectIndex checkIndex = new URectIndex();
                checkIndex.m_fHeight = centerIndex.m_fHeight;
                checkIndex.m_eGroundType = centerIndex.m_eGroundType;
                // Indices below 0 wrap in the ushort cast to large values that IsLegealX rejects,
                // so they are skipped.
                checkIndex.m_dwX = ( ushort )(centerIndex.m_dwX + x);
                // x合法
                if( IsLegealX( checkIndex.m_dwX ) )
                {
                    for( int y = -nLen; y <= nLen; ++y )
                    {
                        checkIndex.m_dwY = ( ushort )(centerIndex.m_dwY + y);
                        // y合法 && 合法格子
                        if( IsLegealY( checkIndex.m_dwY ) && IsLegealRectIndex( checkIndex ) )
                        {
                            // Blocked cells are selected when bVisualHasBlock is true and free
                            // cells when it is false, with the dynamic proxy included in the test.
                            bool bHasBlock = HasBlockRectIndex( checkIndex, pDynamicBlockProxy );
                            // 想显示阻挡 有阻挡 或 不想显示阻挡 没阻挡
                            if( (bHasBlock && bVisualHasBlock) || (!bHasBlock && !bVisualHasBlock) )
                            {
                                SRectangle rstRect = GetRectangleByIdx( checkIndex.m_dwX, checkIndex.m_dwY );
                                // Drawn coordinates are world coordinates divided by 100.
                                const float rate = 100f;

                                // Each selected cell adds its four edges, so edges shared by
                                // neighbouring selected cells are added twice.
                                line l = new line();
                                l.a.x = rstRect.m_fLeft / rate;
                                l.a.y = rstRect.m_fBottom / rate;
                                l.b.x = rstRect.m_fLeft / rate;
                                l.b.y = rstRect.m_fTop / rate;
                                vecLines.Add( l );

                                l.a.x = rstRect.m_fLeft / rate;
                                l.a.y = rstRect.m_fBottom / rate;
                                l.b.x = rstRect.m_fRight / rate;
                                l.b.y = rstRect.m_fBottom / rate;
                                vecLines.Add( l );

                                l.a.x = rstRect.m_fRight / rate;
                                l.a.y = rstRect.m_fBottom / rate;
                                l.b.x = rstRect.m_fRight / rate;
                                l.b.y = rstRect.m_fTop / rate;
                                vecLines.Add( l );

                                l.a.x = rstRect.m_fLeft / rate;
                                l.a.y = rstRect.m_fTop / rate;
                                l.b.x = rstRect.m_fRight / rate;
                                l.b.y = rstRect.m_fTop / rate;
                                vecLines.Add( l );
                            }
                        }
                    }
                }
            }

            // Lines go under the key that HideBlock removes.
            CDebugLineMgr.Instance().AddLine( "StaticBlockData", vecLines, nColor, height );

            return true;
        }
        public void HideBlock()
        {
            CDebugLineMgr.Instance().RemoveLine( "StaticBlockData" );
        }

        public bool ShowBigBlock( CFloatVector2 oCenterPoint, float fRange, int nColor, bool bVisualHasBlock, CTileBaseDynamicBlockProxy pDynamicBlockProxy, double height )
        {
            // With big mode off only the small-cell view is available.
            if( !IsBigBlockModeValid() ) return false;

            URectIndex centerIndex;
            if( !GetBigRectIndex( oCenterPoint, out centerIndex ) ) return false;

            // The half-width counts big cells: range 800 with big width 200 gives 4, a 9 × 9
            // square.
            int nLen = ( int )(fRange / m_wBigRectWidth);
            if( nLen <= 0 ) return false;

            List<line> vecLines = new List<line>();
            for( int x = -nLen; x <= nLen; ++x )
            {
                URectIndex checkIndex = new URectIndex();
                checkIndex.m_fHeight = centerIndex.m_fHeight;
                checkIndex.m_eGroundType = centerIndex.m_eGroundType;
                checkIndex.m_dwX = ( ushort )(centerIndex.m_dwX + x);
                // x合法
                if( IsBigLegealX( checkIndex.m_dwX ) )
                {
                    for( int y = -nLen; y <= nLen; ++y )
                    {
                        checkIndex.m_dwY = ( ushort )(centerIndex.m_dwY + y);
                        // y合法 && 合法格子
                        if( IsBigLegealY( checkIndex.m_dwY ) && IsLegealBigRectIndex( checkIndex ) )
                        {
                            // Reads the big bitmap and the proxy's big-cell test, so a big cell
                            // shows as blocked if any small cell inside it was statically blocked.
                            bool bHasBlock = HasBigBlockRectIndex( checkIndex, pDynamicBlockProxy );
                            // 想显示阻挡 有阻挡 或 不想显示阻挡 没阻挡
                            if( (bHasBlock && bVisualHasBlock) || (!bHasBlock && !bVisualHasBlock) )
                            {
                                SRectangle rstRect = GetBigRectangleByIdx( checkIndex.m_dwX, checkIndex.m_dwY );
                                const float rate = 100f;

                                line l = new line();
                                l.a.x = rstRect.m_fLeft / rate;
                                l.a.y = rstRect.m_fBottom / rate;
                                l.b.x = rstRect.m_fLeft / rate;
                                l.b.y = rstRect.m_fTop / rate;
                                vecLines.Add( l );

                                l.a.x = rstRect.m_fLeft / rate;
                                l.a.y = rstRect.m_fBottom / rate;
                                l.b.x = rstRect.m_fRight / rate;
                                l.b.y = rstRect.m_fBottom / rate;
                                vecLines.Add( l );

                                l.a.x = rstRect.m_fRight / rate;
                                l.a.y = rstRect.m_fBottom / rate;
                                l.b.x = rstRect.m_fRight / rate;
                                l.b.y = rstRect.m_fTop / rate;
                                vecLines.Add( l );

                                l.a.x = rstRect.m_fLeft / rate;
                                l.a.y = rstRect.m_fTop / rate;
                                l.b.x = rstRect.m_fRight / rate;
                                l.b.y = rstRect.m_fTop / rate;
                                vecLines.Add( l );
                            }
                        }
                    }
                }
            }

            // Lines go under the key that HideBigBlock removes.
            CDebugLineMgr.Instance().AddLine( "StaticBigBlockData", vecLines, nColor, height );

            return true;
        }
        public void HideBigBlock()
        {
            CDebugLineMgr.Instance().RemoveLine( "StaticBigBlockData" );
        }

        // 忽略度 如果有这么多静态格子阻挡任务 则按照被阻挡处理
        public static uint sm_dwIgnoreBlockCount = 20;
        /// <summary>
        /// 是否启用格子64(16)模式
        /// 不启用时大格子实际上使用小格子代替
        /// </summary>
        /// <returns></returns>
        public bool IsBigBlockModeValid() { return BlockDefine.sm_dwBigRectCount > 1; }

        /// <summary>
        /// 是否被动态阻挡
        /// </summary>
        /// <returns></returns>
        public bool IsUnderGrounded( float fX, float fY, float fAirHeight, CTileBaseDynamicBlockProxy pDynamicBlockProxy )
        {
            // For blocked points, and when no proxy is given, the limit is float.MaxValue, so the
            // result is true for any finite air height below it.
            const float rstRectIndexHeight = float.MaxValue;
            // Blocked points, static or dynamic, count as under ground at any ordinary height; an
            // air height of 1e6 still gives true.
            if( HasBlock( fX, fY, pDynamicBlockProxy ) ) return fAirHeight + 0.01 < rstRectIndexHeight;

            if( pDynamicBlockProxy != null )
            {
                // Free points with a proxy compare against the proxy's height there: air height 2
                // against height 5 gives 2.01 < 5, true, while 5 against 5 gives false.
                return fAirHeight + 0.01 < pDynamicBlockProxy.Get3DRectIndex( fX, fY ).Height;
            }
            else
            {
                return fAirHeight + 0.01 < rstRectIndexHeight;
            }
        }

        /// <summary>
        /// 设置阻挡区域大小
        /// </summary>
        public void SetSize( float fSizeX, float fSizeY ) { m_fSizeX = fSizeX; m_fSizeY = fSizeY; }
    }
}
