/*
 * Runs the per-tick updates for four durative move modes of a unit: following another unit while
 * keeping within a distance band, navigating to a fixed destination, walking a preset path, and
 * steering a body part toward a target with a bounded turn rate. Each routine takes the current
 * local timestamp and returns early while the move's start time has not passed. It then advances
 * position or facing and ends the move through _RealyStopFirstMove when its end condition holds.
 * Follow and destination navigation share the line and navigate step helpers, which report an
 * invalid path index so the caller can pick a new route. Stop and arrive events are queued in
 * m_oVecMoveEvent only when a handler is attached.
 */
using System;
using OBBENOR.common;

namespace OBBENOR
{
	public partial class CBaseMoveController
	{
		/// <summary>
		/// All band checks compare squared distances with a 0.01 tolerance. For example, with a
		/// stored max of 25 (a keep distance of 5), a distance2 of 26 is outside the band because
		/// 26 &gt; 25.01.
		/// </summary>
		private void _StartNavigateMoveFollowUnitUpdate(uint dwCurTimeStamp)
		{
			if (m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_dwStartLocalTimeStamp >= dwCurTimeStamp)
			{
				return;
			}
			// If the followed unit has left the scene, the whole follow move ends at once.
			if (!m_oNavigateMoveFollowUnit.m_pFollowUnitBase.IsInScene)
			{
				_RealyStopFirstMove();
				return;
			}
			// Server sync is throttled by the scene's own clock rather than dwCurTimeStamp, and it
			// fires only once the interval has strictly elapsed.
			if (m_oNavigateMoveFollowUnit.m_bNeedSyncToServer && m_oNavigateMoveFollowUnit.m_dwLastSyncToServerTime + sm_dwNavigateFollowUnitSyncIntervalTime < m_pSceneBase.SceneCallBack.GetCurTimeStamp())
			{
				m_pSceneBase.SceneCallBack.SyncNavigateMoveFollowUnit(m_pUnitBase, m_oNavigateMoveFollowUnit.m_pFollowUnitBase.UnitID, m_oNavigateMoveFollowUnit.m_fMinKeepDistance, m_oNavigateMoveFollowUnit.m_fMaxKeepDistance, m_oNavigateMoveFollowUnit.m_dwUpdateDestIntervalTime, MoveType, m_dwMoveSubType, m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit);
				m_oNavigateMoveFollowUnit.m_dwLastSyncToServerTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
			}
			double fDistance2 = BlockDefine.Distance2(m_oCurPos, m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos);
			// While moving, the unit stops here only if the followed unit has also stopped and the
			// distance is inside the band; it then turns to face that unit.
			if (m_oNavigateMoveFollowUnit.m_bIsStartMoving)
			{
				if (m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.IsStopMove() && fDistance2 <= (double)m_oNavigateMoveFollowUnit.m_fMaxKeepDistance2 + 0.01 && fDistance2 >= (double)m_oNavigateMoveFollowUnit.m_fMinKeepDistance2 - 0.01)
				{
					m_fFaceDirection = BlockDefine.GetAngle(m_oCurPos, m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos);
					_PosStopMove();
					if (OnNavigateStop != null)
					{
						m_oVecMoveEvent.Add(EMoveEventType.NavigateStop);
					}
					m_oNavigateMoveFollowUnit.m_bIsStartMoving = false;
				}
			}
			else if (fDistance2 > (double)m_oNavigateMoveFollowUnit.m_fMaxKeepDistance2 + 0.01 || fDistance2 < (double)m_oNavigateMoveFollowUnit.m_fMinKeepDistance2 - 0.01)
			{
				// A restart is immediate when no wait-stop is pending. Otherwise it waits for the
				// wait-stop interval plus the restart interval, counted from when waiting began,
				// so the unit does not flip between stopping and starting every tick.
				if (!m_oNavigateMoveFollowUnit.m_bStartWaitStopForDistance || m_oNavigateMoveFollowUnit.m_dwStartWaitStopTimeStamp + sm_dwNavigateFollowUnitWaitStopIntervalTime + sm_dwNavigateFollowUnitWaitRestartIntervalTime <= dwCurTimeStamp)
				{
					m_oNavigateMoveFollowUnit.m_bIsStartMoving = true;
					m_oNavigateMoveFollowUnit.m_bStartWaitStopForDistance = false;
					_PostStartMoveMessage();
				}
			}
			// While inside the band, an arrive event is queued on every tick. The first in-band
			// tick only records when waiting began. The unit stops after the wait-stop interval if
			// the followed unit is still moving; a stopped target is handled by the branch above.
			if (fDistance2 <= (double)m_oNavigateMoveFollowUnit.m_fMaxKeepDistance2 + 0.01 && fDistance2 >= (double)m_oNavigateMoveFollowUnit.m_fMinKeepDistance2 - 0.01)
			{
				if (OnFollowUnitArrive != null)
				{
					m_oVecMoveEvent.Add(EMoveEventType.FollowUnitArrive);
				}
				if (m_oNavigateMoveFollowUnit == null)
				{
					return;
				}
				if (m_oNavigateMoveFollowUnit.m_bIsStartMoving)
				{
					if (!m_oNavigateMoveFollowUnit.m_bStartWaitStopForDistance)
					{
						m_oNavigateMoveFollowUnit.m_bStartWaitStopForDistance = true;
						m_oNavigateMoveFollowUnit.m_dwStartWaitStopTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
					}
					else if (!m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.IsStopMove() && m_oNavigateMoveFollowUnit.m_bIsStartMoving && m_oNavigateMoveFollowUnit.m_dwStartWaitStopTimeStamp + sm_dwNavigateFollowUnitWaitStopIntervalTime <= dwCurTimeStamp)
					{
						_PosStopMove();
						if (OnNavigateStop != null)
						{
							m_oVecMoveEvent.Add(EMoveEventType.NavigateStop);
						}
						m_oNavigateMoveFollowUnit.m_bIsStartMoving = false;
					}
				}
			}
			else
			{
				// When outside the band and not moving, nothing advances until the restart check
				// above sets m_bIsStartMoving.
				if (!m_oNavigateMoveFollowUnit.m_bIsStartMoving)
				{
					return;
				}
				// Leaving the band cancels any pending wait-stop, so the next band entry starts a
				// fresh wait.
				m_oNavigateMoveFollowUnit.m_bStartWaitStopForDistance = false;
				bool bInvalidPathIndex = false;
				bool bNotCanMoveUsePathIndex = false;
				float fSpeedXiShu = m_oNavigateMoveFollowUnit.m_fSpeedXiShu;
				// Before the wait-server end time, the wait-server factor can only lower the
				// follow speed factor, never raise it.
				if (dwCurTimeStamp <= m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_dwWaitServerEndTimeStamp && fSpeedXiShu > m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_fWaitServerSpeedXiShu)
				{
					fSpeedXiShu = m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_fWaitServerSpeedXiShu;
				}
				if (m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_bLineMoveToDest)
				{
					_StartLineMoveForNavigateMoveToDestUpdate(dwCurTimeStamp, ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest, out bInvalidPathIndex, out bNotCanMoveUsePathIndex, fSpeedXiShu);
				}
				else
				{
					_StartNagateMoveForNavigateMoveToDestUpdate(dwCurTimeStamp, ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest, out bInvalidPathIndex, fSpeedXiShu);
				}
				// The destination is recomputed at most once per m_dwUpdateDestIntervalTime, and
				// only when moving in a line or when the step reported an invalid path index. The
				// new stand point lies near the followed unit at the stored angle, within the max
				// keep distance minus 5.
				if (m_oNavigateMoveFollowUnit.m_dwLastUpdateDestTime + m_oNavigateMoveFollowUnit.m_dwUpdateDestIntervalTime <= dwCurTimeStamp)
				{
					if (m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_bLineMoveToDest | bInvalidPathIndex)
					{
						m_pSceneBase.GetCanStandPoint(m_pUnitBase, ref m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos, m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.AirHeight, out m_oNavigateMoveFollowUnit.m_oDestPos, m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit, m_oNavigateMoveFollowUnit.m_fMaxKeepDistance - 5f, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);
						m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_oDestPos = m_oNavigateMoveFollowUnit.m_oDestPos;
						m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_oVecPath.Clear();
						CFloatVector2 oFollowUnitPos = m_oNavigateMoveFollowUnit.m_oFollowUnitPos;
						m_oNavigateMoveFollowUnit.m_oFollowUnitPos = m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos;
						m_oNavigateMoveFollowUnit.m_fSpeedXiShu = 1f;
						m_oNavigateMoveFollowUnit.m_dwLastUpdateDestTime = dwCurTimeStamp;
						// This flag is set only by the line step. When set, the route switches to
						// navigation pathing; otherwise a fresh straight line is started from the
						// current position.
						if (bNotCanMoveUsePathIndex)
						{
							_StartNewNavigateMoveForNavigateMove(ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest);
						}
						else
						{
							_StartNewLineMoveForNavigateMove(ref m_oCurPos, m_pSceneBase.SceneCallBack.GetCurTimeStamp(), ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest);
							if (!m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.IsStopMove())
							{
								float speed = m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, MoveType, m_dwMoveSubType, 0f);
								// Speed matching applies when the new path would be finished in
								// less than the refresh interval, using the time truncated to
								// uint. The speed is then scaled to the target's pace. For
								// example, with a total of 300, a target move of 600 and a target
								// speed of 0.5, fFollowSpeed is 0.25; at an own speed of 0.5 the
								// factor becomes 0.5, and it is capped at 1.
								if ((uint)(m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_fTotalDistance / speed) < m_oNavigateMoveFollowUnit.m_dwUpdateDestIntervalTime)
								{
									double fFollowUnitMoveDistance = BlockDefine.Distance(ref oFollowUnitPos, ref m_oNavigateMoveFollowUnit.m_oFollowUnitPos);
									// A target that has barely moved gives no usable pace, so full
									// speed is restored. This early return also avoids dividing by
									// zero below.
									if (fFollowUnitMoveDistance < 1E-06)
									{
										m_oNavigateMoveFollowUnit.m_fSpeedXiShu = 1f;
										return;
									}
									float fFollowSpeed = (float)(m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest.m_fTotalDistance / fFollowUnitMoveDistance * m_pSceneBase.SceneCallBack.GetSpeed(m_oNavigateMoveFollowUnit.m_pFollowUnitBase, MoveType, m_dwMoveSubType, 0f));
									m_oNavigateMoveFollowUnit.m_fSpeedXiShu = fFollowSpeed / speed;
									if (m_oNavigateMoveFollowUnit.m_fSpeedXiShu > 1f)
									{
										m_oNavigateMoveFollowUnit.m_fSpeedXiShu = 1f;
									}
								}
							}
						}
					}
				}
				else if (bInvalidPathIndex && !bNotCanMoveUsePathIndex)
				{
					// Between refreshes, an exhausted path that can still be walked in a line
					// restarts a straight line to the same destination at full speed.
					m_oNavigateMoveFollowUnit.m_fSpeedXiShu = 1f;
					_StartNewLineMoveForNavigateMove(ref m_oCurPos, m_pSceneBase.SceneCallBack.GetCurTimeStamp(), ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest);
				}
				else if (bInvalidPathIndex)
				{
					m_oNavigateMoveFollowUnit.m_fSpeedXiShu = 1f;
					// If no new mode can be chosen, the unit just faces the followed unit until
					// the next destination refresh.
					if (!_SelectNavigateMoveToDestMode(ref m_oNavigateMoveFollowUnit.m_oNavigateMoveToDest))
					{
						m_fFaceDirection = BlockDefine.GetAngle(m_oCurPos, m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.m_oCurPos);
					}
				}
			}
		}

