/*
 * Base of a scene's block proxies: the block grid (CTileBaseDynamicBlockProxy) and the nav-mesh
 * (CNavDynamicBlockProxy). Positions are world centimetres; the scene and the move controllers ask
 * it for blocks, heights, line moves, standing points and navigation without knowing which it is.
 */
using System.Collections.Generic;
using GroundType = LevelEditor.LevelEditorBlock.GroundType;

namespace OBBENOR
{
    public abstract class CDynamicBlockProxy
    {
        public abstract float Get3DRectHeight(int nSampleNpcType, float fX, float fY);

        public abstract bool IsUnderGrounded(int nSampleNpcType, float fX, float fY, float fAirHeight);

        public abstract GroundType GetGroundType(CUnitBase pUnit, float fX, float fY);

        public abstract bool GetMaxLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, float fDirection, float fDistance, out CFloatVector2 roPosTo, float fMinCheckDistance);

        public abstract bool GetMaxLineMove(int nSampleNpcType, ref CFloatVector2 roPosFrom, float fAirHeight, ref CFloatVector2 roPosTo, float fMinCheckDistance);

        public abstract bool HasBlock(int nSampleNpcType, ref CFloatVector2 roPos, float fHeight);

        public abstract bool HasBlock(int nSampleNpcType, float fX, float fY, float fHeight);

        public abstract int CheckDiscreteLineMove(int nSampleNpcType, float fPosXFrom, float fPosYFrom, float fAirHeight, double fDiscreteSegmentDeltaX, double fDiscreteSegmentDeltaY, int nFromIndex, int nToIndex);

        public abstract bool CheckLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, CFloatVector2 roPosTo, float fMinCheckDistance, bool bNotCheckFrom);

        public abstract bool GetCanStandPoint(CUnitBase pUnit, ref CFloatVector2 roPosFrom, float fAirHeight, out CFloatVector2 roPosTo, float fAngle, double dDistance, float fMinCheckDistance);

        public abstract bool AdientNavigate(CUnitBase pUnit, ref CFloatVector2 oSrcPos, ref CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMinMoveDistance, uint dwMaxMoveDistance, uint dwAdientDistance, bool bOptimizerPath);

        /// <summary>
        /// Only a grid has cells: a proxy without one finds no cell for any point.
        /// </summary>
        public virtual bool GetRectIndex(CFloatVector2 roPos, out URectIndex rstRectIndex)
        {
            rstRectIndex = new URectIndex();
            return false;
        }
    }
}
