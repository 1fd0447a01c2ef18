/*
 * Base class for units that live in a scene. Each unit borrows a move controller from its scene's
 * cache and drives it through the enter and leave steps, calling abstract hooks that subclasses
 * fill in. Entering is two calls, OnBeforeEnterScene then OnEnterScene, and leaving is
 * OnBeforeLeaveScene then OnLeaveScene. Each public step does its movement work first and calls
 * the subclass hook last. Update runs the before-update event, then the controller's update, then
 * the after-update event. Destructor returns the controller to the scene's cache and drops the
 * scene.
 */
using System;
using System.Text;

namespace OBBENOR
{
    public abstract class CUnitBase
    {
        //<summary> Constructor </summary>
        public CUnitBase(UInt64 qwAccountID, UInt32 dwUnitID, UInt32 nServerCreateTimeStamp, UInt32 nServerCurTimeStamp, CSceneBase pSceneBase)
        {

            m_pSceneBase = pSceneBase;
            m_qwAccountID = qwAccountID;
            m_dwUnitID = dwUnitID;
            // pSceneBase is used here without a null check, so it must be set. The controller
            // taken from the scene's cache goes back to that same cache in Destructor.
            m_pMoveController = pSceneBase.MoveControllerCacheMgr.GetObj();
            m_pMoveController.Construct(this, nServerCreateTimeStamp, nServerCurTimeStamp, pSceneBase);
        }

        public void OnBeforeEnterScene(ref CFloatVector2 roCurPos, float fFaceDirection)
        {
            // Movement is stopped before the subclass hook runs. The hook gets the position by
            // ref, so it may change it.
            MoveController.ForceStopMove();
            _OnBeforeEnterScene(ref roCurPos, fFaceDirection);
        }

        public void OnEnterScene(ref CFloatVector2 roCurPos, float fFaceDirection)
        {
            m_pMoveController.OnEnterScene(roCurPos, fFaceDirection);
            // The flag is set after the controller is placed and before _OnEnterScene, so the hook
            // already sees IsInScene as true.
            m_bIsInScene = true;
            _OnEnterScene();
        }

        public void OnBeforeLeaveScene()
        {
            m_pMoveController.ForceStopMove();
            _OnBeforeLeaveScene();
        }

        public void OnLeaveScene()
        {
            m_pMoveController.OnLeaveScene();
            // The flag is cleared before _OnLeaveScene, so the hook sees the unit as already out
            // of the scene.
            m_bIsInScene = false;
            _OnLeaveScene();
        }

        abstract protected void _OnBeforeLeaveScene();
        abstract protected void _OnLeaveScene();

        abstract protected void _OnBeforeEnterScene(ref CFloatVector2 roCurPos, float fFaceDirection);
        abstract protected void _OnEnterScene();


        public virtual bool IgnoreBlock() { return false; }
        public CMoveController MoveController { get { return m_pMoveController; } }

        abstract public bool IsHero();

        public uint UnitID { get { return m_dwUnitID; } }
        public UInt64 AccountID { get { return m_qwAccountID; } }
        public bool IsInScene { get { return m_bIsInScene; } }
        
        public CSceneBase SceneBase { get { return m_pSceneBase; } }
        /// <summary>
        /// This returns null when dynamic blocks are ignored, so callers must check for null before
        /// using the proxy.
        /// </summary>
        public CDynamicBlockProxy DynamicBlockProxy { get { if (m_bIgnoreDynamicBlock) return null; return m_pSceneBase.DynamicBlockProxy; } }

        public bool IgnoreDynamicBlock { get { return m_bIgnoreDynamicBlock; } set { m_bIgnoreDynamicBlock = value; } }
        protected UInt32 m_dwEndEnterSceneTime;
        CMoveController m_pMoveController;

        bool m_bIsWaitAddScene;
        

        public CNavDynamicBlockProxy.SampleNpcType SampleNpcType { get { return m_sampleNpcType; } set { m_sampleNpcType = value; } }
        CNavDynamicBlockProxy.SampleNpcType m_sampleNpcType;