		private void _StartNavigateMoveToDestUpdate(uint dwCurTimeStamp)
		{
			if (m_oNavigateMoveToDest.m_dwStartLocalTimeStamp >= dwCurTimeStamp)
			{
				return;
			}
			// The move is aborted if the unit is more than 0.01 above the 3D block height at its
			// position, unless it ignores blocks.
			if (m_fAirHeight > (double)m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy) + 0.01 && !m_pUnitBase.IgnoreBlock())
			{
				_RealyStopFirstMove();
				return;
			}
			if (m_oNavigateMoveToDest.m_bNeedSyncToServer && m_oNavigateMoveToDest.m_dwLastSyncToServerTime + sm_dwNavigateFollowUnitSyncIntervalTime < m_pSceneBase.SceneCallBack.GetCurTimeStamp())
			{
				m_pSceneBase.SceneCallBack.SyncNavigateMoveToDest(m_pUnitBase, m_oNavigateMoveToDest.m_oDestPos, MoveType, m_dwMoveSubType);
				m_oNavigateMoveToDest.m_dwLastSyncToServerTime = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
			}
			bool bInvalidPathIndex = false;
			bool bNotCanMoveUsePathIndex = false;
			// The factor starts at 1, so only a wait-server factor below 1 slows this move.
			float fSpeedXiShu = 1f;
			if (dwCurTimeStamp <= m_oNavigateMoveToDest.m_dwWaitServerEndTimeStamp && fSpeedXiShu > m_oNavigateMoveToDest.m_fWaitServerSpeedXiShu)
			{
				fSpeedXiShu = m_oNavigateMoveToDest.m_fWaitServerSpeedXiShu;
			}
			if (m_oNavigateMoveToDest.m_bLineMoveToDest)
			{
				_StartLineMoveForNavigateMoveToDestUpdate(dwCurTimeStamp, ref m_oNavigateMoveToDest, out bInvalidPathIndex, out bNotCanMoveUsePathIndex, fSpeedXiShu);
			}
			else
			{
				_StartNagateMoveForNavigateMoveToDestUpdate(dwCurTimeStamp, ref m_oNavigateMoveToDest, out bInvalidPathIndex, fSpeedXiShu);
			}
			// An invalid path index with no selectable mode forces Stop.
			if (bInvalidPathIndex && !_SelectNavigateMoveToDestMode(ref m_oNavigateMoveToDest))
			{
				m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
				_RealyStopFirstMove();
			}
		}

		private void _StartMoveByPathUpdate(uint dwCurTimeStamp)
		{
			uint dwPassTime = dwCurTimeStamp - m_nLastUpdateTimeStamp;
			// The distance for this tick is elapsed time multiplied by speed; for example, 50 at
			// speed 0.2 gives 10. _CalMoveByPathInfo advances the position, facing, index and
			// segment progress in place, and sets access once the path end is reached.
			double m_fSegmentDistanceRealMove = (float)dwPassTime * m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, MoveType, m_dwMoveSubType, 0f);
			bool access = false;
			_CalMoveByPathInfo(m_fSegmentDistanceRealMove, ref m_oCurPos, ref m_fFaceDirection, ref m_oMoveByPathData.m_nCurPathIndex, ref m_oMoveByPathData.m_fCurSegmentDistance, ref m_oMoveByPathData.m_fLastSegmentUpdateDistance, m_oMoveByPathData.m_oVecPath, out access);
			if (access)
			{
				m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
				_RealyStopFirstMove();
			}
		}

		private void _StartBodyPartFollowMoveUpdate(uint dwCurTimeStamp)
		{
			if (m_oMoveFollowUnitData.m_dwStartLocalTimeStamp >= dwCurTimeStamp || !m_pUnitBase.IsInScene)
			{
				return;
			}
			// The time is clamped to the stop time so the last tick does not overshoot; nLeftTime
			// then becomes 0 and triggers the stop at the end.
			if (m_oMoveFollowUnitData.m_dwStopLocalTimeStamp <= dwCurTimeStamp)
			{
				dwCurTimeStamp = m_oMoveFollowUnitData.m_dwStopLocalTimeStamp;
			}
			uint dwPassTime = GetRealPassTimeWithDilatation(m_nLastUpdateTimeStamp, dwCurTimeStamp);
			int nLeftTime = (m_oMoveFollowUnitData.m_dwStopLocalTimeStamp > dwCurTimeStamp) ? ((int)(m_oMoveFollowUnitData.m_dwStopLocalTimeStamp - dwCurTimeStamp)) : 0;
			CFloatVector2 oTargetPos;
			float fHeight;
			// When the target is missing or out of the scene, steering continues toward the last
			// known target point and height.
			if (m_oMoveFollowUnitData.m_pFollowUnitBase == null || !m_oMoveFollowUnitData.m_pFollowUnitBase.IsInScene)
			{
				oTargetPos = m_oMoveFollowUnitData.m_oLastTargetPos;
				fHeight = m_oMoveFollowUnitData.m_fLastTargetHeight;
			}
			else
			{
				m_pSceneBase.SceneCallBack.GetBulletDest(m_pUnitBase, m_oMoveFollowUnitData.m_pFollowUnitBase, out oTargetPos, out fHeight);
				m_oMoveFollowUnitData.m_oLastTargetPos = oTargetPos;
				m_oMoveFollowUnitData.m_fLastTargetHeight = fHeight;
			}
			double fDistance = BlockDefine.Distance(ref m_oCurPos, ref oTargetPos);
			double fHeightDiff = fHeight - m_pUnitBase.MoveController.BaseMoveController.AirHeight;
			if (m_oMoveFollowUnitData.m_bNofly)
			{
				fHeightDiff = 0.0;
			}
			else
			{
				fDistance = Math.Sqrt(fDistance * fDistance + fHeightDiff * fHeightDiff * 100.0 * 100.0);
			}
			if (fDistance < 0.0)
			{
				fDistance = 0.0;
			}
			double myXdest = 0.0;
			double myHeight = fHeightDiff;
			double fArcRadius = 0.0;
			// This is the turn budget for the tick. For example, a steer of 180 over 50 elapsed
			// gives 9 degrees.
			double fMaxTurn = m_oMoveFollowUnitData.m_fSteer * (float)dwPassTime / 1000f;
			double fTargetAngle = (float)BlockDefine.To360Angle(BlockDefine.GetAngle(ref m_oCurPos, ref oTargetPos));
			// Theta and phi are the current facing plus the offset applied on the previous tick.
			m_oMoveFollowUnitData.m_fTheta = (float)BlockDefine.To360Angle(m_fFaceDirection + m_oBodyPartPosData.m_fFaceOffset);
			m_oMoveFollowUnitData.m_fPhi = (float)BlockDefine.To360Angle(m_fAirPhi + m_oBodyPartPosData.m_fPhiOffset);
			double fAngleDiff;
			// fAngleDiff is brought into the range [0, 360); for example, a target of 10 with a
			// theta of 350 gives 20.
			if (fTargetAngle > (double)m_oMoveFollowUnitData.m_fTheta)
			{
				fAngleDiff = fTargetAngle - (double)m_oMoveFollowUnitData.m_fTheta;
			}
			else
			{
				fAngleDiff = fTargetAngle + 360.0 - (double)m_oMoveFollowUnitData.m_fTheta;
			}
			double fThetaStep;
			double fPhiStep;
			if (BlockDefine.zero(fAngleDiff) || BlockDefine.zero(fAngleDiff - 360.0))
			{
				fAngleDiff = 0.0;
				fThetaStep = 0.0;
				myXdest = fDistance;
			}
			else if (fAngleDiff < 180.0)
			{
				// Below 180 the turn is positive. The difference is refined against a point
				// projected along theta at the target's distance. Since fArcRadius stays 0,
				// myXdest reduces to fLineDistance.
				CFloatVector2 v = m_oCurPos;
				double fLineDistance = BlockDefine.Distance(v, oTargetPos);
				if (!BlockDefine.zero(fLineDistance))
				{
					CFloatVector2 linePos = BlockDefine.GetLinePos(m_oCurPos, m_oMoveFollowUnitData.m_fTheta, (float)fLineDistance);
					fAngleDiff = BlockDefine.GetAngleDistance(BlockDefine.GetAngle(v, oTargetPos), BlockDefine.GetAngle(v, linePos));
				}
				if (fAngleDiff < 0.0)
				{
					fAngleDiff = 0.0;
				}
				fThetaStep = fMaxTurn;
				if (fThetaStep > fAngleDiff)
				{
					fThetaStep = fAngleDiff;
				}
				myXdest = Math.PI * fArcRadius * fAngleDiff / 180.0 + fLineDistance;
			}
			else
			{
				// Above 180 the turn goes the other way: the difference is negated, and the step
				// is clamped no further than -fMaxTurn.
				fAngleDiff = 360.0 - fAngleDiff;
				CFloatVector2 v2 = m_oCurPos;
				double fLineDistance = BlockDefine.Distance(v2, oTargetPos);
				if (!BlockDefine.zero(fLineDistance))
				{
					CFloatVector2 linePos2 = BlockDefine.GetLinePos(m_oCurPos, m_oMoveFollowUnitData.m_fTheta, (float)fLineDistance);
					fAngleDiff = BlockDefine.GetAngleDistance(BlockDefine.GetAngle(v2, oTargetPos), BlockDefine.GetAngle(v2, linePos2));
				}
				if (fAngleDiff < 0.0)
				{
					fAngleDiff = 0.0;
				}
				fAngleDiff = -fAngleDiff;
				fThetaStep = -fMaxTurn;
				if (fThetaStep < fAngleDiff)
				{
					fThetaStep = fAngleDiff;
				}
				myXdest = Math.PI * fArcRadius * -fAngleDiff / 180.0 + fLineDistance;
			}
			// The pitch target comes from the scaled height and the horizontal distance. The phi
			// step moves toward it by at most fMaxTurn.
			double fPhiDiff = (double)BlockDefine.GetPitchAngle((float)(myHeight * 100.0), (float)myXdest) - (double)m_oMoveFollowUnitData.m_fPhi;
			if (fPhiDiff < 0.0)
			{
				fPhiStep = -fMaxTurn;
				if (fPhiStep < fPhiDiff)
				{
					fPhiStep = fPhiDiff;
				}
			}
			else
			{
				fPhiStep = fMaxTurn;
				if (fPhiStep > fPhiDiff)
				{
					fPhiStep = fPhiDiff;
				}
			}
			// The budget is split so that the combined theta and phi steps stay within fMaxTurn,
			// in proportion to the remaining differences. For example, a phi difference of 30
			// against an angle difference of 40 gives a ratio of 0.75, capping theta at 0.8 and
			// phi at 0.6 of fMaxTurn.
			if (!BlockDefine.zero(fAngleDiff))
			{
				double fRatio = Math.Abs(fPhiDiff / fAngleDiff);
				double fMaxThetaStep = 1.0 / Math.Sqrt(1.0 + fRatio * fRatio) * fMaxTurn;
				double fMaxPhiStep = fMaxThetaStep * fRatio;
				if (Math.Abs(fThetaStep) > fMaxThetaStep)
				{
					if (fThetaStep > 0.0)
					{
						fThetaStep = fMaxThetaStep;
					}
					else
					{
						fThetaStep = 0.0 - fMaxThetaStep;
					}
				}
				if (Math.Abs(fPhiStep) > fMaxPhiStep)
				{
					if (fPhiStep > 0.0)
					{
						fPhiStep = fMaxPhiStep;
					}
					else
					{
						fPhiStep = 0.0 - fMaxPhiStep;
					}
				}
			}
			float fOldFaceDirection = m_fFaceDirection;
			float fOldAirPhi = m_fAirPhi;
			m_fFaceDirection = (float)BlockDefine.To360Angle(m_oMoveFollowUnitData.m_fTheta + fThetaStep);
			m_fAirPhi = (float)BlockDefine.ToPitchAngle(m_oMoveFollowUnitData.m_fPhi + fPhiStep);
			m_oBodyPartPosData.m_fFaceOffset = m_fFaceDirection - fOldFaceDirection;
			m_oBodyPartPosData.m_fPhiOffset = m_fAirPhi - fOldAirPhi;
			if (nLeftTime == 0)
			{
				_RealyStopFirstMove();
			}
		}
	}
}
