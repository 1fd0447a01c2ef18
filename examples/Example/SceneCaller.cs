/*
 * The game's side of the scene: what a town or battle scene hands the library. A scene, a unit and
 * a player subclass, the scene callback (units by ID, the message dispatcher, run speed and a clock
 * the game steps itself) and a file reader over a data folder. Everything a move asks the game
 * about gets the plain answer of a unit that only runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OBBENOR.Example
{
    /// <summary>
    /// Scene subclass whose hooks all do nothing; the height-map toolkit is set in the constructor,
    /// so it is already there when SceneExample.NewScene calls Init.
    /// </summary>
    public class ExampleScene : CSceneBase
    {
        public ExampleScene()
        {
            m_oHeightMapToolkit = new CCollisionHeightMapToolkit();
        }

        protected override void _OnAddUnit(CUnitBase oUnitBase) { }
        protected override void _OnRemoveUnit(CUnitBase oUnitBase) { }
        protected override void _UnInit() { }
        protected override void _OnBeforeUpdate() { }
        protected override void _OnAfterUpdate() { }
    }

    /// <summary>
    /// Unit with fixed collision answers, a circle rather than an ellipse with radius 0.3 and
    /// height 2, and counted as a hero.
    /// </summary>
    public class ExampleUnit : CUnitBase
    {
        /// <summary>
        /// Passes the unit ID for both of the first two base arguments and zero for the next two.
        /// </summary>
        public ExampleUnit(uint dwUnitID, CSceneBase pSceneBase)
            : base(dwUnitID, dwUnitID, 0, 0, pSceneBase)
        {
        }

        protected override void _OnBeforeLeaveScene() { }
        protected override void _OnLeaveScene() { }
        protected override void _OnBeforeEnterScene(ref CFloatVector2 roCurPos, float fFaceDirection) { }
        protected override void _OnEnterScene() { }
        public override bool IsHero() { return true; }
        public override void _Destructor() { }
        public override uint EnterSceneNoActionTime() { return 0; }
        public override bool IsColideEllipse() { return false; }
        public override CFloatVector2 ColideEllipseRadius() { return new CFloatVector2(); }
        public override float ColideRadius() { return 0.3f; }
        public override float ColideHeight() { return 2f; }
    }

    /// <summary>
    /// Player whose enter-scene check always allows entry and whose other hooks are empty.
    /// </summary>
    public class ExamplePlayer : CPlayerBase
    {
        protected override bool _OnPlayerBeforeEnterScene() { return true; }
        protected override void _UnInit() { }
        protected override void _OnStartScene() { }
    }

    /// <summary>
    /// Answers the library's questions for the example: one clock the game steps, one run speed,
    /// units looked up in m_oMapUnit, and fixed neutral replies for skills, states, tracks and
    /// server sync.
    /// </summary>
    public class ExampleSceneCallBack : ISceneCallBack
    {
        /// <summary>
        /// Both timestamp getters return this value and only the game moves it; SceneExample.Frame
        /// adds 50 per frame, so after 20 frames it reads 2000.
        /// </summary>
        public uint m_dwNow = 1000;                 // the game's clock (ms)
        public float m_fRunSpeed = 0.4f;            // centimetres per millisecond (4 m/s)
        /// <summary>
        /// Filled by SceneExample.AddUnit before the unit is added to the scene, so GetUnit finds
        /// it from then on.
        /// </summary>
        public Dictionary<uint, CUnitBase> m_oMapUnit = new Dictionary<uint, CUnitBase>();
        /// <summary>
        /// Records each account ID passed to CreatePlayer, duplicates included.
        /// </summary>
        public List<ulong> m_oVecCreatedPlayer = new List<ulong>();
        /// <summary>
        /// Returned by MessageDispatcher; SceneExample registers its StartMove and StopMove
        /// handlers on it and calls its Update once per frame.
        /// </summary>
        private Dispatcher m_oDispatcher = new Dispatcher(32);

        /// <summary>
        /// Server time and local time are the same clock here, so there is no offset between them.
        /// </summary>
        public uint GetCurServerTimeStamp() { return m_dwNow; }
        public uint GetCurTimeStamp() { return m_dwNow; }

        /// <summary>
        /// bIsSelfAccount is ignored, and every call returns a new player.
        /// </summary>
        public CPlayerBase CreatePlayer(bool bIsSelfAccount, ulong qwAccountID)
        {
            m_oVecCreatedPlayer.Add(qwAccountID);
            return new ExamplePlayer();
        }

        public Dispatcher MessageDispatcher() { return m_oDispatcher; }

        public void OnBeforeMove(CUnitBase pUnitBase, EMoveType eMoveType, uint dwMoveSubType) { }
        public bool CanBreakMove(CUnitBase pUnitBase, EMoveType eOldMoveType, uint dwOldMoveSubType, EMoveType eNewMoveType, uint dwNewMoveSubType, bool bNeedCheckColideRun = true) { return true; }
        /// <summary>
        /// Every move type gets the same speed and fV0 is ignored; at the 0.4 cm per ms noted on
        /// the field, a 50 ms frame covers 20 cm, so a straight 9 m would take 45 frames.
        /// </summary>
        public float GetSpeed(CUnitBase pUnitBase, EMoveType eMoveType, uint dwMoveSubType, float fV0) { return m_fRunSpeed; }
        public float GetSteer(CUnitBase pUnitBase, EMoveType eMoveType, uint wMoveSubType) { return 0f; }

        /// <summary>
        /// Aims at the target unit's current position at height 0.
        /// </summary>
        public void GetBulletDest(CUnitBase pUnitBase, CUnitBase pTargetUnitBase, out CFloatVector2 oDest, out float fHeight)
        {
            oDest = pTargetUnitBase.MoveController.BaseMoveController.CurPos;
            fHeight = 0f;
        }

        /// <summary>
        /// Every body part sits at the unit's own position, with height, direction and phi all 0.
        /// </summary>
        public void GetBodyPartPos(CUnitBase pUnitBase, out CFloatVector2 oDest, out float fHeight, out float fDirection, out float fPhi)
        {
            oDest = pUnitBase.MoveController.BaseMoveController.CurPos;
            fHeight = 0f;
            fDirection = 0f;
            fPhi = 0f;
        }

        /// <summary>
        /// Returns null for an ID not in m_oMapUnit, since TryGetValue sets the out value to its
        /// default on a miss.
        /// </summary>
        public CUnitBase GetUnit(uint dwUnitID)
        {
            CUnitBase oUnit;
            m_oMapUnit.TryGetValue(dwUnitID, out oUnit);
            return oUnit;
        }

        /// <summary>
        /// IsStatusBreak gives false and all four track-state IDs below are 0, whatever the unit.
        /// </summary>
        public bool IsIgnoreUnitColide(CUnitBase pUnitBase, CUnitBase pColideUnitBase) { return false; }
        public bool IsStatusBreak(CUnitBase pUnitBase) { return false; }
        public uint GetDeadTrackStateID(CUnitBase pUnitBase) { return 0; }
        public uint GetReviveTrackStateID(CUnitBase pUnitBase) { return 0; }
        public uint GetRunEndTrackStateID(CUnitBase pUnitBase) { return 0; }
        public uint GetStepRunTrackStateID(CUnitBase pUnitBase, float fControlRunDirection) { return 0; }
        public CTrackInfo GetTrackInfo(string strTrack) { return null; }
        public void OnStateTrack(CUnitBase pUnitBase, CUnitBase pCaster, uint dwStateTrackID, int nHitDir, object oContactPoint) { }
        public void OnSkillDash(CUnitBase pUnitBase, uint dwDashTime, float fDirection, bool bSuperDash) { }
        public bool PlayerDash(CUnitBase pUnitBase, float fDirection) { return false; }
        public void OnDashTryCastWaitSkill(CUnitBase pUnitBase) { }
        public void OnFreeFall(CUnitBase pUnitBase, bool bGround, uint dwStiffTime) { }
        public void OnDashFallEnd(CUnitBase pUnitBase) { }
        public void OnAISteerEnd(CUnitBase pUnitBase) { }
        public void OnBulletCrossingBlock(CUnitBase pUnitBase) { }

        /// <summary>
        /// Fills every out value with a neutral answer, IDs and counts 0 and the three scales 1,
        /// and returns false; C# requires each out value to be set before returning.
        /// </summary>
        public bool GetStateTrack(uint dwID, EMoveType eMoveType, bool bGrounded, CUnitBase pUnitBase,
            out uint dwRealID, out EMoveType eNewMoveType, out CTrackInfo oTrackInfo, out uint dwNextID, out float fHorizontalScale,
            out float fVerticalScale, out float fTimeScale, out float fDirection, out bool bGroundStop,
            out uint dwWallNextID, out uint dwDurativeFrames, out bool bColide, out uint dwCanBreakFrames)
        {
            dwRealID = dwID;
            eNewMoveType = eMoveType;
            oTrackInfo = null;
            dwNextID = 0;
            fHorizontalScale = 1f;
            fVerticalScale = 1f;
            fTimeScale = 1f;
            fDirection = 0f;
            bGroundStop = false;
            dwWallNextID = 0;
            dwDurativeFrames = 0;
            bColide = false;
            dwCanBreakFrames = 0;
            return false;
        }

        public bool IsInFreeCharge(CUnitBase pUnitBase) { return false; }
        /// <summary>
        /// The Sync methods are empty, so no move is reported anywhere.
        /// </summary>
        public void SyncMoveByDirectionToServer(CUnitBase pUnitBase, float fControlRunDirection, float fExpectRunDirection, uint dwDurationTime, EMoveType eMoveType, float fSpeedRate) { }
        public void SyncVertexMoveToServer(CUnitBase pUnitBase, float fControlRunDirection, EMoveType eMoveType, float fSpeed, float fAcceleration) { }
        public void SyncStateNextTrack(CUnitBase pUnitBase, float fControlRunDirection) { }
        public void SyncDashTrackToServer(CUnitBase pUnitBase, float fDirection, string strTrack, bool bSuperDash) { }
        public void SyncDashFallToServer(CUnitBase pUnitBase) { }
        public void SyncAdaptBodyToServer(CUnitBase pUnitBase, uint dwStateTrackID, float fMoveDirection, float fFaceDirection) { }
        public void SyncRunEndToServer(CUnitBase pUnitBase, uint dwStateTrackID, float fMoveDirection, float fFaceDirection) { }
        public void SyncSmallJumpToServer(CUnitBase pUnitBase, CFloatVector2 oPosTo) { }
        public void SyncColideRunToServer(CUnitBase pUnitBase, CFloatVector2 oPosTo, float fSpeed) { }
        public void SyncFaceDirectionToServer(CUnitBase pUnitBase) { }
        public void SyncSkillMoveToServer(CUnitBase pUnitBase, CFloatVector2 oPosTo, float fAirHeight, float fSpeed, uint dwDurationTime, bool bIsIgnoreUnitColide) { }
        public void SyncNavigateMoveFollowUnit(CUnitBase pUnitBase, uint dwFollowUnitID, float fMinKeepDistance, float fMaxKeepDistance, uint dwUpdateDestIntervalTime, EMoveType eMoveType, uint dwMoveSubMode, short shFollowAngle) { }
        public void SyncNavigateMoveToDest(CUnitBase pUnitBase, CFloatVector2 roDestPos, EMoveType eMoveType, uint dwMoveSubMode) { }
        public void SyncMoveByPath(CUnitBase pUnitBase, List<CFloatVector2> oVecPath) { }
        public void SyncStopMoveByDirection(CUnitBase pUnitBase) { }
        /// <summary>
        /// IsCastingSkill, IsSleep, IsFreeze, IsDead and IsAfraid all give false for every unit.
        /// </summary>
        public bool IsCastingSkill(CUnitBase pUnitBase) { return false; }
        public bool IsSleep(CUnitBase pUnitBase) { return false; }
        public bool IsFreeze(CUnitBase pUnitBase) { return false; }
        public bool IsDead(CUnitBase pUnitBase) { return false; }
        public bool IsAfraid(CUnitBase pUnitBase) { return false; }
        /// <summary>
        /// Every unit counts as controlled by the account.
        /// </summary>
        public bool IsAccountControlUnit(CUnitBase pUnitBase) { return true; }
        public bool IsBodyPart(CUnitBase pUnitBase) { return false; }
        public bool CanTransferDoor(CUnitBase pUnitBase) { return false; }
        public void SyncRealyStopMove(CUnitBase pUnitBase, float fFaceDiection, ref CFloatVector2 roCurPos, float fAirHeight, uint dwStartServerTimeStamp, EBaseMoveMode eBaseMoveMode, EMoveType eMoveType) { }
        public void SyncMoveByDirectionState(CUnitBase pUnitBase, SMoveByDirectionData oMoveByDirectionData) { }
    }

    /// <summary>
    /// Reads the game's data files from one folder.
    /// </summary>
    public class ExampleFileReader : IFileReader
    {
        /// <summary>
        /// Folder each path is combined with; Path.Combine returns the second path unchanged when
        /// it is rooted, so an absolute path is used as given.
        /// </summary>
        private string m_strRoot;

        public ExampleFileReader(string strRoot)
        {
            m_strRoot = strRoot;
        }

        public bool IsFileExists(string path) { return File.Exists(Path.Combine(m_strRoot, path)); }
        /// <summary>
        /// File.ReadAllText throws when the file is missing, unlike ReadOctetsFile and OpenFile,
        /// which check first.
        /// </summary>
        public string ReadFile(string strPath) { return File.ReadAllText(Path.Combine(m_strRoot, strPath)); }

        /// <summary>
        /// A missing file gives false; otherwise the result is what PushBack returns for the whole
        /// file's bytes.
        /// </summary>
        public bool ReadOctetsFile(string strFilePath, COctetsStream roOctetsStream)
        {
            if (!IsFileExists(strFilePath))
            {
                return false;
            }
            return roOctetsStream.PushBack(File.ReadAllBytes(Path.Combine(m_strRoot, strFilePath)));
        }

        /// <summary>
        /// Returns null for a missing file; a returned stream is closed through CloseFile, which
        /// disposes it.
        /// </summary>
        public FileStream OpenFile(string strFilePath)
        {
            return IsFileExists(strFilePath) ? File.OpenRead(Path.Combine(m_strRoot, strFilePath)) : null;
        }

        /// <summary>
        /// Seeks to the absolute offset nOffset before each read, so calls need not follow file
        /// order; Stream.Read may return fewer than nLen bytes and returns 0 at end of file.
        /// </summary>
        public int ReadFile(FileStream oFile, int nOffset, byte[] aBuf, int nFrom, int nLen)
        {
            oFile.Seek(nOffset, SeekOrigin.Begin);
            return oFile.Read(aBuf, nFrom, nLen);
        }

        public void CloseFile(FileStream oFile) { oFile.Dispose(); }
        /// <summary>
        /// Directory.GetDirectories returns paths that include the combined folder, not names
        /// relative to m_strRoot.
        /// </summary>
        public string[] GetDirectories(string path, string searchPattern) { return Directory.GetDirectories(Path.Combine(m_strRoot, path), searchPattern); }
        /// <summary>
        /// Returns null, so no Unity nav mesh wrapper is offered.
        /// </summary>
        public NavWrapBase GetUnityNavMeshWrap() { return null; }
    }
}
