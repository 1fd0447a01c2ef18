/*
 * Starts the unit's movement modes: following a given waypoint path, pathfinding to a destination
 * (reusing the current path where it can), navigating after another unit, and navigating to a
 * fixed point. It also keeps the list of time-dilatation spans. Each start method first cancels
 * smoothing and any pending server stop. If a move is already running it calls Update so m_oCurPos
 * is current, then releases the old mode's cached data. Next it fills the new mode's data and sets
 * m_eMoveMode, the durative state and optional server sync. When the server's start point is too
 * far from the client position, the code projects along the server's first segment and smooths
 * toward that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        // 直接移动到指定的坐标目的地
        public bool StartMoveByPath(
                    uint nServerTimeStamp,
                    List<CFloatVector2> oVecPath,
                    EMoveType eMoveType,
                    uint wMoveSubMode,
                    bool bDurative,
                    bool bNeedSyncToServer)
        {
            // Segment 0→1 is read unconditionally below, so a path of fewer than two points is
            // rejected before any state is touched.
            if (oVecPath.Count < 2)
            {
                return false;
            }
            CFloatVector2 roSrcPos = oVecPath[0];
            CFloatVector2 roNextPos = oVecPath[1];
            CFloatVector2 roDestPos = oVecPath[oVecPath.Count - 1];

            //移动目标点相同，不需要启动  想态目标相同,不需要启动
            if (m_eMoveMode == EBaseMoveMode.StartMoveByPath &&
                    MoveType == eMoveType &&
                    MoveSubType == wMoveSubMode &&
                    m_oMoveByPathData.m_oDestPos == roDestPos)
            {
                // Same mode, move type, subtype and final point counts as success without
                // restarting, even if the intermediate waypoints differ.
                return true;
            }
            // Any running position smoothing and any pending server-ordered stop would otherwise
            // keep acting on the new move.
            m_oSmoothProcessData.m_bSmoothProcessing = false;

            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            // Update advances the current movement to now, so m_oCurPos is the real position
            // before the old movement data is dropped.
            if (EBaseMoveMode.Stop != m_eMoveMode)//如果不是空闲状态，则更新一下数据
            {
                this.Update();
            }
            // Releases the cached per-mode data of the previous move, so the StartMoveByPath data
            // below starts fresh.
            this._ReleaseMoveDataCache();

            // The server start time is converted to local time so that elapsed time can be
            // measured against the local clock read next.
            uint dwStartLocalTimeStamp = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
            uint nCurTimestamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            CFloatVector2 roRealSrcPos = this.m_oCurPos;
            //从第一步出发,
            float fSpeed = m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, eMoveType, wMoveSubMode, 0f);
            // Distance2 is the same helper that other methods compare with a squared threshold, so
            // 100 here means the server's first point is more than 10 units from the client
            // position. Only then is a correction computed.
            if (BlockDefine.Distance2(roSrcPos, m_oCurPos) > 100)
            {
                CFloatVector2 oStartPos = new CFloatVector2();
                // Distance the server has already travelled along the first segment is speed times
                // elapsed local time. If the start time lies after the current time, the unsigned
                // difference wraps to a large value and the next point is chosen below.
                float fDistance = fSpeed * (nCurTimestamp - dwStartLocalTimeStamp);
                float fTotalDistance = (float)BlockDefine.Distance(ref roSrcPos, ref roNextPos);
                // Example: speed 0.01 per tick and 500 ticks elapsed gives 5; on a 20-unit segment
                // the start is a quarter of the way along. A 4-unit segment clamps to the next
                // point. This also covers a zero-length segment without dividing by zero.
                if (fDistance >= fTotalDistance)
                {
                    oStartPos = roNextPos;
                }
                else
                {
                    oStartPos.m_fX = roSrcPos.m_fX + (roNextPos.m_fX - roSrcPos.m_fX) * fDistance / fTotalDistance;
                    oStartPos.m_fY = roSrcPos.m_fY + (roNextPos.m_fY - roSrcPos.m_fY) * fDistance / fTotalDistance;
                }
                // Time to close the client-to-projected gap at the same speed, then the time left
                // from the projected point to the end of the segment. Example at speed 0.01: a gap
                // of 30 gives 3000 and a remainder of 15 gives 1500.
                uint smoothProcessEndTime = (uint)(BlockDefine.Distance(ref m_oCurPos, ref oStartPos) / fSpeed);
                uint dwRemainTime = (uint)(BlockDefine.Distance(ref oStartPos, ref roNextPos) / fSpeed);
                // 平滑的结束时间应为自已移动终点时间
                uint dwSmoothProcessTime = smoothProcessEndTime;
                // The smoothing is capped so it ends no later than the projected point reaches the
                // segment end. In the example above it becomes 1500.
                if (dwSmoothProcessTime > dwRemainTime)
                {
                    dwSmoothProcessTime = dwRemainTime;
                }

                // The smoothing follows the direction of the server's first segment. Its output
                // position becomes the first point of the stored path.
                float fAngle = BlockDefine.GetAngle(ref roSrcPos, ref roNextPos);
                CFloatVector2 oOutPos;
                this._StartSmoothProcess(ref oStartPos, out oOutPos, fSpeed, true, fAngle, dwSmoothProcessTime);
                roRealSrcPos = oOutPos;
            }

            // The stored path is a copy of the input whose first point is replaced by the real
            // start. Segment 0 therefore begins where the unit actually is, and the
            // current-segment length is measured from there.
            m_oMoveByPathData.m_oDestPos = oVecPath[oVecPath.Count - 1];
            m_oMoveByPathData.m_oVecPath.Clear();
            m_oMoveByPathData.m_oVecPath.AddRange(oVecPath);
            m_oMoveByPathData.m_oVecPath[0] = roRealSrcPos;
            m_oMoveByPathData.m_nCurPathIndex = 0;
            // Progress restarts at segment 0 with no distance covered. Update is expected to
            // advance m_nCurPathIndex and m_fLastSegmentUpdateDistance from these values.
            m_oMoveByPathData.m_fCurSegmentDistance = BlockDefine.Distance(m_oMoveByPathData.m_oVecPath[0], m_oMoveByPathData.m_oVecPath[1]);
            m_oMoveByPathData.m_fLastSegmentUpdateDistance = 0f;

            m_eMoveMode = EBaseMoveMode.StartMoveByPath;
            m_dwMoveStartServerTime = nServerTimeStamp; //这个时间要与mMoveRightTime一样
            m_eMoveType = eMoveType;
            m_dwMoveSubType = wMoveSubMode;

            // Later updates measure elapsed time from this local moment.
            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();


            // The durative state is cleared first and only rebuilt when bDurative is set, so a
            // non-durative move never inherits a previous one's state.
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            if (bDurative)
            {
                this._SetDurativeMoveState();
            }

            // The synced path is the stored one, which carries the corrected first point rather
            // than the caller's.
            if (bNeedSyncToServer)
            {
                //发持续普通移动的协议给服务器
                m_pSceneBase.SceneCallBack.SyncMoveByPath(m_pUnitBase, m_oMoveByPathData.m_oVecPath);
            }

            //发送开始移动消息
            this._PostStartMoveMessage();
            return true;
        }


        // 直接移动到指定的坐标目的地
        public bool StartMoveByPath(
                bool bFirst,
                uint nServerTimeStamp,
                CFloatVector2 oDestPos,
                EMoveType eMoveType,
                uint wMoveSubMode)
        {
            //移动目标点相同，不需要启动
            if (m_eMoveMode == EBaseMoveMode.StartMoveByPath &&
                    MoveType == eMoveType &&
                    MoveSubType == wMoveSubMode &&
                    m_oMoveByPathData.m_oDestPos == oDestPos)
            {
                // Already moving by path to the same point with the same type and subtype, so the
                // current path is kept.
                return true;
            }
            // Standing on the destination starts nothing and still reports success.
            if (this.m_oCurPos == oDestPos)
            {
                return true;
            }
            // A full pathfind from the current position runs on the first call, when no path is
            // stored, or when the destination is not the stored path's end. The results go into
            // the reusable oVecPath buffer.
            if (bFirst || m_oMoveByPathData.m_oVecPath.Count <= 0 || oDestPos != m_oMoveByPathData.m_oVecPath[m_oMoveByPathData.m_oVecPath.Count - 1])
            {
                this.oVecPath.Clear();
                this.m_pUnitBase.SceneBase.NavigateProxy.Navigate(this.m_pUnitBase.SceneBase.BlockInfo, this.m_pSceneBase.DynamicBlockProxy as CTileBaseDynamicBlockProxy, this.m_oCurPos, oDestPos, this.oVecPath, uint.MaxValue, true);
            }
            else
            {
                // Distance still left on the current segment: its length minus what has been
                // covered on it.
                double fToNextPathIndexDistance = m_oMoveByPathData.m_fCurSegmentDistance - m_oMoveByPathData.m_fLastSegmentUpdateDistance;
                // Skips ahead over waypoints closer than sm_fRestartNavigateDistance, adding each
                // segment's length, so the local repath aims at a waypoint far enough ahead.
                // Example: with 3 left on the current segment, a threshold of 10 and following
                // segments of 4 and 6, the index moves twice.
                while (fToNextPathIndexDistance < sm_fRestartNavigateDistance)
                {
                    m_oMoveByPathData.m_nCurPathIndex++;
                    // No point follows the new index, so the walk has run past the end of the
                    // stored path.
                    if (m_oMoveByPathData.m_nCurPathIndex + 1 > m_oMoveByPathData.m_oVecPath.Count - 1)
                    {
                        break;
                    }
                    fToNextPathIndexDistance += BlockDefine.Distance(m_oMoveByPathData.m_oVecPath[m_oMoveByPathData.m_nCurPathIndex], m_oMoveByPathData.m_oVecPath[m_oMoveByPathData.m_nCurPathIndex + 1]);
                }
                // Nothing reusable remains ahead, so a full pathfind to the destination is run
                // instead.
                if (m_oMoveByPathData.m_nCurPathIndex + 1 > m_oMoveByPathData.m_oVecPath.Count - 1)
                {
                    oVecPath.Clear();
                    this.m_pUnitBase.SceneBase.NavigateProxy.Navigate(this.m_pUnitBase.SceneBase.BlockInfo, this.m_pSceneBase.DynamicBlockProxy as CTileBaseDynamicBlockProxy, this.m_oCurPos, oDestPos, oVecPath, uint.MaxValue, true);
                }
                else
                {
                    // Pathfinds only to the chosen waypoint and then appends the stored points
                    // after it. Example: with 6 stored points and index 2, the route goes to point
                    // 3 and points 4 and 5 are appended.
                    CFloatVector2 oTempPos = m_oMoveByPathData.m_oVecPath[m_oMoveByPathData.m_nCurPathIndex + 1];
                    this.oVecPath.Clear();
                    this.m_pUnitBase.SceneBase.NavigateProxy.Navigate(this.m_pUnitBase.SceneBase.BlockInfo, this.m_pSceneBase.DynamicBlockProxy as CTileBaseDynamicBlockProxy, this.m_oCurPos, oTempPos, oVecPath, uint.MaxValue, true);
                    // If the short pathfind yields no segment, it falls back to a full pathfind to
                    // the destination.
                    if (oVecPath.Count < 2)
                    {
                        oVecPath.Clear();
                        this.m_pUnitBase.SceneBase.NavigateProxy.Navigate(this.m_pUnitBase.SceneBase.BlockInfo, this.m_pSceneBase.DynamicBlockProxy as CTileBaseDynamicBlockProxy, this.m_oCurPos, oDestPos, oVecPath, uint.MaxValue, true);
                    }
                    else
                    {
                        for (int i = m_oMoveByPathData.m_nCurPathIndex + 2; i < m_oMoveByPathData.m_oVecPath.Count; i++)
                        {
                            oVecPath.Add(m_oMoveByPathData.m_oVecPath[i]);
                        }
                    }
                }
            }

            // Without at least two points there is no move. On a repeat call a durative path-move
            // state is set to Stop so it is not resumed. Otherwise the built path goes to the path
            // overload as a durative move that is always synced to the server.
            if (oVecPath.Count < 2)
            {
                if (!bFirst)
                {
                    if (m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartMoveByPath)
                    {
                        m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
                    }
                }
                return false;
            }

            //这里是持续移动,就需要有状态来维持了
            return this.StartMoveByPath(nServerTimeStamp, oVecPath, eMoveType, wMoveSubMode, true, true);
        }

        /// <summary>
        /// Puts the navigate data into straight-line mode from roSrcPos to its destination at the
        /// given local start time, clearing distance covered and the block-check index. The result
        /// is always true.
        /// </summary>
        private bool _StartNewLineMoveForNavigateMove(ref CFloatVector2 roSrcPos, uint dwStartLocalTimeStamp, ref SNavigateMoveToDest roNavigateMoveToDest)
        {
            roNavigateMoveToDest.m_bLineMoveToDest = true;
            roNavigateMoveToDest.m_oStartPos = roSrcPos;
            roNavigateMoveToDest.m_nCurHasCheckBlockIndex = 0;
            // The facing only changes when the two points differ, because a zero-length line has
            // no angle. Otherwise the previous facing is kept and used for the step offsets below.
            if (roSrcPos != roNavigateMoveToDest.m_oDestPos)
            {
                m_fFaceDirection = BlockDefine.GetAngle(ref roSrcPos, ref roNavigateMoveToDest.m_oDestPos);
            }
            roNavigateMoveToDest.m_dwStartLocalTimeStamp = dwStartLocalTimeStamp;
            roNavigateMoveToDest.m_fLastUpdateDistance = 0;
            // A move whose start equals its destination gets a total distance of zero rather than
            // a measured one.
            if (roSrcPos != roNavigateMoveToDest.m_oDestPos)
            {
                roNavigateMoveToDest.m_fTotalDistance = BlockDefine.Distance(ref roNavigateMoveToDest.m_oStartPos, ref roNavigateMoveToDest.m_oDestPos);
            }
            else
            {
                roNavigateMoveToDest.m_fTotalDistance = 0f;
            }
            roNavigateMoveToDest.m_nCurHasCheckBlockIndex = 0;
            // Offsets of one sm_fMinCheckDistance step along the facing, used to walk the line in
            // fixed increments. Example: at angle 0 with step 1 they are (1, 0).
            roNavigateMoveToDest.m_fDiscreteSegmentDeltaX = BlockDefine.sm_fMinCheckDistance * BlockDefine.Cos(this.m_fFaceDirection);
            roNavigateMoveToDest.m_fDiscreteSegmentDeltaY = BlockDefine.sm_fMinCheckDistance * BlockDefine.Sin(this.m_fFaceDirection);
            return true;
        }
        // 第一次StartNavigateMove的函数
        private bool _StartNewNavigateMoveForNavigateMove(
            ref SNavigateMoveToDest roNavigateMoveToDest)
        {
            // Switches the navigate data from straight-line to pathfound mode. A recent failure
            // blocks a retry until sm_nNavigateFailIntervalTime has passed; a stored failure time
            // of 0 means no recent failure.
            if (roNavigateMoveToDest.m_dwLastNavigateFailLocalTimeStamp != 0 && m_pSceneBase.SceneCallBack.GetCurTimeStamp() - roNavigateMoveToDest.m_dwLastNavigateFailLocalTimeStamp < sm_nNavigateFailIntervalTime)
            {
                return false;
            }
            // The current position is overwritten with m_oCurCanStandPos before pathfinding and is
            // passed by reference to AdientNavigate.
            m_oCurPos = m_oCurCanStandPos;//开始寻路将模拟点作为起点
            // 由于服务器的时间轴是保证正确的，所以客户端为了保证客户端模拟出的位置和服务器端模拟出的位置在大方向上
            // 与服务器端一致，客户端固定只移动服务器端寻路算法计算出的时间的一半的距离，也就是假设客户端模拟的方向和
            // 服务器的一致
            uint dwMaxMoveDistance =
                    (uint)(m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, m_dwMoveSubType, 0f) * sm_dwNavigateMinMoveTime) / 2; // 单次移动的最大距离
            // Each pathfind is limited to half of speed times sm_dwNavigateMinMoveTime. The
            // product is truncated to uint before halving; for example, speed 0.005 and time 2000
            // give 10, then 5.
            if (!m_pSceneBase.AdientNavigate(m_pUnitBase,
                    ref m_oCurPos,
                    ref roNavigateMoveToDest.m_oDestPos,
                    roNavigateMoveToDest.m_oVecPath,
                    dwMaxMoveDistance,
                    sm_dwNavigateMaxMoveDistance,
                    sm_dwNavigateAdientDistance,
                    true))
            {
                // A failure is timestamped for the throttle only while the current position
                // differs from the destination. Otherwise the stamp is cleared so the next call is
                // not delayed.
                if (m_oCurPos != roNavigateMoveToDest.m_oDestPos)
                {
                    roNavigateMoveToDest.m_dwLastNavigateFailLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
                }
                else
                {
                    roNavigateMoveToDest.m_dwLastNavigateFailLocalTimeStamp = 0;
                }
                return false;
            }
            // On success the data leaves line mode and the move restarts at segment 0 from now.
            // Both path[0] and path[1] are read, so a successful pathfind must return at least two
            // points.
            roNavigateMoveToDest.m_dwLastNavigateFailLocalTimeStamp = 0;
            roNavigateMoveToDest.m_bLineMoveToDest = false;
            m_fFaceDirection = BlockDefine.GetAngle(roNavigateMoveToDest.m_oVecPath[0], roNavigateMoveToDest.m_oVecPath[1]);
            roNavigateMoveToDest.m_dwStartLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            roNavigateMoveToDest.m_nCurPathIndex = 0;
            roNavigateMoveToDest.m_fCurSegmentDistance = BlockDefine.Distance(roNavigateMoveToDest.m_oVecPath[0], roNavigateMoveToDest.m_oVecPath[1]);
            roNavigateMoveToDest.m_fLastSegmentUpdateDistance = 0f;

            return true;
        }

        /// <summary>
        /// Alternates the navigate mode. From straight-line mode it tries a pathfind and returns
        /// false if that fails or is throttled; from pathfound mode it falls back to a straight
        /// line from the current position starting now.
        /// </summary>
        private bool _SelectNavigateMoveToDestMode(
                ref SNavigateMoveToDest roNavigateMoveToDest)
        {
            if (roNavigateMoveToDest.m_bLineMoveToDest)     // 如果是沿直线移动，则此下直接调用寻路算法
            {
                if (!_StartNewNavigateMoveForNavigateMove(
                        ref roNavigateMoveToDest))
                {
                    return false;
                }
                return true;
            }

            // The straight-line setup always succeeds, so its result is not checked.
            _StartNewLineMoveForNavigateMove(
                    ref m_oCurPos,
                    this.m_pSceneBase.SceneCallBack.GetCurTimeStamp(),
                    ref roNavigateMoveToDest);
            return true;
        }

        /// <summary>
        /// Starts chasing another unit, keeping between fMinKeepDistance and fMaxKeepDistance at an
        /// angle reserved on that unit. The destination is a standable point near it, re-evaluated
        /// every dwUpdateDestIntervalTime from the time stored below.
        /// </summary>
        public bool StartNavigateMoveFollowUnit(
                uint nServerTimeStamp,
                CFloatVector2 roSrcPos, //开始的路线
                CFloatVector2 roNextPos,
                CUnitBase pFollowUnitBase,
                float fMinKeepDistance,
                float fMaxKeepDistance,
                uint dwUpdateDestIntervalTime,
                EMoveType eMoveType,
                uint wMoveSubMode,
                short shFollowAngle, // 追击方向
                bool bDurative,
                bool bNeedSyncToServer)        // 是否需要通知服务器端
        {
            // A missing target or one no longer in the scene starts nothing and returns false.
            if (pFollowUnitBase == null)
            {
                return false;
            }
            if (!pFollowUnitBase.IsInScene)
            {
                return false;
            }
            // The same chase is kept when mode, target, max keep distance, interval, type and
            // subtype match and the server start is within the smoothing threshold. The min keep
            // distance and angle are not compared.
            if (EBaseMoveMode.StartNavigateMoveFollowUnit == m_eMoveMode
                    && m_oNavigateMoveFollowUnit.m_pFollowUnitBase == pFollowUnitBase
                    && m_oNavigateMoveFollowUnit.m_fMaxKeepDistance == fMaxKeepDistance
                    && m_oNavigateMoveFollowUnit.m_dwUpdateDestIntervalTime == dwUpdateDestIntervalTime
                    && this.MoveType == eMoveType
                    && this.MoveSubType == wMoveSubMode
                    && BlockDefine.Distance2(roSrcPos, m_oCurPos) < sm_fSmoothProcessThreshold * sm_fSmoothProcessThreshold)
            {
                return true;
            }

            // Same preparation as the other start methods: stop smoothing and pending server
            // stops, bring the old move up to date, and release its cached data.
            this.m_oSmoothProcessData.m_bSmoothProcessing = false;

            this.m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            if (this.m_eMoveMode != EBaseMoveMode.Stop)
            {
                this.Update();
            }
            this._ReleaseMoveDataCache();

            // The follow data comes from a pooled cache and must go back to
            // NavigateMoveFollowUnitCacheMgr if the start fails. The wait deadline is reset to 0,
            // meaning no wait.
            m_oNavigateMoveFollowUnit = m_pSceneBase.NavigateMoveFollowUnitCacheMgr.GetObj();
            m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_dwWaitServerEndTimeStamp = 0;

            uint dwStartLocalTimeStamp = this.m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
            // 如果客户端位置和服务器端下发的位置相差超过阈值，则从新的位置开始移动目的地(不考虑跟随移动)
            uint nCurTimeStamp = this.m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            CFloatVector2 roRealSrcPos = this.m_oCurPos;
            uint dwMoveStartTimeStamp = nCurTimeStamp;
            // The server start is projected along its first segment exactly as in the path
            // version. The target's position then decides whether the client catches up or waits.
            if (BlockDefine.Distance2(roSrcPos, m_oCurPos) > sm_fSmoothProcessThreshold * sm_fSmoothProcessThreshold)
            {
                // 追击服务器的等待时间很可能因为网络延时，无法准确计算
                // 目前先简化处理为，如果客户端的位置还在追击目标的后边，则仍然继续按追击的位置处理，
                // 同时加长追击目标的等待时间，以使客户端能逐渐逼近追击目标点
                // 如果客户端的位置已在追击目标的前边，则不处理，直接用客户端的当前位置移动
                CFloatVector2 oStartPos = new CFloatVector2();
                float fSpeed = m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, eMoveType, wMoveSubMode, 0f);
                float fDistance = fSpeed * (nCurTimeStamp - dwStartLocalTimeStamp);
                float fTotalDistance = (float)BlockDefine.Distance(ref roSrcPos, ref roNextPos);
                if (fDistance >= fTotalDistance)
                {
                    oStartPos = roNextPos;
                }
                else
                {
                    oStartPos.m_fX = roSrcPos.m_fX + (roNextPos.m_fX - roSrcPos.m_fX) * fDistance / fTotalDistance;
                    oStartPos.m_fY = roSrcPos.m_fY + (roNextPos.m_fY - roSrcPos.m_fY) * fDistance / fTotalDistance;
                }
                CFloatVector2 roFollowUnitPos = pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos;
                // The projected point is no farther from the target than the client, so the client
                // is behind. It smooths to the projected point and delays its move start by the
                // smoothing time.
                if (BlockDefine.Distance2(ref oStartPos, ref roFollowUnitPos) <= BlockDefine.Distance2(ref m_oCurPos, ref roFollowUnitPos))
                {
                    uint smoothProcessEndTime = (uint)(BlockDefine.Distance(ref m_oCurPos, ref oStartPos) / fSpeed);
                    uint dwRemainTime = (uint)(BlockDefine.Distance(ref oStartPos, ref roNextPos) / fSpeed);
                    // 平滑的结束时间应为自已移动终点时间
                    uint dwSmoothProcessTime = smoothProcessEndTime;
                    if (dwSmoothProcessTime > dwRemainTime)
                    {
                        dwSmoothProcessTime = dwRemainTime;
                    }

                    float fAngle = BlockDefine.GetAngle(ref roSrcPos, ref roNextPos);
                    CFloatVector2 oOutPos;
                    this._StartSmoothProcess(ref oStartPos, out oOutPos, fSpeed, true, fAngle, dwSmoothProcessTime);
                    roRealSrcPos = oOutPos;
                    dwMoveStartTimeStamp = nCurTimeStamp + dwSmoothProcessTime;
                }
                else
                {
                    // The client is ahead of the server's projection, so it moves slowed until the
                    // wait deadline.
                    m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_dwWaitServerEndTimeStamp = nCurTimeStamp + sm_dwNavigateFollowUnitWaitServerTime;
                    float result = (float)(BlockDefine.Distance(ref oStartPos, ref roFollowUnitPos) - BlockDefine.Distance(ref m_oCurPos, ref roFollowUnitPos));
                    // The wait coefficient is S*T/(gap+S*T), where gap is how much farther the
                    // projected point is from the target. Example: speed 0.01 and wait time 1000
                    // give S*T=10; a gap of 5 gives 10/15 ≈ 0.67.
                    m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_fWaitServerSpeedXiShu = fSpeed * sm_dwNavigateFollowUnitWaitServerTime / (result + fSpeed * sm_dwNavigateFollowUnitWaitServerTime);
                }
            }

            // 开始追击
            m_oNavigateMoveFollowUnit.m_bNeedSyncToServer = bNeedSyncToServer;
            m_oNavigateMoveFollowUnit.m_dwLastSyncToServerTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_oVecPath.Clear();
            // The angle is marked invalid until one is reserved, so the failure path only releases
            // an angle actually taken.
            m_oNavigateMoveFollowUnit.m_bAngleToFollowUnitValid = false;
            m_oNavigateMoveFollowUnit.m_bIsStartMoving = true;
            m_oNavigateMoveFollowUnit.m_bStartWaitStopForDistance = false;
            m_oNavigateMoveFollowUnit.m_fMinKeepDistance = fMinKeepDistance;
            // Squared keep distances are cached so they can be compared with squared distances
            // without a square root.
            m_oNavigateMoveFollowUnit.m_fMinKeepDistance2 = fMinKeepDistance * fMinKeepDistance;
            m_oNavigateMoveFollowUnit.m_fMaxKeepDistance = fMaxKeepDistance;
            m_oNavigateMoveFollowUnit.m_fMaxKeepDistance2 = fMaxKeepDistance * fMaxKeepDistance;
            m_oNavigateMoveFollowUnit.m_pFollowUnitBase = pFollowUnitBase;
            m_oNavigateMoveFollowUnit.m_dwUpdateDestIntervalTime = dwUpdateDestIntervalTime;
            // The destination update timer starts at the move start, which includes any smoothing
            // delay.
            m_oNavigateMoveFollowUnit.m_dwLastUpdateDestTime = dwMoveStartTimeStamp;
            // A non-negative angle is a forced chase direction that is registered on the target. A
            // negative value asks the target for an angle based on the server start point.
            if (shFollowAngle >= 0)
            {
                // 如果强制指定了追击方向
                pFollowUnitBase.MoveController.BaseMoveController.AddFollowAngle(shFollowAngle);
                m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit = shFollowAngle;
            }
            else
            {
                m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit = pFollowUnitBase.MoveController.BaseMoveController.GetFollowAngle(ref roSrcPos);
            }
            m_oNavigateMoveFollowUnit.m_bAngleToFollowUnitValid = true;
            m_oNavigateMoveFollowUnit.m_fSpeedXiShu = 1f;
            m_oNavigateMoveFollowUnit.m_oFollowUnitPos = pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos;

            // The scene is asked for a standable point around the target at the reserved angle,
            // one unit inside the max keep distance and checked in sm_fMinCheckDistance steps. It
            // is written straight into the follow destination.
            m_pSceneBase.GetCanStandPoint(
                                        m_pUnitBase,
                                        ref pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos,
                                        pFollowUnitBase.MoveController.BaseMoveController.AirHeight,
                                        out m_oNavigateMoveFollowUnit.m_oDestPos,
                                        m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit,
                                        fMaxKeepDistance - 1,
                                        BlockDefine.sm_fMinCheckDistance,
                                        m_pSceneBase.DynamicBlockProxy);

            // 直接启动移向目的地
            if (!this._StartNavigateMoveToDest(EBaseMoveMode.StartNavigateMoveFollowUnit, ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest, dwMoveStartTimeStamp, ref roRealSrcPos,
                    ref m_oNavigateMoveFollowUnit.m_oDestPos, eMoveType, wMoveSubMode))
            {
                // On failure the reserved angle is returned to the target, the pooled object
                // released and the field nulled. If a mode is still set, the unit is stopped.
                if (m_oNavigateMoveFollowUnit.m_bAngleToFollowUnitValid)
                {
                    m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.
                            ReleaseFollowAngle(m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit);
                    m_oNavigateMoveFollowUnit.m_bAngleToFollowUnitValid = false;
                }
                m_pSceneBase.NavigateMoveFollowUnitCacheMgr.Release(m_oNavigateMoveFollowUnit);
                m_oNavigateMoveFollowUnit = null;
                if (EBaseMoveMode.Stop != m_eMoveMode)
                {
                    m_eMoveMode = EBaseMoveMode.Stop;
                    this._RealyStopFirstMove();
                }
                return false;
            }
            // Durative state is rebuilt only on success. The sync sends the angle actually
            // reserved, which may differ from shFollowAngle when that was negative.
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            if (bDurative)
            {
                this._SetDurativeMoveState();
            }

            if (bNeedSyncToServer)
            {
                m_pSceneBase.SceneCallBack.SyncNavigateMoveFollowUnit(this.m_pUnitBase, pFollowUnitBase.UnitID, fMinKeepDistance, fMaxKeepDistance, dwUpdateDestIntervalTime, eMoveType, wMoveSubMode, m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit);
            }
            return true;
        }

        /// <summary>
        /// Common start for both navigate modes: stores the destination, clears the path and begins
        /// in straight-line mode at the given local time. The start time goes back to server time,
        /// so a smoothing delay shows up as a later server start. The result is always true.
        /// </summary>
        private bool _StartNavigateMoveToDest(
                EBaseMoveMode eBaseMoveMode,
                ref SNavigateMoveToDest roNavigateMoveToDest,
                uint dwStartLocalTimeStamp,
                ref CFloatVector2 roSrcPos,
                ref CFloatVector2 roDestPos,
                EMoveType eMoveType,
                uint wMoveSubMode)
        {
            // Clearing the failure stamp lets the first pathfind in this move run without
            // throttling.
            roNavigateMoveToDest.m_dwLastNavigateFailLocalTimeStamp = 0;
            roNavigateMoveToDest.m_oDestPos = roDestPos;
            roNavigateMoveToDest.m_oVecPath.Clear();
            _StartNewLineMoveForNavigateMove(
                    ref roSrcPos,
                    dwStartLocalTimeStamp,
                    ref roNavigateMoveToDest);
            m_eMoveMode = eBaseMoveMode;
            m_eMoveType = eMoveType;
            m_dwMoveStartServerTime = m_pSceneBase.LocalTime2ServerTime(dwStartLocalTimeStamp);
            m_dwMoveSubType = wMoveSubMode;
            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

            //发送开始移动消息
            this._PostStartMoveMessage();
            return true;
        }

        // 移动到某个目的地，需要调用步伐控制子系统进行避障
        public bool StartNavigateMoveToDest(
                uint nServerTimeStamp,
                ref CFloatVector2 roSrcPos,
                ref CFloatVector2 roNextPos,
                ref CFloatVector2 roDestPos,
                EMoveType eMoveType,
                uint dwMoveSubMode,
                bool bDurative,
                bool bNeedSyncToServer)
        {
            // Same destination, type and subtype with a server start near the client keeps the
            // current navigation.
            if (EBaseMoveMode.StartNavigateMoveToDest == m_eMoveMode
                    && m_oNavigateMoveToDest.m_oDestPos == roDestPos
                    && MoveType == eMoveType
                    && MoveSubType == dwMoveSubMode
                    && BlockDefine.Distance2(roSrcPos, m_oCurPos) < sm_fSmoothProcessThreshold * sm_fSmoothProcessThreshold)
            {
                return true;
            }
            // Standing on the destination starts nothing and still reports success.
            if (this.m_oCurPos == roDestPos)
            {
                return true;
            }
            m_oSmoothProcessData.m_bSmoothProcessing = false;

            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            if (EBaseMoveMode.Stop != m_eMoveMode)
            {
                this.Update();
            }
            // When already navigating to a destination, the pooled object is reused in place.
            // Otherwise the old mode's data is released and a fresh object is taken from the
            // cache.
            if (EBaseMoveMode.StartNavigateMoveToDest != m_eMoveMode)
            {
                this._ReleaseMoveDataCache();
                m_oNavigateMoveToDest = m_pSceneBase.NavigateMoveToDestCacheMgr.GetObj();
                m_oNavigateMoveToDest.m_oVecPath.Clear();
            }
            // Sync time and wait deadline restart with each call, even when the object is reused.
            m_oNavigateMoveToDest.m_dwLastSyncToServerTime = this.m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            m_oNavigateMoveToDest.m_dwWaitServerEndTimeStamp = 0;
            m_oNavigateMoveToDest.m_bNeedSyncToServer = bNeedSyncToServer;
            uint dwStartLocalTimeStamp = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
            //如果客户端的路程和服务器传过来的空间距离大于多少，直接位移
            uint nCurTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            CFloatVector2 roRealSrcPos = this.m_oCurPos;
            uint dwMoveStartTimeStamp = nCurTimeStamp;

            // Projection and smoothing are the same as in the follow version, with the destination
            // taking the place of the followed unit's position.
            if (BlockDefine.Distance2(roSrcPos, m_oCurPos) > sm_fSmoothProcessThreshold * sm_fSmoothProcessThreshold)
            {
                // 追击服务器的等待时间很可能因为网络延时，无法准确计算
                // 目前先简化处理为，如果客户端的位置还在追击目标的后边，则仍然继续按追击的位置处理，
                // 同时加长追击目标的等待时间，以使客户端能逐渐逼近追击目标点
                // 如果客户端的位置已在追击目标的前边，则不处理，直接用客户端的当前位置移动
                CFloatVector2 oStartPos = new CFloatVector2();
                float fSpeed = m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, eMoveType, dwMoveSubMode, 0f);
                float fDistance = fSpeed * (nCurTimeStamp - dwStartLocalTimeStamp);
                float fTotalDistance = (float)BlockDefine.Distance(ref roSrcPos, ref roNextPos);
                if (fDistance >= fTotalDistance)
                {
                    oStartPos = roNextPos;
                }
                else
                {
                    oStartPos.m_fX = roSrcPos.m_fX + (roNextPos.m_fX - roSrcPos.m_fX) * fDistance / fTotalDistance;
                    oStartPos.m_fY = roSrcPos.m_fY + (roNextPos.m_fY - roSrcPos.m_fY) * fDistance / fTotalDistance;
                }
                CFloatVector2 roFollowUnitPos = roDestPos;
                if (BlockDefine.Distance2(ref oStartPos, ref roFollowUnitPos) <= BlockDefine.Distance2(ref m_oCurPos, ref roFollowUnitPos))
                {
                    uint smoothProcessEndTime = (uint)(BlockDefine.Distance(ref m_oCurPos, ref oStartPos) / fSpeed);
                    uint dwRemainTime = (uint)(BlockDefine.Distance(ref oStartPos, ref roNextPos) / fSpeed);
                    // 平滑的结束时间应为自已移动终点时间
                    uint dwSmoothProcessTime = smoothProcessEndTime;
                    if (dwSmoothProcessTime > dwRemainTime)
                    {
                        dwSmoothProcessTime = dwRemainTime;
                    }

                    float fAngle = BlockDefine.GetAngle(ref roSrcPos, ref roNextPos);
                    CFloatVector2 oOutPos;
                    this._StartSmoothProcess(ref oStartPos, out oOutPos, fSpeed, true, fAngle, dwSmoothProcessTime);
                    roRealSrcPos = oOutPos;
                    dwMoveStartTimeStamp = nCurTimeStamp + dwSmoothProcessTime;
                }
                else
                {
                    // The client is already closer to the destination than the server's
                    // projection, so it waits with a slowing coefficient computed from the same
                    // formula.
                    m_oNavigateMoveToDest.m_dwWaitServerEndTimeStamp = nCurTimeStamp + sm_dwNavigateFollowUnitWaitServerTime;
                    float result = (float)(BlockDefine.Distance(ref oStartPos, ref roFollowUnitPos) - BlockDefine.Distance(ref m_oCurPos, ref roFollowUnitPos));
                    m_oNavigateMoveToDest.m_fWaitServerSpeedXiShu = fSpeed * sm_dwNavigateFollowUnitWaitServerTime / (result + fSpeed * sm_dwNavigateFollowUnitWaitServerTime);

                }
            }
            if (!this._StartNavigateMoveToDest(EBaseMoveMode.StartNavigateMoveToDest, ref m_oNavigateMoveToDest, dwMoveStartTimeStamp, ref roRealSrcPos, ref roDestPos,
                    eMoveType, dwMoveSubMode))
            {
                // The pooled object is returned and the field nulled so no later code reads a
                // released entry.
                m_pSceneBase.NavigateMoveToDestCacheMgr.Release(m_oNavigateMoveToDest);
                m_oNavigateMoveToDest = null;
                if (EBaseMoveMode.Stop != m_eMoveMode)
                {
                    m_eMoveMode = EBaseMoveMode.Stop;
                    this._RealyStopFirstMove();
                    return false;
                }
                return false;
            }
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            if (bDurative)
            {
                this._SetDurativeMoveState();
            }
            if (bNeedSyncToServer)
            {
                this.m_pSceneBase.SceneCallBack.SyncNavigateMoveToDest(this.m_pUnitBase, roDestPos, eMoveType, dwMoveSubMode);
            }
            return true;
        }

        /// <summary>
        ///在dwStartTimeStamp指定的时间点设置一个时间膨胀或减慢
        ///该时间点的float值为fCoef,直到该时间点的终止时间dwStopTimeStamp
        ///之后队列中不再使用该fCoef时间系数
        /// </summary>
        /// <param name="dwStartTimeStamp"></param>
        /// <param name="dwDuration"></param>
        /// <param name="fCoef"></param>
        public void SetTimeDilatation(uint dwStartTimeStamp, uint dwDuration, float fCoef, bool bFreeze = false)
        {
            // A zero-length span would add nothing, so it is ignored.
            if (dwDuration == 0) return;
            STimeDilatationData data = new STimeDilatationData();
            data.m_dwStartTimeStamp = dwStartTimeStamp;
            // The span covers [start, start + duration).
            data.m_dwStopTimeStamp = dwStartTimeStamp + dwDuration;
            data.m_fCoef = fCoef;
            data.m_bFreeze = bFreeze;
            if (m_oVecTimeDilatation.Count > 0)
            {
                // STimeDilatationData is a reference type (its fields are assigned through the
                // list indexer below), so changing tempData edits the stored last entry.
                STimeDilatationData tempData = m_oVecTimeDilatation[m_oVecTimeDilatation.Count - 1];
                //此次速度变化开始时间不能小于上次速度变化结束时间
                if (tempData.m_dwStopTimeStamp > dwStartTimeStamp)
                {
                    // Only the last entry is trimmed, so a new span cuts off the latest one.
                    // Example: last [1000,3000) and a new start at 2000 gives [1000,2000).
                    tempData.m_dwStopTimeStamp = dwStartTimeStamp;
                }
            }
            //添加此次vector
            m_oVecTimeDilatation.Add(data);
            // In multi-move mode every child controller receives the same span, so their timing
            // stays in step with this one.
            if (this.m_eMoveMode == EBaseMoveMode.MultiBaseMove && this.m_oMultiBaseMoveData != null)
            {
                foreach (CBaseMoveController roBaseMove in m_oMultiBaseMoveData.m_oBaseMoveControllers)
                {
                    roBaseMove.SetTimeDilatation(dwStartTimeStamp, dwDuration, fCoef, bFreeze);
                }
            }
        }

        /// <summary>
        /// 清除m_oVecTimeDilatation队列中，所有的dwTimeStamp之前的速度变化
        /// </summary>
        /// <param name="dwTimeStamp"></param>
        public void ClearOldTimeDilatation(uint dwTimeStamp, bool bFreeze = false)
        {
            // Walking backwards keeps RemoveAt from shifting entries that have not been visited
            // yet.
            for (int i = m_oVecTimeDilatation.Count - 1; i >= 0; i--)
            {
                //如果此次速度改变整个在dwTimeStamp之前，就清除掉
                if (m_oVecTimeDilatation[i].m_dwStopTimeStamp <= dwTimeStamp)
                {
                    m_oVecTimeDilatation.RemoveAt(i);
                }
                //如果此次速度改变部分在dwTimeStamp之前，则把该项的结束时间设为dwTimeStamp
                else if (bFreeze == m_oVecTimeDilatation[i].m_bFreeze && m_oVecTimeDilatation[i].m_dwStartTimeStamp < dwTimeStamp)
                {
                    // Only entries whose freeze flag matches bFreeze are cut. Example: [1000,3000)
                    // with time 2000 becomes [1000,2000), while entries starting at or after the
                    // time are left as they are.
                    m_oVecTimeDilatation[i].m_dwStopTimeStamp = dwTimeStamp;
                }
            }
            //若为多项移动,还要清掉各子移动中的速度变化数据
            if (EBaseMoveMode.MultiBaseMove == m_eMoveMode && null != m_oMultiBaseMoveData)
            {
                foreach (CBaseMoveController oBaseMove in m_oMultiBaseMoveData.m_oBaseMoveControllers)
                {
                    oBaseMove.ClearOldTimeDilatation(dwTimeStamp, bFreeze);
                }
            }
        }
        /// <summary>
        /// Merges one coefficient into a per-time frame in a sorted map. A 0 is counted in
        /// m_nCoefZero instead of being multiplied in, and -1 undoes one such count.
        /// </summary>
        private void SetTime2Dilatation(
                ref SortedDictionary<uint, STimeDilatationFrame> roTime2Dilatation,
                uint dwTime,
                float fCoef)
        {
            if (roTime2Dilatation.ContainsKey(dwTime))
            {
                // Example: 0 then -1 at the same time brings the zero count back to 0. 0.5 then 2
                // leaves the product at 1.
                if (fCoef == 0.0f)
                {
                    roTime2Dilatation[dwTime].m_nCoefZero++;
                }
                else if (fCoef == -1.0f)
                {
                    roTime2Dilatation[dwTime].m_nCoefZero--;
                }
                else
                {
                    roTime2Dilatation[dwTime].m_fCoef *= fCoef;
                }
            }
            else
            {
                // A new frame starts at coefficient 1 when the value is 0 or -1, carrying only the
                // count (+1 or -1). Any other value becomes the coefficient with a zero count of
                // 0.
                STimeDilatationFrame oData = new STimeDilatationFrame();
                if (fCoef == 0.0f)
                {
                    oData.m_fCoef = 1f;
                    oData.m_nCoefZero = 1;
                }
                else if (fCoef == -1.0f)
                {
                    oData.m_fCoef = 1f;
                    oData.m_nCoefZero = -1;
                }
                else
                {
                    oData.m_fCoef = fCoef;
                    oData.m_nCoefZero = 0;
                }
                roTime2Dilatation.Add(dwTime, oData);
            }
        }
    }
}
