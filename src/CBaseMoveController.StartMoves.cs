/*
 * Starts a unit's movement modes and converts local time spans into time scaled by time
 * dilatation. Most starters follow one pattern: cancel smoothing and any pending server stop, call
 * Update() to advance the current mode, return the previous mode's pooled data and take a fresh
 * object from the scene's cache manager, fill it, then record the mode, start server time, move
 * type, sub type and last update time before calling _PostStartMoveMessage. VertexMove and
 * AgentMove also drive a navigation agent through CNavDynamicBlockProxy. MultiTrack builds child
 * controllers that each run MoveByTrack. MoveByTrackState changes a running track move and reads
 * elapsed dilated time from GetRealPassTimeWithDilatation.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        /// <summary>
        /// Returns the length of [dwFromTime, dwToTime) after each overlapping dilatation interval
        /// in m_oVecTimeDilatation has scaled its part. It does this by placing a coefficient at
        /// each clipped interval start and its reciprocal at each clipped end, then walking those
        /// breakpoints.
        /// </summary>
        public uint GetRealPassTimeWithDilatation(uint dwFromTime, uint dwToTime)
        {
            // An empty or reversed span returns 0 before any subtraction, so the unsigned
            // differences below cannot wrap.
            if(dwFromTime >=  dwToTime)
            {
                return 0;
            }

            // Accumulates in float and is truncated to uint only at the end.
            float fPassTime = 0;
            
            // m_oTime2Dilatation is a member reused across calls, so it must be cleared here or
            // breakpoints from an earlier query would be counted again.
            m_oTime2Dilatation.Clear();

            // 获取从startTimeStamp到curTimeStamp期间，有哪些Dilatation
            foreach (STimeDilatationData stData in m_oVecTimeDilatation)
            {
                // Strict overlap test: an interval that only touches the span at one end adds
                // nothing.
                if (stData.m_dwStopTimeStamp > dwFromTime && stData.m_dwStartTimeStamp < dwToTime)
                {
                    // A coefficient that BlockDefine.zero reports as zero becomes exactly 0,
                    // meaning time stops. Its reciprocal uses -1 as a marker because 1/0 cannot be
                    // used.
                    float fTimeCoef = BlockDefine.zero(stData.m_fCoef) ? 0 : stData.m_fCoef;
                    float fTimeCoefRec = BlockDefine.zero(stData.m_fCoef) ? -1 : 1 / stData.m_fCoef;
                    // A zero coefficient should always come with the -1 marker. Any other pairing
                    // is logged as critical and processing goes on.
                    if(fTimeCoef == 0 && fTimeCoefRec != -1)
                    {
                        CLogProcessor.Instance().LOG_CRI("Wrong Dilatation! fTimeCoef = {0}, fTimeCoefRec = {1}", fTimeCoef, fTimeCoefRec);
                    }
                    //开始区间小，结束区间大   [a...b...c...d]
                    if (stData.m_dwStartTimeStamp <= dwFromTime && stData.m_dwStopTimeStamp <= dwToTime)
                    {
                        // Matched when the interval starts at or before the span and ends inside
                        // it. A stop equal to dwToTime also lands here, which gives the same
                        // breakpoints as the next branch would.
                        SetTime2Dilatation(ref m_oTime2Dilatation, dwFromTime, fTimeCoef);
                        SetTime2Dilatation(ref m_oTime2Dilatation, stData.m_dwStopTimeStamp, fTimeCoefRec);
                    }
                        //开始区间小，结束区间小   [a...b....c]...
                    else if (stData.m_dwStartTimeStamp <= dwFromTime && stData.m_dwStopTimeStamp >= dwToTime)
                    {
                        // The interval covers the whole span, so both breakpoints are the span's
                        // own ends.
                        SetTime2Dilatation(ref m_oTime2Dilatation, dwFromTime, fTimeCoef);
                        SetTime2Dilatation(ref m_oTime2Dilatation, dwToTime, fTimeCoefRec);
                    }
                        //开始区间大，结束区间小  ...[a...b...c]...
                    else if (stData.m_dwStartTimeStamp >= dwFromTime && stData.m_dwStopTimeStamp <= dwToTime)
                    {
                        // Fully inside the span, so the interval's own start and stop are used
                        // unchanged.
                        SetTime2Dilatation(ref m_oTime2Dilatation, stData.m_dwStartTimeStamp, fTimeCoef);
                        SetTime2Dilatation(ref m_oTime2Dilatation, stData.m_dwStopTimeStamp, fTimeCoefRec);
                    }
                        //开始区间大，结束区间大  ...[a...b...]...
                    else if (stData.m_dwStartTimeStamp >= dwFromTime && stData.m_dwStopTimeStamp >= dwToTime)
                    {
                        // Starts inside the span and runs past its end, so the closing breakpoint
                        // is clipped to dwToTime.
                        SetTime2Dilatation(ref m_oTime2Dilatation, stData.m_dwStartTimeStamp, fTimeCoef);
                        SetTime2Dilatation(ref m_oTime2Dilatation, dwToTime, fTimeCoefRec);
                    }
                }
            }

            //对每个区间计算真实时间
            uint dwBefore = dwFromTime;
            float fMultiTime = 1; // fMultiTime为fTimeCoef累乘的结果
            uint nCoefZeroNestTime = 0; // 如果nCoefZeroNestTime = 0, 表示没有0系数加时, 否则有0系数加时, 即处于时间停止状态
            foreach (var oKeyValuePair in m_oTime2Dilatation)
            {
                // Each segment adds its length times the product of coefficients in force. While
                // any zero-coefficient interval is open it adds nothing. This subtraction needs
                // keys visited in ascending order. Example: if the entries hold 0.5 at 100 and 2
                // at 200 and the query is 0 to 300, this adds 100×1 and then 100×0.5.
                fPassTime += (oKeyValuePair.Key - dwBefore) * (nCoefZeroNestTime > 0 ? 0 : fMultiTime);
                // The breakpoint is applied only after its preceding segment is counted, so a
                // coefficient affects only time after its key.
                dwBefore = oKeyValuePair.Key;
                if (oKeyValuePair.Value.m_nCoefZero > 0)
                {
                    // Counts nested zero-coefficient intervals so overlapping stops release time
                    // only after the last one ends.
                    nCoefZeroNestTime += (uint)oKeyValuePair.Value.m_nCoefZero;
                }
                else if (oKeyValuePair.Value.m_nCoefZero < 0)
                {
                    nCoefZeroNestTime -= (uint)(-oKeyValuePair.Value.m_nCoefZero);
                }
                // An end reciprocal cancels its start coefficient. In the example, 0.5 then 2
                // returns the product to 1, and the tail from 200 to 300 adds 100, for 250 in
                // total.
                fMultiTime *= oKeyValuePair.Value.m_fCoef;
            }
            if(dwToTime > dwBefore) // curTimeStamp一般大于dwBefore， dwBefore == curTimeStamp的时候dwBefore不一定>startTimeStamp
            {
                // The tail after the last breakpoint uses the product left in force.
                fPassTime += (dwToTime - dwBefore) * fMultiTime;
            }
            // A nonzero counter means zero-coefficient starts and ends did not balance. It is
            // logged as critical and the accumulated value is still returned.
            if (nCoefZeroNestTime != 0)
            {
                CLogProcessor.Instance().LOG_CRI("Coef Zero Wrong!!");
            }

            // The cast drops the fractional part, so 250.9 returns 250.
            return (uint)fPassTime;
        }

    #region Move
    public bool VertexMove(uint nServerTimeStamp, EMoveType eMoveType, ushort wMoveSubMode, float fDirection, float fSpeed, float fAcceleration)
    {
        #region TestStart
        CNavDynamicBlockProxy._SetSpeed(m_pUnitBase.MoveController.AgentID, fSpeed);
        #endregion

        // The agent position is copied from RealCurPos only when entering vertex mode from another
        // mode. Repeated vertex calls leave the agent's own position alone.
        if (m_eMoveMode != EBaseMoveMode.VertexMove)
        {
            CNavDynamicBlockProxy._SetPosition(m_pUnitBase.MoveController.AgentID, RealCurPos.m_fX, AirHeight, RealCurPos.m_fY);
        }
        CNavDynamicBlockProxy._SetSpeed(m_pUnitBase.MoveController.AgentID, fSpeed);
        CNavDynamicBlockProxy._SetAcceleration(m_pUnitBase.MoveController.AgentID, fAcceleration);
        // The move target is one unit from RealCurPos along fDirection, via BlockDefine.Cos and
        // Sin, at the current AirHeight. The direction, not the distance, is what matters here.
        CNavDynamicBlockProxy._SetMoveTarget(m_pUnitBase.MoveController.AgentID, RealCurPos.m_fX + (float)BlockDefine.Cos(fDirection), AirHeight, RealCurPos.m_fY + (float)BlockDefine.Sin(fDirection), true, false);

        // Unlike the other starters, this path does not call _ReleaseMoveDataCache or take pooled
        // data.
        m_eMoveMode = EBaseMoveMode.VertexMove;
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }
    
    // 自动寻路移动
    public bool AgentMove(uint nServerTimeStamp, EMoveType eMoveType, ushort wMoveSubMode, CFloatVector2 oDest, float fDestHeight, float fSpeed, float keepdistance)
    {
        //先释放地图移动数据
        _ReleaseMoveDataCache();
        // _ReleaseMoveDataCache runs first, so a fresh pooled object is always taken here, even
        // when already in agent move.
        m_oAgentMoveData = m_pSceneBase.AgentMoveDataCacheMgr.GetObj();

        #region TestStart
        // Agent position, speed and destination are pushed to the navigation proxy. The
        // destination uses fDestHeight as its vertical coordinate.
        CNavDynamicBlockProxy._SetPosition(m_pUnitBase.MoveController.AgentID,RealCurPos.m_fX,AirHeight,RealCurPos.m_fY);
        CNavDynamicBlockProxy._SetSpeed(m_pUnitBase.MoveController.AgentID,fSpeed);
        CNavDynamicBlockProxy._SetMoveTarget(m_pUnitBase.MoveController.AgentID, oDest.m_fX, fDestHeight, oDest.m_fY, false, false);
        #endregion

        m_oAgentMoveData.m_dwStartLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        m_oAgentMoveData.m_oFinalPos = oDest;
        // The last position is reset to a default vector so no stale value from the pooled object
        // survives.
        m_oAgentMoveData.m_oLastPos = new CFloatVector2();
        // The keep distance is stored only here and is read elsewhere.
        m_oAgentMoveData.m_fKeepDistance = keepdistance;

        m_eMoveMode = EBaseMoveMode.AgentMove;
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }

    // 多轨迹移动
    public bool MultiTrack(uint nServerTimeStamp, CFloatVector2 roSrcPos, float fFaceDirection, float fAirHeight, List<CTrackInfo> roTrackInfos, uint dwInitTrack, uint dwSwitchMiliSeconds, EMoveType eMoveType, ushort wMoveSubMode)
    {
        // The previous mode's data is always released, even if already in multi-base move.
        _ReleaseMoveDataCache();

        m_oMultiBaseMoveData = m_pSceneBase.MultiBaseMoveDataCacheMgr.GetObj();

        m_oMultiBaseMoveData.m_dwStartLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        // Sets the child-controller count from roTrackInfos. An empty list creates no children.
        m_oMultiBaseMoveData.m_dwBaseCount = (uint)roTrackInfos.Count;
        for (int i = 0; i < m_oMultiBaseMoveData.m_dwBaseCount; ++i)
        {
            // Each track gets its own pooled controller for the same unit, placed at roSrcPos and
            // facing fFaceDirection.
            CBaseMoveController oBaseMoveController = m_pSceneBase.BaseMoveControllerCacheMgr.GetObj();
            oBaseMoveController.Construct(m_pUnitBase, nServerTimeStamp, nServerTimeStamp, m_pSceneBase);
            oBaseMoveController.EnterScene(ref roSrcPos, fFaceDirection);

            // Children start at the scene's current server time rather than nServerTimeStamp. They
            // use unit time and space scales, ignore unit collision, skip block checks, and take
            // the track's Duration as the max move-type time. A Duration of 0 becomes
            // uint.MaxValue inside MoveByTrack.
            oBaseMoveController.MoveByTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), 0, roSrcPos, fAirHeight, fFaceDirection, fFaceDirection, null, roTrackInfos[i], eMoveType, wMoveSubMode, 1, 1, 1, true, false, false, 0, roTrackInfos[i].Duration, false, 1, null);

            // The child controllers are stored in the pooled data in track order, so track index i
            // maps to list index i.
            m_oMultiBaseMoveData.m_oBaseMoveControllers.Add(oBaseMoveController);
        }

        // The base and next indices both start at dwInitTrack and are stored as floats.
        m_oMultiBaseMoveData.m_fBaseIndex = (float)dwInitTrack;
        m_oMultiBaseMoveData.m_fNextIndex = (float)dwInitTrack;
        m_oMultiBaseMoveData.m_dwSwitchMiliSeconds = dwSwitchMiliSeconds;
        m_oMultiBaseMoveData.m_bLoopUpdating = false;

        // The controller's air height is overwritten. The children took fAirHeight through their
        // own MoveByTrack calls.
        m_fAirHeight = fAirHeight;

        m_eMoveMode = EBaseMoveMode.MultiBaseMove;
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }

    // 自由落体 
    public bool FreeFall(uint nServerTimeStamp, float fAirHeight, float fInitSpeed, float fGravity, uint dwStiffDuration, EMoveType eMoveType, ushort wMoveSubMode)
    {
        // When already free falling, the existing data object is kept and overwritten, so a
        // repeated call restarts the fall from now with new parameters.
        if(m_eMoveMode != EBaseMoveMode.FreeFall)
        {
            _ReleaseMoveDataCache();
            m_oFreeFallData = m_pSceneBase.FreeFallDataCacheMgr.GetObj();
        }

        // The fall clock starts at local client time, not at nServerTimeStamp.
        m_oFreeFallData.m_dwStartLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        m_oFreeFallData.m_fAirHeight = fAirHeight;
        m_oFreeFallData.m_fInitSpeed = fInitSpeed;
        m_oFreeFallData.m_fGravity = fGravity;
        m_oFreeFallData.m_dwStiffDuration = dwStiffDuration;
        // The stop timestamp is reset to 0 because a reused object may still hold an earlier
        // value.
        m_oFreeFallData.m_dwStopLocalTimeStamp = 0;
        
        // Air height is kept both in the fall data and on the controller.
        m_fAirHeight = fAirHeight;

        m_eMoveMode = EBaseMoveMode.FreeFall;

        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }

    // 按轨迹移动状态 
    public bool MoveByTrackState(uint nServerTimeStamp, EMoveType eMoveType, ushort wMoveSubMode, uint dwNextID, bool bGroundStop, uint dwWallNextID, uint dwMoveTypeMaxTime, bool bIsIgnoreUnitColide, uint dwMoveTypeCanBreakTime)
    {
        // Only changes a track move that is already running. In any other mode it returns false
        // and changes nothing.
        if (m_eMoveMode != EBaseMoveMode.MoveByTrack)
        {
            return false;
        }

        // Elapsed dilated time since the track started, measured up to nServerTimeStamp converted
        // to local time. It serves as "now" for the deadlines below.
        uint dwCurSimServerTime = GetRealPassTimeWithDilatation(m_oMoveByTrackData.m_dwStartLocalTimeStamp, m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp));
        // 最大锁移动时间
        if (dwMoveTypeMaxTime == uint.MaxValue)
        {
            // uint.MaxValue means no cap, and it replaces any existing deadline.
            m_oMoveByTrackData.m_dwMoveTypeMaxTime = dwMoveTypeMaxTime;
        }
        else if (m_oMoveByTrackData.m_dwMoveTypeMaxTime == uint.MaxValue)
        {
            // With no cap yet, the deadline becomes elapsed plus the new amount. Example: elapsed
            // 300 with 500 gives 800.
            m_oMoveByTrackData.m_dwMoveTypeMaxTime = dwCurSimServerTime + dwMoveTypeMaxTime;
        }
        else
        {
            // With a deadline already set, the new amount extends it. A second call with 200 after
            // the example above gives 1000.
            m_oMoveByTrackData.m_dwMoveTypeMaxTime += dwMoveTypeMaxTime;
        }
        //锁运动主动打断AI控制时间(移动状态执行时间)
        if (dwMoveTypeCanBreakTime == uint.MaxValue)
        {
            // uint.MaxValue means never breakable. Unlike the max time, any other value replaces
            // the deadline relative to now instead of adding to it.
            m_oMoveByTrackData.m_dwMoveTypeCanBreakTime = dwMoveTypeCanBreakTime;
        }
        else
        {
            m_oMoveByTrackData.m_dwMoveTypeCanBreakTime = dwCurSimServerTime + dwMoveTypeCanBreakTime;
        }

        // The start timestamp and track range stay as they are, so the trajectory continues and
        // only these follow-up settings change.
        m_oMoveByTrackData.m_dwNextStateTrackID = dwNextID;
        m_oMoveByTrackData.m_bGroundStop = bGroundStop;
        m_oMoveByTrackData.m_dwWallNextID = dwWallNextID;
        m_oMoveByTrackData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;

        // The move start time becomes nServerTimeStamp even though the track itself is not
        // restarted.
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }

    // 按轨迹移动
    public bool MoveByTrack(uint nServerTimeStamp, uint dwNextStateTrackID, CFloatVector2 roSrcPos, float fAirHeight, float fTrackDirection, float fFaceDirection, CUnitBase pTargetUnit, CTrackInfo roTrackInfo, EMoveType eMoveType, ushort wMoveSubMode, float fTimeScale, float fHorizontalScale, float fVerticalScale, bool bIsIgnoreUnitColide, bool bCheckBlock = false, bool bGroundStop = false, uint dwWallNextID = 0, uint dwMoveTypeMaxTime = 0, bool bAlongUnitMove = false, float fCutScale = 1, List<CFloatVector2> oStepRunDest = null, uint dwMoveTypeCanBreakTime = uint.MaxValue)
    {
        // A new track cancels any running smoothing and any stop the server asked this controller
        // to wait for.
        m_oSmoothProcessData.m_bSmoothProcessing = false;
        m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

        StopMoveByVector();

        // Other active modes are advanced once so the current position is current before their
        // data is released below.
        if(m_eMoveMode != EBaseMoveMode.Stop && m_eMoveMode != EBaseMoveMode.MoveByTrack)
        {
            Update();
        }

        // An object already in track mode is kept and overwritten, not returned to the pool.
        if(m_eMoveMode != EBaseMoveMode.MoveByTrack)
        {
            _ReleaseMoveDataCache();
            m_oMoveByTrackData = m_pSceneBase.MoveByTrackDataCacheMgr.GetObj();
        }

        uint dwCurSimServerTime = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
        uint dwCurSimClientTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        CFloatVector2 oCurSrcPos = m_oCurPos;
        // The track clock starts at local client time. dwCurSimServerTime is computed but not used
        // for the start.
        uint dwCurSimTime = dwCurSimClientTime;

        // The track direction is normalized with To360Angle. The face direction is stored as
        // given.
        fTrackDirection = (float)BlockDefine.To360Angle(fTrackDirection);

        m_oMoveByTrackData.m_oStartPos = roSrcPos;
        m_oMoveByTrackData.m_fAirHeight = fAirHeight;
        m_oMoveByTrackData.m_fMoveDirection = fTrackDirection;
        m_oMoveByTrackData.m_fFaceDirection = fFaceDirection;
        m_fFaceDirection = fFaceDirection;
        _UpdateWaitStopFace();

        m_oMoveByTrackData.m_pTargetUnit = pTargetUnit;
        m_oMoveByTrackData.m_fCutScale = fCutScale;
        // The track range is rebuilt from the track info and the cut scale each time, so a reused
        // object never keeps an old range.
        m_oMoveByTrackData.m_oTrackRange = new TrackRange(roTrackInfo, fCutScale);
        m_oMoveByTrackData.m_fTimeScale = fTimeScale;
        m_oMoveByTrackData.m_fHorizontalScale = fHorizontalScale;
        m_oMoveByTrackData.m_fVerticalScale = fVerticalScale;
        m_oMoveByTrackData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;
        m_oMoveByTrackData.m_bAlongUnitMove = bAlongUnitMove;

        m_oMoveByTrackData.m_bCheckBlock = bCheckBlock;
        m_oMoveByTrackData.m_dwStartLocalTimeStamp = dwCurSimTime;
        // Until the track reports a stop, the stop position equals the start position.
        m_oMoveByTrackData.m_oStopPos = roSrcPos;
        m_oMoveByTrackData.m_bStoped = false;

        m_oMoveByTrackData.m_dwNextStateTrackID = dwNextStateTrackID;
        m_oMoveByTrackData.m_bGroundStop = bGroundStop;
        m_oMoveByTrackData.m_dwWallNextID = dwWallNextID;
        // A max time of 0 means no cap and is stored as uint.MaxValue. MoveByTrackState tests for
        // exactly that sentinel.
        m_oMoveByTrackData.m_dwMoveTypeMaxTime = (dwMoveTypeMaxTime == 0) ? uint.MaxValue : dwMoveTypeMaxTime;
        m_oMoveByTrackData.m_dwMoveTypeCanBreakTime = dwMoveTypeCanBreakTime;

        m_oMoveByTrackData.m_bAlongWall = false;
        m_oMoveByTrackData.m_bFinalStoped = false;

        // Step run is enabled only when exactly one destination is given. Null, empty and longer
        // lists all disable it.
        if(oStepRunDest != null && oStepRunDest.Count == 1)
        {
            m_oMoveByTrackData.m_bStepRun = true;
            m_oMoveByTrackData.m_oStepRunDest = oStepRunDest[0];
        }
        else
        {
            m_oMoveByTrackData.m_bStepRun = false;
        }

        m_eMoveMode = EBaseMoveMode.MoveByTrack;
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        ClearOldTimeDilatation(m_oMoveByTrackData.m_dwStartLocalTimeStamp, false);

        _PostStartMoveMessage();

        return true;
    }

    // 螺线运动
    public bool SpiralMove(uint nServerTimeStamp, CFloatVector2 roSrcPos, float fAirHeight, CFloatVector2 roCenterPos, float fRaiusChange, float fAngleChange, EMoveType eMoveType, ushort wMoveSubMode, uint dwDurationTime, bool bIsIgnoreUnitColide, bool bCheckBlock)
    {
        // As with tracks, smoothing and any pending server stop are cancelled before the spiral
        // starts.
        m_oSmoothProcessData.m_bSmoothProcessing = false;
        m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

        if(m_eMoveMode != EBaseMoveMode.Stop && m_eMoveMode != EBaseMoveMode.SpiralMove)
        {
            Update();
        }

        if(m_eMoveMode != EBaseMoveMode.SpiralMove)
        {
            _ReleaseMoveDataCache();
            m_oSpiralMoveData = m_pSceneBase.SpiralMoveDataCacheMgr.GetObj();
        }

        // The unit jumps to roSrcPos. The spiral's start angle and radius are measured from there.
        m_oCurPos = roSrcPos;
        m_fAirHeight = fAirHeight;

        uint dwCurSimServerTime = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
        uint dwCurSimClientTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        CFloatVector2 oCurSrcPos = m_oCurPos;
        uint dwCurSimTime = dwCurSimClientTime;

        m_oSpiralMoveData.m_dwStartLocalTimeStamp = dwCurSimTime;
        // The stop time is server time converted to local plus the duration. The start uses local
        // client time instead.
        m_oSpiralMoveData.m_dwStopLocalTimeStamp = dwCurSimServerTime + dwDurationTime;

        m_oSpiralMoveData.m_fStartAngle = BlockDefine.GetAngle(roCenterPos, roSrcPos);
        // A source point equal to the center gives a start radius of 0.
        m_oSpiralMoveData.m_fStartRadius = (float)BlockDefine.Distance(roCenterPos, roSrcPos);
        m_oSpiralMoveData.m_oCenterPos = roCenterPos;
        m_oSpiralMoveData.m_fRadiusChange = fRaiusChange;
        m_oSpiralMoveData.m_fAngleChange = fAngleChange;
        
        m_oSpiralMoveData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;
        m_oSpiralMoveData.m_bCheckBlock = bCheckBlock;

        // The pitch angle comes from the radius change and the arc length. The arc length is start
        // radius × angle change × π/180. Example: radius 10 and 90 degrees give an arc of about
        // 15.708.
        m_oSpiralMoveData.m_fVPhi = BlockDefine.GetPitchAngle(fRaiusChange, m_oSpiralMoveData.m_fStartRadius * (float)(fAngleChange * 0.017453292519943295));
        // 右转
        if(fAngleChange > 0)
        {
            // Positive angle change faces the start angle plus (90 − pitch). With pitch 0 and
            // start angle 0, that is 90.
            m_fFaceDirection = (float)BlockDefine.To360Angle(m_oSpiralMoveData.m_fStartAngle + (90 - m_oSpiralMoveData.m_fVPhi));
        }
        // 左转
        else
        {
            // Zero or negative angle change faces the start angle minus (90 + pitch). With pitch 0
            // and start angle 0, that is −90, which To360Angle normalizes.
            m_fFaceDirection = (float)BlockDefine.To360Angle(m_oSpiralMoveData.m_fStartAngle - (90 + m_oSpiralMoveData.m_fVPhi));
        }

        _UpdateWaitStopFace();

        m_eMoveMode = EBaseMoveMode.SpiralMove;
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }

    // 匀速直线移动
    public bool MoveToDestByConstSpeed(uint nServerTimeStamp, CFloatVector2 roSrcPos, CFloatVector2 roDestPos, bool bFaceByMoveDirection, float fFaceDirection, float fSpeed, EMoveType eMoveType, ushort wMoveSubMode, uint dwDurationTime, bool bIsIgnoreUnitColide, bool bMustToDestPos = true, bool bCheckBlock = false, float fAirHeight = 0)
    {
        // Smoothing and any pending server stop are cancelled, as in the other starters.
        m_oSmoothProcessData.m_bSmoothProcessing = false;
        m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

        if(m_eMoveMode != EBaseMoveMode.Stop && m_eMoveMode != EBaseMoveMode.MoveToDestByConstSpeed)
        {
            Update();
        }

        if(m_eMoveMode != EBaseMoveMode.MoveToDestByConstSpeed)
        {
            _ReleaseMoveDataCache();
            m_oMoveToDestSpeedData = m_pSceneBase.MoveToDestSpeedDataCacheMgr.GetObj();
        }


        // With no duration given, it is derived as distance ÷ speed. Distance 10 at speed 0.02
        // gives 500. A speed of 0 leaves the duration at 0.
        if(dwDurationTime == 0)
        {
            float fDestDistance = (float)BlockDefine.Distance(ref roSrcPos, ref roDestPos);
            if(fSpeed != 0)
            {
                dwDurationTime = (uint)(fDestDistance / fSpeed);
            }
        }

        m_oCurPos = roSrcPos;
        // Air height is taken from the argument only on the ground, so a unit in the air keeps its
        // current height.
        if(!InAir)
        {
            m_fAirHeight = fAirHeight;
        }

        uint dwCurSimServerTime = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
        uint dwCurSimClientTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        CFloatVector2 oCurSrcPos = m_oCurPos;
        uint dwCurSimTime = dwCurSimClientTime;

        CFloatVector2 oStartPos = oCurSrcPos;

        // 计算实际的开始时间
        float fPassDistance = fSpeed * ((float)(dwCurSimClientTime - dwCurSimServerTime));
        float fTotalDistance = (float)BlockDefine.Distance(ref roSrcPos, ref roDestPos);

        CFloatVector2 oCurPos = new CFloatVector2();
        if(fPassDistance >= fTotalDistance)
        {
            oCurPos = roDestPos;
        }
        else
        {
            oCurPos.m_fX = roSrcPos.m_fX + (roDestPos.m_fX - roSrcPos.m_fX) * fPassDistance / fTotalDistance;
            oCurPos.m_fY = roSrcPos.m_fY + (roDestPos.m_fY - roSrcPos.m_fY) * fPassDistance / fTotalDistance;
        }

        m_oMoveToDestSpeedData.m_bCheckBlock = bCheckBlock;
        m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;

        m_oMoveToDestSpeedData.m_oStartPos = oStartPos;
        m_oMoveToDestSpeedData.m_oStopPos = roDestPos;
        m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp = dwCurSimTime;
        // The duration deadline is measured from converted server time.
        m_oMoveToDestSpeedData.m_dwDurationTimeStamp = dwCurSimServerTime + dwDurationTime;
        // If the addition wrapped past uint.MaxValue, the deadline is clamped to uint.MaxValue.
        if(m_oMoveToDestSpeedData.m_dwDurationTimeStamp < dwCurSimServerTime)
        {
            m_oMoveToDestSpeedData.m_dwDurationTimeStamp = uint.MaxValue;
        }
        double fDistance = BlockDefine.Distance(ref roSrcPos, ref roDestPos);
        if(fSpeed != 0)
        {
            // Arrival is converted server time plus distance ÷ speed, computed in double before
            // truncation.
            m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp = dwCurSimServerTime + (uint)((double)fDistance / (double)fSpeed);
        }
        else
        {
            // With zero speed the stop time falls back to the duration deadline.
            m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp = m_oMoveToDestSpeedData.m_dwDurationTimeStamp;
        }
        // Source equal to destination means holding in place. The stop time collapses to the start
        // time.
        if(m_oMoveToDestSpeedData.m_oStartPos == m_oMoveToDestSpeedData.m_oStopPos)
        {
            m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp = m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp;
            // 是原地维持状态时就不改变之前已经设置好的朝向
            m_oMoveToDestSpeedData.m_fStopFaceDirection = m_fFaceDirection;
        }
        else
        {
            m_fFaceDirection = fFaceDirection;
            _UpdateWaitStopFace();

            m_oMoveToDestSpeedData.m_fStopFaceDirection = fFaceDirection;

            if(bFaceByMoveDirection)
            {
                m_fFaceDirection = BlockDefine.GetAngle(ref m_oMoveToDestSpeedData.m_oStartPos, ref m_oMoveToDestSpeedData.m_oStopPos);
                _UpdateWaitStopFace();
                m_oMoveToDestSpeedData.m_fStopFaceDirection = m_fFaceDirection;
            }
        }
        // When the destination must be reached, a deadline before arrival is pushed out to
        // arrival. Example: converted server time 1000, duration 300, arrival 1500 gives a
        // deadline raised from 1300 to 1500.
        if(bMustToDestPos && m_oMoveToDestSpeedData.m_dwDurationTimeStamp < m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp)
        {
            m_oMoveToDestSpeedData.m_dwDurationTimeStamp = m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp;
        }
        m_oMoveToDestSpeedData.m_fSpeed = fSpeed;
        m_oMoveToDestSpeedData.m_fMoveDirection = BlockDefine.GetAngle(m_oMoveToDestSpeedData.m_oStartPos, m_oMoveToDestSpeedData.m_oStopPos);
        // Progress resets to 0 because the data object may be reused from a previous move.
        m_oMoveToDestSpeedData.m_fCurTotalDistance = 0;
        m_oMoveToDestSpeedData.m_fTotalDistance = BlockDefine.Distance(ref m_oMoveToDestSpeedData.m_oStartPos, ref m_oMoveToDestSpeedData.m_oStopPos);

        m_eMoveMode = EBaseMoveMode.MoveToDestByConstSpeed;
        m_dwMoveStartServerTime = nServerTimeStamp;
        m_eMoveType = eMoveType;
        m_dwMoveSubType = wMoveSubMode;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

        _PostStartMoveMessage();

        return true;
    }

		/// <summary>
		/// Starts steering toward a follow target. It uses the target unit's destination when that
		/// unit exists and is in the scene, and the controller's stored default destination and
		/// height otherwise.
		/// </summary>
		public bool StartBodyPartFollowMove(uint nServerTimeStamp, uint dwDurationTime, SBodyPartPosData oSrcPosData, CUnitBase pFollowUnitBase, EMoveType eMoveType, ushort wMoveSubMode, float fSteer, float fMaxOffsetAngle)
		{
			// A null follow unit or one outside the scene skips the destination query and leaves
			// the defaults in place.
			bool bFollowInvalid = pFollowUnitBase == null || !pFollowUnitBase.IsInScene;
			CFloatVector2 oTargetDest = m_oDefaultFollowDest;
			float fTargetHeight = m_fDefaultFollowHeight;
			if (!bFollowInvalid)
			{
				m_pSceneBase.SceneCallBack.GetBulletDest(m_pUnitBase, pFollowUnitBase, out oTargetDest, out fTargetHeight);
			}

			m_oSmoothProcessData.m_bSmoothProcessing = false;
			m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

			// Unlike the other starters, this one calls Update() even when already in follow mode.
			// Only Stop skips it.
			if (m_eMoveMode != EBaseMoveMode.Stop)
			{
				Update();
			}

			// An existing follow-data object is reused, so every field below must be reassigned.
			if (m_eMoveMode != EBaseMoveMode.MoveFollowUnit)
			{
				_ReleaseMoveDataCache();
				m_oMoveFollowUnitData = m_pSceneBase.MoveFollowUnitDataCacheMgr.GetObj();
			}

			m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
			uint dwLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();


			m_eMoveMode = EBaseMoveMode.MoveFollowUnit;
			m_dwMoveStartServerTime = nServerTimeStamp;
			m_eMoveType = eMoveType;
			m_dwMoveSubType = wMoveSubMode;

			m_oMoveFollowUnitData.m_fSteer = fSteer;
			m_oMoveFollowUnitData.m_fOffsetAngle = fMaxOffsetAngle;
			m_oMoveFollowUnitData.m_bNofly = false;
			m_oMoveFollowUnitData.m_pFollowUnitBase = pFollowUnitBase;
			m_oMoveFollowUnitData.m_dwStartLocalTimeStamp = dwLocalTimeStamp;
			// The stop time is clamped to uint.MaxValue instead of wrapping. Example: local time
			// 4294967000 plus duration 1000 would overflow, so the stop time becomes
			// uint.MaxValue.
			m_oMoveFollowUnitData.m_dwStopLocalTimeStamp = dwDurationTime > uint.MaxValue - dwLocalTimeStamp ? uint.MaxValue : dwLocalTimeStamp + dwDurationTime;
			// Face and pitch offsets are copied only when both the source data and this
			// controller's body-part data exist.
			if (oSrcPosData != null && m_oBodyPartPosData != null)
			{
				m_oBodyPartPosData.m_fFaceOffset = oSrcPosData.m_fFaceOffset;
				m_oBodyPartPosData.m_fPhiOffset = oSrcPosData.m_fPhiOffset;
			}

			// The first target position and height seed the follow data, so steering has a
			// previous target from the start.
			m_oMoveFollowUnitData.m_oLastTargetPos = oTargetDest;
			m_oMoveFollowUnitData.m_fLastTargetHeight = fTargetHeight;

			_PostStartMoveMessage();

			return true;
		}
    #endregion Move
    }
}
