/*
 * Runs one game scene for its subclasses, which supply the add, remove, update and teardown hooks.
 * Init loads blocking data, either a tile bitmap with a tile proxy or a nav mesh with a nav proxy,
 * prepares the movement-data caches and starts the transfer-door timer. Each Update ticks timers,
 * admits delayed units, updates every unit in m_oVecUnit and advances the process manager. Between
 * frames, callers use the collision queries, which share m_oVecUnit, the door operations, the
 * block-to-block route search and the server/local clock conversion. UnInit detaches and nulls
 * this state, so Init must precede every other call and UnInit must come last.
 */
using LevelEditor;
using static LevelEditor.LevelEditorBlock;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

namespace OBBENOR
{
    /// <summary>
    /// 场景的基类， 城镇场景和战斗场景都继承此类
    /// </summary>
    public abstract class CSceneBase
    {
        /// <summary>
        /// Root folder joined with the bitmap name, but only when Init loads an open-world tile
        /// cache and nav mesh; tile-bitmap scenes pass the name to the file reader as it is.
        /// </summary>
        public static string DataPath = String.Empty;

        /// <summary>
        /// 战斗场景收到返回的此战斗场景的开始战斗消息
        /// </summary>
        public bool m_bAckStartBattle = false;
        /// <summary>
        /// While set, Update returns at once, so timers, waiting units, unit updates and the
        /// process manager all stand still.
        /// </summary>
        private bool paused = false;
        /// <summary>
        /// Offset subtracted from every frame time given to Update after a Resume. It is the gap
        /// between the raw resume time and the last shifted FrameBeginTime, so it grows to cover
        /// every pause so far.
        /// </summary>
        private uint pausedDuration = 0;

        /// <summary>
        /// Kept from Init so LoadNewBlock can read a replacement bitmap later through the same
        /// reader.
        /// </summary>
        private IFileReader m_pFileReader = null;

        protected uint m_dwMapID;

        /// <summary>
        /// Tile block data. It is set only for non-open-world scenes. Transfer-door links, block
        /// routing, Profile and the static fallback of GetMaxLineMove read block numbers or names
        /// from it, so those paths expect a tile-based scene.
        /// </summary>
        protected CBlockInfo m_pBlockInfo;

        /// <summary>
        /// Recorded only after LoadNewBlock succeeds, so it names the bitmap that is actually
        /// loaded.
        /// </summary>
        protected string m_strNewBlockBmp;

        /// <summary>
        /// Message text sent with the last successful block change.
        /// </summary>
        protected string m_strNewBlockMsg;

        /// <summary>
        /// Centre of the last requested block change, already scaled by G_POPO_PER_M.
        /// ChangeSceneBlock sets it even when the load then fails.
        /// </summary>
        protected CFloatVector2 m_oNewBlockCentor;

        /// <summary>
        /// Either a CTileBaseDynamicBlockProxy (tile scenes and block changes) or a
        /// CNavDynamicBlockProxy (open world). CloseDoor, OpenDoor and the colide-position queries
        /// cast it or a unit's proxy to the tile type.
        /// </summary>
        protected CDynamicBlockProxy m_pDynamicBlockProxy;

        /// <summary>
        /// Rebuilt whenever the tile block data is replaced, so it always wraps the current proxy
        /// setup.
        /// </summary>
        protected CNavigateProxy m_oNavigateProxy;

        /// <summary>
        /// GetGroundPoint uses it only when it is set and otherwise reports CFloatVector3.INVALID.
        /// </summary>
        protected CCollisionHeightMapToolkit m_oHeightMapToolkit;

        /// <summary>
        /// Set true only when Init loads a non-open-world bitmap; every other Init path leaves it
        /// false.
        /// </summary>
        protected bool m_bIsBattleScene;

        /// <summary>
        /// Source of units by ID, the current timestamp, the message dispatcher and the unit-pair
        /// collision exemptions used throughout.
        /// </summary>
        protected ISceneCallBack m_pSceneCallBack;

        protected CPlayerMgr m_oPlayerMgr;

        /// <summary>
        /// Account whose player becomes SelfPlayer when OnCreatePlayer sees a matching ID.
        /// </summary>
        protected ulong m_qwCtrlAccountID;

        protected bool m_IsOnlineScene;

        protected bool m_bIsBigmap;

        /// <summary>
        /// Lets add and remove messages flag the unit this account currently controls.
        /// </summary>
        protected CPlayerBase m_pSelfPlayer;

        /// <summary>
        /// Local half of the clock benchmark pair; zero means no server sample has been taken yet.
        /// </summary>
        protected uint m_nClientBenchmarkTimeStamp;

        /// <summary>
        /// Server half of the clock benchmark pair, paired with m_nClientBenchmarkTimeStamp.
        /// </summary>
        protected uint m_nServerBenchmarkTimeStamp;

        /// <summary>
        /// Shared timer manager from Init, ticked in Update and holding the transfer-door timer.
        /// </summary>
        protected CTimerMgr m_pTimerMgr;

        /// <summary>
        /// Does no setup; Init must run before the scene is used.
        /// </summary>
        protected CSceneBase()
        {
        }
        /// <summary>
        /// Runs after the unit joins m_oVecUnit (and m_oVecHero for heroes) but before the unit's
        /// own OnEnterScene.
        /// </summary>
        protected abstract void _OnAddUnit(CUnitBase oUnitBase);

        /// <summary>
        /// Runs after the unit has left the lists and run OnLeaveScene, just before the removal
        /// message is posted.
        /// </summary>
        protected abstract void _OnRemoveUnit(CUnitBase oUnitBase);

        /// <summary>
        /// Subclass teardown, called from UnInit after the player manager is uninitialised but
        /// while the unit lists still exist.
        /// </summary>
        protected abstract void _UnInit();

        /// <summary>
        /// Runs each unpaused frame after timers and delayed entries, before any unit updates.
        /// </summary>
        protected abstract void _OnBeforeUpdate();

        /// <summary>
        /// Runs each unpaused frame after every unit has updated, before the process manager
        /// advances.
        /// </summary>
        protected abstract void _OnAfterUpdate();

        /// <summary>
        /// Swaps the tile blocking data at run time and re-anchors every unit on the new block
        /// centre. The centre is scaled into core units and stored first. LoadNewBlock then builds
        /// and publishes the new block. Only on success are the names recorded and each unit's move
        /// controller corrected, so a failed load leaves names and unit positions untouched but
        /// still replaces the stored centre.
        /// </summary>
        public bool ChangeSceneBlock(string strBlockBmp, float fCenterX, float fCenterY, string strBlockMsg)
        {
            // Same scaling as UnityToCorePos, so callers pass the centre in unscaled coordinates.
            fCenterX *= BlockDefine.G_POPO_PER_M;

            fCenterY *= BlockDefine.G_POPO_PER_M;

            m_oNewBlockCentor = new CFloatVector2(fCenterX, fCenterY);

            // Units are corrected only after the new block and proxies exist, so their correction
            // runs against the new collision data.
            if (!LoadNewBlock(strBlockBmp, strBlockMsg))
            {
                return false;
            }

            m_strNewBlockBmp = strBlockBmp;

            m_strNewBlockMsg = strBlockMsg;

            // Covers every unit currently in the scene; units still waiting in the delayed-entry
            // list are not corrected.
            foreach (CUnitBase oUnit in m_oVecUnit)
            {
                oUnit.MoveController.CorrectByBlockCentor(m_oNewBlockCentor);
            }

            return true;
        }

        /// <summary>
        /// Loads a tile bitmap into a fresh CBlockInfo with rect width 10 and zero offsets. The new
        /// block replaces the current one only if Init succeeds. It then rebuilds the tile proxy
        /// and the navigate proxy around it and posts Message_ChangeSceneBlock carrying
        /// strBlockMsg. It returns false for an empty name or a failed load, and in both cases the
        /// scene keeps its previous block data.
        /// </summary>
        public bool LoadNewBlock(string strBlockBmp, string strBlockMsg)
        {
            if (strBlockBmp == "")
            {
                return false;
            }

            // Built in a local so that a failed Init cannot leave the scene holding half-loaded
            // block data.
            CBlockInfo oNewBlockInfo = new CBlockInfo();
            
            if (!oNewBlockInfo.Init(m_pFileReader, strBlockBmp, 10, 0f, 0f))
            {
                return false;
            }

            m_pBlockInfo = oNewBlockInfo;

            // A new proxy is needed because the old one still wraps the previous CBlockInfo.
            m_pDynamicBlockProxy = new CTileBaseDynamicBlockProxy(this, m_pBlockInfo);

            m_oNavigateProxy = new CNavigateProxy(this);

            // The change is posted rather than sent, as removals are, whereas _AddUnit sends its
            // message directly.
            Message_ChangeSceneBlock oMsgChangeSceneBlock = SceneCallBack.MessageDispatcher().CreateMessage<Message_ChangeSceneBlock>();

            oMsgChangeSceneBlock.m_strMsg = strBlockMsg;

            SceneCallBack.MessageDispatcher().PostMessage(oMsgChangeSceneBlock);

            return true;
        }

        /// <summary>
        /// 初始化场景
        /// </summary>
        /// <returns>是否正确，可能导致场景不可用</returns>
        public bool Init(CTimerMgr pTimerMgr,
            uint dwFrameBeginTime,
            bool bIsOnlineScene,
            bool bIsBigmap,
            ulong qwCtrlAccountID, // AccountID of Player who get the control of this Scene
            IFileReader pFileReader,
            ISceneCallBack pSceneCallBack,
            uint dwMapID,
            bool bIsOpenWorld,
            string pszBmpFileName,
            ushort wRectWidth,
            float fOffsetX,
            float fOffsetY,
            string pszDatBinFileName = "")
        {
            // Seeds FrameBeginTime so the first Update measures its process-manager delta from
            // this time rather than from zero.
            FrameBeginTime = dwFrameBeginTime;

            m_pFileReader = pFileReader;

            m_pTimerMgr = pTimerMgr;

            m_pSceneCallBack = pSceneCallBack;

            m_IsOnlineScene = bIsOnlineScene;

            m_bIsBigmap = bIsBigmap;

            m_qwCtrlAccountID = qwCtrlAccountID;

            // Player manager and process manager are recreated on every Init, so earlier players
            // are not carried over.
            ProcessManager = new ProcessManager();

            m_oPlayerMgr = new CPlayerMgr(this);

            m_bIsBattleScene = false;

            m_dwMapID = dwMapID;

            m_isOpenWorld = bIsOpenWorld;

            // Registers this scene as the global debug-line target; the latest Init wins, and
            // UnInit clears it.
            CDebugLineMgr.Instance().m_pScene = this;

            // With an empty bitmap name, all block setup is skipped: the block data and both
            // proxies stay as they were and the scene is not marked as a battle scene.
            if (pszBmpFileName != "")
            {                
                //普通2.5D场景
                if (!bIsOpenWorld)
                {
                    m_pBlockInfo = new CBlockInfo();

                    m_bIsBattleScene = true;

                    // A failed bitmap load returns before the move caches are initialised and
                    // before the transfer-door timer is registered.
                    if (!m_pBlockInfo.Init(pFileReader, pszBmpFileName, wRectWidth, fOffsetX, fOffsetY))
                    {
                        return false;
                    }

                    m_pDynamicBlockProxy = new CTileBaseDynamicBlockProxy(this, m_pBlockInfo);

                    ((CTileBaseDynamicBlockProxy)m_pDynamicBlockProxy).InitDynamicToCollision(pFileReader, pszDatBinFileName);
                    m_oNavigateProxy = new CNavigateProxy(this);
                }
                else //解除不需要的CollisionBit信息，同时初始化NavigateProxy
                {
                    // Open-world path: no tile data is kept, and blocking is answered by the
                    // nav-mesh proxy from the file reader.
                    m_pBlockInfo = null;

                    m_pDynamicBlockProxy = new CNavDynamicBlockProxy(this, pFileReader.GetUnityNavMeshWrap());

                    // The tile cache load takes the same combined path for both arguments. A
                    // failure here or in InitNavMesh is only logged at critical level; Init goes
                    // on and still returns true.
                    if (!CNavDynamicBlockProxy.LoadTileCache(
                        System.IO.Path.Combine(DataPath,pszBmpFileName),
                        System.IO.Path.Combine(DataPath,pszBmpFileName))
                        )
                    {
						CLogProcessor.Instance()
							.LOG_CRI("Load Tile Chache: {0}", pszBmpFileName);
                    }
                    if (!CNavDynamicBlockProxy.InitNavMesh(
                    System.IO.Path.Combine(DataPath,pszBmpFileName)))
                    {
                       CLogProcessor.Instance()
							.LOG_CRI("Load Nav Mesh Name: {0}", pszBmpFileName);
                    }
                    // Applies the default pick extent after the nav mesh is loaded.
                    CNavDynamicBlockProxy.SetDefaultPickExtend();
                }
            }
            #region Move Related Cache Manager
            // All fourteen per-type pools are initialised the same way, whichever block path ran
            // above.
            m_oMoveByDirectionDataCacheMgr.Init(false);

            m_oMoveToDestSpeedDataCacheMgr.Init(false);

            m_oMoveByTrackDataCacheMgr.Init(false);

            m_oSpiralMoveDataCacheMgr.Init(false);

            m_oFreeFallDataCacheMgr.Init(false);

            m_oMultiBaseMoveDataCacheMgr.Init(false);

            m_oMoveByVectorDataCacheMgr.Init(false);

            m_oMoveFollowUnitDataCacheMgr.Init(false);

            m_oNavigateMoveToDestCacheMgr.Init(false);

            m_oNavigateMoveFollowUnitCacheMgr.Init(false);

            m_oBodyPartPosDataCacheMgr.Init(false);

            m_oBaseMoveControllerCacheMgr.Init(false);

            m_oMoveControllerCacheMgr.Init(false);

            m_oAgentMoveDataCacheMgr.Init(false);
            #endregion
            // The back-pointer must be set before registration so the timer callback can reach
            // OnTransferDoorTimer on this scene.
            m_oTransferDoorTimer.m_pSceneBase = this;

            // Registers the periodic door check under the name TransferDoorTimer with interval
            // sm_dwTransferDoorIntervalTime.
            m_pTimerMgr.SetTimer(m_oTransferDoorTimer, "TransferDoorTimer", BlockDefine.sm_dwTransferDoorIntervalTime, 0xffffffff, 0);
            return true;
        }

