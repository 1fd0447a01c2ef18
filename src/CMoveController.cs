using System;
using System.Collections.Generic;
using System.Linq;
using OBBENOR.common;

namespace OBBENOR
{
    public class CMoveController
    {
        static public uint m_dwCorrectPositionTimerIntervalTime = 300;
        static public uint m_dwCrossBlockNavigateTimerIntervalTime = 1000; 
        static public uint m_dwControlRunAngle = 15;
        static public uint m_dwSyncVertexMoveTimeIntervalTime = 300;
        static public float m_fSyncVertexMoveDiffAngle = 30;

        public CMoveController()
        {
            _ClearData();
        }

        private void _ClearData()
        {
            m_pBaseMoveController = null;
            m_pUnitBase = null;
            m_dwLastColideUnitID = 0;
            m_dwLastColideMoveTime = 0;
            m_dwLastAfraidUpdateDirectTime = 0;
            m_dwUpdateDirectIntervalTime = 0;
            m_dwLastSyncVertexMoveTime = 0;
            m_fLastSyncVertexDir = 0;
            m_dwLastControlRunTimeStamp = 0;
            m_bHasControlRun = false;
            m_bHasControlSteer = false;
            m_fControlRunDirection = 0;
            m_oCorrectPositionTimer.m_pUnitBase = null;
            m_oCrossBlockNavigateTimer.m_pUnitBase = null;
            m_oMoveType2Level = null;
            m_nAgentID = -1;
            
            
            if(OnStartDash != null)
            {
                OnStartDash.Free();
                OnStartDash = null;
            }

            if(OnMoveTypeChanged != null)
            {
                OnMoveTypeChanged.Free();
                OnMoveTypeChanged = null;
            }

            if(OnTouchDown != null)
            {
            	OnTouchDown.Free();
            	OnTouchDown = null;
            }
        }

        public void Construct(CUnitBase pUnitBase, uint nServerCreateTimeStamp, uint nServerCurTimeStamp, CSceneBase pSceneBase)
        {
            _ClearData();
            CBaseMoveController pBaseMoveController = pSceneBase.BaseMoveControllerCacheMgr.GetObj();
            pBaseMoveController.Construct(pUnitBase, nServerCreateTimeStamp, nServerCurTimeStamp, pSceneBase);
            m_pUnitBase = pUnitBase;
            m_pBaseMoveController = pBaseMoveController;
            m_dwLastColideMoveTime = 0;
            m_dwLastColideUnitID = 0;
            m_oCorrectPositionTimer.m_pUnitBase = pUnitBase;
            m_oCrossBlockNavigateTimer.m_pUnitBase = pUnitBase;
            m_oMoveType2Level = new SortedDictionary<uint, uint>();
        }

        public void Destructor()
        {
            if(m_pUnitBase != null && m_pUnitBase.SceneBase != null && m_pBaseMoveController != null)
            {
                m_pBaseMoveController.Destructor();
                m_pUnitBase.SceneBase.BaseMoveControllerCacheMgr.Release(m_pBaseMoveController);
                m_pBaseMoveController = null;
            }

            _ClearData();
        }

        public void OnCrossBlockNavigateTimer(CFloatVector2 oDestPos)
        {
            if(BlockDefine.Distance2(RealCurPos, oDestPos) < 0.01)
            {
                StopCrossBlockNavigate();
                return;
            }
            _StartCrossBlockNavigateMove();
        }