        public void SetDefineColideRadius(float fColideRadius) { m_bColideRadiusInvalid = true; m_fColideRadius = fColideRadius; }
        public void CancelDefineColideRadius() { m_bColideRadiusInvalid = false; }


        public void Profile(StringBuilder sb)
        {
            sb.AppendFormat("============= UnitID = {0} =================\n", m_dwUnitID);
            sb.AppendFormat("\tAccountID = {0}\n", m_qwAccountID);
            sb.AppendFormat("\tIsInScene = {0}\n", m_bIsInScene);

            if (m_pMoveController != null)
            {
                // The header lines above cover only the unit itself; the move controller's details
                // are written by its base controller.
                m_pMoveController.BaseMoveController.Profile(sb);
            }
        }
        public uint EndEnterSceneTime { get { return m_dwEndEnterSceneTime; } set { m_dwEndEnterSceneTime = value; } }
        public void Update()
        {
            if (OnBeforeUpdate!=null)
                OnBeforeUpdate.Invoke(this);
            if (m_pMoveController != null)
            {
                m_pMoveController.Update();
            }
            if (OnAfterUpdate != null)
                OnAfterUpdate.Invoke(this);
        }
        public void Destructor()
        {
            // Subclass cleanup runs first, while the scene and the move controller are still set.
            _Destructor();

            common.Event.FreeAndNull(ref OnAfterUpdate);
            common.Event.FreeAndNull(ref OnBeforeUpdate);

            if (m_pMoveController != null)
            {
                m_pMoveController.Destructor();
                // The controller is released through the scene, so this must happen before
                // m_pSceneBase is cleared below.
                m_pSceneBase.MoveControllerCacheMgr.Release(m_pMoveController);
                m_pMoveController = null;
            }

            m_bIsInScene = false;
            m_pSceneBase = null;
        }

        abstract public void _Destructor();

        public bool IsInNoActionTime()
        {
            // A no-action time of 0 means the window never applies.
            if (EnterSceneNoActionTime() == 0)
                return false;
            // The cast to int turns the unsigned difference into a signed one, so stamps before
            // the end of the window come out negative. With an entry time of 10000 and a no-action
            // time of 3000, a current stamp of 12000 gives -1000 (true), 13000 gives 0 (still
            // true) and 13001 gives 1 (false).
            return ((int)(m_pSceneBase.SceneCallBack.GetCurTimeStamp() - (m_dwLastEnterSceneTime + EnterSceneNoActionTime())) <= 0);
        }
        abstract public uint EnterSceneNoActionTime();
        abstract public bool IsColideEllipse();
        abstract public CFloatVector2 ColideEllipseRadius();
        abstract public float ColideRadius();
        abstract public float ColideHeight();
        protected bool m_bColideRadiusInvalid;
        public float m_fColideRadius;

        protected UInt32 m_dwUnitID = 0;
        protected UInt64 m_qwAccountID = 0;
        protected bool m_bIsInScene = false;

        protected CSceneBase m_pSceneBase;

        public common.Event<CUnitBase> OnBeforeUpdate;
        public common.Event<CUnitBase> OnAfterUpdate;


        protected bool m_bIgnoreDynamicBlock = false;
        protected bool m_bIgnoreStaticBlock = false;
        /// <summary>
        /// This reports false whenever the unit is already in the scene, whatever value was last
        /// stored.
        /// </summary>
        public bool IsWaitAddScene { get { if(IsInScene) return false; return m_bIsWaitAddScene; }set{m_bIsWaitAddScene = value;} }

        public uint m_dwLastEnterSceneTime;
        public CFloatVector2 m_oWaitEnterPos;
        public float m_fWaitEnterFaceDirection;
        protected bool m_bNoFaceDirection;
        public bool NoFaceDirection { get { return m_bNoFaceDirection; } }
        public bool IgnoreStaticBlock { get { return m_bIgnoreStaticBlock; } }
        public float fPreAirHeight = 0;
    }
}