        /// <summary>
        /// 反初始化场景
        /// </summary>
        public void UnInit()
        {
            // The timer is killed first so no door check can run against the door map and hero
            // list nulled below.
            m_pTimerMgr.KillTimer(m_oTransferDoorTimer);

            CDebugLineMgr.Instance().m_pScene = null;

            // Players are released before the subclass hook; the hook still sees the unit lists,
            // which are nulled only afterwards.
            PlayerMgr.UnInit();

            _UnInit();

            // Init does not recreate these lists or caches, so after UnInit this instance cannot
            // be initialised and used again.
            m_oPlayerMgr = null;

            m_oVecUnit = null;

            m_oVecHero = null;

            m_oVecWaitEnterScene = null;

            m_oVecRemoveWaitEnterScene = null;

            m_oVecWaitEnterScene2 = null;

            m_oVecDoorID = null;

            m_oMapTransferDoor = null;

            // Only tile scenes own block data that needs UnInit; open-world scenes skip this.
            if (m_pBlockInfo != null)
            {
                m_pBlockInfo.UnInit();

                m_pBlockInfo = null;
            }

            m_pDynamicBlockProxy = null;

            m_oNavigateProxy = null;

            m_oMoveByDirectionDataCacheMgr = null;

            m_oMoveToDestSpeedDataCacheMgr = null;

            m_oMoveByTrackDataCacheMgr = null;

            m_oSpiralMoveDataCacheMgr = null;

            m_oFreeFallDataCacheMgr = null;

            m_oMultiBaseMoveDataCacheMgr = null;

            m_oMoveByVectorDataCacheMgr = null;

            m_oMoveFollowUnitDataCacheMgr = null;

            m_oNavigateMoveToDestCacheMgr = null;

            m_oNavigateMoveFollowUnitCacheMgr = null;

            m_oBodyPartPosDataCacheMgr = null;

            m_oBaseMoveControllerCacheMgr = null;

            m_oAgentMoveDataCacheMgr = null;

            // The move-controller pool is the only cache given an UnInit call; the other pools are
            // simply dropped.
            if (m_oMoveControllerCacheMgr != null)
            {
                m_oMoveControllerCacheMgr.UnInit();

                m_oMoveControllerCacheMgr = null;
            }
        }

