/*
 * Starts a move that follows another unit and runs the helpers that pick and step along a sidestep
 * direction around walls or units. StartMoveFollowUnit works out the target point and speed,
 * advances any current move with Update, and fills the pooled follow-move data before posting the
 * start message. The along-wall path works like this: _SelectAlongWallInitDirection chooses a
 * turning side, and _StartNewAlongWall then asks _FindAlongWallNextPos for the next reachable
 * point. That point and its speed coefficient are written into m_oMoveByDirectionData. The unit
 * variants repeat the same side choice but test unit collision instead of scene blocks.
 */
namespace OBBENOR  {public partial class CBaseMoveController {
public bool StartMoveFollowUnit(uint nServerTimeStamp, uint dwDurationTime, CFloatVector2 roSrcPos, CUnitBase pFollowUnitBase, float fKeepDistance, bool bConstSpeed, float fSpeed, float fSteer, EMoveType eMoveType, ushort wMoveSubMode, bool bIsIgnoreUnitColide, float fTheta = 0, float fPhi = 0, bool bNofly = false, float fOffsetAngle = 0, CTrackInfo oTrackInfo = null, bool bArriveStop = true)
{
    // A null target or one that has left the scene keeps the stored default destination and
    // height; only a live target gets the scene callback to overwrite them.
    bool bTargetDead = pFollowUnitBase == null || !pFollowUnitBase.IsInScene;
    CFloatVector2 oDefaultDest = m_oDefaultFollowDest;
    float fDefaultHeight = m_fDefaultFollowHeight;
    if (!bTargetDead)
    {
        m_pSceneBase.SceneCallBack.GetBulletDest(m_pUnitBase, pFollowUnitBase, out oDefaultDest, out fDefaultHeight);
    }
    // Height gap between the target point and the current air height; it feeds the speed formula
    // when the speed is derived.
    float fFallHeight = fDefaultHeight - AirHeight;
    if (!bConstSpeed)
    {
        // A derived speed needs a nonzero duration, so a zero duration rejects the move before any
        // state is touched.
        if (dwDurationTime == 0) return false;
        // The height gap is multiplied by 100 before it joins the planar squared distance, so
        // speed is the 3D path length per unit of duration. For example, 300 apart in the plane
        // (squared 90000) with a gap of 4 gives (400)^2 = 160000, so sqrt(250000) = 500, and over
        // 1000 that is 0.5.
        fSpeed = (float)(System.Math.Sqrt(BlockDefine.Distance2(ref oDefaultDest, ref roSrcPos) + fFallHeight * fFallHeight * 100 * 100) / dwDurationTime);
    }
    m_oSmoothProcessData.m_bSmoothProcessing = false;
    m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
    // Any running move is advanced to the present by Update before its data is replaced, so the
    // unit continues from its up-to-date position.
    if (m_eMoveMode != EBaseMoveMode.Stop)
    {
        Update();
    }
    // When the unit is already following, the existing follow data object is reused. Otherwise the
    // previous mode's cached data is released and a pooled object is taken from the scene's cache
    // manager.
    if (m_eMoveMode != EBaseMoveMode.MoveFollowUnit)
    {
  _ReleaseMoveDataCache();
  m_oMoveFollowUnitData = m_pSceneBase.MoveFollowUnitDataCacheMgr.GetObj();
    }
    uint dwClientTimeStamp = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
    uint dwCurrentTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
    dwClientTimeStamp = dwCurrentTimeStamp;
    // The move's local start stamp defaults to the current time. It is pushed later by the
    // smoothing duration only when a smoothing pass is started below.
    uint dwLocalTimeStamp = dwCurrentTimeStamp;
    if (dwCurrentTimeStamp - dwClientTimeStamp > sm_dwMaxSmoothDelayTime && dwClientTimeStamp + dwDurationTime >= dwCurrentTimeStamp + sm_dwMinSmoothTime)
    {
        CFloatVector2 oAdjustSrcPos = new CFloatVector2();
  float fTotalDistance = fSpeed * (dwCurrentTimeStamp - dwClientTimeStamp);
      float fDistance = (float)(BlockDefine.Distance(ref roSrcPos, ref oDefaultDest));
        if (fTotalDistance >= fDistance)
        {
            oAdjustSrcPos = oDefaultDest;
        }
        else
        {
          oAdjustSrcPos.m_fX = roSrcPos.m_fX + (oDefaultDest.m_fX - roSrcPos.m_fX) * fTotalDistance / fDistance;
          oAdjustSrcPos.m_fY = roSrcPos.m_fY + (oDefaultDest.m_fY - roSrcPos.m_fY) * fTotalDistance / fDistance;
    }
  uint dwSmoothDurationTime = sm_dwMinSmoothTime;
  uint dwDurationTime1 = (uint)(BlockDefine.Distance(ref m_oCurPos, ref oAdjustSrcPos) / fSpeed);
  uint dwDurationTime2 = (uint)(BlockDefine.Distance(ref oAdjustSrcPos, ref oDefaultDest) / fSpeed);
    if (dwSmoothDurationTime <= dwDurationTime1 && dwSmoothDurationTime <= dwDurationTime2)
    {
        CFloatVector2 oSmoothDest2;
        _StartSmoothProcess(ref oAdjustSrcPos, out oSmoothDest2, fSpeed, false, m_fFaceDirection, dwSmoothDurationTime);
        dwLocalTimeStamp = dwCurrentTimeStamp + dwSmoothDurationTime;
      }
    }

    m_eMoveMode = EBaseMoveMode.MoveFollowUnit;
    m_dwMoveStartServerTime = nServerTimeStamp;
    m_eMoveType = eMoveType;
    m_dwMoveSubType = wMoveSubMode;
    // A theta of exactly 0 means that none was given, so the current facing is kept instead.
    m_oMoveFollowUnitData.m_fTheta = fTheta == 0 ? m_fFaceDirection:fTheta;
    // No-fly moves force the pitch to 0, and the same value is mirrored into m_fAirPhi.
    m_oMoveFollowUnitData.m_fPhi = bNofly ? 0 : fPhi;
    m_fAirPhi = m_oMoveFollowUnitData.m_fPhi;
    m_oMoveFollowUnitData.m_bNofly = bNofly;
    m_oMoveFollowUnitData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;
    m_oMoveFollowUnitData.m_bConstSpeed = bConstSpeed;
    m_oMoveFollowUnitData.m_fSpeed = fSpeed;
    m_oMoveFollowUnitData.m_fSteer = fSteer;
    m_oMoveFollowUnitData.m_pFollowUnitBase = pFollowUnitBase;
    m_oMoveFollowUnitData.m_dwStartLocalTimeStamp = dwLocalTimeStamp;
    m_oMoveFollowUnitData.m_fOffsetAngle = fOffsetAngle;
    m_oMoveFollowUnitData.m_fStartAirHeight = m_fAirHeight;
    // A track range exists only when track info is passed; without one, the follow uses the plain
    // steering settings.
    m_oMoveFollowUnitData.m_oTrackRange = oTrackInfo == null ? null:new TrackRange(oTrackInfo, 1);
    // Time scale stretches the track to the requested duration. For example, a duration of 2000
    // against a track Duration of 1000 gives 2; without a track it stays 1.
    m_oMoveFollowUnitData.m_fTimeScale = oTrackInfo == null ? 1:(float)dwDurationTime / oTrackInfo.Duration;

    // The update clock restarts at the move's start stamp, so the first Update measures elapsed
    // time from there.
    m_nLastUpdateTimeStamp = m_oMoveFollowUnitData.m_dwStartLocalTimeStamp;
    m_oMoveFollowUnitData.m_dwStopLocalTimeStamp = m_oMoveFollowUnitData.m_dwStartLocalTimeStamp +
dwDurationTime;
    // The uint addition can wrap. For example, a start of 4294967000 plus 1000 wraps to 704, which
    // is below the start, so the stop time is clamped to uint.MaxValue instead.
    if (m_oMoveFollowUnitData.m_dwStopLocalTimeStamp < m_oMoveFollowUnitData.m_dwStartLocalTimeStamp)
    {
        m_oMoveFollowUnitData.m_dwStopLocalTimeStamp = uint.MaxValue;
    }
    m_oMoveFollowUnitData.m_fKeepDistance = fKeepDistance;
    m_oMoveFollowUnitData.m_bArriveStop = bArriveStop;
    {
        // Seeds the last-seen target snapshot with the point and height resolved above, with a
        // zero offset, as the starting reference for later follow updates.
        m_oMoveFollowUnitData.m_oLastTargetPos = oDefaultDest;
        m_oMoveFollowUnitData.m_fLastTargetHeight = fDefaultHeight;
        m_oMoveFollowUnitData.m_oLastOffsetPos = new CFloatVector2(0, 0);
    }

    // Posted only after every field is set, so anything reacting to the start message sees
    // complete follow data.
    _PostStartMoveMessage();
    return true;
}
public bool FaceTo(float fFaceDirection, bool bSyncToServer = false)
{
    // Any pending face sync waiting on the server is dropped, because the new facing replaces it.
    m_oWaitStopMoveByServer.m_bHasSyncFace = false;
    float fOldFaceDirection = m_fFaceDirection;
    m_fFaceDirection = fFaceDirection;
    // The server is told only when asked to, and only when the direction actually changed. The
    // call is skipped if the unit has no scene. The method returns true in every case.
    if (bSyncToServer && fOldFaceDirection != m_fFaceDirection)
    {
        if (m_pUnitBase.SceneBase != null)
            m_pUnitBase.SceneBase.SceneCallBack.SyncFaceDirectionToServer(m_pUnitBase);
    }
    return true;
}
/// <summary>
/// Probes both turning senses to choose a sidestep side. Each side takes up to
/// sm_nSelectAlongWallInitDirectionCount steps of length fDistance and stops early when no step is
/// possible. The side whose end point lies nearer a far point on the desired run line wins, and a
/// tie goes to the negative side.
/// </summary>
private void _SelectAlongWallInitDirection(CFloatVector2 oCurPos, float fAirHeight, float fControlRunDirection, out int nDirOffset, float fDistance, bool bIgnorePathBlock = false)
{
    CFloatVector2 oLeftStopPos = oCurPos;
    CFloatVector2 oLeftNextPos = new CFloatVector2();
    int nCurDirOffset = sm_nMinAlongWallAngleOffset, nNextDirOffset = 0;
    for (int i = 0; i < sm_nSelectAlongWallInitDirectionCount; i++)
    {
        float fSpeedXiShu = 0;
        // The height passed in is raised by fDistance * sm_fMaxSlope / 100, letting a step climb
        // that much. For example, a distance of 50 with a slope of 30 adds 15.
        if (!_FindAlongWallNextPos(ref oLeftStopPos, fAirHeight + fDistance * sm_fMaxSlope / 100, out oLeftNextPos, fControlRunDirection, nCurDirOffset, sm_nMinAlongWallAngleOffset, out nNextDirOffset, fDistance, out fSpeedXiShu, bIgnorePathBlock))
        {
            break;
        }
        oLeftStopPos = oLeftNextPos;
        nCurDirOffset = nNextDirOffset;
    }
    // On a failed probe the out value holds the last rejected candidate, so the end point is reset
    // to the last position actually reached.
    oLeftNextPos = oLeftStopPos;
    CFloatVector2 oRightStopPos = oCurPos;
    CFloatVector2 oRightNextPos = new CFloatVector2();
    int nCurRightDirOffset = -sm_nMinAlongWallAngleOffset, nNextRightDirOffset = 0;
    for (int i = 0; i < sm_nSelectAlongWallInitDirectionCount; i++)
    {
        float fSpeedXiShu = 0;
        if (!_FindAlongWallNextPos(ref oRightStopPos, fAirHeight + fDistance * sm_fMaxSlope / 100, out oRightNextPos, fControlRunDirection, nCurRightDirOffset, -sm_nMinAlongWallAngleOffset, out nNextRightDirOffset, fDistance, out fSpeedXiShu, bIgnorePathBlock))
        {
            break;
        }
        oRightStopPos = oRightNextPos;
        nCurRightDirOffset = nNextRightDirOffset;
    }
    oRightNextPos = oRightStopPos;
    // A point fDistance * 1000 ahead along the control direction serves as a distant goal for
    // comparing how well each side keeps to the intended heading.
    CFloatVector2 oLinePos = BlockDefine.GetLinePos(oCurPos, fControlRunDirection, fDistance * 1000);
    if (BlockDefine.Distance2(ref oLeftNextPos, ref oLinePos) < BlockDefine.Distance2(ref oRightNextPos, ref oLinePos))
    {
        nDirOffset = sm_nMinAlongWallAngleOffset;
    }
    else
    {
        nDirOffset = -sm_nMinAlongWallAngleOffset;
    }
}
/// <summary>
/// Sweeps direction offsets from the control direction in steps of nDeltAngle, starting one step
/// back toward the current offset, and returns true at the first candidate one fDistance away that
/// passes the block test. With a step of 10 and a current offset of 30, it tries 20, 30, 40 and so
/// on up to 350. A negative step mirrors this sweep toward -360.
/// </summary>
private bool _FindAlongWallNextPos(ref CFloatVector2 roCurPos, float fAirHeight, out CFloatVector2 roNextPos, float fControlRunDirection, int nCurDirOffset, int nDeltAngle, out int nNextDirOffset, float fDistance, out float fSpeedXiShu, bool bIgnorePathBlock = false)
{
    roNextPos = roCurPos;
    nNextDirOffset = nCurDirOffset;
    fSpeedXiShu = 0;
    if (nDeltAngle > 0)
    {
        nNextDirOffset = nCurDirOffset - nDeltAngle;
        while (nNextDirOffset < 360)
        {
            float fFaceDirection = fControlRunDirection + nNextDirOffset;
            // Speed coefficient by how far the heading turns from the control direction. Up to 60
            // it is 1. From 61 to 90 it is PolarSin/PolarCos of 30 minus half the excess; for
            // example, 80 gives d = 10, so the ratio is taken at 20. Beyond 90 it is 0.01.
            int nXiangDuiFangXiang = System.Math.Abs(nNextDirOffset);
            if (nXiangDuiFangXiang <= 60)
            {
                fSpeedXiShu = 1;
            }
            else if(nXiangDuiFangXiang <= 90)
            {
                double dAngle = (nXiangDuiFangXiang - 60) * 0.5;
                fSpeedXiShu = (float)BlockDefine.PolarSin(30 - dAngle) / (float)BlockDefine.PolarCos(30 - dAngle);
            }
            else
            {
                fSpeedXiShu = 0.01f;
            }
            // Here the coefficient does not shorten the step; it is only handed back to the
            // caller. Even after a failed sweep, it still holds the value for the last offset
            // tried.
            roNextPos.m_fX = (float)(roCurPos.m_fX + fDistance * BlockDefine.Cos(fFaceDirection) * 1);
            roNextPos.m_fY = (float)(roCurPos.m_fY + fDistance * BlockDefine.Sin(fFaceDirection) * 1);
            if (bIgnorePathBlock)
            {
                // When path blocks are ignored, a candidate passes if the scene reports no block
                // there at the unit's own m_fAirHeight, or if it is not under ground at the raised
                // probe height.
                if (!m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref roNextPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) || !m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, roNextPos.m_fX, roNextPos.m_fY, fAirHeight, m_pSceneBase.DynamicBlockProxy))
                {
                    return true;
                }
            }
            else
            {
                // Otherwise the straight segment from the current point to the candidate must pass
                // the scene's line-move check at the raised height.
                if (m_pSceneBase.CheckLineMove((int)m_pUnitBase.SampleNpcType, roCurPos, fAirHeight,
                    roNextPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy, true))
                {
                    return true;
                }
            }
            nNextDirOffset = nNextDirOffset + nDeltAngle;
        }
    }
    else
    {
        nDeltAngle = -nDeltAngle;
        nNextDirOffset = nCurDirOffset + nDeltAngle;
        while (nNextDirOffset > -360)
        {
            float fFaceDirection = fControlRunDirection + nNextDirOffset;
            int nXiangDuiFangXiang = System.Math.Abs(nNextDirOffset);
            if (nXiangDuiFangXiang <= 60)
            {
                fSpeedXiShu = 1;
            }
            else if(nXiangDuiFangXiang <= 90)
            {
                double dAngle = (nXiangDuiFangXiang - 60) * 0.5;
                fSpeedXiShu = (float)BlockDefine.PolarSin(30 - dAngle) / (float)BlockDefine.PolarCos(30 - dAngle);
            }
            else
            {
                fSpeedXiShu = 0.01f;
            }
            roNextPos.m_fX = (float)(roCurPos.m_fX + fDistance * BlockDefine.Cos(fFaceDirection) * 1);
            roNextPos.m_fY = (float)(roCurPos.m_fY + fDistance * BlockDefine.Sin(fFaceDirection) * 1);
            if (bIgnorePathBlock)
            {
                if (!m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref roNextPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) || !m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, roNextPos.m_fX, roNextPos.m_fY, fAirHeight, m_pSceneBase.DynamicBlockProxy))
                {
                    return true;
                }
            }
            else
            {
                if (m_pSceneBase.CheckLineMove((int)m_pUnitBase.SampleNpcType, roCurPos, fAirHeight,
                    roNextPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy, true))
                {
                    return true;
                }
            }
            nNextDirOffset = nNextDirOffset - nDeltAngle;
        }
    }
    return false;
}
/// <summary>
/// Same side choice as _SelectAlongWallInitDirection, but each step is tested against unit
/// collision through _FindAlongUnitNextPos. There is no option to ignore blocks.
/// </summary>
private void _SelectAlongUnitInitDirection(CFloatVector2 oCurPos, float fAirHeight, float fControlRunDirection, out int nDirOffset, float fDistance)
{
    CFloatVector2 oLeftStopPos = oCurPos;
    CFloatVector2 oLeftNextPos = new CFloatVector2();
    int nCurDirOffset = sm_nMinAlongWallAngleOffset, nNextDirOffset = 0;
    for (int i = 0; i < sm_nSelectAlongWallInitDirectionCount; i++)
    {
        float fSpeedXiShu = 0;
        if (!_FindAlongUnitNextPos(ref oLeftStopPos, fAirHeight + fDistance * sm_fMaxSlope / 100, out oLeftNextPos, fControlRunDirection, nCurDirOffset, sm_nMinAlongWallAngleOffset, out nNextDirOffset, fDistance, out fSpeedXiShu))
        {
            break;
        }
        oLeftStopPos = oLeftNextPos;
        nCurDirOffset = nNextDirOffset;
    }
    oLeftNextPos = oLeftStopPos;
    CFloatVector2 oRightStopPos = oCurPos;
    CFloatVector2 oRightNextPos = new CFloatVector2();
    int nCurRightDirOffset = -sm_nMinAlongWallAngleOffset, nNextRightDirOffset = 0;
    for (int i = 0; i < sm_nSelectAlongWallInitDirectionCount; i++)
    {
        float fSpeedXiShu = 0;
        if (!_FindAlongUnitNextPos(ref oRightStopPos, fAirHeight + fDistance * sm_fMaxSlope / 100, out oRightNextPos, fControlRunDirection, nCurRightDirOffset, -sm_nMinAlongWallAngleOffset, out nNextRightDirOffset, fDistance, out fSpeedXiShu))
        {
            break;
        }
        oRightStopPos = oRightNextPos;
        nCurRightDirOffset = nNextRightDirOffset;
    }
    oRightNextPos = oRightStopPos;
    CFloatVector2 oLinePos = BlockDefine.GetLinePos(oCurPos, fControlRunDirection, fDistance * 1000);
    if (BlockDefine.Distance2(ref oLeftNextPos, ref oLinePos) < BlockDefine.Distance2(ref oRightNextPos, ref oLinePos))
    {
        nDirOffset = sm_nMinAlongWallAngleOffset;
    }
    else
    {
        nDirOffset = -sm_nMinAlongWallAngleOffset;
    }
}
/// <summary>
/// Mirrors _FindAlongWallNextPos, with two differences: the coefficient curve is based on 45 rather
/// than 30, and it scales the step length. For example, an offset of 80 takes a step shortened by
/// the ratio at 35, and any offset past 90 moves only 0.01 of fDistance. A candidate is accepted
/// when CheckColide returns true for the segment.
/// </summary>
private bool _FindAlongUnitNextPos(ref CFloatVector2 roCurPos, float fAirHeight, out CFloatVector2 roNextPos, float fControlRunDirection, int nCurDirOffset, int nDeltAngle, out int nNextDirOffset, float fDistance, out float fSpeedXiShu)
{
    roNextPos = roCurPos;
    nNextDirOffset = nCurDirOffset;
    fSpeedXiShu = 0;
    if (nDeltAngle > 0)
    {
        nNextDirOffset = nCurDirOffset - nDeltAngle;
        while (nNextDirOffset < 360)
        {
            float fFaceDirection = fControlRunDirection + nNextDirOffset;
            int nXiangDuiFangXiang = System.Math.Abs(nNextDirOffset);
            if (nXiangDuiFangXiang <= 60)
            {
                fSpeedXiShu = 1;
            }
            else if(nXiangDuiFangXiang <= 90)
            {
                double dAngle = (nXiangDuiFangXiang - 60) * 0.5;
                fSpeedXiShu = (float)BlockDefine.PolarSin(45 - dAngle) / (float)BlockDefine.PolarCos(45 - dAngle);
            }
            else
            {
                fSpeedXiShu = 0.01f;
            }
            roNextPos.m_fX = (float)(roCurPos.m_fX + fDistance * BlockDefine.Cos(fFaceDirection) * fSpeedXiShu);
            roNextPos.m_fY = (float)(roCurPos.m_fY + fDistance * BlockDefine.Sin(fFaceDirection) * fSpeedXiShu);
            if (m_pSceneBase.CheckColide(m_pUnitBase, ref roCurPos, ref roNextPos, false, true))
            {
                return true;
            }
            nNextDirOffset = nNextDirOffset + nDeltAngle;
        }
    }
    else
    {
        nDeltAngle = -nDeltAngle;
        nNextDirOffset = nCurDirOffset + nDeltAngle;
        while (nNextDirOffset > -360)
        {
            float fFaceDirection = fControlRunDirection + nNextDirOffset;
            int nXiangDuiFangXiang = System.Math.Abs(nNextDirOffset);
            if (nXiangDuiFangXiang <= 60)
            {
                fSpeedXiShu = 1;
            }
            else if(nXiangDuiFangXiang <= 90)
            {
                double dAngle = (nXiangDuiFangXiang - 60) * 0.5;
                fSpeedXiShu = (float)BlockDefine.PolarSin(45 - dAngle) / (float)BlockDefine.PolarCos(45 - dAngle);
            }
            else
            {
                fSpeedXiShu = 0.01f;
            }
            roNextPos.m_fX = (float)(roCurPos.m_fX + fDistance * BlockDefine.Cos(fFaceDirection) * fSpeedXiShu);
            roNextPos.m_fY = (float)(roCurPos.m_fY + fDistance * BlockDefine.Sin(fFaceDirection) * fSpeedXiShu);
            if (m_pSceneBase.CheckColide(m_pUnitBase, ref roCurPos, ref roNextPos, false, true))
            {
                return true;
            }
            nNextDirOffset = nNextDirOffset - nDeltAngle;
        }
    }
    return false;
}
    private void _StartNewAlongWall(float fMoveDistance)
{
    // An offset of 0 means the unit is running straight. That run is restarted from the current
    // position, with its distance and block-check progress reset.
    if (m_oMoveByDirectionData.m_nCurDirOffset == 0)
    {
        m_oMoveByDirectionData.m_oControlRunStartPos = m_oCurPos;
        m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = 0;
        m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = 0;
    }
    else
    {
        int nNextDirOffset = 0;
        int nDeltAngle = sm_nMinAlongWallAngleOffset;
        // The sweep turns in the same sense as the current offset, so a sidestep keeps to the side
        // it started on.
        if (m_oMoveByDirectionData.m_nCurDirOffset < 0)
        {
            nDeltAngle = -sm_nMinAlongWallAngleOffset;
        }
        // The chosen stop point and speed coefficient are written straight into the move data. No
        // ignore flag is passed, so the line-move check applies.
        if (!_FindAlongWallNextPos(ref m_oCurPos, m_fAirHeight + fMoveDistance * sm_fMaxSlope / 100, out m_oMoveByDirectionData.m_oAlongWallStopPos, m_oMoveByDirectionData.m_fControlRunDirection, m_oMoveByDirectionData.m_nCurDirOffset, nDeltAngle, out nNextDirOffset, fMoveDistance, out m_oMoveByDirectionData.m_fAlongWallSpeedXiShu))
        {
            // If no direction works, only the failure flag is set; the offset and stop point
            // fields are left for the caller to act on.
            m_oMoveByDirectionData.m_bAlongWallFail = true;
            return;
        }
        // When the sweep comes back to offset 0, the wall no longer blocks the control direction,
        // so straight running resumes with the same resets as above.
        if (nNextDirOffset == 0)
        {
            m_oMoveByDirectionData.m_nCurDirOffset = nNextDirOffset;
            m_oMoveByDirectionData.m_oControlRunStartPos = m_oCurPos;
            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = 0;
            m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = 0;
        }
        else
        {
            // Otherwise a new along-wall leg begins. Its total length is the distance to the stop
            // point found, and its progress, start stamp and start position are reset.
            m_oMoveByDirectionData.m_nCurDirOffset = nNextDirOffset;
            m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance = 0;
            m_oMoveByDirectionData.m_fAlongWallTotalDistance = (float)(BlockDefine.Distance(ref m_oCurPos, ref m_oMoveByDirectionData.m_oAlongWallStopPos));
            m_oMoveByDirectionData.m_dwStartAlongWallLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            m_oMoveByDirectionData.m_oAlongWallStartPos = m_oCurPos;
        }
    }
}
}
}
