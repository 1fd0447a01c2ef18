/*
 * Drives one unit's movement: its position, facing, air state and the start, smoothing and stop of
 * each movement mode. Construct binds the unit and scene and must come before any other call,
 * because nearly every method reads m_pSceneBase. EnterScene then places the unit through
 * SetInitPos. StartMoveByDirection and StartMoveByVector feed per-mode data objects taken from
 * scene caches, and the update methods advance m_oCurPos from local millisecond timestamps. Server
 * latency is absorbed by predicting the activation position and, when it is far away, blending
 * toward it with a cubic curve. Move events are queued into m_oVecMoveEvent rather than fired
 * directly, and durative moves are recorded so they can be re-issued later.
 */
using System;
using System.Collections.Generic;
using OBBENOR.common;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        private List<uint> m_oListStepRunTrackIDs = new List<uint>(); //梯子临时改变的TrackID

        /// <summary>
        /// Path move data is allocated once here, unlike the other mode data objects below, which
        /// start null and are taken from scene caches when a mode needs them.
        /// </summary>
        private SMoveByPathData m_oMoveByPathData = new SMoveByPathData();
        #region 更新前，单位为厘米

        private CUnitBase m_pUnitBase = null;
        /// <summary>
        /// Last position the unit could stand on; SetInitPos sets it to the initial position.
        /// </summary>
        private CFloatVector2 m_oCurCanStandPos = new CFloatVector2();
        private CFloatVector2 m_oCurPos = new CFloatVector2();
        private CFloatVector2 m_oPrePos = new CFloatVector2();


        /// <summary>
        /// Air height and air angle are reset by SetInitPos; the height is taken from the ground
        /// sample or from the unit's previous air height.
        /// </summary>
        private float m_fAirHeight2 = 0;
        private float m_fAirPhi = 0;

        /// <summary>
        /// Set by SetInitPos when the ground sample under the initial position reports no height.
        /// </summary>
        private bool m_bInAir = false;


        /// <summary>
        /// A nonzero value keeps StartMoveByDirection from turning m_fFaceDirection toward the
        /// control direction.
        /// </summary>
        private uint m_dwLockFaceUnitID = 0;
        private float m_fLockFaceSteer = 0;
        private float m_fLockFaceDirection = 0;
        private float m_fFixLockFace = 0.0F;

        /// <summary>
        /// Active movement mode; GetCurSpeed and _SetDurativeMoveState branch on it, and
        /// StartMoveByDirection only reallocates its data when this changes.
        /// </summary>
        private EBaseMoveMode m_eMoveMode = EBaseMoveMode.Stop;
        private EMoveType m_eMoveType = EMoveType.Stop;
        /// <summary>
        /// Server timestamp passed to the latest StartMoveByDirection.
        /// </summary>
        private uint m_dwMoveStartServerTime = 0;
        private EMoveType m_eOldMoveType = EMoveType.Stop;


        private uint m_dwLastStopMoveTime = 0; //上次停止运动的本地时间戳(毫秒)
        private uint m_dwMoveSubType = 0; //移动子状态
        private float m_fFaceDirection = 0.0F;

        public CFloatVector2 m_oDefaultFollowDest = new CFloatVector2();
        public float m_fDefaultFollowHeight = 0.0F;
        #endregion

        #region 更新后，单位为厘米

        /// <summary>
        /// Local millisecond timestamp up to which movement has been applied; the smoothing code
        /// and StartMoveByDirection move it forward.
        /// </summary>
        private uint m_nLastUpdateTimeStamp = 0;

        #endregion

        #region 移动数据
        /// <summary>
        /// Per-mode data objects; a non-null object marks the mode's data as live. The vector-move
        /// object is checked on its own so that it can run alongside other modes.
        /// </summary>
        private SMoveByDirectionData m_oMoveByDirectionData = null;
        private SMultiBaseMoveData m_oMultiBaseMoveData = null;
        private SAgentMoveData m_oAgentMoveData = null;
        private SFreeFallData m_oFreeFallData = null;
        private SMoveByTrackData m_oMoveByTrackData = null;
        private SSpiralMoveData m_oSpiralMoveData = null;
        private SMoveToDestSpeedData m_oMoveToDestSpeedData = null;
        private SMoveByVectorData m_oMoveByVectorData = null;
        private SMoveFollowUnitData m_oMoveFollowUnitData = null;
        private SNavigateMoveToDest m_oNavigateMoveToDest = null;
        private SNavigateMoveFollowUnit m_oNavigateMoveFollowUnit = null;
        /// <summary>
        /// Released back to the scene's body-part cache in _ClearData rather than just dropped.
        /// </summary>
        private SBodyPartPosData m_oBodyPartPosData = null;
        #endregion

        #region 服务器数据同步相关
        /// <summary>
        /// Server creation timestamp given to Construct.
        /// </summary>
        private uint m_nServerCreateTimeStamp = 0;
        #endregion

        #region 坐标平滑相关
        /// <summary>
        /// State for the cubic position blend; m_bSmoothProcessing is cleared on Construct,
        /// SetInitPos and each StartMoveByDirection, and set by _StartSmoothProcess.
        /// </summary>
        private SSmoothProcessData m_oSmoothProcessData = new SSmoothProcessData();

        /// <summary>
        /// Handler slots; _PostStartMoveMessage only queues StartMove and MoveStateChange events
        /// when the matching slot is non-null, and _ClearData frees all ten.
        /// </summary>
        public common.Event<CUnitBase> OnMoveStateChange = null;
        public common.Event<CUnitBase> OnStartMove = null;
        public common.Event<CUnitBase> OnStopMove = null;
        public common.Event<CUnitBase> OnFollowUnitArrive = null;
        public common.Event<CUnitBase> OnDashCharge = null;
        public common.Event<CUnitBase> OnDashBrake = null;
        public common.Event<CUnitBase> OnDashStiff = null;
        public common.Event<CUnitBase> OnAIChargeStop = null;
        public common.Event<CUnitBase> OnNavigateStop = null;
        public common.Event<CUnitBase> OnAlongUnitMove = null;
        #endregion

        private CSceneBase m_pSceneBase = null;

        private System.Random m_oRandom = null;

        #region 停止移动相关
        private List<EMoveEventType> m_oVecMoveEvent = new List<EMoveEventType>(); //封装好的移动消息临时存储处
        /// <summary>
        /// Scratch list cleared together with m_oVecMoveEvent in _ClearData.
        /// </summary>
        private List<EMoveEventType> m_oVecMoveEventCopy = new List<EMoveEventType>(); //临时使用
        #endregion

        #region 控制移动（服务器）
        private List<STimeDilatationData> m_oVecTimeDilatation = new List<STimeDilatationData>();
        /// <summary>
        /// Keyed by uint with sorted iteration, so entries come out in ascending key order.
        /// </summary>
        private SortedDictionary<uint, STimeDilatationFrame> m_oTime2Dilatation = new SortedDictionary<uint, STimeDilatationFrame>();
        /// <summary>
        /// Its m_bHasWaitStopMove flag is reset whenever a new position or direction move begins.
        /// </summary>
        private SWaitStopMoveByServer m_oWaitStopMoveByServer = new SWaitStopMoveByServer();
        #endregion

        /// <summary>
        /// Snapshot of the last durative move; m_eBaseMoveMode of Stop means there is nothing to
        /// restart.
        /// </summary>
        public CDurativeMoveState m_oDurativeMoveState = new CDurativeMoveState();
        //follow angle   //for determine the goat standing direction after arrive dest
        private List<Int16> m_oVecFollowAngle = new List<short>();

        /// <summary>
        /// Cleared along with the other lists in _ClearData.
        /// </summary>
        private List<CFloatVector2> oVecPath = new List<CFloatVector2>();

        public CBaseMoveController()
        {
            // Starts from the same cleared state that Destructor leaves, so a pooled controller
            // can be reused through Construct.
            _ClearData();
        }

        /// <summary>
        /// 清理数据
        /// </summary>
        private void _ClearData()
        {
            // Nulling the unit here means no method that touches m_pUnitBase may run until
            // Construct binds a new one.
            m_pUnitBase = null;

            m_eMoveMode = EBaseMoveMode.Stop;
            m_eMoveType = EMoveType.Stop;
            m_dwMoveSubType = 0;

            m_bInAir = false;

            m_fFaceDirection = 0.0F;
            m_nLastUpdateTimeStamp = 0;

            m_oMoveByDirectionData = null;
            m_oMoveByTrackData = null;
            m_oSpiralMoveData = null;
            m_oFreeFallData = null;
            m_oMultiBaseMoveData = null;
            m_oMoveToDestSpeedData = null;

            m_oMoveFollowUnitData = null;

            m_oNavigateMoveToDest = null;
            m_oNavigateMoveFollowUnit = null;
            // The body-part data can only go back to the cache while the scene is still known, so
            // this release has to come before m_pSceneBase is nulled further down.
            if (m_pSceneBase != null)
            {
                if (m_oBodyPartPosData != null)
                {
                    m_pSceneBase.BodyPartPosDataCacheMgr.Release(m_oBodyPartPosData);
                    m_oBodyPartPosData = null;
                }
            }

            m_nServerCreateTimeStamp = 0;
            m_oVecMoveEvent.Clear();
            m_oVecMoveEventCopy.Clear();
            m_oVecTimeDilatation.Clear();
            m_oTime2Dilatation.Clear();

            // FreeAndNull takes each slot by ref so that the field itself ends up null, which the
            // null checks in _PostStartMoveMessage rely on.
            common.Event<CUnitBase>.FreeAndNull(ref OnMoveStateChange);
            common.Event<CUnitBase>.FreeAndNull(ref OnStartMove);
            common.Event<CUnitBase>.FreeAndNull(ref OnStopMove);
            common.Event<CUnitBase>.FreeAndNull(ref OnFollowUnitArrive);
            common.Event<CUnitBase>.FreeAndNull(ref OnDashCharge);
            common.Event<CUnitBase>.FreeAndNull(ref OnDashBrake);
            common.Event<CUnitBase>.FreeAndNull(ref OnDashStiff);
            common.Event<CUnitBase>.FreeAndNull(ref OnAIChargeStop);
            common.Event<CUnitBase>.FreeAndNull(ref OnNavigateStop);
            common.Event<CUnitBase>.FreeAndNull(ref OnAlongUnitMove);

            m_oVecFollowAngle.Clear();
            m_pSceneBase = null;

            oVecPath.Clear();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="pUnitBase"></param>
        /// <param name="nServerCreateTimeStamp"></param>
        /// <param name="nServerCurTimeStamp"></param>
        /// <param name="pSceneBase"></param>
        public void Construct(CUnitBase pUnitBase, uint nServerCreateTimeStamp, uint nServerCurTimeStamp, CSceneBase pSceneBase)
        {
            // Clears first, which also frees all handlers, so subscribers must attach after
            // Construct and not before.
            _ClearData();
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
            m_oSmoothProcessData.m_bSmoothProcessing = false;

            m_pUnitBase = pUnitBase;
            m_pSceneBase = pSceneBase;

            // Requires a non-null scene; the update timestamp is seeded with the local clock, not
            // the server one.
            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            m_nServerCreateTimeStamp = nServerCreateTimeStamp;

            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            m_oVecMoveEvent.Clear();
        }

        /// <summary>
        /// 析构
        /// </summary>
        public void Destructor()
        {
            _ClearData();
        }

        /// <summary>
        /// 进入场景
        /// </summary>
        /// <param name="roCurPos"></param>
        /// <param name="fFaceDirection"></param>
        public void EnterScene(ref CFloatVector2 roCurPos, float fFaceDirection)
        {
            // Entry placement goes entirely through SetInitPos, so the caller must pass a
            // standable position.
            SetInitPos(ref roCurPos, fFaceDirection);
        }

        /// <summary>
        /// 设置初始位置(需要保证位置是可以站立的)
        /// </summary>
        /// <param name="roCurPos"></param>
        public void SetInitPos(ref CFloatVector2 roCurPos, float fFaceDirection)
        {
            // Cancels any pending server stop and any blend in progress, so the new position is
            // not overwritten by old smoothing.
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
            m_oSmoothProcessData.m_bSmoothProcessing = false;

            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();

            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            m_eMoveMode = EBaseMoveMode.Stop;
            m_dwMoveSubType = 0;

            // Current, previous and last-standable positions all start equal, so no move delta is
            // seen on the first update.
            m_oCurPos = roCurPos;
            m_oPrePos = m_oCurPos;
            m_oCurCanStandPos = m_oCurPos;
            m_fFaceDirection = fFaceDirection;

            // Samples ground height for the unit's sample NPC type at the new spot, with dynamic
            // blocks taken into account.
            float height = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);

            // 如果初始位置是空中的话，先把高度设置为0。到更新时检查，如果四周都是空的，才让它接着往下掉
            if (height >= float.MaxValue && !m_pUnitBase.IgnoreBlock())
            {
                // Reaching float.MaxValue is read as no ground here. Unless the unit ignores
                // blocks, it starts at air height 0 and is flagged in-air.
                m_fAirHeight = 0;
                m_bInAir = true;
            }
            else
            {
                // With ground present, a unit already in the air keeps its previous air height;
                // otherwise the larger of previous height and ground is used, e.g. previous 0 and
                // ground 50 gives 50.
                m_fAirHeight = m_bInAir ? m_pUnitBase.fPreAirHeight : Math.Max(m_pUnitBase.fPreAirHeight, height);
            }
            m_fAirPhi = 0;

            // Runs after the position and facing are set.
            _UpdateWaitStopFace();
        }

        /// <summary>
        /// 离开场景
        /// </summary>
        public void LeaveScene()
        {
            // Clearing the durative mode first means nothing recorded here will be restarted after
            // leaving.
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            ClearFollowAngle();
            // Vector movement is stopped before the remaining move is stopped.
            StopMoveByVector();
            
            _RealyStopFirstMove();
        }

        /// <summary>
        /// 重启持续性移动
        /// </summary>
        private void _RestartDurativeMove()
        {
            // Each branch re-issues the recorded mode from the current position at the current
            // time, but only if CanBreakMove allows the stored type and subtype to replace the
            // current ones.
            if (m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartMoveByDirection)
            {
                if (m_pSceneBase.SceneCallBack.CanBreakMove(m_pUnitBase, MoveType, m_dwMoveSubType, m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType, true))
                {
                    // Direction moves come back at speed rate 1.0 with bDurative true, so the
                    // restart records itself as durative again; the server timestamp is derived
                    // from local now, so prediction time is zero.
                    StartMoveByDirection(m_pSceneBase.LocalTime2ServerTime(m_pSceneBase.SceneCallBack.GetCurTimeStamp()), m_oCurPos,
                                         m_oDurativeMoveState.m_fControlRunDirection, m_oDurativeMoveState.m_fExpectRunDirection,
                                         m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType,
                                         1.0F, m_oDurativeMoveState.m_bIsIgnoreUnitColide,
                                         m_oDurativeMoveState.m_bNeedSyncToServer, true,
                                         m_oDurativeMoveState.m_dwDurationTime, false);
                }
            }
            else if (m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartNavigateMoveToDest)
            {
                if (m_pSceneBase.SceneCallBack.CanBreakMove(m_pUnitBase, MoveType, m_dwMoveSubType, m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType, true))
                {
                    // The current position is passed twice, both as where the move is activated
                    // and as the current position.
                    StartNavigateMoveToDest(m_pSceneBase.SceneCallBack.GetCurTimeStamp(), ref m_oCurPos, ref m_oCurPos,
                                            ref m_oDurativeMoveState.m_oDestPos,
                                            m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType,
                                            true, m_oDurativeMoveState.m_bNeedSyncToServer);
                }
            }
            else if (m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartMoveByPath)
            {
                if (m_pSceneBase.SceneCallBack.CanBreakMove(m_pUnitBase, MoveType, m_dwMoveSubType, m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType, true))
                {
                    StartMoveByPath(false, m_pSceneBase.SceneCallBack.GetCurTimeStamp(), m_oDurativeMoveState.m_oDestPos,
                                    m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType);
                }
            }
            else if (m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartNavigateMoveFollowUnit)
            {
                if (m_pSceneBase.SceneCallBack.CanBreakMove(m_pUnitBase, MoveType, m_dwMoveSubType, m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType, true))
                {
                    // The follow target and keep-distance window come from the snapshot; -1 is
                    // passed for the argument between the subtype and the durative flag.
                    StartNavigateMoveFollowUnit(m_pSceneBase.SceneCallBack.GetCurTimeStamp(), m_oCurPos, m_oCurPos,
                                                m_oDurativeMoveState.m_pFollowUnitBase,
                                                m_oDurativeMoveState.m_fMinKeepDistance,
                                                m_oDurativeMoveState.m_fMaxKeepDistance,
                                                m_oDurativeMoveState.m_dwUpdateDestIntervalTime,
                                                m_oDurativeMoveState.m_eMoveType, m_oDurativeMoveState.m_dwMoveSubType,
                                                -1, true, m_oDurativeMoveState.m_bNeedSyncToServer);
                }
            }
        }

        /// <summary>
        /// 设置持续性移动状态信息
        /// </summary>
        private void _SetDurativeMoveState()
        {
            // Only these four modes are recorded. In any other mode the snapshot is left as it
            // was, and each branch needs that mode's data object to be non-null.
            if (m_eMoveMode == EBaseMoveMode.StartMoveByDirection)
            {
                m_oDurativeMoveState.m_eBaseMoveMode = m_eMoveMode;
                m_oDurativeMoveState.m_eMoveType = m_eMoveType;
                m_oDurativeMoveState.m_dwMoveSubType = m_dwMoveSubType;
                m_oDurativeMoveState.m_bNeedSyncToServer = m_oMoveByDirectionData.m_bNeedSyncToServer;
                m_oDurativeMoveState.m_fControlRunDirection = m_oMoveByDirectionData.m_fControlRunDirection;
                m_oDurativeMoveState.m_fExpectRunDirection = m_oMoveByDirectionData.m_fExpectRunDirection;
                m_oDurativeMoveState.m_bIsIgnoreUnitColide = m_oMoveByDirectionData.m_bIsIgnoreUnitColide;
                m_oDurativeMoveState.m_dwDurationTime = m_oMoveByDirectionData.m_dwDurationTime;
                m_oDurativeMoveState.m_bFromServer = m_oMoveByDirectionData.m_bFromServer;
            }
            else if (m_eMoveMode == EBaseMoveMode.StartNavigateMoveToDest)
            {
                m_oDurativeMoveState.m_eBaseMoveMode = m_eMoveMode;
                m_oDurativeMoveState.m_eMoveType = m_eMoveType;
                m_oDurativeMoveState.m_dwMoveSubType = m_dwMoveSubType;
                m_oDurativeMoveState.m_oDestPos = m_oNavigateMoveToDest.m_oDestPos;
                m_oDurativeMoveState.m_bNeedSyncToServer = m_oNavigateMoveToDest.m_bNeedSyncToServer;
            }
            else if (m_eMoveMode == EBaseMoveMode.StartMoveByPath)
            {
                m_oDurativeMoveState.m_eBaseMoveMode = m_eMoveMode;
                m_oDurativeMoveState.m_eMoveType = m_eMoveType;
                m_oDurativeMoveState.m_dwMoveSubType = m_dwMoveSubType;
                // Path moves keep only the destination, type and subtype; no sync flag is copied
                // for them.
                m_oDurativeMoveState.m_oDestPos = m_oMoveByPathData.m_oDestPos;
            }
            else if (m_eMoveMode == EBaseMoveMode.StartNavigateMoveFollowUnit)
            {
                m_oDurativeMoveState.m_eBaseMoveMode = m_eMoveMode;
                m_oDurativeMoveState.m_eMoveType = m_eMoveType;
                m_oDurativeMoveState.m_dwMoveSubType = m_dwMoveSubType;
                m_oDurativeMoveState.m_pFollowUnitBase = m_oNavigateMoveFollowUnit.m_pFollowUnitBase;
                m_oDurativeMoveState.m_fMinKeepDistance = m_oNavigateMoveFollowUnit.m_fMinKeepDistance;
                m_oDurativeMoveState.m_fMaxKeepDistance = m_oNavigateMoveFollowUnit.m_fMaxKeepDistance;
                m_oDurativeMoveState.m_dwUpdateDestIntervalTime = m_oNavigateMoveFollowUnit.m_dwUpdateDestIntervalTime;
                m_oDurativeMoveState.m_bNeedSyncToServer = m_oNavigateMoveFollowUnit.m_bNeedSyncToServer;
            }
        }

        /// <summary>
        /// 清除持续性移动状态
        /// </summary>
        public void ClearDurativeMoveState()
        {
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
        }

        ///获取当前速度(米/秒)
        public float GetCurSpeed()
        {
            // Stop, and any mode not listed below, report 0.
            switch (m_eMoveMode)
            {
                case EBaseMoveMode.Stop:
                {
                    return 0.0F;
                }
                case EBaseMoveMode.StartMoveByDirection:
                case EBaseMoveMode.StartMoveByPath:
                case EBaseMoveMode.StartNavigateMoveToDest:
                case EBaseMoveMode.StartNavigateMoveFollowUnit:
                {
                    // Position, path and navigation modes ask the scene callback for the speed of
                    // the current type and subtype.
                    return m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, MoveType, m_dwMoveSubType, 0.0F);
                }
                case EBaseMoveMode.AgentMove:
                case EBaseMoveMode.VertexMove:
                {
                    float fGetSpeed = 0.0F;
                    CNavDynamicBlockProxy._GetSpeed(m_pUnitBase.MoveController.AgentID, ref fGetSpeed);
                    // Agent speed is scaled by 100/1000, so a raw value of 3 gives 0.3.
                    return fGetSpeed * 100.0F / 1000.0F;
                }
            }
            return 0.0F;
        }


        /// <summary>
        /// 开启一次坐标平滑处理(以设计师设计的速度进行平滑处理, 规划路线仍然为源坐标直线, 方向矢量不考虑速度的影响)
        /// 保证在新移动的24毫秒内, 可以有效的修正坐标.
        /// </summary>
        /// <param name="roPos2">终点坐标(已经跨版的坐标)</param>
        /// <param name="roPos3">实际终点坐标(可能会有跨版)，完成平滑以后, 移动就从这个坐标开始</param>
        /// <param name="bSyncFaceDirection"></param>
        /// <param name="fEndFaceDirection"></param>
        /// <param name="dwSmoothProcessTime"></param>
        private void _StartSmoothProcess(ref CFloatVector2 roPos2, out CFloatVector2 roPos3, float fSpeed,
                                         bool bSyncFaceDirection, float fEndFaceDirection, uint dwSmoothProcessTime)
        {
            // Speed is per millisecond, so dis is the distance covered during the blend, e.g. 1
            // unit/ms over 100 ms gives 100.
            float dis = fSpeed * dwSmoothProcessTime;
            CFloatVector2 oPos1 = m_oCurPos;

            float len1 = (float)BlockDefine.Distance(ref oPos1, ref roPos2);
            CFloatVector2 oPos2;
            // The first inner control point lies dis along the segment from the current position
            // toward roPos2, or on roPos2 itself if that is nearer, e.g. current (0,0), target
            // (300,0), dis 100 gives (100,0).
            if (dis >= len1)
            {
                oPos2 = roPos2;
            }
            else
            {
                oPos2.m_fX = oPos1.m_fX + (roPos2.m_fX - oPos1.m_fX) * dis / len1;
                oPos2.m_fY = oPos1.m_fY + (roPos2.m_fY - oPos1.m_fY) * dis / len1;
            }
            // The blend's end point roPos3 is where GetLinePos places the point dis from roPos2
            // along fEndFaceDirection; the caller resumes movement from it.
            roPos3 = BlockDefine.GetLinePos(roPos2, fEndFaceDirection, dis);

            m_oSmoothProcessData.m_bSmoothProcessing = true;
            m_oSmoothProcessData.m_bSyncFaceDirection = bSyncFaceDirection;
            m_oSmoothProcessData.m_nStartSmoothLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            m_oSmoothProcessData.m_fEndFaceDirection = fEndFaceDirection;
            // A to D and E to H are the cubic Bezier polynomial coefficients for x and y, with
            // control points current position, oPos2, roPos2 and roPos3. Evaluating at t=0 gives
            // the current position and at t=1 gives roPos3.
            m_oSmoothProcessData.A = roPos3.m_fX - 3 * roPos2.m_fX + 3 * oPos2.m_fX - oPos1.m_fX;
            m_oSmoothProcessData.B = 3 * roPos2.m_fX - 6 * oPos2.m_fX + 3 * oPos1.m_fX;
            m_oSmoothProcessData.C = 3 * oPos2.m_fX - 3 * oPos1.m_fX;
            m_oSmoothProcessData.D = oPos1.m_fX;

            m_oSmoothProcessData.E = roPos3.m_fY - 3 * roPos2.m_fY + 3 * oPos2.m_fY - oPos1.m_fY;
            m_oSmoothProcessData.F = 3 * roPos2.m_fY - 6 * oPos2.m_fY + 3 * oPos1.m_fY;
            m_oSmoothProcessData.G = 3 * oPos2.m_fY - 3 * oPos1.m_fY;
            m_oSmoothProcessData.H = oPos1.m_fY;

            m_oSmoothProcessData.m_oEndPos = roPos3;
            m_oSmoothProcessData.m_dwSmoothProcessTime = dwSmoothProcessTime;
        }

        /// <summary>
        /// 更新坐标平滑处理
        /// </summary>
        /// <param name="dwCurTimeStamp"></param>
        private void _UpdateSmoothProcess(uint dwCurTimeStamp)
        {
            if (!m_oSmoothProcessData.m_bSmoothProcessing)
            {
                return;
            }
            // No time has passed since the blend began, so there is nothing to move yet.
            if (dwCurTimeStamp <= m_oSmoothProcessData.m_nStartSmoothLocalTimeStamp)
            {
                return;
            }

            // Normalised progress, e.g. start 1000, duration 200, now 1050 gives t 0.25. With a
            // zero duration, the float division yields infinity (now is past start here), which is
            // clamped to 1 and finishes at once.
            float t = (float)(dwCurTimeStamp - m_oSmoothProcessData.m_nStartSmoothLocalTimeStamp) / m_oSmoothProcessData.m_dwSmoothProcessTime;
            if (t >= 1.0F)
            {
                t = 1.0F;
            }
            if (t == 1.0F)
            {
                ///----------------------主角平滑完成:开启移动(如果在前一分帧中已经开启),进入控制移动状态----------------------
                CFloatVector2 lastPos = m_oCurPos;

                // Snaps exactly to the end point and end facing rather than evaluating the cubic,
                // so rounding cannot leave the unit short.
                m_oCurPos = m_oSmoothProcessData.m_oEndPos;
                m_fFaceDirection = m_oSmoothProcessData.m_fEndFaceDirection;
                m_oSmoothProcessData.m_bSmoothProcessing = false;

                // Sets the update stamp to when the blend ended, not to now, so the time after it
                // still counts toward the next movement step.
                m_nLastUpdateTimeStamp = m_oSmoothProcessData.m_nStartSmoothLocalTimeStamp + m_oSmoothProcessData.m_dwSmoothProcessTime;

                float moveDistance = (float)BlockDefine.Distance(lastPos, m_oCurPos);
            }
            else
            {
                CFloatVector2 oLastCurPos = m_oCurPos;

                // Evaluates the cubic at t for both axes.
                m_oCurPos.m_fX = m_oSmoothProcessData.A * t * t * t + m_oSmoothProcessData.B * t * t + m_oSmoothProcessData.C * t + m_oSmoothProcessData.D;
                m_oCurPos.m_fY = m_oSmoothProcessData.E * t * t * t + m_oSmoothProcessData.F * t * t + m_oSmoothProcessData.G * t + m_oSmoothProcessData.H;

                float fDistance = (float)BlockDefine.Distance(oLastCurPos, m_oCurPos);

                if (m_oSmoothProcessData.m_bSyncFaceDirection)
                {
                    // When facing follows the blend, it points along this frame's small step of
                    // travel.
                    m_fFaceDirection = BlockDefine.GetAngle(ref oLastCurPos, ref m_oCurPos);
                }

                m_nLastUpdateTimeStamp = dwCurTimeStamp;
            }
        }


        /// <summary>
        /// 根据矢量移动
        /// </summary>
        /// <param name="fMoveDirection"></param>
        /// <param name="fSpeed"></param>
        public void StartMoveByVector(float fMoveDirection, float fStopFaceDirection, float fSpeed, EMoveType eMoveType, uint dwDurationTime, bool bIsIgnoreUnitColide, bool bCheckBlock)
        {
            // A non-positive speed leaves any running vector move untouched.
            if (fSpeed <= 0.0F)
                return;
            if (m_oMoveByVectorData != null)
            {
                // Applies the old velocity up to now before it is overwritten, so time already
                // spent in the previous vector is not lost.
                _StartMoveByVectorUpdate(m_pSceneBase.SceneCallBack.GetCurTimeStamp());
            }
            // Checked again because the update above may have finished the vector move, in which
            // case a fresh object is taken from the cache.
            if (m_oMoveByVectorData == null)
            {
                m_oMoveByVectorData = m_pSceneBase.MoveByVectorDataCacheMgr.GetObj();
            }
            m_oMoveByVectorData.m_fStopFaceDirection = fStopFaceDirection;
            // Per-millisecond displacement along the move direction; the update multiplies it by
            // the elapsed milliseconds.
            m_oMoveByVectorData.m_fDiscreteSegmentDeltaX = fSpeed * BlockDefine.Cos(fMoveDirection);
            m_oMoveByVectorData.m_fDiscreteSegmentDeltaY = fSpeed * BlockDefine.Sin(fMoveDirection);
            // Absolute local stop time, e.g. now 2000 and duration 500 stops at 2500.
            m_oMoveByVectorData.m_dwStopLocalTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp() + dwDurationTime;
            m_oMoveByVectorData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;
            m_oMoveByVectorData.m_bCheckBlock = bCheckBlock;
            m_oMoveByVectorData.m_eMoveType = eMoveType;
            m_oMoveByVectorData.m_fSpeed = fSpeed;
            m_oMoveByVectorData.m_fMoveDirection = fMoveDirection;
            m_oMoveByVectorData.m_dwLastUpdateTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        }

        /// <summary>
        /// 矢量移动更新
        /// </summary>
        /// <param name="dwCurTimeStamp"></param>
        private void _StartMoveByVectorUpdate(uint dwCurTimeStamp)
        {
            // Returns at once if the clock has not advanced since the last step.
            if (m_oMoveByVectorData.m_dwLastUpdateTime >= dwCurTimeStamp)
                return;
            // The move already reached its stop time, so it is ended here, and the full stop is
            // raised only if no other movement remains.
            if (m_oMoveByVectorData.m_dwLastUpdateTime >= m_oMoveByVectorData.m_dwStopLocalTimeStamp)
            {
                StopMoveByVector();
                if (IsStopMove())
                {
                    _OnRealStopMove();
                }
                return;
            }
            uint dwDurationTime = dwCurTimeStamp - m_oMoveByVectorData.m_dwLastUpdateTime;
            // Clamps the step so it never runs past the stop time, e.g. last 1000, stop 1030, now
            // 1050 gives 30 ms instead of 50.
            if (m_oMoveByVectorData.m_dwStopLocalTimeStamp - m_oMoveByVectorData.m_dwLastUpdateTime < dwDurationTime)
            {
                dwDurationTime = m_oMoveByVectorData.m_dwStopLocalTimeStamp - m_oMoveByVectorData.m_dwLastUpdateTime;
            }

            CFloatVector2 oNewPos;
            oNewPos.m_fX = (float)(m_oCurPos.m_fX + m_oMoveByVectorData.m_fDiscreteSegmentDeltaX * dwDurationTime);
            oNewPos.m_fY = (float)(m_oCurPos.m_fY + m_oMoveByVectorData.m_fDiscreteSegmentDeltaY * dwDurationTime);
            // Straight-line length of this step, used when a collision forces a shorter move.
            float len = (float)(m_oMoveByVectorData.m_fSpeed * dwDurationTime);

            // Only units that do not ignore blocks and have block checking enabled are tested. If
            // the straight step collides, GetColidePos supplies the reachable point, given and
            // returned in units 100 times larger, hence the divide and the multiply.
            if (!m_pUnitBase.IgnoreBlock() && m_oMoveByVectorData.m_bCheckBlock && !m_pUnitBase.SceneBase.CheckColide(m_pUnitBase, ref m_oCurPos, ref oNewPos, m_oMoveByVectorData.m_bIsIgnoreUnitColide, false))
            {
                oNewPos = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, len / 100.0F, m_oMoveByVectorData.m_fMoveDirection, m_oMoveByVectorData.m_bIsIgnoreUnitColide, false);
                oNewPos.m_fX *= 100.0F;
                oNewPos.m_fY *= 100.0F;
            }
            m_oCurPos = oNewPos;
            m_oMoveByVectorData.m_dwLastUpdateTime = dwCurTimeStamp;
            // Ends the move once its stop time is reached, with the same full-stop check as above.
            if (m_oMoveByVectorData.m_dwLastUpdateTime >= m_oMoveByVectorData.m_dwStopLocalTimeStamp)
            {
                StopMoveByVector();
                if (IsStopMove())
                {
                    _OnRealStopMove();
                }
                return;
            }
        }

        /// <summary>
        /// 开始方向控制移动
        /// </summary>
        /// <param name="nServerTimeStamp">移动发生的服务器时间戳</param>
        /// <param name="roActivateCurPos">激活时的当前坐标</param>
        /// <param name="fControlRunDirection">操作控制方向</param>
        /// <param name="fExpectRunDirection">期望移动方向</param>
        /// <param name="eMoveType">移动类型</param>
        /// <param name="bIsIgnoreUnitColide">是否忽略单位碰撞检测(如果主角启动了方向控制移动，设置为阻塞，那么逻辑层可以忽略单位阻塞，但是表现层不能忽略)</param>
        /// <param name="dwDurationTime">持续时间</param>
        public void StartMoveByDirection(uint nServerTimeStamp, CFloatVector2 roActivateCurPos,
                                         float fControlRunDirection, float fExpectRunDirection,
                                         EMoveType eMoveType, uint dwMoveSubMode, float fSpeedRate,
                                         bool bIsIgnoreUnitColide, bool bNeedSyncToServer,
                                         bool bDurative, uint dwDurationTime, bool bFromServer = false)
        {
            // A new direction move drops any blend and pending server stop before anything else.
            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
            if (m_eMoveMode != EBaseMoveMode.Stop)
            {
                // Runs Update first if a mode is active, before the mode data is swapped below.
                this.Update();
            }

            // Switching from another mode releases the cached mode data and takes a fresh
            // direction object; staying in direction mode reuses the object and keeps its sync
            // history.
            if (m_eMoveMode != EBaseMoveMode.StartMoveByDirection)
            {
                _ReleaseMoveDataCache();
                m_oMoveByDirectionData = m_pSceneBase.MoveByDirectionDataCacheMgr.GetObj();
                m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = 0;
            }

            ///-------------------根据预测时间计算激活时的当前坐标(平滑延迟)-----------------------------
            uint dwSyncTimeStamp = m_pSceneBase.ServerTime2LocalTime(nServerTimeStamp);
            uint dwCurTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            // Lag is capped at 100 ms, e.g. now 5000 and server time mapped to 4800 becomes 4900,
            // so prediction never covers more than 100 ms.
            if (dwCurTimeStamp - 100 > dwSyncTimeStamp)
            {
                dwSyncTimeStamp = dwCurTimeStamp - 100;
            }
            CFloatVector2 oOldCurPos = m_oCurPos;
            uint nSmoothProcessStartServerTime = dwCurTimeStamp;

            CFloatVector2 oActivateCurPos = new CFloatVector2();
            // Speed for the new type and subtype, scaled by the caller's rate.
            float fSpeed = m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, eMoveType, dwMoveSubMode, 0.0F) * fSpeedRate;
            // Predicts where the unit would be after the lag, moving from the activation position
            // along the control direction with blocking applied.
            _PredictActiveCurPos((uint)(dwCurTimeStamp - dwSyncTimeStamp), ref roActivateCurPos, AirHeight, fControlRunDirection, fSpeed, out oActivateCurPos, true);

            ///-----------------------确定坐标平滑处理----------------------------
            if (fSpeed > 0.0F && BlockDefine.Distance2(ref m_oCurPos, ref oActivateCurPos) > sm_fSmoothProcessThreshold * sm_fSmoothProcessThreshold)
            {
                CFloatVector2 oTmpEndPos;
                uint dwSmoothProcessTime = (uint)(BlockDefine.Distance(ref m_oCurPos, ref oActivateCurPos) / (fSpeed));
                _StartSmoothProcess(ref oActivateCurPos, out oTmpEndPos, fSpeed, true, fControlRunDirection, dwSmoothProcessTime);
                // Straight-line control movement then starts from the blend's end point, and its
                // clock starts when the blend finishes.
                oOldCurPos = oTmpEndPos;
                nSmoothProcessStartServerTime = dwCurTimeStamp + dwSmoothProcessTime;
                m_fFaceDirection = fControlRunDirection;
            }

            m_eMoveMode = EBaseMoveMode.StartMoveByDirection;
            m_dwMoveStartServerTime = nServerTimeStamp;
            m_eMoveType = eMoveType;
            m_dwMoveSubType = dwMoveSubMode;
            m_oMoveByDirectionData.m_bFromServer = bFromServer;
            m_oMoveByDirectionData.m_dwDurationTime = dwDurationTime;

            m_oMoveByDirectionData.m_bNeedSyncToServer = bNeedSyncToServer;
            m_oMoveByDirectionData.m_bIsIgnoreUnitColide = bIsIgnoreUnitColide;
            m_oMoveByDirectionData.m_fControlRunDirection = fControlRunDirection;
            m_oMoveByDirectionData.m_fExpectRunDirection = fExpectRunDirection;
            // A negative check index keeps the previous direction offset and along-wall state; any
            // other value resets them here and the index further down.
            if (m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex >= 0)
            {
                m_oMoveByDirectionData.m_nCurDirOffset = 0;
                m_oMoveByDirectionData.m_bAlongWallFail = false;
            }
            m_oMoveByDirectionData.m_oControlRunStartPos = oOldCurPos;
            m_oMoveByDirectionData.m_dwControlRunStartLocalTimeStamp = nSmoothProcessStartServerTime;
            m_nLastUpdateTimeStamp = dwCurTimeStamp;
            m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = 0.0f;
            if (m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex >= 0)
            {
                m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = 0;
            }

            // Step vector of length sm_fMinCheckDistance along the control direction, used for
            // block checks along the run.
            m_oMoveByDirectionData.m_fDiscreteSegmentDeltaX = BlockDefine.sm_fMinCheckDistance * BlockDefine.Cos(m_oMoveByDirectionData.m_fControlRunDirection);
            m_oMoveByDirectionData.m_fDiscreteSegmentDeltaY = BlockDefine.sm_fMinCheckDistance * BlockDefine.Sin(m_oMoveByDirectionData.m_fControlRunDirection);
            m_oMoveByDirectionData.m_fSpeedRate = fSpeedRate;

            // Facing follows the control direction only when no blend is running and no face-lock
            // unit is set; a blend sets facing itself.
            if (!m_oSmoothProcessData.m_bSmoothProcessing && m_dwLockFaceUnitID == 0)
            {
                m_fFaceDirection = fControlRunDirection;
            }

            // The snapshot is always cleared and then refilled only for durative moves, so a
            // non-durative move cancels any earlier restart.
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            if (bDurative)
            {
                _SetDurativeMoveState();
            }

            // Posted after all mode state is set, so the message carries the new type, subtype and
            // facing.
            _PostStartMoveMessage();

            if (bNeedSyncToServer) //发给服务器
            {
                // Server sync is throttled: it is sent only if enough local time has passed since
                // the last sync or the direction turned by more than the angle threshold.
                if (dwCurTimeStamp - m_oMoveByDirectionData.m_dwLastSyncServerLocalTimerStamp > sm_dwStartControlRunDurationTime ||
                    BlockDefine.GetAngleDistance(m_oMoveByDirectionData.m_fLastSyncControlRunDirection, fControlRunDirection) > sm_fSyncStartControlRunAngleDiff)
                {
                    m_pSceneBase.SceneCallBack.SyncMoveByDirectionToServer(m_pUnitBase, fControlRunDirection,
                                                                           fExpectRunDirection, dwDurationTime,
                                                                           m_eMoveType, fSpeedRate);
                    m_oMoveByDirectionData.m_dwLastSyncServerLocalTimerStamp = dwCurTimeStamp;
                    m_oMoveByDirectionData.m_fLastSyncControlRunDirection = fControlRunDirection;
                }
            }

            // Stamps the update time again after the message and sync work.
            m_nLastUpdateTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
        }

        /// <summary>
        /// 提交开始移动消息
        /// </summary>
        private void _PostStartMoveMessage()
        {
            //广播开始移动消息
            Message_StartMove oStartMove = m_pSceneBase.SceneCallBack.MessageDispatcher().CreateMessage<Message_StartMove>();
            // The message carries RealCurPos, not m_oCurPos.
            oStartMove.m_pUnitBase = m_pUnitBase;
            oStartMove.m_dwMoveSubType = m_dwMoveSubType;
            oStartMove.m_fFaceDirection = m_fFaceDirection;
            oStartMove.m_eMoveType = m_eMoveType;
            oStartMove.m_oCurPos = RealCurPos;

            // A Run start is broadcast only when the run speed for this subtype is positive; other
            // move types are always broadcast.
            if (EMoveType.Run == m_eMoveType) //跑动
            {
                if (m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, m_dwMoveSubType, 0.0F) > 0)
                {
                    m_pSceneBase.SceneCallBack.MessageDispatcher().PostMessage(oStartMove);
                }
            }
            else
            {
                m_pSceneBase.SceneCallBack.MessageDispatcher().PostMessage(oStartMove);
            }

            // Events are only queued here and are dispatched elsewhere. They are queued only if a
            // handler is attached, in order StartMove then MoveStateChange.
            if (OnStartMove != null)
            {
                m_oVecMoveEvent.Add(EMoveEventType.StartMove);
            }
            if (OnMoveStateChange != null)
            {
                m_oVecMoveEvent.Add(EMoveEventType.MoveStateChange);
            }
        }

        /// <summary>
        /// 根据当前速度模长和方向以及时间计算激活坐标(在原始坐标上面做线性运动预测，预测的终点坐标就作为激活时的坐标)
        /// </summary>
        /// <param name="nPredictTime">预测时间(毫秒)</param>
        /// <param name="roSrcPos">原始坐标(激活时的当前坐标)</param>
        /// <param name="fAirHeight"></param>
        /// <param name="fMoveDirection">方向控制移动，移动方向</param>
        /// <param name="fSpeed"></param>
        /// <param name="roPredictPos"></param>
        /// <param name="bNeedBlock"></param>
        private void _PredictActiveCurPos(uint nPredictTime, ref CFloatVector2 roSrcPos, float fAirHeight, float fMoveDirection, float fSpeed, out CFloatVector2 roPredictPos, bool bNeedBlock = false)
        {
            // Distance is speed per ms times milliseconds, e.g. 0.3 times 100 gives 30.
            double dbMoveDistance = fSpeed * nPredictTime;
            roPredictPos = BlockDefine.GetLinePos(roSrcPos, fMoveDirection, (float)dbMoveDistance);

            // With blocking, GetMaxLineMove overwrites the linear guess with the farthest
            // reachable point along the direction, checked in sm_fMinCheckDistance steps at the
            // given air height.
            if (bNeedBlock == true)
            {
                m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, roSrcPos, fAirHeight, fMoveDirection, (float)dbMoveDistance, out roPredictPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);
            }
            else
            {
                // Without blocking, the result is the plain linear point already computed above.
                roPredictPos = BlockDefine.GetLinePos(roSrcPos, fMoveDirection, (float)dbMoveDistance);
            }
        }
    }
}