        public void OnCorrectPositionTimer()
        {
            if(m_pUnitBase.SceneBase.IsOpenWorld)
                return;

            if(m_pUnitBase.IgnoreBlock())
                return;
            
            if(!m_pBaseMoveController.IsStopMove() && (m_pBaseMoveController.CurPos != m_pBaseMoveController.PrePos))
                return;
            
            if(MoveType != EMoveType.Stop && MoveType != EMoveType.Run)
                return;

            if(m_pBaseMoveController.InAir)
                return;

            if( m_pUnitBase.DynamicBlockProxy == null)
                return;

            CFloatVector2 oPos = m_pBaseMoveController.CurPos;
           
            if(!m_pUnitBase.SceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref oPos, m_pBaseMoveController.AirHeight, m_pUnitBase.DynamicBlockProxy) || !m_pUnitBase.SceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, oPos.m_fX, oPos.m_fY, m_pBaseMoveController.AirHeight, m_pUnitBase.DynamicBlockProxy))
                return;
            URectIndex rIndex;
            if(m_pUnitBase.SceneBase.DynamicBlockProxy.GetRectIndex(oPos, out rIndex))
            {
                if(!m_pUnitBase.IgnoreBlock())
                {
                    CFloatVector2 oFoundPos;
                    if (m_pUnitBase.SceneBase.NavigateProxy.FindCanMovePos(m_pUnitBase.SceneBase.BlockInfo, (CTileBaseDynamicBlockProxy)m_pUnitBase.DynamicBlockProxy, oPos, out oFoundPos))
                    {
                        float h = m_pUnitBase.SceneBase.Get3DRectHeight((int)(m_pUnitBase.SampleNpcType), oFoundPos.m_fX, oFoundPos.m_fY, m_pUnitBase.DynamicBlockProxy);
                        m_pBaseMoveController.SetPos(oFoundPos.m_fX, oFoundPos.m_fY, h, false, false);
                    }
                    else
                    {
                        CFloatVector2 oCanStandPos = m_pUnitBase.MoveController.BaseMoveController.CurCanStandPos;
                        float h = m_pUnitBase.SceneBase.Get3DRectHeight((int)(m_pUnitBase.SampleNpcType), oCanStandPos.m_fX, oCanStandPos.m_fY, m_pUnitBase.DynamicBlockProxy);
                        m_pBaseMoveController.SetPos(oCanStandPos.m_fX, oCanStandPos.m_fY, h, false, false);
                    }
                }
            }
            else
            {
                CFloatVector2 oCanStandPos = m_pUnitBase.MoveController.BaseMoveController.CurCanStandPos;
                float h = m_pUnitBase.SceneBase.Get3DRectHeight((int)(m_pUnitBase.SampleNpcType), oCanStandPos.m_fX, oCanStandPos.m_fY, m_pUnitBase.DynamicBlockProxy);
                m_pBaseMoveController.SetPos(oCanStandPos.m_fX, oCanStandPos.m_fY, h, false, false);
            }
        }

        public void OnEnterScene(CFloatVector2 roCurPos, float fFaceDirection)
        {
            roCurPos.m_fX *= 100;
            roCurPos.m_fY *= 100;
            m_bWaitDash = false;
            BaseMoveController.EnterScene(ref roCurPos, fFaceDirection);

            if(m_pUnitBase.SceneBase.IsOfflineScene)
            {
                m_pUnitBase.SceneBase.TimerMgr.SetTimer(m_oCorrectPositionTimer, "m_oCorrectPositionTimer", m_dwCorrectPositionTimerIntervalTime, 0xffffffff, 0);
                m_oCorrectPositionTimer.OnTimer();
            }
        }

        public void SetInitPos(CFloatVector2 roCurPos, float fFaceDirection)
        {
            roCurPos.m_fX *= 100;
            roCurPos.m_fY *= 100;
            BaseMoveController.SetInitPos(ref roCurPos, fFaceDirection);
        }

        public void OnLeaveScene()
        {
            BaseMoveController.LeaveScene();
            m_pUnitBase.SceneBase.TimerMgr.KillTimer(m_oCorrectPositionTimer);
            m_pUnitBase.SceneBase.TimerMgr.KillTimer(m_oCrossBlockNavigateTimer);
            m_bWaitDash = false;
            m_bHasControlRun = false;
            m_bHasControlSteer = false;
            m_fRealControlRunDirection = -1.0f;
        }

        private void _GetRunMoveType(out EMoveType eMoveType, out ushort wMoveSubType)
        {
            if(m_pUnitBase.SceneBase.SceneCallBack.IsInFreeCharge(m_pUnitBase))
            {
                eMoveType = EMoveType.FreeCharge;
                wMoveSubType = 0;
            }
            else if(BaseMoveController.MoveType == EMoveType.Dash && BaseMoveController.MoveSubType == 2)
            {
                eMoveType = EMoveType.Run;
                wMoveSubType = 0;
            }
            else if(m_dwSkillSteerStopTimeStamp > 0)
            {
                eMoveType = EMoveType.SkillSteer;
                wMoveSubType = 0;
            }
            else if(m_dwSkillChargeStopTimeStamp > 0)
            {
                eMoveType = EMoveType.SkillCharge;
                wMoveSubType = 0;
            }
            else
            {
                eMoveType = EMoveType.Run;
                wMoveSubType = 0;
            }
        }

        private bool _BreakMoving(EMoveType eNewMoveType, ushort wNewMoveSubType, bool bNeedCheckColideRun = true)
        {
            if(m_pUnitBase.IsInNoActionTime())
                return false;
            
            if(!m_pUnitBase.SceneBase.SceneCallBack.CanBreakMove(m_pUnitBase, m_pBaseMoveController.MoveType, m_pBaseMoveController.MoveSubType, eNewMoveType, wNewMoveSubType, bNeedCheckColideRun))
                return false;

            m_pUnitBase.SceneBase.SceneCallBack.OnBeforeMove(m_pUnitBase, eNewMoveType, wNewMoveSubType);
            return true;
        }

        public float ControlRunDirection
		{
            get
            {
                if(m_bAfraid)
                    return -1;
                if(m_bHasControlRun || m_bHasControlSteer)
                    return m_fControlRunDirection;
                return m_pBaseMoveController.ControlRunDirection;
            }
        }

        public void SetRealControlRunDirection(float fDirection)
        {
            m_fRealControlRunDirection = fDirection;
        }

        public bool StartAfraid(uint dwAfraidUnitID, uint dwUpdateDirectIntervalTime)
        {
            if(m_pUnitBase.SceneBase.IsOfflineScene)
            {
                EMoveType eMoveType = EMoveType.Run;
                uint dwMoveSubType = dwAfraidUnitID;
                CUnitBase pAfraidUnitBase = m_pUnitBase.SceneBase.GetUnitBase(dwAfraidUnitID);
                if(pAfraidUnitBase == null  || !pAfraidUnitBase.IsInScene)
                return false;

                m_dwLastAfraidUpdateDirectTime = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
                m_dwUpdateDirectIntervalTime = dwUpdateDirectIntervalTime;
                m_dwAfraidID = dwAfraidUnitID;
                m_bAfraid = true;
                float fAfraidDirection = BlockDefine.GetAngle(pAfraidUnitBase.MoveController.RealCurPos, this.RealCurPos);
                if(!_BreakMoving(eMoveType, (ushort)dwMoveSubType))
                    return true;
                m_pBaseMoveController.StartMoveByDirection(m_pUnitBase.SceneBase.LocalTime2ServerTime(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp()), BaseMoveController.CurPos, fAfraidDirection, fAfraidDirection, eMoveType, dwMoveSubType, 1, true, false, false, uint.MaxValue, false);
                return true;
            }
            else
            {
                m_bAfraid = true;
                return true;
            }
        }

        public void StopAfraid()
        {
            FriendStopMove();
            m_bAfraid = false;
        }

        public void StopControlRun()
        {
            m_bHasControlRun = false;
            m_bHasControlSteer = false;
            if(MoveType == EMoveType.Dash && MoveSubType == 0)
            {
                m_fRealControlRunDirection = m_fLastDashDirection;
                m_dwLastRunSteerTimeStamp = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            }
            else
            {
                if(MoveType == EMoveType.SkillSteer)
                {
                    m_dwLastRunSteerTimeStamp = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
                    return ;
                }

                if(MoveType == EMoveType.SkillCharge || m_dwSkillChargeStopTimeStamp != 0)
                {
                    m_dwLastRunSteerTimeStamp = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
                    return ;
                }

                if(MoveType == EMoveType.Dash && m_pBaseMoveController.AirHeight > m_pUnitBase.SceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_pBaseMoveController.CurPos.m_fX, m_pBaseMoveController.CurPos.m_fY, m_pUnitBase.DynamicBlockProxy))
                {
                    return ;
                }
               
                m_pBaseMoveController.m_oDurativeMoveState.m_fControlRunDirection = -1.0f;
                m_fRealControlRunDirection = -1.0f;
                m_dwLastRunSteerTimeStamp = 0;
            }
            FriendStopMove();
        }

        public bool StartControlRun(float fControlRunDirection, float fSpeedRate = 1.0f)
        {
            if(m_pUnitBase.SceneBase.IsOpenWorld)
                return false;
            fControlRunDirection = (float)BlockDefine.To360Angle(fControlRunDirection);
            EMoveType eCurMoveType = m_pBaseMoveController.MoveType;
            if( m_dwSkillChargeStopTimeStamp != 0)
                eCurMoveType = EMoveType.SkillCharge;
            else if(m_dwSkillSteerStopTimeStamp != 0)
                eCurMoveType = EMoveType.SkillSteer;
            float fSteer = m_pUnitBase.SceneBase.SceneCallBack.GetSteer(m_pUnitBase, eCurMoveType, m_pBaseMoveController.MoveSubType);
            if(m_dwLastRunSteerTimeStamp == 0 || m_fRealControlRunDirection == -1.0f || fSteer == 0 || m_fRealControlRunDirection == fControlRunDirection)
            {
                m_fRealControlRunDirection = FaceDirection;
                if (MoveType == EMoveType.ColideRun)
                {
                    m_fRealControlRunDirection = fControlRunDirection;
                }
            }
            else
            {
                uint dwCurTimeStamp = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
                uint dwDiffTimeStamp = dwCurTimeStamp - m_dwLastRunSteerTimeStamp;
                float fDiffAngle = BlockDefine.GetSteerDiffAngle(m_fRealControlRunDirection, fControlRunDirection, fSteer, dwDiffTimeStamp);
                m_fRealControlRunDirection = (float)BlockDefine.To360Angle(m_fRealControlRunDirection + fDiffAngle);
            }
            
            if(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp() - m_dwLastControlRunTimeStamp < CBaseMoveController.sm_dwControlRunIntervalTime)
            {
                m_bHasControlRun = true;
                m_fControlRunDirection = fControlRunDirection;
                return true;
            }

            if(m_pBaseMoveController.MoveType == EMoveType.SmallJump && m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp() - m_pBaseMoveController.LastStopMoveTime <= CBaseMoveController.sm_dwSmallJumpRunIntervalTime)
            {
                m_bHasControlRun = true;
                m_fControlRunDirection = fControlRunDirection;
                return true;
            }

            EMoveType eMoveType;
            ushort wMoveSubType;
            _GetRunMoveType(out eMoveType, out wMoveSubType);
            if (m_pBaseMoveController.MoveType == EMoveType.ColideRun && BlockDefine.GetAngleDistance(m_pBaseMoveController.FaceDirection, fControlRunDirection) < m_dwControlRunAngle)
            {
                m_pBaseMoveController.FaceTo(m_fRealControlRunDirection, false);
                return true;
            }

            if(!_BreakMoving(eMoveType, wMoveSubType, false))
            {
                m_bHasControlRun = true;
                m_fControlRunDirection = fControlRunDirection;
                return true;
            }
            m_bHasControlRun = false;
            m_bHasControlSteer = false;
            m_dwLastControlRunTimeStamp = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            m_dwLastRunSteerTimeStamp = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            uint dwDurationTime = CBaseMoveController.sm_dwStartControlRunDurationTime + CBaseMoveController.sm_dwStartControlRunNetDelayTime;
            if(m_dwSkillChargeStopTimeStamp != 0)
                dwDurationTime = m_dwSkillChargeStopTimeStamp - m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            else if(m_dwSkillSteerStopTimeStamp != 0)
            {
                dwDurationTime = m_dwSkillSteerStopTimeStamp - m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
                m_bHasControlSteer = true;
                m_fControlRunDirection = fControlRunDirection;
            }
            
            m_pBaseMoveController.StartMoveByDirection(m_pUnitBase.SceneBase.LocalTime2ServerTime(
                m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp()), BaseMoveController.CurPos, m_fRealControlRunDirection, fControlRunDirection,
                eMoveType, wMoveSubType, fSpeedRate, 
                (m_dwSkillChargeStopTimeStamp > 0 ? m_bSkillChargeIgnoreColide :false), true, (eMoveType == EMoveType.Run || eMoveType == EMoveType.SkillCharge),
                dwDurationTime, false);
            return true;
        }

        public bool SkillSteer(float fControlRunDirection, uint dwDuration)
        {
            EMoveType eMoveType = EMoveType.SkillSteer;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            m_dwSkillSteerStopTimeStamp = dwDuration==0?0:(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp() + dwDuration);
            m_dwLastRunSteerTimeStamp = 0;
            return StartControlRun(fControlRunDirection);
        }

        public bool SkillCharge(float fControlRunDirection, uint dwDuration, bool bIsIgnoreColide = false)
        {
            EMoveType eMoveType = EMoveType.SkillCharge;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            m_bSkillChargeIgnoreColide = bIsIgnoreColide;
            m_dwSkillChargeStopTimeStamp = dwDuration == 0?0:m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp() + dwDuration;
            m_fLastDashDirection = fControlRunDirection;
            m_fRealControlRunDirection = fControlRunDirection;
            return StartControlRun(fControlRunDirection);
        }

        public bool SkillSpiralMove(CFloatVector2 oCenter, float fRadiusChange, float fAngleChange, uint dwDuration, bool bIsIgnoreUnitColide, bool bCheckBlock)
        {
            EMoveType eMoveType = EMoveType.SkillMove;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;

            return m_pBaseMoveController.SpiralMove(
                m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, m_pBaseMoveController.AirHeight,
                oCenter*100, fRadiusChange*100, fAngleChange, eMoveType, wMoveSubType, dwDuration, bIsIgnoreUnitColide, bCheckBlock);
        }

        public bool Dash(string strTrack, float fMoveDirection, bool bSuperDash)
        {
            EMoveType eMoveType = EMoveType.Dash;
            ushort wMoveSubType = 0;
            CTrackInfo pTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(strTrack);
            if(pTrackInfo == null)
                return false;
            WaitSkillID = 0;
            if (!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            if (!m_pBaseMoveController.MoveByTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), 0, m_pBaseMoveController.CurPos, m_pBaseMoveController.AirHeight, 
                fMoveDirection, fMoveDirection, null, pTrackInfo,eMoveType, wMoveSubType, 1, 1, 1, 
                true, true, false, 0, pTrackInfo.Duration, true, 1, null, uint.MaxValue))
                    return false;
            m_fLastDashDirection = fMoveDirection;
            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncDashTrackToServer(m_pUnitBase, fMoveDirection, strTrack, bSuperDash);
            }
            m_bWaitDash = false;
            if(OnStartDash != null)
                OnStartDash.Invoke(m_pUnitBase, pTrackInfo.Duration);

            m_pUnitBase.SceneBase.SceneCallBack.OnSkillDash(m_pUnitBase, pTrackInfo.Duration, fMoveDirection, bSuperDash);
            return true;
        }

        public bool StartCrossBlockNavigate(CFloatVector2 oDestPos)
        {
            if(!m_pUnitBase.SceneBase.GetCrossBlockNavigateConnectionInfo(RealCurPos, oDestPos, m_oCrossBlockNavPath))
                return false;
            if(m_oCrossBlockNavPath.Count == 0)
                return false;

            m_oCrossBlockNavigateTimer.m_oDestPos = oDestPos;
            m_pUnitBase.SceneBase.TimerMgr.SetTimer(m_oCrossBlockNavigateTimer, "m_oCorrectPositionTimer", m_dwCrossBlockNavigateTimerIntervalTime, 0xffffffff, 0);

            _StartCrossBlockNavigateMove();
            return true;
        }

        private void _StartCrossBlockNavigateMove()
        {
            URectIndex l_SelfRect;
            if(!m_pUnitBase.SceneBase.DynamicBlockProxy.GetRectIndex(m_pBaseMoveController.CurPos, out l_SelfRect))
                return ;
            ushort wCurBlockID = m_pUnitBase.SceneBase.BlockInfo.GetBlockNumber(l_SelfRect);
            if(wCurBlockID == 0)
                return ;
            CFloatVector2 l_oCurDest = new CFloatVector2();
            bool bFound = false;
            foreach(CCrossBlockNavPathNode pNode in m_oCrossBlockNavPath)
            {
                if(pNode.m_dwBlockID == wCurBlockID)
                {
                    l_oCurDest = pNode.m_oDestPos;
                    bFound = true;
                    break;
                }
            }
            if(!bFound)
                return ;
            l_oCurDest.m_fX *= 100;
            l_oCurDest.m_fY *= 100;

            EMoveType eMoveType;
            ushort wMoveSubType;
            _GetRunMoveType(out eMoveType, out wMoveSubType);
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return ;
            if(m_pBaseMoveController.MoveMode == EBaseMoveMode.StartMoveByPath && m_pBaseMoveController.MoveByPathData.m_oVecPath.Last() == l_oCurDest)
                return ;
            m_pBaseMoveController.StartMoveByPath(true, m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), l_oCurDest, eMoveType, wMoveSubType);
        }

        public bool StopCrossBlockNavigate()
        {
            m_pUnitBase.SceneBase.TimerMgr.KillTimer(m_oCrossBlockNavigateTimer);
            return true;
        }

        public bool MoveToDest(CFloatVector2 oDestPos)
        {
            uint dwStepTrackStateID = m_pUnitBase.SceneBase.SceneCallBack.GetStepRunTrackStateID(m_pUnitBase, BlockDefine.GetAngle(m_pBaseMoveController.RealCurPos, oDestPos));
            if(dwStepTrackStateID != 0)
            {
                return StepRunTrack(dwStepTrackStateID, oDestPos);
            }

            CFloatVector2 oCurPos = m_pBaseMoveController.CurPos;

            oDestPos.m_fX *= 100;
            oDestPos.m_fY *= 100;
            EMoveType eMoveType;
            ushort wMoveSubType;
            _GetRunMoveType(out eMoveType, out wMoveSubType);
            if(!_BreakMoving(eMoveType, wMoveSubType))
            {
                m_pBaseMoveController.DurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.StartNavigateMoveToDest;
                m_pBaseMoveController.DurativeMoveState.m_eMoveType = eMoveType;
                m_pBaseMoveController.DurativeMoveState.m_dwMoveSubType = wMoveSubType;
                m_pBaseMoveController.DurativeMoveState.m_oDestPos = oDestPos;
                return false;
            }
            return m_pBaseMoveController.StartNavigateMoveToDest(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), ref oCurPos, ref oCurPos, ref oDestPos, eMoveType, wMoveSubType, true, m_pUnitBase.SceneBase.IsOnlineScene);
        }

        public bool SkillBodyPartFollowMove(uint dwFollowUnitID, uint dwDurationTime, float fSteer, float fMaxOffsetAngle)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            m_pBaseMoveController.StartBodyPartFollowMove(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.BodyPartPosData, pUnit,
                EMoveType.SkillMove, 0, fSteer, fMaxOffsetAngle);
            return true;
        }

        public bool BulletLineMove(float fDistance, uint dwDurationTime, float fPhi = 0)
        {
            fDistance *= 100;
            m_pBaseMoveController.m_oDefaultFollowDest = BlockDefine.GetLinePos(BaseMoveController.CurPos, FaceDirection, fDistance * (float)BlockDefine.PolarCos(BlockDefine.To360Angle(fPhi)));
            m_pBaseMoveController.m_fDefaultFollowHeight = BaseMoveController.AirHeight + fDistance * (float)BlockDefine.PolarSin(BlockDefine.To360Angle(fPhi));
            float fSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0);
            m_pBaseMoveController.SetInAir(true);
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, null, 0, true,
                fSpeed, 0.001f, EMoveType.Run, 0, true, BaseMoveController.FaceDirection, fPhi, false, 0, null, false);
            return true;
        }

        public bool BulletDestMove(CFloatVector2 oDestPos, float fAirHeight, uint dwDurationTime, float fPhi = 0)
        {
            m_pBaseMoveController.m_oDefaultFollowDest = oDestPos * 100;
            m_pBaseMoveController.m_fDefaultFollowHeight = fAirHeight;
            float fSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0);
            float fSteer = m_pUnitBase.SceneBase.SceneCallBack.GetSteer(m_pUnitBase, EMoveType.Run, 0);
            m_pBaseMoveController.SetInAir(true);
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, null, 0, true,
                fSpeed, fSteer, EMoveType.Run, 0, true, BaseMoveController.FaceDirection, fPhi, false, 0, null, false);
            return true;
        }

        public bool ChangeFollowSteer(float fSteer)
        {
            return m_pBaseMoveController.ChangeFollowSteer(fSteer);
        }

        public bool ChangeFollowSpeed(float fSpeed)
        {
            return m_pBaseMoveController.ChangeFollowSpeed(fSpeed);
        }

        public bool ChangeMoveDirection(float fMoveDirection)
        {
            if(m_pBaseMoveController.MoveType != EMoveType.Run)
                return false;
            return m_pBaseMoveController.ChangeMoveDirection(fMoveDirection);
        }

        public bool SkillFollowUnitMoveWithTrackHeight(uint dwFollowUnitID, uint dwDurationTime, string strTrack, float fSpeed, float fSteer, bool ignorecolide)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            CTrackInfo pTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(strTrack);
            if(pTrackInfo == null)
                return false;
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, pUnit,
                m_pUnitBase.ColideRadius() + pUnit.ColideRadius(), (fSpeed != 0), fSpeed, fSteer, EMoveType.SkillMove, 0, ignorecolide, BaseMoveController.FaceDirection, 0, (fSteer != 0), 0, pTrackInfo, false);
            return true;
        }

        public bool AIRunFollowUnitMove(uint dwFollowUnitID, uint dwDurationTime, float fOffsetAngle)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            float fSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0);
            float fSteer = m_pUnitBase.SceneBase.SceneCallBack.GetSteer(m_pUnitBase, EMoveType.Run, 0);
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, pUnit,
                m_pUnitBase.ColideRadius() + pUnit.ColideRadius(), true, fSpeed, fSteer, EMoveType.Run, 0, false, BaseMoveController.FaceDirection, 0, false, fOffsetAngle, null, true);
            return true;
        }

        public bool AIChargeFollowUnitMove(uint dwFollowUnitID, uint dwDurationTime, float fSpeed, float fSteer, float fAiDistance)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            float fNoFlyAngle = 0;
            if(OnMoveTypeChanged != null && m_eLastMoveType != EMoveType.AICharge)
                OnMoveTypeChanged.Invoke(m_pUnitBase, m_eLastMoveType, EMoveType.AICharge);
            m_eLastMoveType = EMoveType.AICharge;
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, pUnit,
                m_pUnitBase.ColideRadius() + pUnit.ColideRadius() + fAiDistance, true, 
                fSpeed, fSteer, EMoveType.AICharge, 0, false, BaseMoveController.FaceDirection, fNoFlyAngle, true, 0, null, true);
            return true;
        }

        public bool AISteer(uint dwFollowUnitID, uint dwDurationTime, float fSteer)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, pUnit,
                0, true, 
                0, fSteer, EMoveType.AISteer, 0, true, FaceDirection, 0, true, 0, null, false);
            return true;
        }

        public bool SkillFollowUnitMove(uint dwFollowUnitID, uint dwDurationTime, float fSpeed, float fSteer, bool bNoFly = false, float fPhi = 0, float fOffsetAngle = 0, float keepdistance = 0.0f, float initface = 0.0f, bool arrivestop=true)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            float fNoFlyAngle = fPhi == 0 ? BlockDefine.GetPitchAngle(((pUnit.MoveController.BaseMoveController.AirHeight - BaseMoveController.AirHeight) * 100), (float)BlockDefine.Distance(pUnit.MoveController.BaseMoveController.CurPos, BaseMoveController.CurPos)) : fPhi;
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, pUnit,
                keepdistance>0?keepdistance:(m_pUnitBase.ColideRadius()+pUnit.ColideRadius()), true, 
                fSpeed, fSteer, EMoveType.SkillMove, 0, false, initface, fNoFlyAngle, bNoFly, fOffsetAngle, null, arrivestop);
            return true;
        }

        public bool BulletFollowUnitMove(uint dwFollowUnitID, uint dwDurationTime, bool bIsSteer = false, float fPhi = 0, bool bNoFly = false)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;
            float fSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0);
            float fSteer = 0;
            if(bIsSteer)
                fSteer = m_pUnitBase.SceneBase.SceneCallBack.GetSteer(m_pUnitBase, EMoveType.Run, 0);
            m_pBaseMoveController.SetInAir(true);
            m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwDurationTime, BaseMoveController.CurPos, pUnit,
                0, true, 
                fSpeed, fSteer, EMoveType.Run, 0, true, BaseMoveController.FaceDirection, fPhi, bNoFly, 0, null, false);
            return true;
        }

        public bool KillChargeFollowByConstTime(uint dwFollowUnitID, uint dwTime, float fKeepDistance)
        {
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(!pUnit.IsInScene)
                return false;

            if(pUnit.ColideRadius() >= 0.0001)
            {
                float fMinKeepDistance = pUnit.ColideRadius() + m_pUnitBase.ColideRadius();
                if(fKeepDistance < fMinKeepDistance)
                    fKeepDistance = fMinKeepDistance;
            }
            
            if(!_BreakMoving(EMoveType.KillChargeFollowByConstTime, 0))
                return false;
            fKeepDistance *= 100;
            return m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwTime, BaseMoveController.CurPos, pUnit,
                fKeepDistance, false, 0, 0, EMoveType.KillChargeFollowByConstTime, 0, true, 0, 0, false, 0, null, true);
        }

        public bool KillChargeFollowByConstSpeed(uint dwFollowUnitID, uint dwTime, float fSpeed, float fKeepDistance)
        {
            fSpeed *= 100;
            CUnitBase pUnit = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pUnit == null)
                return false;
            if(pUnit.ColideRadius() >= 0.0001)
            {
                float fMinKeepDistance = pUnit.ColideRadius() + m_pUnitBase.ColideRadius();
                if(fKeepDistance < fMinKeepDistance)
                    fKeepDistance = fMinKeepDistance;
            }

            if(!pUnit.IsInScene)
                return false;
            if(!_BreakMoving(EMoveType.KillChargeFollowByConstSpeed, 0))
                return false;
            fKeepDistance *= 100;
            return m_pBaseMoveController.StartMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(), dwTime, BaseMoveController.CurPos, pUnit,
                fKeepDistance, true, fSpeed, 0, EMoveType.KillChargeFollowByConstSpeed, 0, true, 0, 0, false, 0, null, true);
        }

        public bool KillChargeToDest(CFloatVector2 oPosTo, uint dwTime, float fKeepDistance)
        {
            float dis = (float)(BlockDefine.Distance(m_pBaseMoveController.RealCurPos, oPosTo) - fKeepDistance);
            if(dis < 0.01)
                dis = 0;

            float fNewDirection = BlockDefine.GetAngle(m_pBaseMoveController.RealCurPos, oPosTo);
            oPosTo = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, dis, fNewDirection);
            oPosTo.m_fX *= 100;
            oPosTo.m_fY *= 100;
            fKeepDistance *= 100;
            dis *= 100;
            if(dis > 10)
                FaceTo(fNewDirection);
            float fSpeed = (float)(dis / dwTime);
            EMoveType eMoveType = EMoveType.KillChargeToDest;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            return m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
                false, m_pBaseMoveController.FaceDirection, fSpeed, eMoveType, wMoveSubType, dwTime, false, true, false, 0);
        }

        public bool StartNavigateMoveFollowUnit(uint dwFollowUnitID, float fMaxKeepDistance, uint dwUpdateDestIntervalTime)
        {
            float fMinKeepDistance = 0.0f;
            fMinKeepDistance *= 100;
            fMaxKeepDistance *= 100;
            if(fMinKeepDistance >= fMaxKeepDistance - 0.01)
                return false;
            CUnitBase pFollowUnitBase = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(dwFollowUnitID);
            if(pFollowUnitBase == null)
                return false;
            if(!pFollowUnitBase.IsInScene)
                return false;
            if(m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0) < 0.01)
            {
                FaceTo(pFollowUnitBase);
                return false;
            }
            EMoveType eMoveType;
            ushort wMoveSubType;
            _GetRunMoveType(out eMoveType, out wMoveSubType);
            if(!_BreakMoving(eMoveType, wMoveSubType))
            {
                m_pBaseMoveController.DurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.StartNavigateMoveFollowUnit;
                m_pBaseMoveController.DurativeMoveState.m_eMoveType = eMoveType;
                m_pBaseMoveController.DurativeMoveState.m_dwMoveSubType = wMoveSubType;
                m_pBaseMoveController.DurativeMoveState.m_pFollowUnitBase = pFollowUnitBase;
                m_pBaseMoveController.DurativeMoveState.m_fMinKeepDistance = fMinKeepDistance;
                m_pBaseMoveController.DurativeMoveState.m_fMaxKeepDistance = fMaxKeepDistance;
                m_pBaseMoveController.DurativeMoveState.m_dwUpdateDestIntervalTime = dwUpdateDestIntervalTime;
                m_pBaseMoveController.DurativeMoveState.m_bNeedSyncToServer = true;
                return true;
            }
            return m_pBaseMoveController.StartNavigateMoveFollowUnit(m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp(),
                m_pBaseMoveController.CurPos, m_pBaseMoveController.CurPos, pFollowUnitBase,
                fMinKeepDistance, fMaxKeepDistance, dwUpdateDestIntervalTime, eMoveType, wMoveSubType, -1, true, true);
        }

        public bool HitBack(CUnitBase pCaster, float fDistance, float fDirection, float fSpeed, uint dwDurationTime, bool bByVectorMode)
        {
            if(!bByVectorMode)
                return _HitBackByFirstMove(pCaster, fDistance, fDirection, fSpeed, dwDurationTime);
            else
                return _HitBackByVectorMove(pCaster, fDistance, fDirection, fSpeed, dwDurationTime);
        }

        private bool _HitBackByFirstMove(CUnitBase pCaster, float fDistance, float fDirection, float fSpeed, uint dwDurationTime)
        {
            if(fDistance < 0)
            {
                fDistance = -fDistance;
                fDirection += 180;
                if(pCaster != null)
                {
                    float fMaxDistance = (float)BlockDefine.Distance(RealCurPos, pCaster.MoveController.RealCurPos);
                    fMaxDistance = fMaxDistance - pCaster.ColideRadius() - m_pUnitBase.ColideRadius();
                    if(fMaxDistance < 0)
                        fMaxDistance = 0;
                    if(fDistance > fMaxDistance)
                        fDistance = fMaxDistance;
                }
            }
            CFloatVector2 oPosTo = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, fDistance, fDirection, true);
            oPosTo.m_fX *= 100;
            oPosTo.m_fY *= 100;
            fSpeed *= 100;
            EMoveType eMoveType = EMoveType.HitBackStart;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            bool bFaceDestDirection = true;
            EMoveType eCurMoveType = MoveType;
            if(eCurMoveType == EMoveType.HitDown)
            {
                eMoveType = eCurMoveType;
                uint dwRemainTime = m_pBaseMoveController.GetRemainTime();
                if(dwDurationTime < dwRemainTime)
                    dwDurationTime = dwRemainTime;
                bFaceDestDirection = false;
                wMoveSubType = 4;
            }
            return m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
				false, m_pBaseMoveController.FaceDirection, fSpeed, eMoveType, wMoveSubType, dwDurationTime, true, bFaceDestDirection, false, 0);
        }

        private bool _HitBackByVectorMove(CUnitBase pCaster, float fDistance, float fDirection, float fSpeed, uint dwDurationTime)
        {
            if(fDistance < 0)
            {
                fDistance = -fDistance;
                fDirection += 180;
                if(pCaster != null)
                {
                    float fMaxDistance = (float)BlockDefine.Distance(RealCurPos, pCaster.MoveController.RealCurPos);
                    fMaxDistance = fMaxDistance - pCaster.ColideRadius() - m_pUnitBase.ColideRadius();
                    if(fMaxDistance < 0)
                        fMaxDistance = 0;
                    if(fDistance > fMaxDistance)
                        fDistance = fMaxDistance;
                }
            }
            fSpeed *= 100;
            EMoveType eMoveType = EMoveType.HitBackStart;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            m_pBaseMoveController.StartMoveByVector(fDirection, m_pBaseMoveController.FaceDirection, fSpeed, eMoveType, dwDurationTime, false, true);
            return true;
        }

        public bool GetMaxLineMove(CFloatVector2 roPosFrom, float fAirHeight, float fDirection, float fDistance, out CFloatVector2 roPosTo, CTileBaseDynamicBlockProxy poDynamicBlockInfo)
        {
            roPosFrom.m_fX *= 100;
            roPosFrom.m_fY *= 100;
            fDistance *= 100;
            if(m_pUnitBase.IgnoreDynamicBlock)
            {
                poDynamicBlockInfo = null;
            }
            if(m_pUnitBase.IgnoreStaticBlock)
            {
                roPosTo = BlockDefine.GetLinePos(roPosFrom, fDirection, fDistance);
            }
            else
            {
                roPosTo = roPosFrom;
                if(!m_pUnitBase.SceneBase.GetMaxLineMove( (int)m_pUnitBase.SampleNpcType, roPosFrom, fAirHeight, fDirection, fDistance, out roPosTo, BlockDefine.sm_fMinCheckDistance, (CDynamicBlockProxy)poDynamicBlockInfo))
                    return false;
            }
            roPosTo.m_fX /= 100;
            roPosTo.m_fY /= 100;
            return true;
        }

        public bool TransferDoor(CFloatVector2 oPosTo, uint dwTime)
        {
            oPosTo.m_fX = oPosTo.m_fX*100;
            oPosTo.m_fY = oPosTo.m_fY*100;
            EMoveType eMoveType = EMoveType.TransferDoor;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            float fDuration = (float)(dwTime / 1.0f);
            float fSpeed = (float)(BlockDefine.Distance(m_pBaseMoveController.CurPos, oPosTo) / dwTime);

            if(!m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
                true, FaceDirection, fSpeed, eMoveType, wMoveSubType, (uint)fDuration, true, true, false, 0))
                return false;
            return true;
        }

        public bool AISteerEnd(uint dwDurationTime)
        {
            EMoveType eMoveType = EMoveType.AISteerEnd;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            float fSpeed = 0;
            CFloatVector2 oPosTo = m_pBaseMoveController.CurPos;
            if(!m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
                false, FaceDirection, fSpeed, eMoveType, wMoveSubType, dwDurationTime, true, true, false, 0))
                return false;
            return true;
        }

        public bool DashEnd(float fDirection, uint dwDurationTime)
        {
            EMoveType eMoveType = EMoveType.DashEnd;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            FaceTo(fDirection);
            float fSpeed = 0;
            CFloatVector2 oPosTo = m_pBaseMoveController.CurPos;
            if(m_pBaseMoveController.MoveToDestSpeedData != null && m_pBaseMoveController.MoveToDestSpeedData.m_oStopPos != oPosTo)
            {
                uint dwRemainTime = m_pBaseMoveController.GetRemainTime();
                if(dwDurationTime < dwRemainTime)
                    dwDurationTime = dwRemainTime;
                wMoveSubType = 0;
                oPosTo = m_pBaseMoveController.MoveToDestSpeedData.m_oStopPos;
                fSpeed = m_pBaseMoveController.MoveToDestSpeedData.m_fSpeed;
            }
            if(!m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
                false, FaceDirection, fSpeed, eMoveType, wMoveSubType, dwDurationTime, true, true, false, 0))
                return false;
            return true;
        }

        public bool SmallJump(float fDistance)
        {
            CFloatVector2 oPosTo = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, fDistance, m_pBaseMoveController.FaceDirection);
            fDistance *= 100;
            oPosTo.m_fX *= 100;
            oPosTo.m_fY *= 100;
            EMoveType eMoveType = EMoveType.SmallJump;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            float fSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, eMoveType, wMoveSubType, 0);
            if(!m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
                true, 0, fSpeed, eMoveType, wMoveSubType, 0, false, true, false, 0))
                return false;
            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncSmallJumpToServer(m_pUnitBase, oPosTo);
            }
            return true;
        }

        public void StopCorrectBySkill()
        {
            if( MoveType == EMoveType.CorrectBySkill)
                m_pBaseMoveController.ForceStopMove();
        }

        public bool AIFall(float fAirHeight)
        {
            EMoveType eMoveType = EMoveType.AIFall;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            uint tStiff = CBaseMoveController.sm_dwFreeFallStiffTime;
            if(!IsOffFloor())
                tStiff = 0;
            if(!m_pBaseMoveController.FreeFall(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), fAirHeight, 10, CBaseMoveController.sm_fGravity,
                tStiff, eMoveType, wMoveSubType))
                return false;

            m_pUnitBase.SceneBase.SceneCallBack.OnFreeFall(m_pUnitBase, false, 0);
            return true;
        }

        public bool FallToGround(float fAirHeight)
        {
            EMoveType eMoveType = EMoveType.FreeFall;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            uint tStiff = CBaseMoveController.sm_dwFreeFallStiffTime;
            if(!IsOffFloor())
                tStiff = 0;
            if(!m_pBaseMoveController.FreeFall(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), fAirHeight, 10,
                CBaseMoveController.sm_fGravity, tStiff, eMoveType, wMoveSubType))
                return false;

            m_pUnitBase.SceneBase.SceneCallBack.OnFreeFall(m_pUnitBase, false, 0);
            return true;
        }

        public bool DashFall(float fAirHeight, float fFaceDirection)
        {
            EMoveType eMoveType = EMoveType.DashFall;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            uint tStiff = CBaseMoveController.sm_dwDashFallStiffTime;
            if(!IsOffFloor())
                return false;
            if(!m_pBaseMoveController.FreeFall(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), fAirHeight, CBaseMoveController.sm_fDashFallInitSpeed,
                CBaseMoveController.sm_fGravity, tStiff, eMoveType, wMoveSubType))
                return false;

            FaceTo(fFaceDirection);
            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncDashFallToServer(m_pUnitBase);
            }
            m_pUnitBase.SceneBase.SceneCallBack.OnSkillDash(m_pUnitBase, 0, fFaceDirection, false);
            return true;
        }

        public bool RunEndTrack(uint dwStateTrackID)
        {
            if(!StateTrack(null, BaseMoveController.FaceDirection, BaseMoveController.FaceDirection, dwStateTrackID, true))
            {
                return false;
            }
            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncRunEndToServer(m_pUnitBase, dwStateTrackID, BaseMoveController.FaceDirection, BaseMoveController.FaceDirection);
            }
            return true;
        }

        public bool AdaptBody(uint dwStateTrackID)
        {
            if(BaseMoveController.MoveByTrackData == null)
                return false;
            if(!StateTrack(null, BaseMoveController.MoveByTrackData.m_fMoveDirection, BaseMoveController.MoveByTrackData.m_fFaceDirection, dwStateTrackID, true))
            {
                return false;
            }
            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncAdaptBodyToServer(m_pUnitBase, dwStateTrackID, BaseMoveController.MoveByTrackData.m_fMoveDirection, BaseMoveController.MoveByTrackData.m_fFaceDirection);
            }
            return true;
        }

        public bool StepRunTrack(uint dwStateTrackID, CFloatVector2 oDestPos)
        {
            CFloatVector2 oCurPos = m_pBaseMoveController.CurPos;
            oDestPos.m_fX *= 100;
            oDestPos.m_fY *= 100;
            float fDirection = BlockDefine.GetAngle(oCurPos, oDestPos);
            EMoveType eMoveType = MoveType;
	        ushort wPacketSubType = 0;
	        CTrackInfo pTrackInfo = null;
	        uint TrackID = 0;
	        bool bIsTrackDistanceLimit = false;
	        float fSpeedScale,fSegmentTimeScale,fHeightScale, fDirectionOffset;

            bool bIsIgnoreMapBlocking = false;
            uint dwMinMoveBlockCheckTimeStamp = 0;
            uint dwMaxMoveBlockCheckTimeStamp = 0;
            uint dwTrackMapCheckTimeStampValue = 0;
            if(!m_pUnitBase.SceneBase.SceneCallBack.GetStateTrack(dwStateTrackID, eMoveType, !IsOffFloor(), m_pUnitBase,
                out dwStateTrackID, out eMoveType, out pTrackInfo, out TrackID,
		        out fSpeedScale, out fHeightScale, out fSegmentTimeScale, out fDirectionOffset,
		        out bIsTrackDistanceLimit, out dwMinMoveBlockCheckTimeStamp, out dwMaxMoveBlockCheckTimeStamp, out bIsIgnoreMapBlocking,
                out dwTrackMapCheckTimeStampValue))
                return false;
            uint dwMalMoveBlockCheckTimestamp = dwMaxMoveBlockCheckTimeStamp == uint.MaxValue? dwMaxMoveBlockCheckTimeStamp: dwMaxMoveBlockCheckTimeStamp*33;
            uint dwTrackMapCheckTimeStamp = (dwTrackMapCheckTimeStampValue == uint.MaxValue ? (dwTrackMapCheckTimeStampValue) : (dwTrackMapCheckTimeStampValue * 33));
            if(!_BreakMoving(eMoveType, wPacketSubType))
                return false;
            bool bCheckMapBlock = true;
            if(!bIsIgnoreMapBlocking && m_pUnitBase.IgnoreBlock())
                bCheckMapBlock = false;
            
            if(pTrackInfo == null)
            {
                return false;
            }
            if(((float)BlockDefine.Distance(oCurPos, oDestPos) / 100) <  pTrackInfo.DestDistance)
            {
                return false;
            }
            List<CFloatVector2> oVecPath = new List<CFloatVector2>();
            oVecPath.Add(oDestPos);
            if (!m_pBaseMoveController.MoveByTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), TrackID, m_pBaseMoveController.CurPos, m_pBaseMoveController.AirHeight,
                                                   fDirection + fDirectionOffset, fDirection, null, pTrackInfo, eMoveType, wPacketSubType, fSegmentTimeScale, fSpeedScale, fHeightScale,
                                                   !bIsIgnoreMapBlocking, bCheckMapBlock, bIsTrackDistanceLimit, dwMinMoveBlockCheckTimeStamp, dwMalMoveBlockCheckTimestamp,
                                                   true, 1, oVecPath, dwTrackMapCheckTimeStamp))
                return false;
            m_pUnitBase.SceneBase.SceneCallBack.OnStateTrack(m_pUnitBase, null, dwStateTrackID, 0, null);
            return true;
        }

        public bool StateNextTrack(float fDirection)
        {
            if(m_pBaseMoveController.MoveMode != EBaseMoveMode.MoveByTrack)
                return false;
            if(m_pBaseMoveController.MoveByTrackData.m_dwNextStateTrackID == 0)
                return false;
            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncStateNextTrack(m_pUnitBase, fDirection);
                return true;
            }
            return StateTrack(null, fDirection, fDirection, m_pBaseMoveController.MoveByTrackData.m_dwNextStateTrackID, false);
        }

        public bool StateTrack(CUnitBase pCaster, float fDirection, float fFaceDirection, uint dwStateTrackID, bool bCheckBreakMoving, int nHitDir = 0, object oContactPoint = null)
        {
            EMoveType eMoveType = MoveType;
            ushort wMoveSubType = 0;
            CTrackInfo pTrackInfo = null;
            uint dwTrackID = 0;
            bool bIsTrackDistanceLimit = false;
            float fSpeedScale, fSegmentTimeScale, fHeightScale, fDirectionOffset;

            bool bIsIgnoreMapBlocking = false;
            uint dwMinMoveBlockCheckTimeStamp = 0;
            uint dwMaxMoveBlockCheckTimeStamp = 0;
            uint dwTrackMapCheckTimeStampValue = 0;
            if(!m_pUnitBase.SceneBase.SceneCallBack.GetStateTrack(dwStateTrackID, eMoveType, !IsOffFloor(), m_pUnitBase,
                out dwStateTrackID, out eMoveType, out pTrackInfo, out dwTrackID,
                out fSpeedScale, out fHeightScale, out fSegmentTimeScale, out fDirectionOffset,
                out bIsTrackDistanceLimit, out dwMinMoveBlockCheckTimeStamp, out dwMaxMoveBlockCheckTimeStamp, out bIsIgnoreMapBlocking,
                out dwTrackMapCheckTimeStampValue))
                return false;
            uint dwMalMoveBlockCheckTimestamp = dwMaxMoveBlockCheckTimeStamp == uint.MaxValue ? dwMaxMoveBlockCheckTimeStamp : dwMaxMoveBlockCheckTimeStamp * 33;
            uint dwTrackMapCheckTimeStamp = (dwTrackMapCheckTimeStampValue == uint.MaxValue ? (dwTrackMapCheckTimeStampValue) : (dwTrackMapCheckTimeStampValue * 33));
            if (bCheckBreakMoving && !_BreakMoving(eMoveType, wMoveSubType))
            {
                return false;
            }
            bool bCheckMapBlock = true;
            if (!bIsIgnoreMapBlocking && m_pUnitBase.IgnoreBlock())
                bCheckMapBlock = false;
            if (pTrackInfo != null)
            {
                if (!m_pBaseMoveController.MoveByTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), dwTrackID, m_pBaseMoveController.CurPos, m_pBaseMoveController.AirHeight,
                                                       fDirection + fDirectionOffset, fFaceDirection, null, pTrackInfo, eMoveType, wMoveSubType, fSegmentTimeScale,
                                                       fSpeedScale, fHeightScale, !bIsIgnoreMapBlocking, bCheckMapBlock, bIsTrackDistanceLimit, dwMinMoveBlockCheckTimeStamp, dwMalMoveBlockCheckTimestamp,
                                                       false, 1, null, dwTrackMapCheckTimeStamp))
                    return false;
            }
            else
            {
                if (!m_pBaseMoveController.MoveByTrackState(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), eMoveType, wMoveSubType, dwTrackID,
                                                            bIsTrackDistanceLimit, dwMinMoveBlockCheckTimeStamp, dwMalMoveBlockCheckTimestamp, !bIsIgnoreMapBlocking, dwTrackMapCheckTimeStamp))
                    return false;
            }
            m_pUnitBase.SceneBase.SceneCallBack.OnStateTrack(m_pUnitBase, pCaster, dwStateTrackID, nHitDir, oContactPoint);
            return true;
        }

        public bool SkillTrack(CUnitBase pTargetUnit, EMoveType eMoveType, float fDirection, string strTrack, bool bDistanceScale, bool bConstSpeed, bool bIsIgnoreUnitColide, bool bAlongUnitMove, float fCutScale)
        {
            ushort wMoveSubType= 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;

            CTrackInfo pTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(strTrack);
            if(pTrackInfo == null)
                return false;

            bool bCheckMapBlock = true;
            if(m_pUnitBase.IgnoreBlock())
                bCheckMapBlock = false;

            m_pBaseMoveController.Update();
            float fSpeedRate = 1, fDistanceRate = 1, fConstSpeedRate = 1;
            if(pTargetUnit != null && (pTargetUnit.IsInScene && bDistanceScale))
            {
                float fDistance = (float)BlockDefine.Distance(pTargetUnit.MoveController.BaseMoveController.CurPos, m_pBaseMoveController.CurPos);
                if(!BlockDefine.zero(pTrackInfo.DestDistance))
                    fDistanceRate = fDistance / (pTrackInfo.DestDistance * 100);
                if(fDistanceRate > 1.0f)
                    fDistanceRate = 1.0f;
                if(bConstSpeed)
                {
                    fSpeedRate = fDistanceRate;
                    fConstSpeedRate = fDistanceRate;
                }
            }
            if(!m_pBaseMoveController.MoveByTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), 0, m_pBaseMoveController.CurPos, m_pBaseMoveController.AirHeight,
                                                  fDirection, fDirection, pTargetUnit, pTrackInfo,
                                                  eMoveType, wMoveSubType, fSpeedRate, fDistanceRate, fConstSpeedRate,
                                                  bIsIgnoreUnitColide, bCheckMapBlock, false, 0, pTrackInfo.Duration, bAlongUnitMove, fCutScale, null, uint.MaxValue))
                return false;
            return true;
        }

        public bool DestScaleTrack(EMoveType eMoveType, string strTrack, CFloatVector2 oDest, float fDestHeight, float fKeepDistance, uint dwDuration,bool bIsIgnoreUnitColide)
	    {
            CTrackInfo pTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(strTrack);
            if(pTrackInfo == null)
                return false;
	        float fDirection = BlockDefine.GetAngle(m_pBaseMoveController.RealCurPos, oDest);
	        float distance = (float)BlockDefine.Distance(m_pBaseMoveController.RealCurPos, oDest) - fKeepDistance;
	        if(distance < 0)  distance = 0;
	        float fHeight = fDestHeight - m_pBaseMoveController.AirHeight;
            float fDistanceScale = (BlockDefine.zero(pTrackInfo.DestDistance) ? 1 : distance / pTrackInfo.DestDistance);
            float fHeightScale = (BlockDefine.zero(pTrackInfo.DestHeight) ? 1 : fHeight / pTrackInfo.DestHeight);
		    float stateTime = (BlockDefine.zero(pTrackInfo.Duration) ? 1 : (float)dwDuration / (float)pTrackInfo.Duration);

            return ScaleTrack(null, eMoveType, fDirection, strTrack, fDistanceScale, fHeightScale, stateTime, bIsIgnoreUnitColide);
        }

        public bool ScaleTrack(CUnitBase pTargetUnit, EMoveType eMoveType, float fDirection, string strTrack, float fHorizontalScale, float fVerticalScale, float fTimeScale, bool bIsIgnoreUnitColide)
        {
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;

            CTrackInfo pTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(strTrack);
            if(pTrackInfo == null)
                return false;

            bool bCheckMapBlock = true;
            if(m_pUnitBase.IgnoreBlock())
                bCheckMapBlock = false;

            m_pBaseMoveController.Update();
            if(!m_pBaseMoveController.MoveByTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), 0, m_pBaseMoveController.CurPos, m_pBaseMoveController.AirHeight,
                                                  fDirection, fDirection, pTargetUnit, pTrackInfo,
                                                  eMoveType, wMoveSubType, fTimeScale, fHorizontalScale, fVerticalScale,
                                                  bIsIgnoreUnitColide, bCheckMapBlock, false, 0, (uint)(pTrackInfo.Duration * fTimeScale), false, 1, null, uint.MaxValue))
                return false;
            return true;
        }

        public bool VertexMove(EMoveType eMoveType, float fControlRunDirection, float fSpeed, float fAcceleration)
        {
            if(m_nAgentID == -1)
                return false;
            ushort wMoveSubType = 0;
            fControlRunDirection = (float)BlockDefine.To360Angle(fControlRunDirection);
            if(!m_pBaseMoveController.VertexMove(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), eMoveType, wMoveSubType, fControlRunDirection, fSpeed, fAcceleration))
                return false;
            if(m_dwLastSyncVertexMoveTime + m_dwSyncVertexMoveTimeIntervalTime < m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp()
                || BlockDefine.GetAngleDistance(fControlRunDirection, m_fLastSyncVertexDir) > m_fSyncVertexMoveDiffAngle)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncVertexMoveToServer(m_pUnitBase, fControlRunDirection, eMoveType, fSpeed, fAcceleration);
                m_fLastSyncVertexDir = fControlRunDirection;
                m_dwLastSyncVertexMoveTime = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            }
            return true;
        }

        public bool AgentMove(EMoveType eMoveType, CFloatVector2 oDest, float fDestHeight, float fSpeed, float fKeepDistance)
        {
            if(m_nAgentID == -1)
                return false;
            ushort wMoveSubType = 0;
            if(!m_pBaseMoveController.AgentMove(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), eMoveType, wMoveSubType, oDest, fDestHeight, fSpeed, fKeepDistance))
                return false;
            return true;
        }

        public bool MultiTrack(EMoveType eMoveType, uint dwTrackCount, uint dwInitTrack, uint dwSwitchMiliSeconds, List<string> oTrackList)
        {
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;

            if(oTrackList.Count != dwTrackCount || dwInitTrack > dwTrackCount)
                return false;
            List<CTrackInfo> oCTrackInfoList = new List<CTrackInfo>();
            for(int i=0; i<dwTrackCount; ++i)
            {
                CTrackInfo pTrackInfo = m_pUnitBase.SceneBase.SceneCallBack.GetTrackInfo(oTrackList[i]);
                if(pTrackInfo == null)
                    return false;
                oCTrackInfoList.Add(pTrackInfo);
            }
             
            if(!m_pBaseMoveController.MultiTrack(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, m_pBaseMoveController.FaceDirection, m_pBaseMoveController.AirHeight,
                oCTrackInfoList, dwInitTrack, dwSwitchMiliSeconds, eMoveType, wMoveSubType))
                return false;
            return true;
        }

        public bool SkillMove(float fDistance, float fDirection, float fSpeed, uint dwDurationTime, bool bIsIgnoreUnitColide)
        {
            if(fDistance < 0)
            {
                fDirection += 180;
                fDistance = -fDistance;
            }
            CFloatVector2 oPosTo = BlockDefine.GetLinePos(m_pUnitBase.MoveController.BaseMoveController.RealCurPos, fDirection, fDistance);
            oPosTo.m_fX *= 100;
            oPosTo.m_fY *= 100;
            fSpeed *= 100;
            EMoveType eMoveType = EMoveType.SkillMove;
            ushort wMoveSubType = 0;
            if(!_BreakMoving(eMoveType, wMoveSubType))
                return false;
            bool bCheckMapBlock = true;
            if(m_pUnitBase.IgnoreBlock())
                bCheckMapBlock = false;
            if(!m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_pBaseMoveController.CurPos, oPosTo,
                false, m_pBaseMoveController.FaceDirection, fSpeed, eMoveType, wMoveSubType, dwDurationTime, bIsIgnoreUnitColide, true, bCheckMapBlock, 0))
                return false;

            if(m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncSkillMoveToServer(m_pUnitBase, oPosTo, m_pBaseMoveController.AirHeight, fSpeed, dwDurationTime, bIsIgnoreUnitColide);
            }
            return true;
        }

        public bool FriendStopMove()
        {
            if(m_pBaseMoveController.MoveMode == EBaseMoveMode.StartMoveByDirection ||
                m_pBaseMoveController.m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartMoveByDirection)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncStopMoveByDirection(m_pUnitBase);
                m_pBaseMoveController.m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            }
            else if(m_pBaseMoveController.MoveMode == EBaseMoveMode.StartNavigateMoveToDest ||
                m_pBaseMoveController.m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.StartNavigateMoveFollowUnit)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncStopMoveByDirection(m_pUnitBase);
                m_pBaseMoveController.m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            }
            if((m_pBaseMoveController.MoveMode == EBaseMoveMode.MoveByTrack && MoveType != EMoveType.StepRun) || m_pBaseMoveController.MoveMode == EBaseMoveMode.AgentMove)
                return false;
            EMoveType eCurMoveType = MoveType;
            uint dwCurMoveSubType = MoveSubType;
            if(eCurMoveType == EMoveType.HitBackStart ||
                (eCurMoveType == EMoveType.Dash && dwCurMoveSubType != 1) ||
                eCurMoveType == EMoveType.TransferDoor ||
                eCurMoveType == EMoveType.DeadStart || 
                eCurMoveType == EMoveType.DeadLoop ||
                eCurMoveType == EMoveType.DeadGround || 
                eCurMoveType == EMoveType.DeadAir || 
                eCurMoveType == EMoveType.DeadEnd || 
                eCurMoveType == EMoveType.ReviveStart || 
                eCurMoveType == EMoveType.ReviveLoop || 
                eCurMoveType == EMoveType.ReviveEnd || 
                eCurMoveType == EMoveType.ColideRun || 
                eCurMoveType == EMoveType.SkillMove || 
                eCurMoveType == EMoveType.SkillSteer || 
                eCurMoveType == EMoveType.SkillCharge || 
                eCurMoveType == EMoveType.HitFlyStart || 
                eCurMoveType == EMoveType.HitFlyLoop || 
                eCurMoveType == EMoveType.HitFlyEnd || 
                eCurMoveType == EMoveType.HitDown || 
                eCurMoveType == EMoveType.KillChargeFollowByConstTime || 
                eCurMoveType == EMoveType.KillChargeFollowByConstSpeed || 
                eCurMoveType == EMoveType.KillChargeToDest || 
                eCurMoveType == EMoveType.FreeFall || 
                eCurMoveType == EMoveType.DashFall || 
                eCurMoveType == EMoveType.DashFallEnd || 
                eCurMoveType == EMoveType.StiffDelay || 
                eCurMoveType == EMoveType.DashEnd ||
                eCurMoveType == EMoveType.AIFall ||
                eCurMoveType == EMoveType.AISteer ||
                eCurMoveType == EMoveType.AICharge )
                return false;
            if(m_pBaseMoveController.InAir)
                return false;
            m_fRealControlRunDirection = -1;
            m_pBaseMoveController.Update();
            return m_pBaseMoveController.FriendStopMove();
        }

        public bool ForceStopMove()
        {
            m_fRealControlRunDirection = -1;
            m_dwSkillSteerStopTimeStamp = 0;
            m_dwSkillChargeStopTimeStamp = 0;
            return m_pBaseMoveController.ForceStopMove();
        }

        public void StopFreeCharge()
        {
            if(m_pBaseMoveController.MoveType == EMoveType.FreeCharge)
            {
                if(_BreakMoving(EMoveType.Run, 0))
                {
                    m_pBaseMoveController.ChangeMoveType(EMoveType.Run, 0);
                }
                else
                {
                    FriendStopMove();
                }
            }
        }

        public bool StartFreeCharge()
        {
            if(!_BreakMoving(EMoveType.FreeCharge, 0))
                return false;
            if(EMoveType.Run == m_pBaseMoveController.MoveType)
            {
                m_pBaseMoveController.ChangeMoveType(EMoveType.FreeCharge, 0);
            }
            return true;
        }

        private bool _OnUnitColideDetect(CUnitBase pColideUnitBase, EMoveType eMoveType)
        {
            if(!pColideUnitBase.IsInScene)
                return false;
            if(m_pUnitBase.SceneBase.SceneCallBack.IsIgnoreUnitColide(m_pUnitBase, pColideUnitBase))
                return false;
            if(m_pUnitBase.SceneBase.IsBigmap)
                return false;

            if(m_pUnitBase.SceneBase.IsOnlineScene && !m_pUnitBase.SceneBase.SceneCallBack.IsAccountControlUnit(m_pUnitBase))
                return false;
            if(!BlockDefine.zero(GetOffFloorHeight()))
                return false;

            switch(eMoveType)
            {
                case EMoveType.Run:
                case EMoveType.FreeCharge:
                case EMoveType.SkillCharge:
                    break;
                default:
                    if(ColideRunOnce && BaseMoveController.MoveMode == EBaseMoveMode.StartMoveByPath)
                        break;
                    return false;
            }

            if(m_pBaseMoveController.IsIgnoreUnitColide)
                return false;

            if(MoveType == EMoveType.ColideRun)
                return false;
            CFloatVector2 oCenorPos = pColideUnitBase.MoveController.BaseMoveController.CurPos;
            float fFaceToCenorAngle = BlockDefine.GetAngle(m_pBaseMoveController.CurPos, oCenorPos);
            float fFaceDirection = m_pBaseMoveController.FaceDirection;

            float fFaceDirection1 = Math.Abs(fFaceToCenorAngle - fFaceDirection);
            if(fFaceDirection1 > 180)
                fFaceDirection1 = 360 - fFaceDirection1;
            if(fFaceDirection1 >= 90 && !ColideRunOnce)
                return false;

            float fTargetFaceDirection = (float)BlockDefine.To360Angle(fFaceToCenorAngle + 90);
            float fFaceDirection2 = Math.Abs(fTargetFaceDirection - fFaceDirection);
            if(fFaceDirection2 > 180)
                fFaceDirection2 = 360 - fFaceDirection2;

            float fRevFaceToCenorAngle = fFaceToCenorAngle - 90;
            fRevFaceToCenorAngle = (float)BlockDefine.To360Angle(fRevFaceToCenorAngle);
            float fFaceDirection3 = Math.Abs(fRevFaceToCenorAngle - fFaceDirection);
            if(fFaceDirection3 > 180)
                fFaceDirection3 = 360 - fFaceDirection3;

            float fTargetFaceDirection2 = fTargetFaceDirection;
            if(fFaceDirection2 > fFaceDirection3)
                fTargetFaceDirection2 = fRevFaceToCenorAngle;
            bool isPOS = fFaceDirection2 > fFaceDirection3;

            double dSelfRadius = 100.0f * pColideUnitBase.ColideRadius();
            double dCollideRadius = 100.0f * m_pUnitBase.ColideRadius();
            float fCenorDis = (float)BlockDefine.Distance(
                pColideUnitBase.MoveController.BaseMoveController.CurPos, 
                m_pUnitBase.MoveController.BaseMoveController.CurPos);

            float fDestSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0);

            CFloatVector2 stageOne, stageTwo, endPos;
            uint dwMoveTime;

            if (IsStopMove())
            {
                fTargetFaceDirection2 = fFaceToCenorAngle + 180;
                stageOne = BlockDefine.GetLinePos(pColideUnitBase.MoveController.BaseMoveController.CurPos, (float)BlockDefine.To360Angle(fTargetFaceDirection2), (float)(dSelfRadius + dCollideRadius + 1));
            }
            else if (fFaceDirection1 >= 90)
            {
                fTargetFaceDirection2 = fFaceToCenorAngle+180;
                stageOne = BlockDefine.GetLinePos(pColideUnitBase.MoveController.BaseMoveController.CurPos,(float)BlockDefine.To360Angle(fTargetFaceDirection2),(float)(dSelfRadius+dCollideRadius+1));
            }
            else
            {
                double perimeter = 2 * (dSelfRadius + dCollideRadius) * Math.PI;
                float minDegrees = 22.5f;

                if (fFaceDirection1 <= 45)
                {
                    if (fFaceDirection1 < minDegrees)
                        fFaceDirection1 = minDegrees;
                    fDestSpeed *= ((float)BlockDefine.PolarSin(fFaceDirection1) / (float)BlockDefine.PolarCos(fFaceDirection1));
                }
                else
                    fDestSpeed *= 1;
                double degrees =fDestSpeed * (float)CBaseMoveController.sm_dwMaxColideMoveTime / perimeter * 360;
                if(degrees > 90 - fFaceDirection1)
                	degrees = 90 - fFaceDirection1;
                    
                if(isPOS)
                {
                    stageOne = BlockDefine.GetLinePos(pColideUnitBase.MoveController.BaseMoveController.CurPos, (float)BlockDefine.To360Angle(fFaceToCenorAngle + 180 + degrees), (float)(dSelfRadius + dCollideRadius + 1));
                }
                else
                {
                    stageOne = BlockDefine.GetLinePos(pColideUnitBase.MoveController.BaseMoveController.CurPos, (float)BlockDefine.To360Angle(fFaceToCenorAngle + 180 - degrees), (float)(dSelfRadius + dCollideRadius + 1));
                }
            }
            if (m_pUnitBase.IsColideEllipse() || pColideUnitBase.IsColideEllipse())
            {
                CFloatVector2 oSelfEllipseRadious = m_pUnitBase.ColideEllipseRadius() * 100;
                CFloatVector2 stageUnitRadious = BlockDefine.GetLinePos(new CFloatVector2(0, 0), m_pUnitBase.MoveController.FaceDirection, oSelfEllipseRadious.m_fX);
                double pMajorSelf = (oSelfEllipseRadious.m_fY != 0) ? (oSelfEllipseRadious.m_fY / oSelfEllipseRadious.m_fX) : 1.0f;

                CFloatVector2 oCenterEllipseRadious = pColideUnitBase.ColideEllipseRadius() * 100;
                CFloatVector2 oCenterRadious = BlockDefine.GetLinePos(new CFloatVector2(0, 0), pColideUnitBase.MoveController.FaceDirection, oCenterEllipseRadious.m_fX);
                double pMajorCenter = (oCenterEllipseRadious.m_fY != 0) ? (oCenterEllipseRadious.m_fY / oCenterEllipseRadious.m_fX) : 1.0f;

                double rdis = BlockDefine.Distance(stageOne,pColideUnitBase.MoveController.BaseMoveController.CurPos);
                float rAngle = BlockDefine.GetAngle(stageOne,pColideUnitBase.MoveController.BaseMoveController.CurPos);
                double dMoveBlockCheckDistanceX = BlockDefine.sm_fMinCheckDistance * BlockDefine.Cos(rAngle);
                double dMoveBlockCheckDistanceY = BlockDefine.sm_fMinCheckDistance * BlockDefine.Sin(rAngle);


                for (int i=(int)(rdis/ BlockDefine.sm_fMinCheckDistance)+1,rFlag = 1; rFlag <= i; ++rFlag)
                {
                    float testOneX = (float)(stageOne.m_fX + dMoveBlockCheckDistanceX);
                    float testOneY = (float)(stageOne.m_fY + dMoveBlockCheckDistanceY);
                    if(BlockDefine.CheckEllipseCollide(testOneX, testOneY, stageUnitRadious.m_fX, stageUnitRadious.m_fY, pMajorSelf, pColideUnitBase.MoveController.BaseMoveController.CurPos.m_fX, pColideUnitBase.MoveController.BaseMoveController.CurPos.m_fY, oCenterRadious.m_fX, oCenterRadious.m_fY, pMajorCenter))
                        break;
                    stageOne.m_fX = testOneX;
                    stageOne.m_fY = testOneY;
                }
            }

            stageTwo = stageOne;
            endPos = (MoveType == EMoveType.Stop) ? m_pBaseMoveController.CurPos : m_pBaseMoveController.PrePos;
            m_pUnitBase.SceneBase.GetMaxLineMove((int)(m_pUnitBase.SampleNpcType), ref endPos, m_pBaseMoveController.AirHeight, ref stageTwo,
                BlockDefine.sm_fMinCheckDistance, m_pUnitBase.SceneBase.DynamicBlockProxy);

            if( stageOne != stageTwo)
            {
                    float oldangle = BlockDefine.GetAngle(oCenorPos, stageOne);
                    float nextangle = BlockDefine.GetAngle(oCenorPos, (MoveType == EMoveType.Stop)?m_pBaseMoveController.CurPos:m_pBaseMoveController.PrePos);
                bool flag =true;
                if((oldangle>nextangle?oldangle-nextangle:oldangle+360-nextangle)<180)
                flag = false;
                for(int i=CBaseMoveController.sm_nMinAlongWallAngleOffset ; i<360;i += CBaseMoveController.sm_nMinAlongWallAngleOffset)
                {
                    float nextnextangle = (float)BlockDefine.To360Angle(oldangle + (flag?i:(-i)));
                    stageOne = BlockDefine.GetLinePos(oCenorPos, nextnextangle, (float)(dSelfRadius + dCollideRadius + 1));
                    m_pUnitBase.SceneBase.GetMaxLineMove((int)(m_pUnitBase.SampleNpcType), endPos, m_pBaseMoveController.AirHeight, 
                        nextnextangle, (float)(dSelfRadius + dCollideRadius + 1), out stageTwo,
                        BlockDefine.sm_fMinCheckDistance, m_pUnitBase.SceneBase.DynamicBlockProxy);
                    if(stageOne == stageTwo)
                        break;
                }

            }

            if (stageTwo == m_pBaseMoveController.CurPos)
            {
                return false;
            }

            dwMoveTime = (uint)(BlockDefine.Distance(m_pBaseMoveController.PrePos, stageTwo) / fDestSpeed);
            if (dwMoveTime > CBaseMoveController.sm_dwMaxColideMoveTime)
                dwMoveTime = CBaseMoveController.sm_dwMaxColideMoveTime;
            if (!m_pBaseMoveController.MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), (MoveType == EMoveType.Stop) ? m_pBaseMoveController.CurPos : m_pBaseMoveController.PrePos,
                stageTwo,
                false, m_pBaseMoveController.FaceDirection, 0, EMoveType.ColideRun, 0, dwMoveTime, true, true, false, m_pBaseMoveController.AirHeight ))
            {
                return false;
            }

            if (m_fRealControlRunDirection > 0 && m_dwSkillChargeStopTimeStamp == 0 && m_dwSkillSteerStopTimeStamp == 0)
            {
                m_fRealControlRunDirection = fTargetFaceDirection2;
            }
            if (m_pUnitBase.SceneBase.IsOnlineScene)
            {
                m_pUnitBase.SceneBase.SceneCallBack.SyncColideRunToServer(m_pUnitBase, stageTwo, fDestSpeed);
            }

            m_dwLastColideUnitID = pColideUnitBase.UnitID;
            m_dwLastColideMoveTime = m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp();
            return true;
        }

        public bool CanCastSkill()
        {
            if(!m_pUnitBase.IsInScene)
                return false;

            if(m_pUnitBase.IsInNoActionTime())
                return false;

            EMoveType eCurMoveType = MoveType;
            if(eCurMoveType == EMoveType.HitDown ||
                eCurMoveType == EMoveType.HitFlyStart ||
                eCurMoveType == EMoveType.KillChargeFollowByConstTime ||
                eCurMoveType == EMoveType.KillChargeFollowByConstSpeed ||
                eCurMoveType == EMoveType.KillChargeToDest ||
                eCurMoveType == EMoveType.TransferDoor)
                    return false;
            return true;
        }

        public void Update()
        {
            if(m_pUnitBase.SceneBase.IsOpenWorld)
            {
                m_pBaseMoveController.Update();
                return ;
            }if(m_bWaitDash)
            {
                m_pUnitBase.SceneBase.SceneCallBack.PlayerDash(m_pUnitBase, m_fWaitDashDirection);
            }if(m_bHasControlRun)
            {
                StartControlRun(m_fControlRunDirection);
            }
            if(MoveType == EMoveType.SkillSteer && m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp() > m_dwSkillSteerStopTimeStamp)
            {
                ForceStopMove();
            }
            if(MoveType == EMoveType.SkillCharge && m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp() > m_dwSkillChargeStopTimeStamp)
            {
                ForceStopMove();
            }

            EMoveType eCurMoveType = MoveType;
            

            if(m_pUnitBase.SceneBase.IsOfflineScene && m_bAfraid && m_dwLastAfraidUpdateDirectTime + m_dwUpdateDirectIntervalTime
                <= m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp())
            {
                if(!StartAfraid(m_dwAfraidID, m_dwUpdateDirectIntervalTime))
                {
                    StopAfraid();
                    return;
                }
            }
            m_pBaseMoveController.Update();
            if(!m_pBaseMoveController.IsIgnoreUnitColide)
            {
                CUnitBase pColideUnitBase = m_pUnitBase.SceneBase.GetColideUnit(m_pUnitBase);
                if(pColideUnitBase != null)
                {
                    if(_OnUnitColideDetect(pColideUnitBase, MoveType))
                        return;
                }
            }
            ColideRunOnce = false;
            if(MoveType == EMoveType.Dash && MoveSubType == 0 && 
                WaitSkillID != 0 && BaseMoveController.MoveByTrackData.m_dwStartLocalTimeStamp + CBaseMoveController.sm_dwForeDashNoSkillTime 
                < m_pUnitBase.SceneBase.SceneCallBack.GetCurTimeStamp())
            {
                m_pUnitBase.SceneBase.SceneCallBack.OnDashTryCastWaitSkill(m_pUnitBase);
            }

            if(m_bTouchDown != (BlockDefine.zero(GetOffFloorHeight()) || (GetOffFloorHeight() < 0)))
            {
                m_bTouchDown = !m_bTouchDown;
                if(OnTouchDown != null)
                    OnTouchDown.Invoke(m_pUnitBase, m_bTouchDown);
            }

            bool bCasting = (bool)m_pUnitBase.SceneBase.SceneCallBack.IsCastingSkill(m_pUnitBase);
            uint dwRunEndTrackStateID = m_pUnitBase.SceneBase.SceneCallBack.GetRunEndTrackStateID(m_pUnitBase);
            
            if(!m_pUnitBase.SceneBase.IsOpenWorld && (bCasting == false) && (m_eLastMoveType == EMoveType.Run)
                && IsStopMove() == true && dwRunEndTrackStateID != 0 && !m_pBaseMoveController.IsLockFace())
            {
                RunEndTrack(dwRunEndTrackStateID);
            }
            if(m_eLastMoveType != MoveType)
            {
                if(OnMoveTypeChanged != null)
                {
                    OnMoveTypeChanged.Invoke(m_pUnitBase, m_eLastMoveType, MoveType);
                }
                if(m_eLastMoveType == EMoveType.AICharge && BaseMoveController.OnAIChargeStop != null)
                    BaseMoveController.OnAIChargeStop.Invoke(m_pUnitBase);
                if(m_eLastMoveType == EMoveType.SkillCharge && MoveType != EMoveType.ColideRun)
                    m_dwSkillChargeStopTimeStamp = 0;
                if(m_eLastMoveType == EMoveType.SkillSteer && MoveType != EMoveType.ColideRun)
                    m_dwSkillSteerStopTimeStamp = 0;
                m_eLastMoveType = MoveType;
            }
            if(BaseMoveController.AirHeight > 1000000000)
            {
            	CLogProcessor.Instance("").LOG_CRI("!!!BAD HEIGHT unit {0}, movetype {1}, movemode {2}", m_pUnitBase.UnitID, MoveType, BaseMoveController.MoveMode);
            	SetInitPos(BaseMoveController.RealCurPos, FaceDirection);
            }
        }

        public CFloatVector2 RealCurPos
        {
            get
            {
                return BaseMoveController.RealCurPos;
            }
        }

        public float FaceDirection
        {
            get
            {
                return BaseMoveController.FaceDirection;
            }
        }

        public bool FaceTo(CUnitBase pTargeUnitBase)
        {
            if(pTargeUnitBase == null)
                return false;
            if(pTargeUnitBase.MoveController == null)
                return false;
            if(pTargeUnitBase.MoveController.RealCurPos == RealCurPos)
                return false;
            float fNewDirection = BlockDefine.GetAngle(RealCurPos, pTargeUnitBase.MoveController.RealCurPos);
            if(!FaceTo(fNewDirection))
                return false;
            return true;
        }

        public bool FaceTo(float fFaceDirection)
        {
            return m_pBaseMoveController.FaceTo(fFaceDirection, true);
        }

        public bool SetPos(float fX, float fY, float fAirHeight, bool bOnlySetPos = false)
        {
            fX *= 100;
            fY *= 100;
            return m_pBaseMoveController.SetPos(fX, fY, fAirHeight, true, bOnlySetPos);
        }

        public bool SetUnityPos(float fX, float fY, float fAirHeight, bool bOnlySetPos = false)
        {
            return SetPos(fX, fY, fAirHeight, bOnlySetPos);
        }

        public void GetUnityPos(ref float fX, ref float fY)
        {
            CFloatVector2 curPos = m_pBaseMoveController.CurPos;
            fX = curPos.m_fX / 100.0f;
            fY = curPos.m_fY / 100.0f;
        }

        public void UnityToCorePos(float fUnityX, float fUnityY, ref float fCoreX, ref float fCoreY)
        {
            fCoreX = fUnityX * 100;
            fCoreY = fUnityY * 100;
        }

        public EMoveType MoveType
        {
            get
            {
                if(IsStopMove())
                    return EMoveType.Stop;
                return BaseMoveController.MoveType;
            }
        }

        public uint MoveSubType
        {
            get
            {
                return BaseMoveController.MoveSubType;
            }
        }

        public EMoveType FakeMoveType
        {
            get
            {
                return BaseMoveController.FakeMoveType;
            }
        }

        public CBaseMoveController BaseMoveController
        {
            get
            {
                return m_pBaseMoveController;
            }
        }

        public bool IsStopMove()
        {
            return m_pBaseMoveController.IsStopMove();
        }

        public bool IsStableMove()
        {
            if(Freeze)
                return false;
            EMoveType eCurMoveType = MoveType;
            if(eCurMoveType == EMoveType.Stop || eCurMoveType == EMoveType.Run || eCurMoveType == EMoveType.Dash || eCurMoveType == EMoveType.SkillMove || eCurMoveType == EMoveType.ColideRun || eCurMoveType == EMoveType.CorrectBySkill 
                || eCurMoveType == EMoveType.StiffDelay || eCurMoveType == EMoveType.Ground || eCurMoveType == EMoveType.AICharge || eCurMoveType == EMoveType.SkillSteer || eCurMoveType == EMoveType.DashFallEnd || eCurMoveType == EMoveType.SkillCharge || eCurMoveType == EMoveType.BreakLoop || eCurMoveType == EMoveType.StepRun)
                return true;
            return false;
        }

        public float GetOffFloorHeight()
        {
            return m_pBaseMoveController.AirHeight - 
                m_pUnitBase.SceneBase.Get3DRectHeight((int)(m_pUnitBase.SampleNpcType), m_pBaseMoveController.CurPos.m_fX, 
                    m_pBaseMoveController.CurPos.m_fY, m_pUnitBase.SceneBase.DynamicBlockProxy);
        }

        public bool IsOffFloor()
        {
            return GetOffFloorHeight() > CBaseMoveController.sm_fFreeFallHighLowLimit;
        }

        public float GetU3DSpeed()
        {
            return BaseMoveController.GetCurSpeed() * 1000 / 100.0f;
        }

        public bool ColideRunOnce
        {
            get;
            set;
        }

        public void ClearWaitDash()
        {
            m_bWaitDash = false;
        }

        public int WaitSkillID
        {
            get
            {
                return m_wWaitSkillID;
            }
            set
            {
                m_wWaitSkillID = value;
            }
        }

        public string DashTrack
        {
            get;
            set;
        }

        public bool WaitReleaseCharge
        {
            get
            {
                return m_bWaitReleaseCharge;
            }
            set
            {
                m_bWaitReleaseCharge = value;
            }
        }

        public bool GetMoveTypeLevel(EMoveType eType, out uint dwLevel)
        {
            return m_oMoveType2Level.TryGetValue((uint)eType, out dwLevel);
        }

        public void SetMoveTypeLevel(EMoveType eType, uint dwLevel)
        {
            if(m_oMoveType2Level.ContainsKey((uint)eType))
                m_oMoveType2Level[(uint)eType] = dwLevel;
            else
                m_oMoveType2Level.Add((uint)eType, dwLevel);
        }

        public void ResetMoveTypeLevel(EMoveType eType)
        {
            m_oMoveType2Level.Remove((uint)eType);
        }

        public void SetHelpReviveTimeCoef(float fCoef)
        {
            m_fHelpReviveTimeCoef = fCoef;
        }

        public bool Afraid
        {
            get
            {
                return m_pUnitBase.SceneBase.SceneCallBack.IsAfraid(m_pUnitBase);
            }
        }

        public bool Sleep
        {
            get
            {
                return m_pUnitBase.SceneBase.SceneCallBack.IsSleep(m_pUnitBase);
            }
        }

        public bool Freeze
        {
            get
            {
                return m_pUnitBase.SceneBase.SceneCallBack.IsFreeze(m_pUnitBase);
            }
        }

        public bool CorrectByBlockCentor(CFloatVector2 roNewBlockCentor)
        {
            if(m_pUnitBase.SceneBase.IsOpenWorld)
                return true;
            if(m_pUnitBase.SceneBase.IsOnlineScene)
                return false;
            CFloatVector2 roOldPos = BaseMoveController.CurPos;
            if( !m_pUnitBase.SceneBase.HasBlock((int)(m_pUnitBase.SampleNpcType), ref roOldPos, m_pBaseMoveController.AirHeight, m_pUnitBase.SceneBase.DynamicBlockProxy) &&
                !m_pUnitBase.SceneBase.IsUnderGrounded((int)(m_pUnitBase.SampleNpcType), roOldPos.m_fX, roOldPos.m_fY, m_pBaseMoveController.AirHeight, m_pUnitBase.SceneBase.DynamicBlockProxy))
                return false;
            if(!m_pUnitBase.SceneBase.GetMaxLineMove((int)(m_pUnitBase.SampleNpcType), ref roNewBlockCentor, BaseMoveController.AirHeight, 
                ref roOldPos, BlockDefine.sm_fMinCheckDistance, m_pUnitBase.SceneBase.DynamicBlockProxy))
                roOldPos = roNewBlockCentor;

            if(BaseMoveController.SetPos(roOldPos.m_fX, roOldPos.m_fY, BaseMoveController.AirHeight, true, false))
            {
                Message_CorrectByBlockCentor o = m_pUnitBase.SceneBase.SceneCallBack.MessageDispatcher().CreateMessage<Message_CorrectByBlockCentor>();
                o.m_pUnitBase = m_pUnitBase;
                o.m_fX = roOldPos.m_fX / 100;
                o.m_fY = roOldPos.m_fY / 100;
                m_pUnitBase.SceneBase.SceneCallBack.MessageDispatcher().PostMessage(o);
            }
            return true;
        }

        public int AgentID
        {
            get
            {
                return m_nAgentID;
            }
            set
            {
                m_nAgentID = value;
            }
        }

        public uint LastStateTrackID
        {
            set
            {
                m_dwLastStateTrackID = value;
            }
        }

        public float HelpReviveTimeCoef
        {
            get
            {
                return m_fHelpReviveTimeCoef;
            }
        }

        private CBaseMoveController m_pBaseMoveController;
        private CUnitBase m_pUnitBase;

        private uint m_dwLastColideUnitID;
        private uint m_dwLastColideMoveTime;
        private bool m_bWaitDash;
        private float m_fWaitDashDirection;
        private int m_wWaitSkillID;
        private bool m_bWaitReleaseCharge;
        private float m_fRealControlRunDirection = -1;

        private SortedDictionary<uint, uint> m_oMoveType2Level;
        public Event<CUnitBase, uint> OnStartDash;

        public Event<CUnitBase, EMoveType, EMoveType> OnMoveTypeChanged;

        public Event<CUnitBase, bool> OnTouchDown;

        private bool m_bTouchDown = true;

        private CorrectPositionTimer m_oCorrectPositionTimer = new CorrectPositionTimer();

        private uint m_dwLastStateTrackID;

        public Event<CUnitBase, BeforeStateTrackArg> OnBeforeStateTrack;

        private bool m_bAfraid;
        private uint m_dwLastAfraidUpdateDirectTime;
        private uint m_dwUpdateDirectIntervalTime;

        private uint m_dwLastSyncVertexMoveTime;
        private float m_fLastSyncVertexDir;

        private uint m_dwAfraidID;
        private float m_fHelpReviveTimeCoef;

        private uint m_dwLastControlRunTimeStamp;
        private bool m_bHasControlRun;
        private bool m_bHasControlSteer;
        private float m_fControlRunDirection;
        private uint m_dwLastRunSteerTimeStamp;
        private uint m_dwSkillSteerStopTimeStamp;
        private uint m_dwSkillChargeStopTimeStamp;
        private bool m_bSkillChargeIgnoreColide;
        private float m_fLastDashDirection = -1;

        private EMoveType m_eLastMoveType;

        private int m_nAgentID = -1;
        private List<CCrossBlockNavPathNode> m_oCrossBlockNavPath = new List<CCrossBlockNavPathNode>();
        private CrossBlockNavigateTimer m_oCrossBlockNavigateTimer = new CrossBlockNavigateTimer();
    };

}