        /// <summary>
        /// 城镇传送门计时器检查
        /// </summary>
        public void OnTransferDoorTimer()
        {
            foreach (KeyValuePair<uint, CTransferDoorInfo> oTransferDoor in m_oMapTransferDoor)
            {
                foreach (CUnitBase oUnit in m_oVecHero)
                {
                    if (oUnit.SceneBase.SceneCallBack.CanTransferDoor(oUnit))
                    {
                        // point is filled field by field because the geometry routines take their
                        // own point type, not CFloatVector2.
                        point pt;

                        CFloatVector2 roPos = oUnit.MoveController.RealCurPos;

                        pt.x = roPos.m_fX;

                        pt.y = roPos.m_fY;

                        // The count 4 matches the four rotated corners built by OpenTransferDoor.
                        if (CGeometry2D.inside_convex(pt, 4, oTransferDoor.Value.Points))
                        {
                            oUnit.MoveController.TransferDoor(new CFloatVector2(oTransferDoor.Value.ToX, oTransferDoor.Value.ToY), oTransferDoor.Value.Time);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a player through the player manager, marking it as the controlling account when
        /// its ID equals m_qwCtrlAccountID. SelfPlayer is replaced only when creation returns a
        /// player that reports IsSelfAccount, so a failed or foreign creation leaves the previous
        /// self player in place.
        /// </summary>
        public void OnCreatePlayer(ulong qwAccountID, CData oPlayerInfo)
        {
            CPlayerBase oPlayer = m_oPlayerMgr.CreatePlayer(this, qwAccountID == m_qwCtrlAccountID, qwAccountID, oPlayerInfo);

            if (oPlayer != null && oPlayer.IsSelfAccount)
            {
                m_pSelfPlayer = oPlayer;
            }
        }

        /// <summary>
        /// Notifies every player that the scene has started, in the order the player manager
        /// returns them.
        /// </summary>
        public void OnPlayerStartScene()
        {
            for (int i = 0; i < m_oPlayerMgr.GetAllPlayer().Count; ++i)
            {
                m_oPlayerMgr.GetAllPlayer()[i].OnStartScene();
            }
        }

        /// <summary>
        /// Puts a known unit that is not yet in the scene into it, either now or after a delay. A
        /// zero duration adds it at once and returns true whatever _AddUnit reports. Otherwise the
        /// position and facing are saved on the unit and it waits until the callback clock reaches
        /// now plus the duration. For example, with the clock at 5000 and a duration of 300,
        /// EndEnterSceneTime is 5300 and the first Update that sees 5300 or later adds it.
        /// </summary>
        public bool AddUnit(uint dwUnitID, ref CFloatVector2 roCurPos, float fFaceDirection, uint dwEnterSceneDurationTime, bool bAddByView)
        {
            CUnitBase oUnit = SceneCallBack.GetUnit(dwUnitID);

            if (oUnit == null)
            {
                return false;
            }

            if (oUnit.IsInScene)
            {
                return false;
            }

            if (dwEnterSceneDurationTime == 0)
            {
                _AddUnit(dwUnitID, ref roCurPos, fFaceDirection, bAddByView);

                return true;
            }

            // The ref position is copied into the unit, so the caller's variable is not read again
            // when the delayed entry completes.
            oUnit.m_oWaitEnterPos = roCurPos;

            oUnit.m_fWaitEnterFaceDirection = fFaceDirection;

            oUnit.EndEnterSceneTime = SceneCallBack.GetCurTimeStamp() + dwEnterSceneDurationTime;

            m_oVecWaitEnterScene.Add(oUnit);

            return true;
        }

        /// <summary>
        /// Performs the actual entry in a fixed order. It runs OnBeforeEnterScene, appends the unit
        /// to m_oVecUnit (and m_oVecHero for heroes), calls the subclass hook and runs
        /// OnEnterScene. It then sends Message_AddUnitToScene, flagged when the self player
        /// controls this unit, after clearing IsWaitAddScene and stamping the entry time. It
        /// repeats AddUnit's existence and in-scene checks because delayed units reach it later
        /// from _WaitEnterScene.
        /// </summary>
        private bool _AddUnit(uint dwUnitID, ref CFloatVector2 roCurPos, float fFaceDirection, bool bAddByView)
        {
            CUnitBase oUnit = SceneCallBack.GetUnit(dwUnitID);

            if (oUnit == null)
            {
                return false;
            }

            if (oUnit.IsInScene)
            {
                return false;
            }

            // The pre-entry step sees the unit before any list holds it, while the hook and
            // OnEnterScene run after it is listed and can find it in scene queries.
            oUnit.OnBeforeEnterScene(ref roCurPos, fFaceDirection);

            m_oVecUnit.Add(oUnit);

            if (oUnit.IsHero())
            {
                m_oVecHero.Add(oUnit);
            }

            _OnAddUnit(oUnit);

            oUnit.OnEnterScene(ref roCurPos, fFaceDirection);

            Message_AddUnitToScene oMsgAddAssetToScene = SceneCallBack.MessageDispatcher().CreateMessage<Message_AddUnitToScene>();

            oMsgAddAssetToScene.m_pUnitBase = oUnit;

            oMsgAddAssetToScene.m_bSelfAccountCurUnit = false;

            oMsgAddAssetToScene.m_bAddByView = bAddByView;

            // The flag tells listeners this is the unit the local account controls; it stays false
            // when there is no self player.
            if (m_pSelfPlayer != null && m_pSelfPlayer.ControlUnitBase == oUnit)
            {
                oMsgAddAssetToScene.m_bSelfAccountCurUnit = true;
            }

            oUnit.IsWaitAddScene = false;

            oUnit.m_dwLastEnterSceneTime = SceneCallBack.GetCurTimeStamp();

            // Sent rather than posted, unlike the removal and door messages in this class.
            SceneCallBack.MessageDispatcher().SendMessage(oMsgAddAssetToScene);

            return true;
        }

        /// <summary>
        /// Mirrors _AddUnit for leaving. It returns false for unknown units or units not in the
        /// scene. Otherwise it runs OnBeforeLeaveScene, drops the unit from both lists, runs
        /// OnLeaveScene, calls the subclass hook, and posts Message_RemoveUnitFromScene carrying
        /// the view flag, the animation ID (default -500) and the self-account flag. Removal is
        /// immediate; no delay queue exists for leaving.
        /// </summary>
        public bool RemoveUnit(uint dwUnitID, bool bRemoveByView, int nAniID = -500)
        {
            CUnitBase oUnit = SceneCallBack.GetUnit(dwUnitID);

            if (oUnit == null)
            {
                return false;
            }

            if (!oUnit.IsInScene)
            {
                return false;
            }

            oUnit.OnBeforeLeaveScene();

            // List.Remove drops the first matching entry, so a unit listed once leaves fully.
            m_oVecUnit.Remove(oUnit);

            if (oUnit.IsHero())
            {
                m_oVecHero.Remove(oUnit);
            }

            oUnit.OnLeaveScene();

            _OnRemoveUnit(oUnit);

            Message_RemoveUnitFromScene oMsgRemoveAssetFromScene = SceneCallBack.MessageDispatcher().CreateMessage<Message_RemoveUnitFromScene>();

            oMsgRemoveAssetFromScene.m_pUnitBase = oUnit;

            oMsgRemoveAssetFromScene.m_bSelfAccountCurUnit = false;

            oMsgRemoveAssetFromScene.m_bRemoveByView = bRemoveByView;

            oMsgRemoveAssetFromScene.m_nAniID = nAniID;

            if (m_pSelfPlayer != null && m_pSelfPlayer.ControlUnitBase == oUnit)
            {
                oMsgRemoveAssetFromScene.m_bSelfAccountCurUnit = true;
            }

            SceneCallBack.MessageDispatcher().PostMessage(oMsgRemoveAssetFromScene);

            return true;
        }

        /// <summary>
        /// Units currently in the scene, in entry order. Update and every collision query walk it
        /// by index.
        /// </summary>
        protected List<CUnitBase> m_oVecUnit = new List<CUnitBase>();

        /// <summary>
        /// Subset of m_oVecUnit holding only heroes; the door timer and HasHeroInRange read it.
        /// </summary>
        public List<CUnitBase> m_oVecHero = new List<CUnitBase>();

        public bool IsOnlineScene
        {
            get { return m_IsOnlineScene; }
        }

        /// <summary>
        /// Any scene not marked online counts as offline.
        /// </summary>
        public bool IsOfflineScene
        {
            get { return !IsOnlineScene; }
        }

        public bool IsBigmap
        {
            get { return m_bIsBigmap; }
        }

        /// <summary>
        /// Units whose delayed entry time has not yet passed.
        /// </summary>
        private List<CUnitBase> m_oVecWaitEnterScene = new List<CUnitBase>();

        /// <summary>
        /// Scratch list for units that are due this frame; cleared before and after each pass.
        /// </summary>
        private List<CUnitBase> m_oVecRemoveWaitEnterScene = new List<CUnitBase>();

        /// <summary>
        /// Scratch list for units still waiting; it swaps roles with m_oVecWaitEnterScene each pass
        /// to avoid allocating.
        /// </summary>
        private List<CUnitBase> m_oVecWaitEnterScene2 = new List<CUnitBase>();

        /// <summary>
        /// Splits the waiting units by the current callback time, adds the due ones, and keeps the
        /// rest waiting. Partitioning first means the waiting list is not changed while it is being
        /// scanned. For example, with A due at 100 and B due at 200, a tick of 150 adds A and
        /// leaves only B waiting. After the swap, the old list becomes the scratch list that the
        /// next pass clears.
        /// </summary>
        public void _WaitEnterScene()
        {
            uint dwCurTick = SceneCallBack.GetCurTimeStamp();

            int i = 0;

            m_oVecRemoveWaitEnterScene.Clear();

            m_oVecWaitEnterScene2.Clear();

            for (i = 0; i < m_oVecWaitEnterScene.Count; i++)
            {
                CUnitBase oUnit = m_oVecWaitEnterScene[i];

                // A unit whose end time equals the current tick counts as due.
                if (dwCurTick >= oUnit.EndEnterSceneTime)
                {
                    m_oVecRemoveWaitEnterScene.Add(oUnit);
                }
                else
                {
                    m_oVecWaitEnterScene2.Add(oUnit);
                }
            }

            for (i = 0; i < m_oVecRemoveWaitEnterScene.Count; i++)
            {
                CUnitBase oUnit = m_oVecRemoveWaitEnterScene[i];

                // The saved position is passed by ref from the unit's own field, and entries from
                // this queue are never marked as added by view.
                _AddUnit(oUnit.UnitID, ref oUnit.m_oWaitEnterPos, oUnit.m_fWaitEnterFaceDirection, false);
            }

            m_oVecRemoveWaitEnterScene.Clear();

            // The swap makes the still-waiting units the new pending list.
            List<CUnitBase> oVecTemp = m_oVecWaitEnterScene2;

            m_oVecWaitEnterScene2 = m_oVecWaitEnterScene;

            m_oVecWaitEnterScene = oVecTemp;
        }

        /// <summary>
        /// Dynamic block IDs of doors closed with CloseDoor; OpenDoor removes them again.
        /// </summary>
        protected List<uint> m_oVecDoorID = new List<uint>();

        /// <summary>
        /// Open transfer doors keyed by door ID; the sorted map makes the timer visit them in
        /// ascending ID order.
        /// </summary>
        protected SortedDictionary<uint, CTransferDoorInfo> m_oMapTransferDoor = new SortedDictionary<uint, CTransferDoorInfo>();

        private TransferDoorTimer m_oTransferDoorTimer = new TransferDoorTimer();

        /// <summary>
        /// For each source block number, the transfer doors leading out of it into a different
        /// block; the route search expands blocks through these lists.
        /// </summary>
        private Dictionary<ushort, List<CTransferDoorLinkInfo>> m_oMapTransferDoorLinkInfo = new Dictionary<ushort, List<CTransferDoorLinkInfo>>();

        /// <summary>
        /// Pool of search nodes reused across route searches, so nodes from an earlier search are
        /// overwritten by the next one.
        /// </summary>
        private List<CCrossBlockNavNode> m_oVecCrossBlockNavNode = new List<CCrossBlockNavNode>();

        /// <summary>
        /// Incremented once per multi-block search and stamped on each node created during it.
        /// </summary>
        private ulong m_qwCurNavigateSeq = 1;

        /// <summary>
        /// Segment list rebuilt by every route search; it holds both the walks inside blocks and
        /// the door hops.
        /// </summary>
        private List<CCrossBlockNavInfo> roVecCrossBlockNavInfo = new List<CCrossBlockNavInfo>();

        /// <summary>
        /// Working list used to rebuild the node chain from the destination back to the start.
        /// </summary>
        private List<CCrossBlockNavInfo> oVecCrossMapNavInfoTemp = new List<CCrossBlockNavInfo>();

        /// <summary>
        /// Next free slot in the node pool; reset to zero at the start of each multi-block search.
        /// </summary>
        private uint m_dwCurCrossMapNavNodeIndex = 0;

        /// <summary>
        /// Frame time of the last Update, already shifted by pausedDuration.
        /// </summary>
        public uint FrameBeginTime { get; set; }

        public void Pause()
        {
            paused = true;
        }

        /// <summary>
        /// Records how far the raw clock has moved past the last shifted frame time and unpauses.
        /// Because FrameBeginTime is already shifted, the result covers all pauses so far. For
        /// example, last frame 1000 then resume at 1600 gives 600. Frames shifted up to 1400, a
        /// second pause and a resume at raw 2600 give 1200, the two 600 pauses together. A resume
        /// time earlier than FrameBeginTime keeps the previous offset.
        /// </summary>
        public void Resume(uint dwFrameBeginTime)
        {
            if (dwFrameBeginTime >= FrameBeginTime)
            {   
                pausedDuration = dwFrameBeginTime - FrameBeginTime;
            }
            paused = false;
        }

        /// <summary>
        /// Per-frame driver. It skips work while paused, shifts the incoming time by the pause
        /// offset, and stores it as FrameBeginTime. It then ticks timers, admits due units, and
        /// runs the before hook, every unit's Update and the after hook. Finally it advances the
        /// process manager by the shifted time since the previous frame. For example, a raw 1650
        /// with offset 600 becomes 1050, and a previous frame at 1000 yields a 50 delta.
        /// </summary>
        public void Update(uint dwFrameBeginTime)
        {
            if (paused)
            {
                return; 
            }

            // Times not above the offset are used unshifted rather than subtracted.
            if (dwFrameBeginTime > pausedDuration)
            {
                dwFrameBeginTime -= pausedDuration;
            }

            uint dwLastFrameBeginTime = FrameBeginTime;

            FrameBeginTime = dwFrameBeginTime;

            // Timers tick before units, so timer callbacks such as the door check see positions
            // from the end of the previous frame.
            TimerMgr.Update(dwFrameBeginTime);

            if (m_oVecWaitEnterScene.Count > 0)
            {
                _WaitEnterScene();
            }

            _OnBeforeUpdate();

            // Count is read each pass, so a unit appended during another unit's update is also
            // updated this frame.
            for (int i = 0; i < m_oVecUnit.Count; i++)
            {
                m_oVecUnit[i].Update();
            }

            _OnAfterUpdate();

            // The delta uses the shifted times, so a pause does not reach the process manager as
            // one large step.
            ProcessManager.Update(FrameBeginTime - dwLastFrameBeginTime);
        }

        /// <summary>
        /// True as soon as any hero's real position lies within r of sc, allowing 0.01 of slack.
        /// For example, with r = 2 a hero at distance 2.005 counts. sc must be in the same
        /// coordinates as RealCurPos.
        /// </summary>
        public bool HasHeroInRange(CFloatVector2 sc, float r)
        {
            for (int i = 0; i < m_oVecHero.Count; i++)
            {
                if ((float)BlockDefine.Distance(sc, m_oVecHero[i].MoveController.RealCurPos) <= (r + 0.01))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the unit only while it is in this scene; both unknown and outside units give
        /// null.
        /// </summary>
        public CUnitBase GetUnitBase(uint dwUnitID)
        {
            CUnitBase oUnit = SceneCallBack.GetUnit(dwUnitID);

            if (oUnit == null)
            {
                return oUnit;
            }

            if (!oUnit.IsInScene)
            {
                return null;
            }

            return oUnit;
        }

        /// <summary>
        /// Unknown IDs count as not in the scene.
        /// </summary>
        public bool IsInScene(uint uID)
        {
            CUnitBase oUnit = SceneCallBack.GetUnit(uID);

            if (oUnit == null)
            {
                return false;
            }

            return oUnit.IsInScene;
        }

        /// <summary>
        /// Decides whether a move from oCurPos to roDestPos is free with respect to one other unit:
        /// true means free, false means blocked. It checks static blocking unless the mover ignores
        /// blocks, then skips units that do not overlap vertically or that the callback exempts.
        /// Next it tests overlap at the start, contact along the move line, and, for ellipses,
        /// overlap at the destination. Radii are scaled by G_POPO_PER_M, so positions are in core
        /// units like CurPos.
        /// </summary>
        public bool CheckUnitColide(CUnitBase pUnitBase, CUnitBase pColideUnit, ref CFloatVector2 oCurPos, ref CFloatVector2 roDestPos)
        {
            if (pUnitBase == null)
            {
                return true;
            }

            if (pColideUnit == null)
            {
                return true;
            }

            // Static blocking is checked before any unit test, so a blocked path fails whatever
            // other units there are.
            if (!pUnitBase.IgnoreBlock())
            {
                if (!CheckLineMove((int)pUnitBase.SampleNpcType, oCurPos, pUnitBase.MoveController.BaseMoveController.AirHeight, roDestPos, BlockDefine.sm_fMinCheckDistance, DynamicBlockProxy, true))
                {
                    return false;
                }
            }

            // Squared length of the whole move, compared later against the squared distance to
            // first contact.
            double dDistanceSqr = BlockDefine.Distance2(ref oCurPos, ref roDestPos);

            line dirLine = new line();

            dirLine.a.x = oCurPos.m_fX;

            dirLine.a.y = oCurPos.m_fY;

            dirLine.b.x = roDestPos.m_fX;

            dirLine.b.y = roDestPos.m_fY;

            if (pColideUnit == null || pColideUnit.MoveController == null || pColideUnit == pUnitBase)
            {
                return true;
            }

            // Each unit fills the height range from AirHeight to AirHeight + ColideHeight;
            // disjoint ranges cannot collide. For example, a unit at 0 with height 2 and one at 3
            // pass because 0 + 2 < 3.
            if (pColideUnit.MoveController.BaseMoveController.AirHeight + pColideUnit.ColideHeight() < pUnitBase.MoveController.BaseMoveController.AirHeight
                || pUnitBase.MoveController.BaseMoveController.AirHeight + pUnitBase.ColideHeight() < pColideUnit.MoveController.BaseMoveController.AirHeight)
            {
                return true;
            }

            if (SceneCallBack.IsIgnoreUnitColide(pUnitBase, pColideUnit))
            {
                return true;
            }

            CFloatVector2 oColideUnitCurPos = pColideUnit.MoveController.BaseMoveController.CurPos;

            double dColideUnitDistanceSqr = BlockDefine.Distance2(oCurPos, oColideUnitCurPos);

            // Squared sum of both collision radii, scaled into core units so it matches the CurPos
            // coordinates.
            double dRadiusSqr = (pColideUnit.ColideRadius() + pUnitBase.ColideRadius()) * (pColideUnit.ColideRadius() + pUnitBase.ColideRadius()) * BlockDefine.G_POPO_PER_M * BlockDefine.G_POPO_PER_M;

            // The circles already overlap. Two circles block at once, but if either unit is an
            // ellipse, only a real ellipse overlap at the current position blocks.
            if (dColideUnitDistanceSqr < dRadiusSqr)
            {
                if (!pUnitBase.IsColideEllipse() && !pColideUnit.IsColideEllipse())
                {
                    return false;
                }

                // Each ellipse is centred at its major radius along the unit's facing. The shape
                // ratio k is minor over major radius, or 1.0 when the minor radius is 0; radii (2,
                // 1) give k = 0.5.
                CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                CFloatVector2 oColideUnitRadius = pColideUnit.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pColideUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                if (BlockDefine.CheckEllipseCollide(oCurPos.m_fX, oCurPos.m_fY,
                    oUnitEllipseRadiusCenterPos.m_fX, oUnitEllipseRadiusCenterPos.m_fY,
                    dUnitK,
                    oColideUnitCurPos.m_fX, oColideUnitCurPos.m_fY,
                    oColideUnitEllipseRadiusCenterPos.m_fX, oColideUnitEllipseRadiusCenterPos.m_fY,
                    dColideUnitK))
                {
                    return false;
                }
            }

            point ptColideUnitCurPos;

            ptColideUnitCurPos.x = oColideUnitCurPos.m_fX;

            ptColideUnitCurPos.y = oColideUnitCurPos.m_fY;

            // Perpendicular distance from the other unit's centre to the infinite line through
            // start and destination.
            double dDis = CGeometry2D.disptoline(ptColideUnitCurPos, dirLine);

            // The line passes farther from the other unit than the radius sum, so the move cannot
            // touch it.
            if (dDis * dDis >= dRadiusSqr)
            {
                return true;
            }

            // Despite its name this is a plain distance: how far along the line the mover can
            // travel before the circles touch. With centres 10 apart, h = 3 and R = 5, it is
            // sqrt(91) - sqrt(16) ≈ 9.54 - 4 = 5.54.
            double dMinDistanceSqr = Math.Sqrt(dColideUnitDistanceSqr - dDis * dDis) - Math.Sqrt(dRadiusSqr - dDis * dDis);

            if (dMinDistanceSqr < 0)
            {
                dMinDistanceSqr = 0;
            }

            // Blocks when the move is longer than the free distance and GetAngleDistance over
            // start, other unit and destination is under 90 degrees.
            if (dMinDistanceSqr * dMinDistanceSqr < dDistanceSqr &&
                BlockDefine.GetAngleDistance(ref oCurPos, ref oColideUnitCurPos, ref roDestPos) < 90.0f)
            {
                return false;
            }

            // Even when the path test passes, an elliptical unit is still blocked if it would
            // overlap the other unit at the destination.
            if (pUnitBase.IsColideEllipse() || pColideUnit.IsColideEllipse())
            {
                CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                CFloatVector2 oColideUnitRadius = pColideUnit.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pColideUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                if (BlockDefine.CheckEllipseCollide(roDestPos.m_fX, roDestPos.m_fY,
                    oUnitEllipseRadiusCenterPos.m_fX, oUnitEllipseRadiusCenterPos.m_fY,
                    dUnitK,
                    oColideUnitCurPos.m_fX, oColideUnitCurPos.m_fY,
                    oColideUnitEllipseRadiusCenterPos.m_fX, oColideUnitEllipseRadiusCenterPos.m_fY,
                    dColideUnitK))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Same test as CheckUnitColide, run against every unit in the scene; it returns false at
        /// the first blocking unit. bIgnorePathBlock skips only the static check, and
        /// bIsIgnoreUnitColide skips only the unit loop. A null mover yields false here, where
        /// CheckUnitColide yields true.
        /// </summary>
        public bool CheckColide(CUnitBase pUnitBase, ref CFloatVector2 oCurPos, ref CFloatVector2 roDestPos, bool bIsIgnoreUnitColide, bool bIgnorePathBlock = false)
        {
            if (pUnitBase == null)
            {
                return false;
            }
            if (!pUnitBase.IgnoreBlock())
            {
                if (!bIgnorePathBlock)
                {
                    if (!CheckLineMove((int)pUnitBase.SampleNpcType, oCurPos, pUnitBase.MoveController.BaseMoveController.AirHeight, roDestPos, BlockDefine.sm_fMinCheckDistance, DynamicBlockProxy, true))
                    {
                        return false;
                    }
                }
            }

            if (!bIsIgnoreUnitColide)
            {
                double dDistanceSqr = BlockDefine.Distance2(ref oCurPos, ref roDestPos);

                line dirLine;

                dirLine.a.x = oCurPos.m_fX;

                dirLine.a.y = oCurPos.m_fY;

                dirLine.b.x = roDestPos.m_fX;

                dirLine.b.y = roDestPos.m_fY;

                // Other units are visited in entry order, and the mover itself is skipped.
                for (int i = 0; i < m_oVecUnit.Count; i++)
                {
                    CUnitBase oOtherUnit = m_oVecUnit[i];

                    if (oOtherUnit == null || oOtherUnit.MoveController == null || oOtherUnit == pUnitBase)
                    {
                        continue;
                    }

                    if (oOtherUnit.MoveController.BaseMoveController.AirHeight + oOtherUnit.ColideHeight() < (pUnitBase.MoveController.BaseMoveController.AirHeight)
                        || pUnitBase.MoveController.BaseMoveController.AirHeight + pUnitBase.ColideHeight() < oOtherUnit.MoveController.BaseMoveController.AirHeight)
                    {
                        continue;
                    }

                    if (SceneCallBack.IsIgnoreUnitColide(pUnitBase, oOtherUnit))
                    {
                        continue;
                    }

                    CFloatVector2 oCurPos2 = oOtherUnit.MoveController.BaseMoveController.CurPos;

                    double dDistance2 = BlockDefine.Distance2(oCurPos, oCurPos2);

                    // Scaled into core units, matching the CurPos positions read above.
                    double dRadiusSqr = (oOtherUnit.ColideRadius() + pUnitBase.ColideRadius()) * (oOtherUnit.ColideRadius() + pUnitBase.ColideRadius()) * BlockDefine.G_POPO_PER_M * BlockDefine.G_POPO_PER_M;

                    if (dDistance2 < dRadiusSqr)
                    {
                        if (!pUnitBase.IsColideEllipse() && !oOtherUnit.IsColideEllipse())
                        {
                            return false;
                        }

                        CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                        CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                        double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                        CFloatVector2 oColideUnitRadius = oOtherUnit.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                        CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), oOtherUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                        double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                        if (BlockDefine.CheckEllipseCollide(oCurPos.m_fX, 
                            oCurPos.m_fY,
                            oUnitEllipseRadiusCenterPos.m_fX, 
                            oUnitEllipseRadiusCenterPos.m_fY,
                            dUnitK,
                            oCurPos2.m_fX, 
                            oCurPos2.m_fY,
                            oColideUnitEllipseRadiusCenterPos.m_fX, 
                            oColideUnitEllipseRadiusCenterPos.m_fY,
                            dColideUnitK))
                        {
                            return false;
                        }
                    }

                    point pt2;

                    pt2.x = oCurPos2.m_fX;

                    pt2.y = oCurPos2.m_fY;

                    double dDis = CGeometry2D.disptoline(pt2, dirLine);

                    if (dDis * dDis >= dRadiusSqr)
                    {
                        continue;
                    }

                    // Free travel along the line before contact, computed as in CheckUnitColide; a
                    // negative value means contact from the start.
                    double dMinDistance = Math.Sqrt(dDistance2 - dDis * dDis) - Math.Sqrt(dRadiusSqr - dDis * dDis);

                    if (dMinDistance < 0)
                    {
                        dMinDistance = 0;
                    }

                    // Blocks when the move is longer than the free distance and the angle
                    // condition holds; otherwise the destination ellipse test below still applies.
                    if (dMinDistance * dMinDistance < dDistanceSqr && BlockDefine.GetAngleDistance(ref oCurPos, ref oCurPos2, ref roDestPos) < 90.0f)
                    {
                        return false;
                    }

                    if (pUnitBase.IsColideEllipse() || oOtherUnit.IsColideEllipse())
                    {
                        CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                        CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                        double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                        CFloatVector2 oColideUnitRadius = oOtherUnit.ColideEllipseRadius() * BlockDefine.G_POPO_PER_M;

                        CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), oOtherUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                        double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                        if (BlockDefine.CheckEllipseCollide(roDestPos.m_fX, 
                            roDestPos.m_fY,
                            oUnitEllipseRadiusCenterPos.m_fX, 
                            oUnitEllipseRadiusCenterPos.m_fY,
                            dUnitK,
                            oCurPos2.m_fX, 
                            oCurPos2.m_fY,
                            oColideUnitEllipseRadiusCenterPos.m_fX, 
                            oColideUnitEllipseRadiusCenterPos.m_fY,
                            dColideUnitK))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Finds how far the mover can go along fDirection, up to fDistance, before touching one
        /// given unit, using RealCurPos and unscaled radii. Skipped cases and units for which dmult
        /// is not positive return the full target point without a static-block check. Overlapping
        /// units return the current position. Otherwise the free distance, less 0.03, caps the
        /// move, and the final point comes from GetMaxLineMove over that capped length.
        /// </summary>
        public CFloatVector2 GetUnitColidePos(CUnitBase pUnitBase, 
            CUnitBase pColideUnit,
            float fDistance, 
            float fDirection)
        {
            var oRet = new CFloatVector2();

            if (pUnitBase == null)
            {
                return oRet;
            }

            CFloatVector2 oCurPos = pUnitBase.MoveController.BaseMoveController.RealCurPos;

            double dMinRealDistance = fDistance;

            oRet = BlockDefine.GetLinePos(oCurPos, fDirection, fDistance);

            line dirLine;

            dirLine.a.x = oCurPos.m_fX;

            dirLine.a.y = oCurPos.m_fY;

            dirLine.b.x = oRet.m_fX;

            dirLine.b.y = oRet.m_fY;

            // Same skip rules as the collision checks: no other unit, no move controller, the
            // mover itself, no vertical overlap, or an exemption from the callback.
            if (
                pColideUnit == null 
                || pColideUnit.MoveController == null 
                || pColideUnit == pUnitBase
                || pColideUnit.MoveController.BaseMoveController.AirHeight + pColideUnit.ColideHeight() < (pUnitBase.MoveController.BaseMoveController.AirHeight)
                || (pUnitBase.MoveController.BaseMoveController.AirHeight + pUnitBase.ColideHeight() < pColideUnit.MoveController.BaseMoveController.AirHeight)
                || SceneCallBack.IsIgnoreUnitColide(pUnitBase, pColideUnit)
                )
            {
                return oRet;
            }

            CFloatVector2 oOCurPos = pColideUnit.MoveController.BaseMoveController.RealCurPos;

            point pt2;

            pt2.x = oOCurPos.m_fX;

            pt2.y = oOCurPos.m_fY;

            if (CGeometry2D.dmult(dirLine.b, pt2, dirLine.a) <= 0)
            {
                return oRet;
            }

            double dDistance2 = BlockDefine.Distance2(oCurPos, oOCurPos);

            // Radii stay unscaled here because positions come from RealCurPos.
            double dRadiusSqr = (pColideUnit.ColideRadius() + pUnitBase.ColideRadius()) * (pColideUnit.ColideRadius() + pUnitBase.ColideRadius());

            if (dDistance2 < dRadiusSqr)
            {
                oRet = oCurPos;

                return oRet;
            }

            double dDis = CGeometry2D.disptoline(pt2, dirLine);

            if (dDis * dDis >= dRadiusSqr)
            {
                return oRet;
            }

            // For example, centres 8 apart along the line with h = 3 and R = 4 give sqrt(55) -
            // sqrt(7) ≈ 7.42 - 2.65 = 4.77, then 4.74 after the 0.03 margin.
            double dMinDistance = Math.Sqrt(dDistance2 - dDis * dDis) - Math.Sqrt(dRadiusSqr - dDis * dDis);

            dMinDistance -= 0.03;

            if (dMinDistance < 0)
            {
                dMinDistance = 0;
            }

            if (dMinDistance < dMinRealDistance)
            {
                dMinRealDistance = dMinDistance;

                oRet = BlockDefine.GetLinePos(oCurPos, fDirection, (float)dMinRealDistance);
            }

            // GetMaxLineMove writes oRet, so the static blocking result replaces the point
            // computed above. This cast needs the mover to use a tile proxy.
            pUnitBase.MoveController.GetMaxLineMove(oCurPos, pUnitBase.MoveController.BaseMoveController.AirHeight, fDirection, (float)dMinRealDistance, out oRet, (CTileBaseDynamicBlockProxy)pUnitBase.DynamicBlockProxy);

            return oRet;
        }
        /// <summary>
        /// Finds the farthest point along fDirection, up to fDistance, that the mover can reach
        /// before touching any unit, working in RealCurPos with unscaled radii. Each unit can only
        /// shorten the distance, so the nearest obstacle wins. Circles use the closed-form contact
        /// distance less 0.03, and ellipses are sampled along the line. An overlap at the start
        /// returns the current position at once. The result is finally clipped by static blocking
        /// unless bIgnorePathBlock is set.
        /// </summary>
        public CFloatVector2 GetColidePos(CUnitBase pUnitBase, 
            float fDistance, 
            float fDirection, 
            bool bIsIgnoreUnitColide = false,
            bool bIgnorePathBlock = false)
        {            
            var oRet = new CFloatVector2();

            if (pUnitBase == null)
            {
                return oRet;
            }

            CFloatVector2 oCurPos = pUnitBase.MoveController.BaseMoveController.RealCurPos;

            double dMinRealDistance = fDistance;

            line dirLine;

            if (!bIsIgnoreUnitColide)
            {
                oRet = BlockDefine.GetLinePos(oCurPos, fDirection, fDistance);

                dirLine.a.x = oCurPos.m_fX;

                dirLine.a.y = oCurPos.m_fY;

                dirLine.b.x = oRet.m_fX;

                dirLine.b.y = oRet.m_fY;

                for (int i = 0; i < m_oVecUnit.Count; i++)
                {
                    CUnitBase oOtherUnit = m_oVecUnit[i];

                    // Unlike GetUnitColidePos, the callback exemption is checked before the
                    // ahead-of-line test.
                    if (oOtherUnit == null || oOtherUnit.MoveController == null || oOtherUnit == pUnitBase || SceneCallBack.IsIgnoreUnitColide(pUnitBase, oOtherUnit))
                    {
                        continue;
                    }

                    CFloatVector2 oCurPos2 = oOtherUnit.MoveController.BaseMoveController.RealCurPos;

                    point pt2;

                    pt2.x = oCurPos2.m_fX;

                    pt2.y = oCurPos2.m_fY;

                    if (CGeometry2D.dmult(dirLine.b, pt2, dirLine.a) <= 0)
                    {
                        continue;
                    }

                    if (oOtherUnit.MoveController.BaseMoveController.AirHeight + oOtherUnit.ColideHeight() < (pUnitBase.MoveController.BaseMoveController.AirHeight)
                        || pUnitBase.MoveController.BaseMoveController.AirHeight + pUnitBase.ColideHeight() < oOtherUnit.MoveController.BaseMoveController.AirHeight)
                    {
                        continue;
                    }

                    double dDistance2 = BlockDefine.Distance2(oCurPos, oCurPos2);

                    double dRadiusSqr = (oOtherUnit.ColideRadius() + pUnitBase.ColideRadius()) * (oOtherUnit.ColideRadius() + pUnitBase.ColideRadius());

                    // An overlap at the start pins the result to the current position and ends the
                    // whole search, without the static-block clip.
                    if (dDistance2 < dRadiusSqr)
                    {
                        if (!pUnitBase.IsColideEllipse() && !oOtherUnit.IsColideEllipse())
                        {
                            oRet = oCurPos;

                            return oRet;
                        }

                        CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius();

                        CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                        double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                        CFloatVector2 oColideUnitRadius = oOtherUnit.ColideEllipseRadius();

                        CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), oOtherUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                        double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                        if (BlockDefine.CheckEllipseCollide(oCurPos.m_fX, 
                            oCurPos.m_fY,
                            oUnitEllipseRadiusCenterPos.m_fX, 
                            oUnitEllipseRadiusCenterPos.m_fY,                            
                            dUnitK,
                            oCurPos2.m_fX, 
                            oCurPos2.m_fY,                            
                            oColideUnitEllipseRadiusCenterPos.m_fX, 
                            oColideUnitEllipseRadiusCenterPos.m_fY,
                            dColideUnitK))
                        {
                            oRet = oCurPos;

                            return oRet;
                        }
                    }

                    double dDis = CGeometry2D.disptoline(pt2, dirLine);

                    if (dDis * dDis >= dRadiusSqr)
                    {
                        continue;
                    }

                    // Ellipse case: the line is walked from the start toward the current oRet in
                    // equal steps, and the search stops before the first sample that collides. The
                    // step count is the length in core units over sm_fMinCheckDistance, plus one.
                    // If the first sample already collides, the result is the start position.
                    if (pUnitBase.IsColideEllipse() || oOtherUnit.IsColideEllipse())
                    {
                        CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius();

                        CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                        double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                        CFloatVector2 oColideUnitRadius = oOtherUnit.ColideEllipseRadius();

                        CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), oOtherUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                        double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                        // Measured to oRet, which an earlier unit may already have shortened, so
                        // later units only search the remaining stretch.
                        double dDistanceTotal = BlockDefine.Distance(oCurPos, oRet);

                        double x_b_a = oRet.m_fX - oCurPos.m_fX;
                        double y_b_a = oRet.m_fY - oCurPos.m_fY;

                        // For example, a length giving 4.2 before truncation yields 5 samples at
                        // 20 %, 40 % and so on up to the end point.
                        int nTotalCheckCount = (int)(dDistanceTotal * BlockDefine.G_POPO_PER_M / BlockDefine.sm_fMinCheckDistance) + 1;

                        CFloatVector2 oRetTest = oCurPos;
                        for (int j = 1; j <= nTotalCheckCount; ++j)
                        {
                            float fTestX = (float)(oCurPos.m_fX + x_b_a * j / nTotalCheckCount);
                            float fTestY = (float)(oCurPos.m_fY + y_b_a * j / nTotalCheckCount);

                            if (BlockDefine.CheckEllipseCollide(fTestX, 
                                fTestY,
                                oUnitEllipseRadiusCenterPos.m_fX, 
                                oUnitEllipseRadiusCenterPos.m_fY,                            
                                dUnitK,
                                oOtherUnit.MoveController.BaseMoveController.RealCurPos.m_fX,
                                oOtherUnit.MoveController.BaseMoveController.RealCurPos.m_fY,
                                oColideUnitEllipseRadiusCenterPos.m_fX, 
                                oColideUnitEllipseRadiusCenterPos.m_fY,
                                dColideUnitK))
                            {
                                break;
                            }

                            oRetTest.m_fX = fTestX;

                            oRetTest.m_fY = fTestY;
                        }

                        double dNewDistance = BlockDefine.Distance(oCurPos, oRetTest);

                        if (dNewDistance < dMinRealDistance)
                        {
                            dMinRealDistance = dNewDistance;

                            oRet = oRetTest;
                        }
                    }
                    else
                    {
                        // Circle case: free distance to contact as in GetUnitColidePos, with the
                        // same 0.03 margin and a floor of zero.
                        double dMinDistance = Math.Sqrt(dDistance2 - dDis * dDis) - Math.Sqrt(dRadiusSqr - dDis * dDis);

                        dMinDistance = dMinDistance - 0.03;

                        if (dMinDistance < 0)
                        {
                            dMinDistance = 0;
                        }

                        if (dMinDistance < dMinRealDistance)
                        {
                            dMinRealDistance = dMinDistance;

                            oRet = BlockDefine.GetLinePos(oCurPos, fDirection, (float)dMinRealDistance);
                        }
                    }
                }
            }

            // Starting the static clip from dMinRealDistance keeps unit and static blocking
            // together. The cast needs a tile proxy on the mover.
            if (!bIgnorePathBlock)
            {
                pUnitBase.MoveController.GetMaxLineMove(oCurPos, pUnitBase.MoveController.BaseMoveController.AirHeight, fDirection, (float)dMinRealDistance, out oRet, (CTileBaseDynamicBlockProxy)pUnitBase.DynamicBlockProxy);
            }
            
            return oRet;
        }

        /// <summary>
        /// Among units whose circles already overlap the mover's (RealCurPos, unscaled radii), with
        /// vertical overlap, no exemption and a real ellipse overlap when either unit is
        /// elliptical, it returns the one whose direction is closest to the mover's facing. It
        /// returns null when none qualify.
        /// </summary>
        public CUnitBase GetColideUnit(CUnitBase pUnitBase)
        {
            if (pUnitBase == null)
            {
                return null;
            }

            float fFaceDirection = pUnitBase.MoveController.BaseMoveController.FaceDirection;

            fFaceDirection = BlockDefine.EulerToPolarAngle(fFaceDirection);

            CUnitBase pColideUnit = null;

            float fMinAngle = 0.0f;

            float fUnitRadius = pUnitBase.ColideRadius();

            for (int i = 0; i < m_oVecUnit.Count; i++)
            {
                CUnitBase oOtherUnit = m_oVecUnit[i];

                if (oOtherUnit == null || oOtherUnit.MoveController == null || oOtherUnit == pUnitBase)
                {
                    continue;
                }

                float fOtherRadius = oOtherUnit.ColideRadius();

                double dDistanceSqr = BlockDefine.Distance2(oOtherUnit.MoveController.BaseMoveController.RealCurPos, pUnitBase.MoveController.BaseMoveController.RealCurPos);

                double dRadiusSqr = (fOtherRadius + fUnitRadius) * (fOtherRadius + fUnitRadius);

                if (dDistanceSqr >= dRadiusSqr)
                {
                    continue;
                }

                if (oOtherUnit.MoveController.BaseMoveController.AirHeight + oOtherUnit.ColideHeight() < (pUnitBase.MoveController.BaseMoveController.AirHeight)
                    || pUnitBase.MoveController.BaseMoveController.AirHeight + pUnitBase.ColideHeight() < oOtherUnit.MoveController.BaseMoveController.AirHeight)
                {
                    continue;
                }

                if (SceneCallBack.IsIgnoreUnitColide(pUnitBase, oOtherUnit))
                {
                    continue;
                }

                if (pUnitBase.IsColideEllipse() || oOtherUnit.IsColideEllipse())
                {
                    CFloatVector2 oUnitRadius = pUnitBase.ColideEllipseRadius();

                    CFloatVector2 oUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), pUnitBase.MoveController.FaceDirection, oUnitRadius.m_fX);

                    double dUnitK = oUnitRadius.m_fY != 0 ? oUnitRadius.m_fY / oUnitRadius.m_fX : 1.0;

                    CFloatVector2 oColideUnitRadius = oOtherUnit.ColideEllipseRadius();

                    CFloatVector2 oColideUnitEllipseRadiusCenterPos = BlockDefine.GetLinePos(new CFloatVector2(0.0f, 0.0f), oOtherUnit.MoveController.FaceDirection, oColideUnitRadius.m_fX);

                    double dColideUnitK = oColideUnitRadius.m_fY != 0 ? oColideUnitRadius.m_fY / oColideUnitRadius.m_fX : 1.0;

                    if (!BlockDefine.CheckEllipseCollide(pUnitBase.MoveController.BaseMoveController.RealCurPos.m_fX,
                        pUnitBase.MoveController.BaseMoveController.RealCurPos.m_fY,
                        oUnitEllipseRadiusCenterPos.m_fX,
                        oUnitEllipseRadiusCenterPos.m_fY,
                        dUnitK,
                        oOtherUnit.MoveController.BaseMoveController.RealCurPos.m_fX,
                        oOtherUnit.MoveController.BaseMoveController.RealCurPos.m_fY,
                        oColideUnitEllipseRadiusCenterPos.m_fX,
                        oColideUnitEllipseRadiusCenterPos.m_fY,
                        dColideUnitK))
                    {
                        continue;
                    }
                }

                CFloatVector2 oOtherCurPos = oOtherUnit.MoveController.BaseMoveController.CurPos;

                // Angle difference folded into 0 to 180: a facing of 10 and a bearing of 350 give
                // |340|, folded to 20.
                float fAngle = Math.Abs(BlockDefine.EulerToPolarAngle(BlockDefine.GetAngle(pUnitBase.MoveController.BaseMoveController.CurPos, oOtherCurPos)) - fFaceDirection);

                if (fAngle > 180.0f)
                {
                    fAngle = 360.0f - fAngle;
                }

                // The first candidate is always taken; later ones replace it only with a strictly
                // smaller angle, so ties keep the earlier unit in list order.
                if (pColideUnit == null || fAngle < fMinAngle)
                {
                    pColideUnit = oOtherUnit;

                    fMinAngle = fAngle;
                }
            }

            return pColideUnit;
        }

        /// <summary>
        /// Looks back over the mover's last step from PrePos to CurPos for a unit it passed
        /// through, in core units with scaled radii. It returns the first qualifying unit in list
        /// order, not the nearest. oColidePos is set to the point on the line, backed off toward
        /// PrePos, where the circles would just touch. With no hit it returns null and a default
        /// position.
        /// </summary>
        public CUnitBase GetLineColideUnit(CUnitBase pUnitBase, out CFloatVector2 oColidePos)
        {
            oColidePos = new CFloatVector2();

            if (pUnitBase == null)
            {
                return null;
            }

            line moveLine = new line();

            moveLine.a.x = pUnitBase.MoveController.BaseMoveController.PrePos.m_fX;

            moveLine.a.y = pUnitBase.MoveController.BaseMoveController.PrePos.m_fY;

            moveLine.b.x = pUnitBase.MoveController.BaseMoveController.CurPos.m_fX;

            moveLine.b.y = pUnitBase.MoveController.BaseMoveController.CurPos.m_fY;

            double dLineLength = CGeometry2D.distance(moveLine.a, moveLine.b);

            for (int i = 0; i < m_oVecUnit.Count; i++)
            {
                CUnitBase oOtherUnit = m_oVecUnit[i];

                if (oOtherUnit == null || oOtherUnit.MoveController == null || oOtherUnit == pUnitBase)
                {
                    continue;
                }

                if (oOtherUnit.MoveController.BaseMoveController.AirHeight + oOtherUnit.ColideHeight() < (pUnitBase.MoveController.BaseMoveController.AirHeight)
                    || pUnitBase.MoveController.BaseMoveController.AirHeight + pUnitBase.ColideHeight() < oOtherUnit.MoveController.BaseMoveController.AirHeight)
                {
                    continue;
                }

                if (SceneCallBack.IsIgnoreUnitColide(pUnitBase, oOtherUnit))
                {
                    continue;
                }

                point ptOther = new point(oOtherUnit.MoveController.BaseMoveController.CurPos.m_fX, oOtherUnit.MoveController.BaseMoveController.CurPos.m_fY);

                // Units nearer the step's start than its end are skipped, so only units around the
                // end of the move are considered.
                if (CGeometry2D.distance2(ptOther, moveLine.a) < CGeometry2D.distance2(ptOther, moveLine.b))
                {
                    continue;
                }

                // Distance to the segment itself, not the infinite line, so units beyond either
                // end are measured to the nearer endpoint.
                double dDis = CGeometry2D.disptoseg(ptOther, moveLine, dLineLength);

                double dRadius = (oOtherUnit.ColideRadius() + pUnitBase.ColideRadius()) * BlockDefine.G_POPO_PER_M;

                if (dDis >= dRadius)
                {
                    continue;
                }

                double dBackDistance = 0.0;

                point ptFoot;

                // Foot of the perpendicular from the unit's centre onto the move line; a centre
                // lying on the line is its own foot.
                if (!CGeometry2D.dots_inline(ptOther, moveLine.a, moveLine.b))
                {
                    ptFoot = CGeometry2D.ptoline(ptOther, moveLine);
                }
                else
                {
                    ptFoot = ptOther;
                }

                // Back-off distance from the foot to the touching point, reduced by a fixed 2.0
                // and floored at zero. With R = 50 and the centre 30 from the line, it is
                // sqrt(2500 - 900 - 2) ≈ 39.97.
                dBackDistance = dRadius * dRadius - CGeometry2D.distance2(ptFoot, ptOther) - 2.0;

                if (dBackDistance < 0)
                {
                    dBackDistance = 0;
                }

                dBackDistance = Math.Sqrt(dBackDistance);

                CFloatVector2 oFootPos = new CFloatVector2((float)ptFoot.x, (float)ptFoot.y);

                float fBackAngle = BlockDefine.GetAngle(oFootPos, pUnitBase.MoveController.BaseMoveController.PrePos);

                oColidePos = BlockDefine.GetLinePos(oFootPos, fBackAngle, (float)dBackDistance);

                return oOtherUnit;
            }

            return null;
        }

        /// <summary>
        /// Closes an open transfer door. It removes the door from the door map, drops every link
        /// that uses it from all block lists so routing stops using it, and posts a close message.
        /// It returns true when no such door was open and false after actually closing one.
        /// </summary>
        public bool CloseTransferDoor(uint dwDoorID)
        {
            if (!m_oMapTransferDoor.ContainsKey(dwDoorID))
            {
                return true;
            }

            m_oMapTransferDoor.Remove(dwDoorID);

            foreach (List<CTransferDoorLinkInfo> oDoorLinkList in m_oMapTransferDoorLinkInfo.Values)
            {
                oDoorLinkList.RemoveAll(oLink => oLink.DoorID == dwDoorID);
            }

            Message_DoorChange oMsg = SceneCallBack.MessageDispatcher().CreateMessage<Message_DoorChange>();

            oMsg.m_bIsClose = true;

            oMsg.m_dwDynamicBlockID = 0;

            oMsg.m_dwDoorID = dwDoorID;

            oMsg.m_bIsTransferDoor = true;

            SceneCallBack.MessageDispatcher().PostMessage(oMsg);

            return false;
        }

        /// <summary>
        /// Looks up an open transfer door by ID; oRes is default when it is absent.
        /// </summary>
        public bool GetOpenTransferDoor(uint dwDoorID, out CTransferDoorInfo oRes)
        {
            return m_oMapTransferDoor.TryGetValue(dwDoorID, out oRes);
        }

        /// <summary>
        /// Opens a transfer door as a rotated rectangle, unless one with this ID is already open,
        /// in which case it returns true and changes nothing. Corners are built around the origin,
        /// rotated by fAngle degrees and moved to (fPosX, fPosY). The rect indexes of both ends are
        /// found in core units, and the door is stored. A visual open message is posted, and a
        /// block link is added for route search.
        /// </summary>
        public bool OpenTransferDoor(uint dwDoorID, float fPosX, float fPosY, float fWidth, float fHeight, float fAngle, float fToX, float fToY, uint dwTime, bool bStatic)
        {
            if (m_oMapTransferDoor.ContainsKey(dwDoorID))
            {
                return true;
            }

            CTransferDoorInfo stTransferDoorInfo = new CTransferDoorInfo();

            stTransferDoorInfo.DoorID = dwDoorID;

            stTransferDoorInfo.m_bStatic = bStatic;

            point[] oPoints = new point[4];

            float fLandScape = fWidth;

            float fPortrait = fHeight;

            // Corners go counter-clockwise from (+w/2, +h/2); with width 4 and height 2 they are
            // (2,1), (-2,1), (-2,-1), (2,-1).
            oPoints[0].x = fLandScape / 2.0;

            oPoints[0].y = fPortrait / 2.0;

            oPoints[1].x = fLandScape / -2.0;

            oPoints[1].y = fPortrait / 2.0;

            oPoints[2].x = fLandScape / -2.0;

            oPoints[2].y = fPortrait / -2.0;

            oPoints[3].x = fLandScape / 2.0;

            oPoints[3].y = fPortrait / -2.0;

            double dRadian = fAngle * Math.PI / 180.0;

            double dSin = Math.Sin(dRadian);

            double dCos = Math.Cos(dRadian);

            // Standard 2D rotation, then translation. At 90 degrees the corner (2, 1) becomes (-1,
            // 2) before the door position is added.
            for (int i = 0; i < 4; i++)
            {
                double dX = oPoints[i].x * dCos - oPoints[i].y * dSin;

                double dY = oPoints[i].x * dSin + oPoints[i].y * dCos;

                oPoints[i].x = dX + fPosX;

                oPoints[i].y = dY + fPosY;
            }

            stTransferDoorInfo.Points = oPoints;

            stTransferDoorInfo.ToX = fToX;

            stTransferDoorInfo.ToY = fToY;

            stTransferDoorInfo.Time = dwTime;

            // The success results of these lookups are not checked; a failed lookup leaves the
            // index at whatever GetRectIndex wrote.
            m_pDynamicBlockProxy.GetRectIndex(new CFloatVector2(fPosX * BlockDefine.G_POPO_PER_M, fPosY * BlockDefine.G_POPO_PER_M), out stTransferDoorInfo.FromRectIndex);

            m_pDynamicBlockProxy.GetRectIndex(new CFloatVector2(fToX * BlockDefine.G_POPO_PER_M, fToY * BlockDefine.G_POPO_PER_M), out stTransferDoorInfo.ToRectIndex);

            m_oMapTransferDoor[stTransferDoorInfo.DoorID] = stTransferDoorInfo;

            Message_DoorChange oMsg = SceneCallBack.MessageDispatcher().CreateMessage<Message_DoorChange>();

            oMsg.m_bIsClose = false;

            oMsg.m_bIsNeedVisual = true;

            oMsg.m_dwDoorID = dwDoorID;

            oMsg.m_dwDynamicBlockID = 0;

            oMsg.m_fAngle = fAngle;

            oMsg.m_fLandScape = fWidth;

            oMsg.m_fPortrait = fHeight;

            oMsg.m_fX = fPosX;

            oMsg.m_fY = fPosY;

            oMsg.m_bIsTransferDoor = true;

            SceneCallBack.MessageDispatcher().PostMessage(oMsg);

            // Positions go into the link unscaled, the same coordinates the route search receives.
            _AddTransferDoor(dwDoorID, stTransferDoorInfo.FromRectIndex, stTransferDoorInfo.ToRectIndex, new CFloatVector2(fPosX, fPosY), new CFloatVector2(fToX, fToY));

            return true;
        }

        /// <summary>
        /// Adds a link from the door's source block to its destination block. It does nothing when
        /// either end has block number 0, when both ends share a block, or when the source block
        /// already lists this door ID. The per-block list is created the first time a block gets an
        /// outgoing door.
        /// </summary>
        private void _AddTransferDoor(uint dwDoorID, URectIndex uFromRectIndex, URectIndex uToRectIndex, CFloatVector2 oSrcPos, CFloatVector2 oDestPos)
        {
            ushort wSrcBlockId = m_pBlockInfo.GetBlockNumber(uFromRectIndex);

            if (wSrcBlockId == 0)
            {
                return;
            }

            ushort wDestBlockId = m_pBlockInfo.GetBlockNumber(uToRectIndex);

            if (wDestBlockId == 0)
            {
                return;
            }

            if (wDestBlockId == wSrcBlockId)
            {
                return;
            }

            List<CTransferDoorLinkInfo> oDoorLinkList;

            if (m_oMapTransferDoorLinkInfo.TryGetValue(wSrcBlockId, out oDoorLinkList))
            {
                foreach (CTransferDoorLinkInfo stLinkInfo in oDoorLinkList)
                {
                    if (stLinkInfo.DoorID == dwDoorID)
                    {
                        return;
                    }
                }
            }
            else
            {
                oDoorLinkList = new List<CTransferDoorLinkInfo>();

                m_oMapTransferDoorLinkInfo.Add(wSrcBlockId, oDoorLinkList);
            }

            CTransferDoorLinkInfo stDoorLinkInfo = new CTransferDoorLinkInfo();

            stDoorLinkInfo.DoorID = dwDoorID;

            stDoorLinkInfo.m_dwDestBlockID = wDestBlockId;

            stDoorLinkInfo.m_oSrcPos = oSrcPos;

            stDoorLinkInfo.m_oDestPos = oDestPos;

            oDoorLinkList.Add(stDoorLinkInfo);
        }

        /// <summary>
        /// Hands out the next pooled node and grows the pool by one when every existing node is in
        /// use, so node objects are reused across searches.
        /// </summary>
        private CCrossBlockNavNode _GetCrossBlockNavNode()
        {
            if (m_dwCurCrossMapNavNodeIndex >= m_oVecCrossBlockNavNode.Count)
            {
                m_oVecCrossBlockNavNode.Add(new CCrossBlockNavNode());
            }

            return m_oVecCrossBlockNavNode[(int)m_dwCurCrossMapNavNodeIndex++];
        }
        /// <summary>
        /// Plans a walk across blocks joined by transfer doors. It fills roCrossBlockNavPath with
        /// one entry per block, giving the point to reach inside that block. Positions come in
        /// unscaled and are scaled only for the rect lookup. It returns false when either point has
        /// no rect or lies in block 0, when the start block has no outgoing doors, or when the
        /// destination block cannot be reached. The search keeps, for each arrival block and
        /// position, the shortest distance seen so far.
        /// </summary>
        public bool GetCrossBlockNavigateConnectionInfo(CFloatVector2 roSrcPos, 
            CFloatVector2 roDestPos, 
            List<CCrossBlockNavPathNode> roCrossBlockNavPath)
        {
            roVecCrossBlockNavInfo.Clear();

            roCrossBlockNavPath.Clear();

            URectIndex stSrcRectIndex;

            if (!m_pDynamicBlockProxy.GetRectIndex(new CFloatVector2(roSrcPos.m_fX * BlockDefine.G_POPO_PER_M, roSrcPos.m_fY * BlockDefine.G_POPO_PER_M), out stSrcRectIndex))
            {
                return false;
            }

            URectIndex stDestRectIndex;

            if (!m_pDynamicBlockProxy.GetRectIndex(new CFloatVector2(roDestPos.m_fX * BlockDefine.G_POPO_PER_M, roDestPos.m_fY * BlockDefine.G_POPO_PER_M), out stDestRectIndex))
            {
                return false;
            }

            ushort wSrcBlockId = m_pBlockInfo.GetBlockNumber(stSrcRectIndex);

            if (wSrcBlockId == 0)
            {
                return false;
            }

            ushort wDestBlockId = m_pBlockInfo.GetBlockNumber(stDestRectIndex);

            if (wDestBlockId == 0)
            {
                return false;
            }

            
            // Same block: one segment and one path entry that goes straight to the destination.
            if (wSrcBlockId == wDestBlockId)
            {
                CCrossBlockNavInfo stCrossBlockNavInfo;

                stCrossBlockNavInfo.m_dwSrcBlockID = wSrcBlockId;

                stCrossBlockNavInfo.m_oSrcPos = roSrcPos;

                stCrossBlockNavInfo.m_dwDestBlockID = wDestBlockId;

                stCrossBlockNavInfo.m_oDestPos = roDestPos;

                roVecCrossBlockNavInfo.Add(stCrossBlockNavInfo);

                CCrossBlockNavPathNode stCrossBlockNavPathNode;

                stCrossBlockNavPathNode.m_dwBlockID = wSrcBlockId;

                stCrossBlockNavPathNode.m_oDestPos = roDestPos;

                roCrossBlockNavPath.Add(stCrossBlockNavPathNode);

                return true;
            }

            if (!m_oMapTransferDoorLinkInfo.ContainsKey(wSrcBlockId))
            {
                return false;
            }

            // Best known distance per arrival block and position; a node enters the queue only
            // when it improves on this.
            SortedDictionary<SVisitedNode, double> oVisitedNodeMap = new SortedDictionary<SVisitedNode, double>();

            // Work queue; First() takes whichever node the node type's ordering ranks lowest.
            SortedDictionary<CCrossBlockNavNode, bool> oWaitVisitNodeMap = new SortedDictionary<CCrossBlockNavNode, bool>();

            m_dwCurCrossMapNavNodeIndex = 0;

            ++m_qwCurNavigateSeq;

            // Start node: a zero-length stay inside the source block at the source position.
            CCrossBlockNavNode pStart = _GetCrossBlockNavNode();
            pStart.m_dDistance = 0.0;
            pStart.m_qwNavigateSeq = m_qwCurNavigateSeq;
            pStart.m_wCrossBlockNum = 0;
            pStart.m_pPreCrossBlockNavNode = null;
            pStart.m_oCrossBlockNavInfo.m_dwSrcBlockID = wSrcBlockId;
            pStart.m_oCrossBlockNavInfo.m_dwDestBlockID = wSrcBlockId;
            pStart.m_oCrossBlockNavInfo.m_oSrcPos = roSrcPos;
            pStart.m_oCrossBlockNavInfo.m_oDestPos = roSrcPos;

            SVisitedNode stVisitedNode = new SVisitedNode();
            stVisitedNode.m_dwDestBlockID = pStart.m_oCrossBlockNavInfo.m_dwDestBlockID;
            stVisitedNode.m_oDestPos = pStart.m_oCrossBlockNavInfo.m_oDestPos;
            stVisitedNode.m_dDistance = pStart.m_dDistance;

            oVisitedNodeMap.Add(stVisitedNode, stVisitedNode.m_dDistance);
            oWaitVisitNodeMap.Add(pStart, true);

            while (oWaitVisitNodeMap.Count > 0)
            {
                CCrossBlockNavNode pMin = oWaitVisitNodeMap.First().Key;

                oWaitVisitNodeMap.Remove(pMin);

                // Reaching the destination block ends the search. The chain is rebuilt and
                // reversed to start, door hops, final walk. The start's walk is pointed at the
                // first door, and a walk inside each intermediate block is added between
                // consecutive doors. For A to B to C the segments are: walk in A to door AB, door
                // AB, walk in B from the AB exit to door BC, door BC, walk in C to the
                // destination.
                if (pMin.m_oCrossBlockNavInfo.m_dwDestBlockID == wDestBlockId)
                {
                    oVecCrossMapNavInfoTemp.Clear();

                    CCrossBlockNavInfo stNavInfo;

                    stNavInfo.m_dwSrcBlockID = pMin.m_oCrossBlockNavInfo.m_dwDestBlockID;

                    stNavInfo.m_oSrcPos = pMin.m_oCrossBlockNavInfo.m_oDestPos;

                    stNavInfo.m_dwDestBlockID = pMin.m_oCrossBlockNavInfo.m_dwDestBlockID;

                    stNavInfo.m_oDestPos = roDestPos;

                    oVecCrossMapNavInfoTemp.Add(stNavInfo);

                    CCrossBlockNavNode pCurNode = pMin;

                    while (pCurNode != null)
                    {
                        stNavInfo = pCurNode.m_oCrossBlockNavInfo;

                        oVecCrossMapNavInfoTemp.Add(stNavInfo);

                        pCurNode = pCurNode.m_pPreCrossBlockNavNode;
                    }

                    oVecCrossMapNavInfoTemp.Reverse();

                    // At least three entries exist here, because the destination block differs
                    // from the start block, so indexes 0 and 1 are valid.
                    stNavInfo = oVecCrossMapNavInfoTemp[0];

                    stNavInfo.m_oDestPos = oVecCrossMapNavInfoTemp[1].m_oSrcPos;

                    oVecCrossMapNavInfoTemp[0] = stNavInfo;

                    roVecCrossBlockNavInfo.Add(oVecCrossMapNavInfoTemp[0]);

                    roVecCrossBlockNavInfo.Add(oVecCrossMapNavInfoTemp[1]);

                    for (int i = 2; i < oVecCrossMapNavInfoTemp.Count - 1; ++i)
                    {
                        CCrossBlockNavInfo stNavInfo2;

                        stNavInfo2.m_dwSrcBlockID = oVecCrossMapNavInfoTemp[i - 1].m_dwDestBlockID;

                        stNavInfo2.m_oSrcPos = oVecCrossMapNavInfoTemp[i - 1].m_oDestPos;

                        stNavInfo2.m_dwDestBlockID = oVecCrossMapNavInfoTemp[i].m_dwSrcBlockID;

                        stNavInfo2.m_oDestPos = oVecCrossMapNavInfoTemp[i].m_oSrcPos;

                        roVecCrossBlockNavInfo.Add(stNavInfo2);

                        roVecCrossBlockNavInfo.Add(oVecCrossMapNavInfoTemp[i]);
                    }

                    roVecCrossBlockNavInfo.Add(oVecCrossMapNavInfoTemp[oVecCrossMapNavInfoTemp.Count - 1]);

                    // Only walks inside a block (same source and destination block) become path
                    // entries; door hops are skipped. A block visited twice keeps one entry with
                    // the later target.
                    foreach (CCrossBlockNavInfo stNavInfo2 in roVecCrossBlockNavInfo)
                    {
                        if (stNavInfo2.m_dwSrcBlockID == stNavInfo2.m_dwDestBlockID)
                        {
                            int k = 0;
                            for (k = 0; k < roCrossBlockNavPath.Count; ++k)
                            {
                                if (roCrossBlockNavPath[k].m_dwBlockID == stNavInfo2.m_dwSrcBlockID)
                                {
                                    CCrossBlockNavPathNode stCrossBlockNavPathNode = roCrossBlockNavPath[k];

                                    stCrossBlockNavPathNode.m_oDestPos = stNavInfo2.m_oDestPos;

                                    roCrossBlockNavPath[k] = stCrossBlockNavPathNode;

                                    break;
                                }
                            }

                            if (k >= roCrossBlockNavPath.Count)
                            {
                                CCrossBlockNavPathNode stCrossBlockNavPathNode;

                                stCrossBlockNavPathNode.m_dwBlockID = stNavInfo2.m_dwSrcBlockID;

                                stCrossBlockNavPathNode.m_oDestPos = stNavInfo2.m_oDestPos;

                                roCrossBlockNavPath.Add(stCrossBlockNavPathNode);
                            }
                        }
                    }

                    return true;
                }

                List<CTransferDoorLinkInfo> oDoorLinkList;
                // Blocks with no outgoing doors are dead ends and add nothing to the queue.
                if (!m_oMapTransferDoorLinkInfo.TryGetValue(pMin.m_oCrossBlockNavInfo.m_dwDestBlockID, out oDoorLinkList))
                {
                    continue;
                }
                
                foreach (CTransferDoorLinkInfo stDoorLinkInfo in oDoorLinkList)
                {
                    CTransferDoorLinkInfo stDoorLinkInfoTemp = stDoorLinkInfo;

                    CCrossBlockNavNode pNewNavNode = _GetCrossBlockNavNode();

                    float dDeltaX1 = stDoorLinkInfoTemp.m_oSrcPos.m_fX;

                    float dDeltaX2 = pMin.m_oCrossBlockNavInfo.m_oDestPos.m_fX;

                    float dDeltaY1 = stDoorLinkInfoTemp.m_oSrcPos.m_fY;

                    float dDeltaY2 = pMin.m_oCrossBlockNavInfo.m_oDestPos.m_fY;

                    // Straight-line distance, unscaled, from where the current node arrived to
                    // this door's entrance.
                    double ddttt = Math.Sqrt((double)((dDeltaX1 - dDeltaX2) * (dDeltaX1 - dDeltaX2) + (dDeltaY1 - dDeltaY2) * (dDeltaY1 - dDeltaY2)));

                    pNewNavNode.m_dDistance = pMin.m_dDistance + ddttt;

                    pNewNavNode.m_qwNavigateSeq = m_qwCurNavigateSeq;

                    pNewNavNode.m_pPreCrossBlockNavNode = pMin;

                    pNewNavNode.m_oCrossBlockNavInfo.m_dwSrcBlockID = pMin.m_oCrossBlockNavInfo.m_dwDestBlockID;

                    pNewNavNode.m_oCrossBlockNavInfo.m_dwDestBlockID = stDoorLinkInfoTemp.m_dwDestBlockID;

                    pNewNavNode.m_oCrossBlockNavInfo.m_oDestPos = stDoorLinkInfoTemp.m_oDestPos;

                    pNewNavNode.m_oCrossBlockNavInfo.m_oSrcPos = stDoorLinkInfoTemp.m_oSrcPos;

                    pNewNavNode.m_wCrossBlockNum = (ushort)(pMin.m_wCrossBlockNum + 1);

                    // For a door into the destination block, the remaining walk to the final
                    // position is added, so different entry doors are compared by total length.
                    if (pNewNavNode.m_oCrossBlockNavInfo.m_dwDestBlockID == wDestBlockId)
                    {
                        float fff = pNewNavNode.m_oCrossBlockNavInfo.m_oDestPos.m_fX;

                        float fff2 = roDestPos.m_fX;

                        float fferesrefdf = pNewNavNode.m_oCrossBlockNavInfo.m_oDestPos.m_fY;

                        float fferesrefdf2 = roDestPos.m_fY;

                        double dddddd = Math.Sqrt((double)((fff - fff2) * (fff - fff2) + (fferesrefdf - fferesrefdf2) * (fferesrefdf - fferesrefdf2)));

                        pNewNavNode.m_dDistance = pNewNavNode.m_dDistance + dddddd;
                    }

                    SVisitedNode stVisitedNode2 = new SVisitedNode();

                    stVisitedNode2.m_dwDestBlockID = pNewNavNode.m_oCrossBlockNavInfo.m_dwDestBlockID;

                    stVisitedNode2.m_oDestPos = pNewNavNode.m_oCrossBlockNavInfo.m_oDestPos;

                    stVisitedNode2.m_dDistance = pNewNavNode.m_dDistance;

                    double dTemp;

                    // A new arrival state, or a shorter path to a known one, replaces the recorded
                    // distance and is queued; longer or equal paths are dropped.
                    if (!oVisitedNodeMap.TryGetValue(stVisitedNode2, out dTemp) || dTemp > stVisitedNode2.m_dDistance)
                    {
                        oVisitedNodeMap.Remove(stVisitedNode2);

                        oVisitedNodeMap.Add(stVisitedNode2, stVisitedNode2.m_dDistance);                        

                        oWaitVisitNodeMap.Add(pNewNavNode, true);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Closes an ordinary door by adding a rotated box-shaped dynamic block of unbounded height
        /// and Normal ground, with position and size scaled into core units. It records the block
        /// ID and posts a close message. It returns the block ID from the proxy, or 0 when the
        /// block could not be added. It needs a tile proxy.
        /// </summary>
        public uint CloseDoor(bool bIsNeedVisual,
            uint dwDynamicMouldBlockID, 
            uint dwDoorID, 
            float fPosX, 
            float fPosY, 
            float fWidth, 
            float fHeight, 
            float fAngle)
        {
            dwDynamicMouldBlockID = ((CTileBaseDynamicBlockProxy)m_pDynamicBlockProxy).AddBoundBoxMouldBlock(dwDynamicMouldBlockID,
                fPosX * BlockDefine.G_POPO_PER_M, fPosY * BlockDefine.G_POPO_PER_M, fWidth * BlockDefine.G_POPO_PER_M, fHeight * BlockDefine.G_POPO_PER_M,
                fAngle, float.MaxValue, GroundType.Normal);

            if (dwDynamicMouldBlockID == 0)
            {
                return 0;
            }

            m_oVecDoorID.Add(dwDynamicMouldBlockID);

            Message_DoorChange oMsg = SceneCallBack.MessageDispatcher().CreateMessage<Message_DoorChange>();

            oMsg.m_bIsClose = true;

            oMsg.m_bIsNeedVisual = bIsNeedVisual;

            oMsg.m_dwDynamicBlockID = dwDynamicMouldBlockID;

            oMsg.m_dwDoorID = dwDoorID;

            oMsg.m_fAngle = fAngle;

            oMsg.m_fLandScape = fWidth;

            oMsg.m_fPortrait = fHeight;

            oMsg.m_fX = fPosX;

            oMsg.m_fY = fPosY;

            oMsg.m_bIsTransferDoor = false;

            SceneCallBack.MessageDispatcher().PostMessage(oMsg);

            return dwDynamicMouldBlockID;
        }

        /// <summary>
        /// Opens an ordinary door by removing its dynamic block. If the proxy cannot remove it, it
        /// returns false and posts nothing. Otherwise it drops the ID from the door list and posts
        /// an open message.
        /// </summary>
        public bool OpenDoor(uint dwDoorID, uint dwDynamicBlockID)
        {
            if (!((CTileBaseDynamicBlockProxy)m_pDynamicBlockProxy).RemoveDynamicBlock(dwDynamicBlockID))
            {
                return false;
            }

            m_oVecDoorID.Remove(dwDynamicBlockID);

            Message_DoorChange oMsg = SceneCallBack.MessageDispatcher().CreateMessage<Message_DoorChange>();

            oMsg.m_bIsClose = false;

            oMsg.m_dwDynamicBlockID = dwDynamicBlockID;

            oMsg.m_dwDoorID = dwDoorID;

            oMsg.m_bIsTransferDoor = false;

            SceneCallBack.MessageDispatcher().PostMessage(oMsg);

            return true;
        }

        /// <summary>
        /// Reads the ground height from the height-map toolkit when one is set; otherwise it
        /// reports INVALID and false.
        /// </summary>
        public bool GetGroundPoint(float x, float z, out CFloatVector3 highestPoint)
        {
            if (m_oHeightMapToolkit != null)
            {
                return m_oHeightMapToolkit.GetHeight(x, z, out highestPoint);
            }
            highestPoint = CFloatVector3.INVALID;

            return false;
        }

        /// <summary>
        /// Appends map ID, block name, player count, control account and online flag, then the
        /// player manager's own report. It expects tile block data to be present.
        /// </summary>
        public void Profile(StringBuilder sb)
        {
            sb.AppendFormat("MapID:{0}\n", m_dwMapID);
            sb.AppendFormat("BlockName:{0}\n", m_pBlockInfo.GetName());
            sb.AppendFormat("TotalPlayerCount:{0}\n", m_oPlayerMgr.GetAllPlayer().Count);
            sb.AppendFormat("CtrlAccountID:{0}\n", m_qwCtrlAccountID);
            sb.AppendFormat("IsOnlineScene:{0}\n", m_IsOnlineScene);

            m_oPlayerMgr.Profile(sb);
        }

        public CPlayerMgr PlayerMgr
        {
            get { return m_oPlayerMgr; }
        }

        public CBlockInfo BlockInfo
        {
            get { return m_pBlockInfo; }
        }

        public CDynamicBlockProxy DynamicBlockProxy
        {
            get { return m_pDynamicBlockProxy; }
        }

        public CPlayerBase SelfPlayer
        {
            get { return m_pSelfPlayer; }
        }

        public ISceneCallBack SceneCallBack
        {
            get { return m_pSceneCallBack; }
        }

        public CNavigateProxy NavigateProxy
        {
            get { return m_oNavigateProxy; }
        }

        public bool IsBattleScene
        {
            get { return m_bIsBattleScene; }
        }

        public CTimerMgr TimerMgr
        {
            get { return m_pTimerMgr; }
        }

        public ProcessManager ProcessManager { get; set; }

        /// <summary>
        /// Keeps a pair of server and local timestamps for clock conversion. Older server stamps
        /// are ignored. The first sample, or any sample after sm_dwBenchmarkTimeUpdateInterval has
        /// passed locally, resets the pair. Otherwise a sample replaces the pair only when less
        /// local time than server time has passed. For example, a pair of server 10000 and local
        /// 500, followed by server 10300 at local 700, is replaced, because 200 &lt; 300.
        /// </summary>
        public void UpdateServerBenchmarkTimeStamp(uint nCurServerBenchmarkTimeStamp)
        {
            if (nCurServerBenchmarkTimeStamp < m_nServerBenchmarkTimeStamp)
            {
                return;
            }

            uint nCurLocalTimeStamp = SceneCallBack.GetCurTimeStamp();

            if (m_nClientBenchmarkTimeStamp == 0 || nCurLocalTimeStamp - m_nClientBenchmarkTimeStamp >= CBaseMoveController.sm_dwBenchmarkTimeUpdateInterval)
            {
                m_nServerBenchmarkTimeStamp = nCurServerBenchmarkTimeStamp;

                m_nClientBenchmarkTimeStamp = nCurLocalTimeStamp;

                return;
            }

            if (nCurLocalTimeStamp - m_nClientBenchmarkTimeStamp < nCurServerBenchmarkTimeStamp - m_nServerBenchmarkTimeStamp)
            {
                m_nServerBenchmarkTimeStamp = nCurServerBenchmarkTimeStamp;

                m_nClientBenchmarkTimeStamp = nCurLocalTimeStamp;
            }
        }

        /// <summary>
        /// Maps a local timestamp onto server time with the benchmark pair. For example, server
        /// 10000 and local 500 turn local 800 into 10300. Offline scenes that are not big maps
        /// share one clock and return the input unchanged; before any benchmark exists the result
        /// is 0.
        /// </summary>
        public uint LocalTime2ServerTime(uint nLocalTimeStamp)
        {
            if (IsOfflineScene && !IsBigmap)
            {
                return nLocalTimeStamp;
            }

            if (m_nClientBenchmarkTimeStamp == 0)
            {
                return 0;
            }

            return m_nServerBenchmarkTimeStamp + (nLocalTimeStamp - m_nClientBenchmarkTimeStamp);
        }

        /// <summary>
        /// Inverse of LocalTime2ServerTime: server 10300 maps back to local 800 with the same pair.
        /// It returns 0 while no server benchmark is stored.
        /// </summary>
        public uint ServerTime2LocalTime(uint dwServerTime)
        {
            if (IsOfflineScene && !IsBigmap)
            {
                return dwServerTime;
            }

            if (m_nServerBenchmarkTimeStamp == 0)
            {
                return 0;
            }

            return m_nClientBenchmarkTimeStamp + (dwServerTime - m_nServerBenchmarkTimeStamp);
        }

        public IFileReader FileReader
        {
            get { return m_pFileReader; }
        }

        public SortedDictionary<uint, CTransferDoorInfo> MapTransferDoor
        {
            get { return m_oMapTransferDoor; }
            set { m_oMapTransferDoor = value; }
        }

        /// <summary>
        /// Stores the block offsets that GetMaxLineMove applies when it falls back to static
        /// blocking.
        /// </summary>
        public void SetSceneOffset(int Block_XOffset, int Block_YOffset)
        {
            this.Block_XOffset = Block_XOffset;

            this.Block_YOffset = Block_YOffset;
        }

        public int _GetSceneXOffset()
        {
            return Block_XOffset;
        }

        public int _GetSceneYOffset()
        {
            return Block_YOffset;
        }

        protected int Block_XOffset;

        protected int Block_YOffset;
        /// <summary>
        /// Per-type object pools for movement data, initialised in Init and released in UnInit; the
        /// properties below give movement code access to them.
        /// </summary>
        private CCacheObjMgr<SMoveByDirectionData> m_oMoveByDirectionDataCacheMgr = new CCacheObjMgr<SMoveByDirectionData>();
        private CCacheObjMgr<SMoveByTrackData> m_oMoveByTrackDataCacheMgr = new CCacheObjMgr<SMoveByTrackData>();
        private CCacheObjMgr<SSpiralMoveData> m_oSpiralMoveDataCacheMgr = new CCacheObjMgr<SSpiralMoveData>();
        private CCacheObjMgr<SFreeFallData> m_oFreeFallDataCacheMgr = new CCacheObjMgr<SFreeFallData>();
        private CCacheObjMgr<SMultiBaseMoveData> m_oMultiBaseMoveDataCacheMgr = new CCacheObjMgr<SMultiBaseMoveData>();
        private CCacheObjMgr<SAgentMoveData> m_oAgentMoveDataCacheMgr = new CCacheObjMgr<SAgentMoveData>();
        private CCacheObjMgr<SMoveToDestSpeedData> m_oMoveToDestSpeedDataCacheMgr = new CCacheObjMgr<SMoveToDestSpeedData>();
        private CCacheObjMgr<SMoveByVectorData> m_oMoveByVectorDataCacheMgr = new CCacheObjMgr<SMoveByVectorData>();
        private CCacheObjMgr<SMoveFollowUnitData> m_oMoveFollowUnitDataCacheMgr = new CCacheObjMgr<SMoveFollowUnitData>();
        private CCacheObjMgr<SNavigateMoveToDest> m_oNavigateMoveToDestCacheMgr = new CCacheObjMgr<SNavigateMoveToDest>();
        private CCacheObjMgr<SNavigateMoveFollowUnit> m_oNavigateMoveFollowUnitCacheMgr = new CCacheObjMgr<SNavigateMoveFollowUnit>();
        private CCacheObjMgr<SBodyPartPosData> m_oBodyPartPosDataCacheMgr = new CCacheObjMgr<SBodyPartPosData>();
        private CCacheObjMgr<CBaseMoveController> m_oBaseMoveControllerCacheMgr = new CCacheObjMgr<CBaseMoveController>();
        private CCacheObjMgr<CMoveController> m_oMoveControllerCacheMgr = new CCacheObjMgr<CMoveController>();
        public CCacheObjMgr<SMoveByDirectionData> MoveByDirectionDataCacheMgr
        {
            get { return m_oMoveByDirectionDataCacheMgr; }
        }

        public CCacheObjMgr<SMoveByTrackData> MoveByTrackDataCacheMgr
        {
            get { return m_oMoveByTrackDataCacheMgr; }
        }

        public CCacheObjMgr<SSpiralMoveData> SpiralMoveDataCacheMgr
        {
            get { return m_oSpiralMoveDataCacheMgr; }
        }

        public CCacheObjMgr<SFreeFallData> FreeFallDataCacheMgr
        {
            get { return m_oFreeFallDataCacheMgr; }
        }

        public CCacheObjMgr<SMultiBaseMoveData> MultiBaseMoveDataCacheMgr
        {
            get { return m_oMultiBaseMoveDataCacheMgr; }
        }

        public CCacheObjMgr<SAgentMoveData> AgentMoveDataCacheMgr
        {
            get { return m_oAgentMoveDataCacheMgr; }
        }

        public CCacheObjMgr<SMoveToDestSpeedData> MoveToDestSpeedDataCacheMgr
        {
            get { return m_oMoveToDestSpeedDataCacheMgr; }
        }

        public CCacheObjMgr<SMoveByVectorData> MoveByVectorDataCacheMgr
        {
            get { return m_oMoveByVectorDataCacheMgr; }
        }

        public CCacheObjMgr<SMoveFollowUnitData> MoveFollowUnitDataCacheMgr
        {
            get { return m_oMoveFollowUnitDataCacheMgr; }
        }

        public CCacheObjMgr<SNavigateMoveToDest> NavigateMoveToDestCacheMgr
        {
            get { return m_oNavigateMoveToDestCacheMgr; }
        }

        public CCacheObjMgr<SNavigateMoveFollowUnit> NavigateMoveFollowUnitCacheMgr
        {
            get { return m_oNavigateMoveFollowUnitCacheMgr; }
        }

        public CCacheObjMgr<SBodyPartPosData> BodyPartPosDataCacheMgr
        {
            get { return m_oBodyPartPosDataCacheMgr; }
        }

        public CCacheObjMgr<CBaseMoveController> BaseMoveControllerCacheMgr
        {
            get { return m_oBaseMoveControllerCacheMgr; }
        }

        public CCacheObjMgr<CMoveController> MoveControllerCacheMgr
        {
            get { return m_oMoveControllerCacheMgr; }
        }

        // 统一接口 {
        public bool IsOpenWorld
        {
            get { return m_isOpenWorld; }
        }

        /// <summary>
        /// Height lookup through the scene's own proxy, in whatever coordinates that proxy expects.
        /// </summary>
        public float GetHeight(int nSampleNpcType, float x, float y)
        {
            return DynamicBlockProxy.Get3DRectHeight(nSampleNpcType, x, y);
        }

        /// <summary>
        /// Client coordinates are multiplied by 100 before the ground-type lookup.
        /// </summary>
        public GroundType GetGroundTypeByClient(CUnitBase pUnit,float x,float y)
        {
            return DynamicBlockProxy.GetGroundType(pUnit, x*100, y*100);
        }

        /// <summary>
        /// Same lookup as GetHeight, but through the proxy the caller passes, such as a unit's own
        /// proxy.
        /// </summary>
        public float Get3DRectHeight(int nSampleNpcType, float fX, float fY, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.Get3DRectHeight(nSampleNpcType, fX, fY);
        }

        public bool IsUnderGrounded(int nSampleNpcType, float fX, float fY, float fAirHeight, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.IsUnderGrounded(nSampleNpcType, fX, fY, fAirHeight);
        }

        /// <summary>
        /// Longest straight move from roPosFrom along fDirection, up to fDistance, answered by the
        /// given proxy. The static fallback moves the position into block-local coordinates,
        /// queries the block data, and moves the result back. The offset uses integer division
        /// before scaling, so an offset of 25 gives 25 / 10 = 2, times 100 = 200.
        /// </summary>
        public bool GetMaxLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, float fDirection, float fDistance, out CFloatVector2 roPosTo, float fMinCheckDistance, CDynamicBlockProxy pDynamicBlockProxy)
        {
            // a unit that ignores dynamic blocks has no proxy: only the static blocks stop it
            if (pDynamicBlockProxy == null)
            {
                CFloatVector2 oOffset = new CFloatVector2(_GetSceneXOffset() / 10 * 100L, _GetSceneYOffset() / 10 * 100L);
                bool bRet = m_pBlockInfo.GetMaxLineMove(roPosFrom - oOffset, fAirHeight, fDirection, fDistance, out roPosTo, fMinCheckDistance, null);
                roPosTo += oOffset;
                return bRet;
            }

            return pDynamicBlockProxy.GetMaxLineMove(nSampleNpcType, roPosFrom, fAirHeight, fDirection, fDistance, out roPosTo, fMinCheckDistance);
        }

        /// <summary>
        /// Endpoint form: the proxy adjusts roPosTo in place. A null proxy is not handled here.
        /// </summary>
        public bool GetMaxLineMove(int nSampleNpcType, ref CFloatVector2 roPosFrom, float fAirHeight, ref CFloatVector2 roPosTo, float fMinCheckDistance, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.GetMaxLineMove(nSampleNpcType, ref roPosFrom, fAirHeight, ref roPosTo, fMinCheckDistance);
        }

        /// <summary>
        /// Point blocking test at the given height through the caller's proxy.
        /// </summary>
        public bool HasBlock(int nSampleNpcType, ref CFloatVector2 roPos, float fHeight, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.HasBlock(nSampleNpcType, ref roPos, fHeight);
        }

        public bool HasBlock(int nSampleNpcType, float fX, float fY, float fHeight, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.HasBlock(nSampleNpcType, fX, fY, fHeight);
        }

        /// <summary>
        /// Forwards a stepped line test over the segment indexes nFromIndex to nToIndex and returns
        /// the proxy's integer result.
        /// </summary>
        public int CheckDiscreteLineMove(int nSampleNpcType, float fPosXFrom, float fPosYFrom, float fAirHeight, double fDiscreteSegmentDeltaX, double fDiscreteSegmentDeltaY, int nFromIndex, int nToIndex, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.CheckDiscreteLineMove(nSampleNpcType, fPosXFrom, fPosYFrom, fAirHeight, fDiscreteSegmentDeltaX, fDiscreteSegmentDeltaY, nFromIndex, nToIndex);
        }

        /// <summary>
        /// Static line test used at the start of CheckColide and CheckUnitColide; bNotCheckFrom is
        /// passed straight to the proxy.
        /// </summary>
        public bool CheckLineMove(int nSampleNpcType, CFloatVector2 roPosFrom, float fAirHeight, CFloatVector2 roPosTo, float fMinCheckDistance, CDynamicBlockProxy pDynamicBlockProxy, bool bNotCheckFrom)
        {
            return pDynamicBlockProxy.CheckLineMove(nSampleNpcType, roPosFrom, fAirHeight, roPosTo, fMinCheckDistance, bNotCheckFrom);
        }

        /// <summary>
        /// Asks the proxy for a standable point at fAngle and dDistance from roPosFrom.
        /// </summary>
        public bool GetCanStandPoint(CUnitBase pUnit, ref CFloatVector2 roPosFrom, float fAirHeight, out CFloatVector2 roPosTo, float fAngle, double dDistance, float fMinCheckDistance, CDynamicBlockProxy pDynamicBlockProxy)
        {
            return pDynamicBlockProxy.GetCanStandPoint(pUnit, ref roPosFrom, fAirHeight, out roPosTo, fAngle, dDistance, fMinCheckDistance);
        }

        /// <summary>
        /// Unlike its neighbours, this uses the scene's own proxy instead of one passed in.
        /// </summary>
        public bool AdientNavigate(CUnitBase pUnit, ref CFloatVector2 oSrcPos, ref CFloatVector2 oDestPos, List<CFloatVector2> roVecResultPath, uint dwMinMoveDistance, uint dwMaxMoveDistance, uint dwAdientDistance, bool bOptimizerPath)
        {
            return m_pDynamicBlockProxy.AdientNavigate(pUnit, ref oSrcPos, ref oDestPos, roVecResultPath, dwMinMoveDistance, dwMaxMoveDistance, dwAdientDistance, bOptimizerPath);
        }

        /// <summary>
        /// Inverse of UnityToCorePos: divides by G_POPO_PER_M, so the two round-trip apart from
        /// float rounding.
        /// </summary>
        public void CoreToUnityPos(float fCoreX, float fCoreY, ref float fUnityX, ref float fUnityY)
        {
            fUnityX = fCoreX / BlockDefine.G_POPO_PER_M;

            fUnityY = fCoreY / BlockDefine.G_POPO_PER_M;
        }

        /// <summary>
        /// Core coordinates are Unity coordinates multiplied by G_POPO_PER_M; ChangeSceneBlock,
        /// OpenTransferDoor and CloseDoor apply the same scaling.
        /// </summary>
        public void UnityToCorePos(float fUnityX, float fUnityY, ref float fCoreX, ref float fCoreY)
        {
            fCoreX = fUnityX * BlockDefine.G_POPO_PER_M;

            fCoreY = fUnityY * BlockDefine.G_POPO_PER_M;
        }

        /// <summary>
        /// The vector is copied first and then overwritten through ref, so the caller's vector is
        /// left unchanged.
        /// </summary>
        public CFloatVector2 CoreToUnityPos(CFloatVector2 oCorePos)
        {
            CFloatVector2 oUnityPos = new CFloatVector2(oCorePos.m_fX, oCorePos.m_fY);

            CoreToUnityPos(oCorePos.m_fX, oCorePos.m_fY, ref oUnityPos.m_fX, ref oUnityPos.m_fY);

            return oUnityPos;
        }

        public CFloatVector2 UnityToCorePos(CFloatVector2 oUnityPos)
        {
            CFloatVector2 oCorePos = new CFloatVector2(oUnityPos.m_fX, oUnityPos.m_fY);

            UnityToCorePos(oUnityPos.m_fX, oUnityPos.m_fY, ref oCorePos.m_fX, ref oCorePos.m_fY);

            return oCorePos;
        }

        /// <summary>
        /// Real and Unity coordinates coincide, so these conversions copy the values unchanged.
        /// </summary>
        public void RealToUnityPos(float fCoreX, float fCoreY, ref float fUnityX, ref float fUnityY)
        {
            fUnityX = fCoreX;

            fUnityY = fCoreY;
        }

        public void UnityToRealPos(float fUnityX, float fUnityY, ref float fCoreX, ref float fCoreY)
        {
            fCoreX = fUnityX;

            fCoreY = fUnityY;
        }

        public CFloatVector2 RealToUnityPos(CFloatVector2 oCorePos)
        {
            CFloatVector2 oUnityPos = new CFloatVector2(oCorePos.m_fX, oCorePos.m_fY);

            RealToUnityPos(oCorePos.m_fX, oCorePos.m_fY, ref oUnityPos.m_fX, ref oUnityPos.m_fY);

            return oUnityPos;
        }

        public CFloatVector2 UnityToRealPos(CFloatVector2 oUnityPos)
        {
            CFloatVector2 oCorePos = new CFloatVector2(oUnityPos.m_fX, oUnityPos.m_fY);

            UnityToRealPos(oUnityPos.m_fX, oUnityPos.m_fY, ref oCorePos.m_fX, ref oCorePos.m_fY);

            return oCorePos;
        }
        // 统一接口 }

        #region Province
        protected bool m_isOpenWorld;
        #endregion
    }
}
