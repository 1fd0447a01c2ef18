/*
 * Reads and updates a unit's movement state: position, facing, air height, the active base move
 * mode and that mode's pooled data object. Each Sync...State method overwrites local state with a
 * received snapshot. It clears smoothing and any pending forced stop, takes a new data object from
 * the scene's cache manager only when the mode changes, then calls _PostStartMoveMessage. Queries
 * such as MoveType, IsStopMove, IsIgnoreUnitColide and GetRemainTime read whichever mode data is
 * active. GetFollowAngle hands out spread-out approach angles around this unit from a sorted list
 * of taken angles, which callers must release.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OBBENOR {
    public partial class CBaseMoveController : IRecyclable {
        /// <summary>
        /// Records a stop that has not been applied yet: target position, facing and the local time
        /// it was requested. Every Sync...State method below clears m_bHasWaitStopMove, so a later
        /// state sync cancels this pending stop. The method always returns true.
        /// </summary>
        public bool ForceStopMoveByServer(uint nServerTimeStamp, float fX, float fY, float fDirection) {
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = true;
            m_oWaitStopMoveByServer.m_bHasSyncFace = true;
            m_oWaitStopMoveByServer.m_fX = fX;
            m_oWaitStopMoveByServer.m_fY = fY;
            m_oWaitStopMoveByServer.m_fFace = fDirection;
            // The start time comes from the local scene clock, not from the server time stamp
            // passed in.
            m_oWaitStopMoveByServer.m_dwStartTime = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            return true;
        }

        public CFloatVector2 CurPos {
            get { return m_oCurPos; }
        }

        /// <summary>
        /// m_oCurPos is kept in units 100 times finer than the value returned here, so an internal
        /// X of 250 comes back as 2.5.
        /// </summary>
        public CFloatVector2 RealCurPos {
            get {
                CFloatVector2 ret;
                ret.m_fX = (float)(m_oCurPos.m_fX / 100f);
                ret.m_fY = (float)(m_oCurPos.m_fY / 100f);
                return ret;
            }
        }
        /// <summary>
        /// Units flagged NoFaceDirection always report 0. Otherwise a face lock (any non-zero
        /// m_dwLockFaceUnitID) takes priority over the normal facing.
        /// </summary>
        public float FaceDirection {
            get {
                if(m_pUnitBase.NoFaceDirection) {
                    return 0.0f;
                }
                if(m_dwLockFaceUnitID != 0) {
                    return m_fLockFaceDirection;
                }
                return m_fFaceDirection;
            }
        }
        /// <summary>
        /// A non-stopped base mode reports its own m_eMoveType. When the base mode is Stop but
        /// IsStopMove is still false, vector movement must be active, so its type is used instead.
        /// </summary>
        public EMoveType MoveType {
            get {
                if(IsStopMove()) {
                    return EMoveType.Stop;
                }

                if(EBaseMoveMode.Stop != m_eMoveMode) {
                    return m_eMoveType;
                }

                return m_oMoveByVectorData.m_eMoveType;
            }
        }
        /// <summary>
        /// Like MoveType, but it ignores any vector movement layered over a stopped base mode and
        /// returns the base m_eMoveType directly.
        /// </summary>
        public EMoveType FirstMoveType {
            get {
                if(IsStopMove()) {
                    return EMoveType.Stop;
                }

                return m_eMoveType;
            }
        }

        /// <summary>
        /// While navigating to follow a unit, the unit reports Stop until m_bIsStartMoving is set,
        /// even though the base mode is already a moving one.
        /// </summary>
        public EMoveType FakeMoveType {
            get {
                if(IsStopMove()) {
                    return EMoveType.Stop;
                }

                if(m_oNavigateMoveFollowUnit != null) {
                    if(m_oNavigateMoveFollowUnit.m_bIsStartMoving) {
                        return m_eMoveType;
                    }
                    else {
                        return EMoveType.Stop;
                    }
                }

                return m_eMoveType;
            }
        }
        /// <summary>
        /// Appends a tab-indented dump of the movement state to sb, one field per line, for
        /// diagnostics.
        /// </summary>
        public void Profile(StringBuilder sb) {
            sb.AppendFormat("\tCurPos = ({0}, {1})\n", m_oCurPos.m_fX, m_oCurPos.m_fY);
            sb.AppendFormat("\tFaceDirection = {0}\n", m_fFaceDirection);
            sb.AppendFormat("\tMoveMode = {0}\n", m_eMoveMode);
            sb.AppendFormat("\tSmoothProcessing = {0}\n", m_oSmoothProcessData.m_bSmoothProcessing);
            sb.AppendFormat("\tVecDestPath = \n");
            sb.AppendFormat("\tServerCreateTimeStamp = {0}\n", m_nServerCreateTimeStamp);
            sb.AppendFormat("\tActiveCreateTimeStamp = {0}\n", m_nServerCreateTimeStamp);
            sb.AppendFormat("\tLastUpdateTimeStamp = {0}\n", m_nLastUpdateTimeStamp);
            sb.AppendFormat("\tMoveEventCout = {0}\n", m_oVecMoveEvent.Count);
        }
        /// <summary>
        /// Changing the type while the base mode is Stop is ignored, as is setting the same type
        /// and sub type again, so no redundant start-move message is posted.
        /// </summary>
        public void ChangeMoveType(EMoveType eMoveType, ushort wMoveSubType) {
            if(m_eMoveMode == EBaseMoveMode.Stop) {
                return;
            }

            if(eMoveType == m_eMoveType && m_dwMoveSubType == wMoveSubType) {
                return;
            }

            // The old values are kept so the durative state can be checked for whether it mirrored
            // the movement being changed.
            EMoveType eOldMoveType = m_eMoveType;
            uint isOldMoveSubType = m_dwMoveSubType;
            m_eMoveType = eMoveType;
            m_dwMoveSubType = wMoveSubType;

            // The durative snapshot is refreshed only if it described exactly the old mode, type
            // and sub type. A durative state saved for some other movement is left as it is.
            if(m_oDurativeMoveState.m_eBaseMoveMode != EBaseMoveMode.Stop
                && m_oDurativeMoveState.m_eBaseMoveMode == m_eMoveMode
                && m_oDurativeMoveState.m_eMoveType == eOldMoveType
                && m_oDurativeMoveState.m_dwMoveSubType == isOldMoveSubType) {
                _SetDurativeMoveState();
            }
            _PostStartMoveMessage();
        }
        /// <summary>
        /// Vector movement counts as moving even when the base mode is Stop. The unit is stopped
        /// only when there is no vector data and the base mode is Stop.
        /// </summary>
        public bool IsStopMove() {
            if(null != m_oMoveByVectorData) {
                return false;
            }
            return m_eMoveMode == EBaseMoveMode.Stop;
        }
        public uint MoveSubType {
            get { return m_dwMoveSubType; }
        }
        /// <summary>
        /// Returns the player-controlled run direction in the 0–360 range, or -1 when none applies.
        /// Locally driven direction movement wins over the saved durative state. Direction data
        /// with m_bFromServer set is skipped, because the sync methods mark server-applied
        /// snapshots that way.
        /// </summary>
        public float ControlRunDirection {
            get {
                if(m_oMoveByDirectionData != null && !m_oMoveByDirectionData.m_bFromServer) {
                    return (float)BlockDefine.To360Angle(m_oMoveByDirectionData.m_fControlRunDirection);
                }

                if(m_oDurativeMoveState.m_fControlRunDirection >= 0) {
                    return (float)BlockDefine.To360Angle(m_oDurativeMoveState.m_fControlRunDirection);
                }

                // Reaching this point means the durative direction is negative, so -1 is returned
                // unless the durative state is a locally started direction move.
                if(m_oDurativeMoveState.m_eBaseMoveMode != EBaseMoveMode.StartMoveByDirection || m_oDurativeMoveState.m_bFromServer) {
                    return -1;
                }

                return (float)BlockDefine.To360Angle(m_oDurativeMoveState.m_fControlRunDirection);
            }
        }
        /// <summary>
        /// Wall sliding is detected by a non-zero direction offset on top of the control direction
        /// during direction movement.
        /// </summary>
        public bool IsAlongWallRun() {
            return m_eMoveMode == EBaseMoveMode.StartMoveByDirection && m_oMoveByDirectionData != null && m_oMoveByDirectionData.m_nCurDirOffset != 0;
        }
        /// <summary>
        /// The actual run direction while wall sliding is the control direction plus the current
        /// offset, for example 90 + 30 = 120. The method returns 0 when not in direction movement.
        /// </summary>
        public float GetAlongWallDirection() {
            if(m_eMoveMode == EBaseMoveMode.StartMoveByDirection && m_oMoveByDirectionData != null) {
                return m_oMoveByDirectionData.m_nCurDirOffset + m_oMoveByDirectionData.m_fControlRunDirection;
            }

            return 0;
        }

        /// <summary>
        /// Forgets every reserved follow angle, so the next GetFollowAngle call starts from an
        /// empty list.
        /// </summary>
        public void ClearFollowAngle() {
            m_oVecFollowAngle.Clear();
        }
        /// <summary>
        /// Insertion step that keeps m_oVecFollowAngle in ascending order. The new angle is
        /// appended, then swapped backward past every larger entry. An equal entry stops the walk,
        /// so a duplicate sits after the existing copies. Example: [10, 50, 80] plus 40 gives [10,
        /// 40, 50, 80].
        /// </summary>
        void _AddFollowAngle(short nAngle) {
            m_oVecFollowAngle.Add(nAngle);
            if(m_oVecFollowAngle.Count <= 1) {
                return;
            }
            int i = 0;
            for(i = m_oVecFollowAngle.Count - 2; i >= 0; --i) {
                if(m_oVecFollowAngle[i] <= nAngle) {
                    break;
                }

                m_oVecFollowAngle[i + 1] = m_oVecFollowAngle[i];
                m_oVecFollowAngle[i] = nAngle;
            }
        }
        /// <summary>
        /// Picks an approach angle around this unit for a unit at roUnitPos, avoiding angles
        /// already handed out. It works in polar angles and returns Euler. Each reserved angle
        /// blocks a band of plus or minus sm_nFollowIntervalAngle. A free angle is reserved as it
        /// stands; a blocked one is moved just past the nearer edge of the merged band. A unit
        /// standing exactly on this position gets 0 and reserves nothing.
        /// </summary>
        public short GetFollowAngle(ref CFloatVector2 roUnitPos) {
            if(roUnitPos == m_oCurPos) {
                return 0;
            }
            short nAngle = (short)BlockDefine.GetAngle(ref m_oCurPos, ref roUnitPos);
            nAngle = (short)BlockDefine.EulerToPolarAngle(nAngle);
            // The first request always gets its direct angle, because nothing is reserved yet.
            if(m_oVecFollowAngle.Count == 0) {
                _AddFollowAngle(nAngle);
                return (short)BlockDefine.PolarAngleToEuler(nAngle);
            }
            short nMinInterval = 0;
            short nMaxInterval = 0;
            int i = 0;
            // Walks the sorted list, merging bands that overlap into one range [nMinInterval,
            // nMaxInterval]. It stops at the first merged range whose upper end lies above nAngle.
            // If none does, i ends at Count and the last range is kept.
            for(; i < m_oVecFollowAngle.Count; ++i) {
                short nCurAngle = m_oVecFollowAngle[i];
                nMinInterval = (short)(nCurAngle - sm_nFollowIntervalAngle);
                short nMaxAngleTmp = (short)(nCurAngle + sm_nFollowIntervalAngle);
                for(; i + 1 < m_oVecFollowAngle.Count; ++i) {
                    // The inner loop extends the current range while the next band's lower edge
                    // does not pass the current upper edge. For example, with 30 per side, entries
                    // 100 and 150 merge into 70..180.
                    if((short)(m_oVecFollowAngle[i + 1] - sm_nFollowIntervalAngle) > nMaxAngleTmp) {
                        break;
                    }
                    nMaxAngleTmp = (short)(m_oVecFollowAngle[i + 1] + sm_nFollowIntervalAngle);
                }
                nMaxInterval = nMaxAngleTmp;
                if(nMaxAngleTmp > nAngle) {
                    break;
                }
            }
            // An angle below the found range falls in a gap, and one above the last range lies
            // past every band. In both cases the angle is free and is reserved without change.
            if(nAngle < nMinInterval || nAngle > nMaxInterval) {
                _AddFollowAngle(nAngle);
                return (short)BlockDefine.PolarAngleToEuler(nAngle);
            }

            // When the blocking range is the last one, it may wrap past 360 into the bands at the
            // start of the list. Those entries are checked again shifted by 360 to extend
            // nMaxInterval across the wrap.
            if(i >= m_oVecFollowAngle.Count - 1) {
                i = 0;
                for(; i < m_oVecFollowAngle.Count; ++i) {
                    if((short)(m_oVecFollowAngle[i] + 360 - sm_nFollowIntervalAngle) > nMaxInterval) {
                        break;
                    }
                    nMaxInterval = (short)(m_oVecFollowAngle[i] + 360 + sm_nFollowIntervalAngle);
                }

                // If every entry was merged into the wrapped range, the whole circle is taken. A
                // random angle within about 90 degrees of the direct angle is used instead;
                // Random.Next excludes its upper bound, so the range is nAngle-90 to nAngle+89.
                if(i >= m_oVecFollowAngle.Count) {
                    if(null == m_oRandom) {
                        // The generator is created on first use and seeded from the tick count.
                        m_oRandom = new System.Random(Environment.TickCount);
                    }

                    nAngle = (short)m_oRandom.Next(nAngle - 90, nAngle + 90);
                    nAngle = (short)BlockDefine.To360Angle(nAngle);

                    _AddFollowAngle(nAngle);
                    return (short)BlockDefine.PolarAngleToEuler(nAngle);
                }
            }

            // The angle is inside a blocked range, so it moves to whichever edge is closer and one
            // degree beyond. Example with 30 per side and [100] reserved: 110 gives the range
            // 70..130, the distances are 40 and 20, so 131 is chosen. Ties go to the lower edge.
            if(Math.Abs(nAngle - nMinInterval) <= Math.Abs(nAngle - nMaxInterval)) {
                nAngle = (short)BlockDefine.To360Angle(nMinInterval - 1);

                _AddFollowAngle(nAngle);
                return (short)BlockDefine.PolarAngleToEuler(nAngle);
            }

            nAngle = (short)BlockDefine.To360Angle(nMaxInterval + 1);

            _AddFollowAngle(nAngle);
            return (short)BlockDefine.PolarAngleToEuler(nAngle);
        }


        /// <summary>
        /// Frees a reservation made by GetFollowAngle or AddFollowAngle. The Euler angle is
        /// converted back to polar so it matches the stored value. List.Remove takes out only the
        /// first equal entry, so an angle reserved twice must be released twice. The method always
        /// returns true.
        /// </summary>
        public bool ReleaseFollowAngle(short nAngle) {
            nAngle = (short)BlockDefine.EulerToPolarAngle(nAngle);
            m_oVecFollowAngle.Remove(nAngle);
            return true;
        }
        /// <summary>
        /// Reserves an Euler angle directly, kept in sorted polar form like those from
        /// GetFollowAngle.
        /// </summary>
        public bool AddFollowAngle(short nAngle) {
            nAngle = (short)BlockDefine.EulerToPolarAngle(nAngle);
            _AddFollowAngle(nAngle);
            return true;
        }
        /// <summary>
        /// Checks run from most to least general: open-world scenes and units that ignore blocks
        /// always pass through other units. A stopped unit never does. Otherwise the flag of the
        /// active mode data decides, except that navigation modes always collide. A moving unit
        /// with none of these data objects returns true.
        /// </summary>
        public bool IsIgnoreUnitColide {
            get {
                if(m_pSceneBase.IsOpenWorld) {
                    return true;
                }

                if(m_pUnitBase.IgnoreBlock()) {
                    return true;
                }

                if(IsStopMove()) {
                    return false;
                }

                if(null != m_oMoveByDirectionData) {
                    return m_oMoveByDirectionData.m_bIsIgnoreUnitColide;
                }

                if(null != m_oMoveFollowUnitData) {
                    return m_oMoveFollowUnitData.m_bIsIgnoreUnitColide;
                }

                if(null != m_oNavigateMoveToDest) {
                    return false;
                }

                if(null != m_oNavigateMoveFollowUnit) {
                    return false;
                }

                if(null != m_oMoveToDestSpeedData) {
                    return m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide;
                }
                else if(null != m_oMoveByTrackData) {
                    return m_oMoveByTrackData.m_bIsIgnoreUnitColide;
                }
                else {
                    return true;
                }
            }
        }
        /// <summary>
        /// Only constant-speed movement to a destination has a known stop position. Every other
        /// mode returns a default-constructed vector.
        /// </summary>
        public CFloatVector2 GetStopPos() {
            CFloatVector2 oPos;
            oPos = new CFloatVector2();
            if(m_eMoveMode == EBaseMoveMode.MoveToDestByConstSpeed) {
                return m_oMoveToDestSpeedData.m_oStopPos;
            }

            return oPos;
        }
        /// <summary>
        /// Milliseconds left in the current movement, measured on the scene clock. Open-ended modes
        /// return uint.MaxValue, and modes not listed return 0.
        /// </summary>
        public uint GetRemainTime() {
            switch(m_eMoveMode) {
                case EBaseMoveMode.Stop: {
                        return uint.MaxValue;
                    }
                case EBaseMoveMode.StartMoveByDirection: {
                        return uint.MaxValue;
                    }
                case EBaseMoveMode.MoveToDestByConstSpeed: {
                        // The check against the end stamp comes before the subtraction, so it can
                        // never wrap below zero and produce a huge unsigned value.
                        if(m_pSceneBase.SceneCallBack.GetCurTimeStamp() >= m_oMoveToDestSpeedData.m_dwDurationTimeStamp) {
                            return 0;
                        }

                        return (uint)(m_oMoveToDestSpeedData.m_dwDurationTimeStamp - m_pSceneBase.SceneCallBack.GetCurTimeStamp());
                    }
                case EBaseMoveMode.StartMoveByPath: {
                        return uint.MaxValue;
                    }
                case EBaseMoveMode.MoveFollowUnit: {
                        if(m_pSceneBase.SceneCallBack.GetCurTimeStamp() >= m_oMoveFollowUnitData.m_dwStopLocalTimeStamp) {
                            return 0;
                        }

                        return (uint)(m_oMoveFollowUnitData.m_dwStopLocalTimeStamp - m_pSceneBase.SceneCallBack.GetCurTimeStamp());
                    }
                case EBaseMoveMode.StartNavigateMoveToDest: {
                        return uint.MaxValue;
                    }
                case EBaseMoveMode.StartNavigateMoveFollowUnit: {
                        return uint.MaxValue;
                    }
                case EBaseMoveMode.MoveByTrack: {
                        // The elapsed track time is divided by the track's time scale. For
                        // example, 1000 ms elapsed at a scale of 2 counts as 500. With
                        // m_dwMoveTypeMaxTime at 800, 300 ms remain.
                        uint dwPassTime = (uint)((float)GetRealPassTimeWithDilatation(m_oMoveByTrackData.m_dwStartLocalTimeStamp, m_pSceneBase.SceneCallBack.GetCurTimeStamp()) / m_oMoveByTrackData.m_fTimeScale);
                        if(dwPassTime >= m_oMoveByTrackData.m_dwMoveTypeMaxTime) {
                            return 0;
                        }

                        return (uint)(m_oMoveByTrackData.m_dwMoveTypeMaxTime - dwPassTime);
                    }
                default: {
                        return 0;
                    }
            }
        }
        public void StartRecordUnitPos() {
        }
        public void ShowUnitPos(int nColor) {
        }
        /// <summary>
        /// Clears the debug line drawn under the "UnitMovePos" key.
        /// </summary>
        public void HidUnitPos() {
            CDebugLineMgr.Instance().RemoveLine("UnitMovePos");
        }

        /// <summary>
        /// Applies a received direction-movement snapshot.
        /// </summary>
        public void SyncMoveByDirectionState(ref SMoveByDirectionState oMoveByDirectionState, EMoveType eMoveType, ushort wMoveSubMode) {
            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            // The pooled direction data is kept when the unit is already in direction movement.
            // Otherwise the current mode's data is released first, then a new object is taken from
            // the scene cache.
            if(m_eMoveMode != EBaseMoveMode.StartMoveByDirection) {
                _ReleaseMoveDataCache();
                m_oMoveByDirectionData = m_pSceneBase.MoveByDirectionDataCacheMgr.GetObj();
            }

            m_eMoveMode = EBaseMoveMode.StartMoveByDirection;
            // The snapshot's local start time is converted to server time.
            m_dwMoveStartServerTime = m_pSceneBase.LocalTime2ServerTime(oMoveByDirectionState.m_dwControlRunStartLocalTimeStamp);

            m_eMoveType = eMoveType;
            m_dwMoveSubType = wMoveSubMode;

            m_oMoveByDirectionData.m_fControlRunDirection = oMoveByDirectionState.m_fControlRunDirection;
            m_oMoveByDirectionData.m_nCurDirOffset = oMoveByDirectionState.m_nCurDirOffset;
            m_oMoveByDirectionData.m_bAlongWallFail = oMoveByDirectionState.m_bAlongWallFail;
            m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance = oMoveByDirectionState.m_fLastAlongWallUpdateDistance;
            m_oMoveByDirectionData.m_fAlongWallTotalDistance = oMoveByDirectionState.m_fAlongWallTotalDistance;
            m_oMoveByDirectionData.m_oAlongWallStartPos = oMoveByDirectionState.m_oAlongWallStartPos;
            m_oMoveByDirectionData.m_oAlongWallStopPos = oMoveByDirectionState.m_oAlongWallStopPos;
            m_oMoveByDirectionData.m_fAlongWallSpeedXiShu = oMoveByDirectionState.m_fAlongWallSpeedXiShu;
            m_oMoveByDirectionData.m_dwStartAlongWallLocalTimeStamp = oMoveByDirectionState.m_dwStartAlongWallLocalTimeStamp;
            m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp = oMoveByDirectionState.m_dwLastSelectAlongWallDirLocalTimeStamp;

            m_oMoveByDirectionData.m_oControlRunStartPos = oMoveByDirectionState.m_oControlRunStartPos;
            m_oMoveByDirectionData.m_dwControlRunStartLocalTimeStamp = oMoveByDirectionState.m_dwControlRunStartLocalTimeStamp;
            m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = oMoveByDirectionState.m_nCurControlRunHasCheckBlockIndex;
            // The snapshot holds these distances and deltas as doubles; they are narrowed to float
            // for the local data.
            m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = (float)oMoveByDirectionState.m_dLastControlRunUpdateDistance;
            m_oMoveByDirectionData.m_fDiscreteSegmentDeltaX = (float)oMoveByDirectionState.m_dDiscreteSegmentDeltaX;
            m_oMoveByDirectionData.m_fDiscreteSegmentDeltaY = (float)oMoveByDirectionState.m_dDiscreteSegmentDeltaY;
            // Synced direction movement always ignores unit collision, whatever the snapshot
            // holds.
            m_oMoveByDirectionData.m_bIsIgnoreUnitColide = true;
            m_oMoveByDirectionData.m_dwDurationTime = oMoveByDirectionState.m_dwDurationTime;
            m_oMoveByDirectionData.m_fSpeedRate = oMoveByDirectionState.m_fSpeedRate;
            // m_bFromServer makes ControlRunDirection skip this data. m_bNeedSyncToServer false
            // keeps the state from being sent back.
            m_oMoveByDirectionData.m_bFromServer = true;

            m_oMoveByDirectionData.m_bNeedSyncToServer = false;

            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

            _PostStartMoveMessage();
        }

        /// <summary>
        /// Applies a received track-movement snapshot. If the scene cannot resolve the track
        /// string, it returns before changing any state, and the unit keeps its current movement.
        /// </summary>
        public void SyncMoveByTrackState(ref SMoveByTrackState oMoveByTrackState, EMoveType eMoveType, ushort wMoveSubMode) {
            CTrackInfo oTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(oMoveByTrackState.m_strTrackStr);
            if(null == oTrackInfo) {
                return;
            }

            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            if(m_eMoveMode != EBaseMoveMode.MoveByTrack) {
                _ReleaseMoveDataCache();
                m_oMoveByTrackData = m_pSceneBase.MoveByTrackDataCacheMgr.GetObj();
            }
            m_eMoveMode = EBaseMoveMode.MoveByTrack;
            m_dwMoveStartServerTime = m_pSceneBase.LocalTime2ServerTime(oMoveByTrackState.m_dwStartLocalTimeStamp);

            m_eMoveType = eMoveType;
            m_dwMoveSubType = wMoveSubMode;

            m_oMoveByTrackData.m_dwStartLocalTimeStamp = oMoveByTrackState.m_dwStartLocalTimeStamp;
            m_oMoveByTrackData.m_oStartPos = oMoveByTrackState.m_oStartPos;
            m_oMoveByTrackData.m_fAirHeight = oMoveByTrackState.m_fAirHeight;
            m_oMoveByTrackData.m_fMoveDirection = oMoveByTrackState.m_fMoveDirection;
            m_oMoveByTrackData.m_fFaceDirection = oMoveByTrackState.m_fFaceDirection;

            // The target is looked up by ID in the scene. It is stored as returned, whether or not
            // the unit was found.
            m_oMoveByTrackData.m_pTargetUnit = m_pSceneBase.GetUnitBase(oMoveByTrackState.m_dwTargetUnitID);
            m_oMoveByTrackData.m_fCutScale = oMoveByTrackState.m_fCutScale;
            // A new TrackRange is built only when none exists or the track string differs;
            // otherwise the existing range is kept.
            if(m_oMoveByTrackData.m_oTrackRange == null || m_oMoveByTrackData.m_oTrackRange.Track != oMoveByTrackState.m_strTrackStr) {
                m_oMoveByTrackData.m_oTrackRange = new TrackRange(oTrackInfo, m_oMoveByTrackData.m_fCutScale);
            }

            m_oMoveByTrackData.m_fTimeScale = oMoveByTrackState.m_fTimeScale;
            m_oMoveByTrackData.m_fHorizontalScale = oMoveByTrackState.m_fHorizontalScale;
            m_oMoveByTrackData.m_fVerticalScale = oMoveByTrackState.m_fVerticalScale;
            m_oMoveByTrackData.m_bCheckBlock = oMoveByTrackState.m_bCheckBlock;
            m_oMoveByTrackData.m_bIsIgnoreUnitColide = oMoveByTrackState.m_bIsIgnoreUnitColide;
            m_oMoveByTrackData.m_bAlongUnitMove = oMoveByTrackState.m_bAlongUnitMove;
            m_oMoveByTrackData.m_oStopPos = oMoveByTrackState.m_oStopPos;
            m_oMoveByTrackData.m_bStoped = oMoveByTrackState.m_bStoped;
            m_oMoveByTrackData.m_dwNextStateTrackID = oMoveByTrackState.m_dwNextStateTrackID;
            m_oMoveByTrackData.m_bGroundStop = oMoveByTrackState.m_bGroundStop;
            m_oMoveByTrackData.m_dwWallNextID = oMoveByTrackState.m_dwWallNextID;
            m_oMoveByTrackData.m_dwMoveTypeMaxTime = oMoveByTrackState.m_dwMoveTypeMaxTime;
            m_oMoveByTrackData.m_dwMoveTypeCanBreakTime = oMoveByTrackState.m_dwMoveTypeCanBreakTime;
            
            m_oMoveByTrackData.m_bAlongWall = oMoveByTrackState.m_bAlongWall;
            m_oMoveByTrackData.m_fWallDirection = oMoveByTrackState.m_fWallDirection;
            m_oMoveByTrackData.m_bClock = oMoveByTrackState.m_bClock;
            
            m_oMoveByTrackData.m_bFinalStoped = oMoveByTrackState.m_bFinalStoped;
            m_oMoveByTrackData.m_bStepRun = oMoveByTrackState.m_bStepRun;
            m_oMoveByTrackData.m_oStepRunDest = oMoveByTrackState.m_oStepRunDest;

            _PostStartMoveMessage();
        }
        /// <summary>
        /// Applies a constant-speed move-to-destination snapshot, reusing pooled data when already
        /// in that mode.
        /// </summary>
        public void SyncMoveToDestSpeedState(ref SMoveToDestSpeedState oMoveToDestSpeedState, EMoveType eMoveType, ushort wMoveSubMode) {
            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            if(m_eMoveMode != EBaseMoveMode.MoveToDestByConstSpeed) {
                _ReleaseMoveDataCache();
                m_oMoveToDestSpeedData = m_pSceneBase.MoveToDestSpeedDataCacheMgr.GetObj();
            }
            m_eMoveMode = EBaseMoveMode.MoveToDestByConstSpeed;
            m_dwMoveStartServerTime = m_pSceneBase.LocalTime2ServerTime(oMoveToDestSpeedState.m_dwStartLocalTimeStamp);

            m_eMoveType = eMoveType;
            m_dwMoveSubType = wMoveSubMode;
            m_oMoveToDestSpeedData.m_oStartPos = oMoveToDestSpeedState.m_oStartPos;
            m_oMoveToDestSpeedData.m_oStopPos = oMoveToDestSpeedState.m_oStopPos;
            // Progress restarts at zero, and the total distance is computed from the start and
            // stop positions rather than taken from the snapshot.
            m_oMoveToDestSpeedData.m_fCurTotalDistance = 0;
            m_oMoveToDestSpeedData.m_fTotalDistance = BlockDefine.Distance(oMoveToDestSpeedState.m_oStartPos, oMoveToDestSpeedState.m_oStopPos);
            m_oMoveToDestSpeedData.m_fStopFaceDirection = oMoveToDestSpeedState.m_fStopFaceDirection;
            m_oMoveToDestSpeedData.m_fSpeed = oMoveToDestSpeedState.m_fSpeed;
            m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp = oMoveToDestSpeedState.m_dwStartLocalTimeStamp;
            m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp = oMoveToDestSpeedState.m_dwStopLocalTimeStamp;
            m_oMoveToDestSpeedData.m_dwDurationTimeStamp = oMoveToDestSpeedState.m_dwDurationTimeStamp;
            m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide = oMoveToDestSpeedState.m_bIsIgnoreUnitColide;
            m_oMoveToDestSpeedData.m_bCheckBlock = oMoveToDestSpeedState.m_bCheckBlock;
            m_oMoveToDestSpeedData.m_fMoveDirection = oMoveToDestSpeedState.m_fMoveDirection;

            _PostStartMoveMessage();
        }
        /// <summary>
        /// Path data is not taken from a cache manager: the existing m_oMoveByPathData is filled
        /// after the previous mode's data is released.
        /// </summary>
        public void SyncMoveByPathState(ref SMoveByPathState oMoveByPathState, EMoveType eMoveType, ushort wMoveSubMode) {
            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            _ReleaseMoveDataCache();
            m_eMoveMode = EBaseMoveMode.StartMoveByPath;
            m_eMoveType = eMoveType;
            m_dwMoveSubType = wMoveSubMode;
            // Unlike the other sync methods, the server start time is the current server time, not
            // a conversion of a local start stamp.
            m_dwMoveStartServerTime = m_pSceneBase.SceneCallBack.GetCurServerTimeStamp();
            m_oMoveByPathData.m_oDestPos = oMoveByPathState.m_oDestPos;
            // The path list is assigned by reference, so later changes to the snapshot's list
            // affect this unit's path.
            m_oMoveByPathData.m_oVecPath = oMoveByPathState.m_oVecPath;
            m_oMoveByPathData.m_nCurPathIndex = (int)oMoveByPathState.m_dwCurPathIndex;
            m_oMoveByPathData.m_fCurSegmentDistance = oMoveByPathState.m_dCurSegmentDistance;
            m_oMoveByPathData.m_fLastSegmentUpdateDistance = oMoveByPathState.m_dLastSegmentUpdateDistance;
            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            _PostStartMoveMessage();
        }
        /// <summary>
        /// Applies a follow-unit snapshot. The unit to follow is resolved by ID before any state
        /// changes.
        /// </summary>
        public void SyncMoveFollowUnitState(ref SMoveFollowUnitState oMoveFollowUnitState, EMoveType eMoveType, ushort wMoveSubMode) {
            CUnitBase pFollowUnitBase = m_pSceneBase.GetUnitBase(oMoveFollowUnitState.m_dwFollowUnitID);

            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;

            if(m_eMoveMode != EBaseMoveMode.MoveFollowUnit) {
                _ReleaseMoveDataCache();
                m_oMoveFollowUnitData = m_pSceneBase.MoveFollowUnitDataCacheMgr.GetObj();
            }

            m_eMoveMode = EBaseMoveMode.MoveFollowUnit;

            m_eMoveType = eMoveType;
            m_dwMoveStartServerTime = m_pSceneBase.LocalTime2ServerTime(oMoveFollowUnitState.m_dwStartLocalTimeStamp);
            m_dwMoveSubType = wMoveSubMode;

            m_oMoveFollowUnitData.m_pFollowUnitBase = pFollowUnitBase;
            m_oMoveFollowUnitData.m_dwStartLocalTimeStamp = oMoveFollowUnitState.m_dwStartLocalTimeStamp;
            m_oMoveFollowUnitData.m_dwStopLocalTimeStamp = oMoveFollowUnitState.m_dwStopLocalTimeStamp;
            m_oMoveFollowUnitData.m_fKeepDistance = oMoveFollowUnitState.m_fKeepDistance;
            m_oMoveFollowUnitData.m_bConstSpeed = oMoveFollowUnitState.m_bConstSpeed;
            m_oMoveFollowUnitData.m_fSpeed = oMoveFollowUnitState.m_fSpeed;
            m_oMoveFollowUnitData.m_fSteer = oMoveFollowUnitState.m_fSteer;
            m_oMoveFollowUnitData.m_bIsIgnoreUnitColide = oMoveFollowUnitState.m_bIsIgnoreUnitColide;
            m_oMoveFollowUnitData.m_fTheta = oMoveFollowUnitState.m_fTheta;
            m_oMoveFollowUnitData.m_fPhi = oMoveFollowUnitState.m_fPhi;
            m_oMoveFollowUnitData.m_bNofly = oMoveFollowUnitState.m_bNofly;
            m_oMoveFollowUnitData.m_fOffsetAngle = oMoveFollowUnitState.m_fOffsetAngle;
            m_oMoveFollowUnitData.m_fStartAirHeight = oMoveFollowUnitState.m_fStartAirHeight;
            // A missing track leaves the existing TrackRange in place. A new range with scale 1 is
            // built only for a found track whose string differs from the stored one.
            CTrackInfo oTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(oMoveFollowUnitState.m_strTrackStr);
            if (null != oTrackInfo && (null == m_oMoveFollowUnitData.m_oTrackRange || m_oMoveFollowUnitData.m_oTrackRange.Track != oMoveFollowUnitState.m_strTrackStr))
            {
                m_oMoveFollowUnitData.m_oTrackRange = new TrackRange(oTrackInfo, 1);
            }
            
            m_oMoveFollowUnitData.m_fTimeScale = oMoveFollowUnitState.m_fTimeScale;
            m_oMoveFollowUnitData.m_bArriveStop = oMoveFollowUnitState.m_bArriveStop;
            m_oMoveFollowUnitData.m_oLastTargetPos = oMoveFollowUnitState.m_oLastTargetPos;
            m_oMoveFollowUnitData.m_fLastTargetHeight = oMoveFollowUnitState.m_fLastTargetHeight;
            m_oMoveFollowUnitData.m_oLastOffsetPos = oMoveFollowUnitState.m_oLastOffsetPos;

            _PostStartMoveMessage();
        }
        /// <summary>
        /// Turns an ongoing constant-speed move onto a new direction while keeping its stop time.
        /// Update runs first so m_oCurPos is current before the remaining distance is laid out from
        /// it. Returns false when there is no such data or the move has already ended.
        /// </summary>
        public bool ChangeMoveDirection(float fMoveDirection) {
            Update();

            fMoveDirection = (float)BlockDefine.To360Angle(fMoveDirection);
            if (null == m_oMoveToDestSpeedData)
            {
                return false;
            }

            uint nCurTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            if (nCurTimeStamp >= m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp)
            {
                return false;
            }
            // Fraction of the move still left in time. For example, start 1000, stop 3000 and now
            // 2500 give 0.25; over a 400-unit path that leaves 100 units to travel in the new
            // direction.
            double dRemaindScale = 1.0 * (m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp - nCurTimeStamp) / (m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp - m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp);

            float fRemainDistance = (float)((float)BlockDefine.Distance(ref m_oMoveToDestSpeedData.m_oStartPos, ref m_oMoveToDestSpeedData.m_oStopPos) * dRemaindScale);
            // Moving the start stamp to now while keeping the stop stamp means the remaining
            // distance is covered in the remaining time.
            m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp = nCurTimeStamp;
            // Units that ignore blocks go the full remaining distance. Others are clipped by the
            // scene's line-move check against static and dynamic blocks at the current air height.
            if (m_pUnitBase.IgnoreBlock())
            {
                CFloatVector2 oStopPos = BlockDefine.GetLinePos(m_oCurPos, fMoveDirection, fRemainDistance);

                m_oMoveToDestSpeedData.m_oStopPos = oStopPos;
            }
            else
            {
                CFloatVector2 oMaxDestPos;
                m_pUnitBase.SceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, m_oCurPos, m_fAirHeight, fMoveDirection, fRemainDistance, out oMaxDestPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);
                m_oMoveToDestSpeedData.m_oStopPos = oMaxDestPos;
            }
            m_oMoveToDestSpeedData.m_oStartPos = m_oCurPos;
            m_oMoveToDestSpeedData.m_fStopFaceDirection = fMoveDirection;
            return true;
        }
        public CFloatVector2 CurCanStandPos
        {
            get { return m_oCurCanStandPos; }
        }
        public CFloatVector2 PrePos
        {
            get { return m_oPrePos; }
        }
        /// <summary>
        /// Despite its field-style name, this is a property backed by m_fAirHeight2. Values above
        /// 1e9 are logged as critical but still stored.
        /// </summary>
        public float m_fAirHeight
        {
            get
            {
                return m_fAirHeight2;
            }
            set
            {
                if (value > 1e9) {
                    CLogProcessor.Instance().LOG_CRI("BAD HEIGHT SET AIRHEIGHT, unit {0}", m_pUnitBase.UnitID);
                }
                m_fAirHeight2 = value;
            }
        }

        public float AirHeight
        {
            get
            {
                return m_fAirHeight;
            }
        }

        public float AirPhi
        {
            get { return m_fAirPhi; }
        }

        /// <summary>
        /// Resets the air pitch to level flight.
        /// </summary>
        public void LevelAirPhi()
        {
            m_fAirPhi = 0;
        }

        public bool InAir
        {
            get { return m_bInAir; }
        }

        /// <summary>
        /// Called with no argument, it marks the unit as airborne.
        /// </summary>
        public void SetInAir(bool bInAir = true)
        {
            m_bInAir = bInAir;
        }

        /// <summary>
        /// Any non-zero unit ID counts as a face lock.
        /// </summary>
        public bool IsLockFace()
        {
            return m_dwLockFaceUnitID != 0;
        }

        /// <summary>
        /// Captures the current facing as the locked direction, which the FaceDirection getter
        /// returns while the lock lasts. Active track data is given the same facing. Passing 0
        /// clears the lock and sets the normal facing to the captured value.
        /// </summary>
        public void SetLockFace(uint dwUnitID, float fSteer, float fFixDirection = 0)
        {
            m_dwLockFaceUnitID = dwUnitID;
            m_fLockFaceSteer = fSteer;
            m_fLockFaceDirection = m_fFaceDirection;
            m_fFixLockFace = fFixDirection;

            if(m_oMoveByTrackData != null) {
                m_oMoveByTrackData.m_fFaceDirection = m_fLockFaceDirection;
            }

            if(dwUnitID == 0) {
                m_fFaceDirection = m_fLockFaceDirection;
            }
        }

        public List<uint> StepRunTrackIDs
        {
            get
            {
                return m_oListStepRunTrackIDs;
            }
        }

        /// <summary>
        /// The caller's list is stored by reference, not copied.
        /// </summary>
        public void SetStepRunTrackIDs(List<uint> oListTrackIDs)
        {
            m_oListStepRunTrackIDs = oListTrackIDs;
        }

        public EBaseMoveMode MoveMode
        {
            get { return m_eMoveMode; }
        }
        public uint LastStopMoveTime
        {
            get { return m_dwLastStopMoveTime; }
        }
        public SMultiBaseMoveData MultiBaseMoveData
        {
            get { return m_oMultiBaseMoveData; }
        }
        public SFreeFallData FreeFallData
        {
            get { return m_oFreeFallData; }
        }
        
        public SMoveByTrackData MoveByTrackData
        {
            get { return m_oMoveByTrackData; }
        }

        public SMoveToDestSpeedData MoveToDestSpeedData
        {
            get { return m_oMoveToDestSpeedData; }
        }
        public SMoveByPathData MoveByPathData
        {
            get { return m_oMoveByPathData; }
        }
        public SMoveFollowUnitData MoveFollowUnitData
        {
            get { return m_oMoveFollowUnitData; }
        }
        public SBodyPartPosData BodyPartPosData
        {
            get { return m_oBodyPartPosData; }
        }
    }
}
