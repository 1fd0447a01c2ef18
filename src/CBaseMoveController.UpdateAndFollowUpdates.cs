/*
 * Advances a unit's movement once per frame. Update reads the scene time and returns if it has not
 * moved forward. An idle unit resumes a durative move, walks to a server position or applies a
 * synced facing. Otherwise Update calls the routine for the current move mode, then the
 * vector-move overlay, then lock-face steering. Finally it records a standable position and fires
 * queued events. _StartMoveFollowUnitUpdate moves m_oCurPos and m_fAirHeight toward a followed
 * unit, then clips the result against blocks, collision radii and the floor. Events are only
 * queued in m_oVecMoveEvent during the frame, and _DoMoveEvent fires them at the end of Update.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        /// <summary>
        /// Advances the follow-unit move to dwCurTimeStamp in one of three ways. Without
        /// m_bConstSpeed, the unit closes a time-proportional share of the gap. With constant speed
        /// and zero steer, it steps straight toward the target. With constant speed and a steer, it
        /// turns its heading m_fTheta and pitch m_fPhi at a limited rate. When dwStopPassTimeStamp
        /// reaches 0 it is the last frame, and the move is stopped at the end.
        /// </summary>
        private void _StartMoveFollowUnitUpdate(uint dwCurTimeStamp)
        {
            // Nothing moves before the start time, but Update still sets m_nLastUpdateTimeStamp
            // afterwards, so the skipped span is not replayed on a later frame.
            if (m_oMoveFollowUnitData.m_dwStartLocalTimeStamp >= dwCurTimeStamp)
            {
                return;
            }

            if (!m_pUnitBase.IsInScene)
            {
                return;
            }

            // Clamping to the stop time makes a late frame compute exactly up to the end, after
            // which dwStopPassTimeStamp is 0.
            if (m_oMoveFollowUnitData.m_dwStopLocalTimeStamp <= dwCurTimeStamp)
            {
                dwCurTimeStamp = m_oMoveFollowUnitData.m_dwStopLocalTimeStamp;
            }

            // Elapsed time for this frame's step, as returned by GetRealPassTimeWithDilatation
            // from the previous update time to now.
            uint dwPassTimeStamp = GetRealPassTimeWithDilatation(m_nLastUpdateTimeStamp, dwCurTimeStamp);
            // Time left until the stop time, 0 at or after it.
            uint dwStopPassTimeStamp = m_oMoveFollowUnitData.m_dwStopLocalTimeStamp > dwCurTimeStamp ? (m_oMoveFollowUnitData.m_dwStopLocalTimeStamp - dwCurTimeStamp) : 0;
            uint dwFollowTimeStamp = m_oMoveFollowUnitData.m_dwStopLocalTimeStamp - m_oMoveFollowUnitData.m_dwStartLocalTimeStamp;
            // Time left until stop, measured from the previous update. It is the denominator of
            // the intermediate-frame ratio, so each frame covers its share of the gap that was
            // left.
            uint dwStopTimeStamp = m_oMoveFollowUnitData.m_dwStopLocalTimeStamp > m_nLastUpdateTimeStamp ? (m_oMoveFollowUnitData.m_dwStopLocalTimeStamp - m_nLastUpdateTimeStamp) : 0;

            CFloatVector2 targetPos;
            float fTargetHeight;
            // If the followed unit is missing or out of the scene, the last cached destination is
            // reused, so the unit keeps heading to where the target was last seen.
            if (m_oMoveFollowUnitData.m_pFollowUnitBase == null || !m_oMoveFollowUnitData.m_pFollowUnitBase.IsInScene)
            {
                targetPos = m_oMoveFollowUnitData.m_oLastTargetPos;
                fTargetHeight = (float)m_oMoveFollowUnitData.m_fLastTargetHeight;
            }
            else
            {
                // GetBulletDest supplies the destination point and height, which are cached for
                // the fallback branch above.
                m_pSceneBase.SceneCallBack.GetBulletDest(m_pUnitBase, m_oMoveFollowUnitData.m_pFollowUnitBase, out targetPos, out fTargetHeight);
                m_oMoveFollowUnitData.m_oLastTargetPos = targetPos;
                m_oMoveFollowUnitData.m_fLastTargetHeight = (float)fTargetHeight;
            }
            // 追踪目标当前的外围距离
            double fCurFollowDistance = BlockDefine.Distance(ref m_oCurPos, ref targetPos) - m_oMoveFollowUnitData.m_fKeepDistance * 100;
            // Height gap between the target height and the AirHeight reached through m_pUnitBase's
            // MoveController.
            double fCurFollowHeight = fTargetHeight - m_pUnitBase.MoveController.BaseMoveController.AirHeight;
            // With m_bNofly the height gap is ignored. Otherwise the gap becomes a 3D length with
            // the height scaled by 100, e.g. planar 300 and height 4 give sqrt(90000 + 160000) =
            // 500.
            if (m_oMoveFollowUnitData.m_bNofly)
            {
                fCurFollowHeight = 0;
            }
            else
            {
                fCurFollowDistance = Math.Sqrt(fCurFollowDistance * fCurFollowDistance + fCurFollowHeight * fCurFollowHeight * 100 * 100);
            }

            // oKeepPos holds the position from before this frame's move; it is the start of every
            // block line check below and the reference side for collision push-back.
            CFloatVector2 oKeepPos = m_oCurPos;
            bool bArriveTarget = false;

            // Time elapsed since the move started (total minus remaining), converted by
            // m_fTimeScale to the track range's own timeline, e.g. total 1000, remaining 400 gives
            // 600, and scale 2 gives 300.
            uint dwLeftTimeStamp = dwFollowTimeStamp - dwStopPassTimeStamp;
            uint dwOriginTimeStamp = (uint) (dwLeftTimeStamp / m_oMoveFollowUnitData.m_fTimeScale);

            float fOffsetScale = 0;
            CFloatVector2 oOffsetPos = new CFloatVector2();
            // An optional track range adds a planar offset and a height offset, both sampled at
            // that converted time.
            if (m_oMoveFollowUnitData.m_oTrackRange != null)
            {
                oOffsetPos = m_oMoveFollowUnitData.m_oTrackRange.GetPos(dwOriginTimeStamp, 0f);
                fOffsetScale = m_oMoveFollowUnitData.m_oTrackRange.GetHeight(dwOriginTimeStamp);
            }

            if (!m_oMoveFollowUnitData.m_bConstSpeed)
            {
                // Last frame: move all the way so that only the keep distance is left. The
                // fraction is gap / (gap + keep); e.g. gap 300 and keep 200 give 0.6 of a 500
                // center distance, ending 200 from the target.
                if (dwStopPassTimeStamp == 0)
                {
                    if (fCurFollowDistance > 0)
                    {
                        double fDistance = fCurFollowDistance / (fCurFollowDistance + m_oMoveFollowUnitData.m_fKeepDistance * 100);
                        m_oCurPos.m_fX = (float)(m_oCurPos.m_fX + (targetPos.m_fX - m_oCurPos.m_fX) * fDistance);
                        m_oCurPos.m_fY = (float)(m_oCurPos.m_fY + (targetPos.m_fY - m_oCurPos.m_fY) * fDistance);
                        // The facing is recomputed only while the unit is not essentially on the
                        // target point; otherwise the previous facing stays.
                        if (BlockDefine.Distance2(ref m_oCurPos, ref targetPos) > 100)
                        {
                            m_fFaceDirection = BlockDefine.GetAngle(ref m_oCurPos, ref targetPos);
                            _UpdateWaitStopFace();
                        }
                    }
                    // Final height is the start air height for m_bNofly; otherwise it is the
                    // target height plus the track offset.
                    m_fAirHeight = m_oMoveFollowUnitData.m_bNofly ? m_oMoveFollowUnitData.m_fStartAirHeight : fTargetHeight + fOffsetScale;
                }
                else
                {
                    // Intermediate frame: the unit moves (gap × pass / remaining) along the center
                    // line. E.g. gap 300, keep 200, pass 100, remaining 200 give 150 / 500 = 0.3,
                    // i.e. 150 units, half the gap, so the keep distance is reached exactly at the
                    // stop time.
                    if (fCurFollowDistance > 0)
                    {
                        double fRatio = (fCurFollowDistance * dwPassTimeStamp / dwStopTimeStamp) / (fCurFollowDistance + m_oMoveFollowUnitData.m_fKeepDistance * 100);
                        m_oCurPos.m_fX = (float)(m_oCurPos.m_fX + (targetPos.m_fX - m_oCurPos.m_fX) * fRatio);
                        m_oCurPos.m_fY = (float)(m_oCurPos.m_fY + (targetPos.m_fY - m_oCurPos.m_fY) * fRatio);
                    }

                    // The height is interpolated linearly by the elapsed fraction of the whole
                    // duration, from the start air height toward the target height (unless
                    // m_bNofly), then the track offset is added.
                    double fRatioHeight = (double)dwLeftTimeStamp / dwFollowTimeStamp;
                    m_fAirHeight = (float)(m_oMoveFollowUnitData.m_fStartAirHeight + (m_oMoveFollowUnitData.m_bNofly ? 0 : fTargetHeight - m_oMoveFollowUnitData.m_fStartAirHeight) * fRatioHeight);
                    m_fAirHeight += fOffsetScale;
                }
            }
            else 
            {
                // Constant speed: the step length is speed × elapsed time. fZongDistance is
                // compared against the gap and shortened below.
                double fZongDistance = m_oMoveFollowUnitData.m_fSpeed * dwPassTimeStamp;
                // With a track range, the step is instead the distance between successive track
                // offsets times 100. The speed is rewritten to that rate with its sign kept. Zero
                // becomes ±0.01, so the sign still selects this branch and the movement direction
                // on later frames.
                if (m_oMoveFollowUnitData.m_oTrackRange != null)
                {
                    fZongDistance = BlockDefine.Distance(oOffsetPos, m_oMoveFollowUnitData.m_oLastOffsetPos) * 100;
                    m_oMoveFollowUnitData.m_oLastOffsetPos = oOffsetPos;
                    if (m_oMoveFollowUnitData.m_fSpeed > 0)
                    {
                        m_oMoveFollowUnitData.m_fSpeed = (float)fZongDistance / dwPassTimeStamp;
                        if (m_oMoveFollowUnitData.m_fSpeed == 0)
                        {
                            m_oMoveFollowUnitData.m_fSpeed = 0.01f;
                        }
                    }
                    else
                    {
                        m_oMoveFollowUnitData.m_fSpeed = -(float)fZongDistance / dwPassTimeStamp;
                        if (m_oMoveFollowUnitData.m_fSpeed == 0)
                        {
                            m_oMoveFollowUnitData.m_fSpeed = -0.01f;
                        }
                    }
                }
                // No steer: the unit moves in a straight line toward the target point.
                if (m_oMoveFollowUnitData.m_fSteer == 0)
                {
                    // A step longer than the gap counts as arrival. With m_bArriveStop, the step
                    // is cut to the gap so the unit halts at the keep distance; otherwise the full
                    // step is taken.
                    if (fZongDistance > fCurFollowDistance)
                    {
                        if (m_oMoveFollowUnitData.m_bArriveStop)
                        {
                            fZongDistance = fCurFollowDistance;
                        }
                        bArriveTarget = true;
                    }
                    // The step is turned into a fraction of the center distance (gap plus keep)
                    // and applied along the line to the target. The guard keeps the divisor
                    // positive. The height stays at the start air height plus the track offset.
                    if ((fCurFollowDistance + m_oMoveFollowUnitData.m_fKeepDistance * 100) > 0)
                    {
                        double fChangeDistance = fZongDistance / (fCurFollowDistance + m_oMoveFollowUnitData.m_fKeepDistance * 100);
                        m_oCurPos.m_fX = (float)(m_oCurPos.m_fX + (targetPos.m_fX - m_oCurPos.m_fX) * fChangeDistance);
                        m_oCurPos.m_fY = (float)(m_oCurPos.m_fY + (targetPos.m_fY - m_oCurPos.m_fY) * fChangeDistance);
                        m_fAirHeight = m_oMoveFollowUnitData.m_fStartAirHeight + fOffsetScale;
                    }
                }
                else
                {
                    // Steered flight: a negative gap, meaning inside the keep distance, is treated
                    // as 0 so that any positive step counts as arrival.
                    if (fCurFollowDistance < 0) fCurFollowDistance = 0;
                    if (fZongDistance > fCurFollowDistance)
                    {
                        if (m_oMoveFollowUnitData.m_bArriveStop)
                        {
                            fZongDistance = fCurFollowDistance;
                        }
                        bArriveTarget = true;
                    }

                    double fCurDistance = 0;
                    double fCurFollowUnitHeigth = fCurFollowHeight;
                    // fRDistance is the turning radius: speed × 1000 divided by the steer
                    // converted from degrees to radians. fRDistanceSteer is the most this frame
                    // may turn, e.g. steer 90 and pass 100 give 9 degrees.
                    double fRDistance = m_oMoveFollowUnitData.m_fSpeed * 1000 / (m_oMoveFollowUnitData.m_fSteer * 0.017453292519943295);
                    double fRDistanceSteer = m_oMoveFollowUnitData.m_fSteer * dwPassTimeStamp / 1000;
                    // Bearing to the target plus m_fOffsetAngle, wrapped into 0–360. With a
                    // nonzero offset, the aim point is rotated to that bearing at the same
                    // distance.
                    double fOriginFollowAngle = (float)BlockDefine.To360Angle(BlockDefine.GetAngle(ref m_oCurPos, ref targetPos) + m_oMoveFollowUnitData.m_fOffsetAngle);
                    if (m_oMoveFollowUnitData.m_fOffsetAngle != 0)
                    {
                        targetPos = BlockDefine.GetLinePos(m_oCurPos, (float)fOriginFollowAngle, (float)BlockDefine.Distance(ref m_oCurPos, ref targetPos));
                    }

                    // When a keep distance is set and the target is farther than it, the aim point
                    // is pulled back toward this unit by the keep distance along the bearing.
                    if (m_oMoveFollowUnitData.m_fKeepDistance * 100 > 0 && BlockDefine.Distance2(ref m_oCurPos, ref targetPos) > m_oMoveFollowUnitData.m_fKeepDistance * m_oMoveFollowUnitData.m_fKeepDistance * 100 * 100)
                    {
                        targetPos = BlockDefine.GetLinePos(targetPos, (float)(BlockDefine.To360Angle(fOriginFollowAngle + 180)), m_oMoveFollowUnitData.m_fKeepDistance * 100);
                    }

                    // Turn still needed, bearing minus heading wrapped upward, e.g. bearing 30 and
                    // theta 350 give 40. Equal angles give 360, which is why the next check
                    // accepts both 0 and 360 as already aimed.
                    double fFollowUnitSteeredAngle = fOriginFollowAngle > m_oMoveFollowUnitData.m_fTheta ? fOriginFollowAngle - m_oMoveFollowUnitData.m_fTheta : (fOriginFollowAngle + 360 - m_oMoveFollowUnitData.m_fTheta);
                    double fSteerThetaAngle = 0;
                    double fSteerPhiAngle = 0;
                    // Already aimed: there is no yaw turn, and the remaining path is the straight
                    // gap.
                    if (BlockDefine.zero(fFollowUnitSteeredAngle) || BlockDefine.zero(fFollowUnitSteeredAngle - 360))
                    {
                        fFollowUnitSteeredAngle = 0;
                        fSteerThetaAngle = 0;
                        fCurDistance = fCurFollowDistance;
                    }
                    else if (fFollowUnitSteeredAngle < 180)
                    {
                        // Turn toward increasing angle. The turn circle's center lies fRDistance
                        // away at theta+90. fInscribePointToTarget is the tangent length from that
                        // circle to the aim point by Pythagoras, or 0 if the aim point is inside
                        // the circle. The arc angle is then measured at the center.
                        CFloatVector2 posOfCenter = BlockDefine.GetLinePos(m_oCurPos, (float)BlockDefine.To360Angle(m_oMoveFollowUnitData.m_fTheta + 90), (float)fRDistance);
                        double fCenterDistance = BlockDefine.Distance(posOfCenter, targetPos);
                        double fInscribePointToTarget = fCenterDistance > fRDistance ? Math.Sqrt(fCenterDistance * fCenterDistance - fRDistance * fRDistance) : 0;
                        CFloatVector2 slidePoint;
                        if (!BlockDefine.zero(fInscribePointToTarget))
                        {
                            slidePoint = BlockDefine.GetLinePos(m_oCurPos, m_oMoveFollowUnitData.m_fTheta, (float)fInscribePointToTarget);
                            fFollowUnitSteeredAngle = BlockDefine.GetAngleDistance(BlockDefine.GetAngle(posOfCenter, targetPos), BlockDefine.GetAngle(posOfCenter, slidePoint));
                        }
                        if (fFollowUnitSteeredAngle < 0)
                        {
                            fFollowUnitSteeredAngle = 0;
                        }
                        // This frame's yaw step is limited both by the per-frame steer budget and
                        // by the turn still needed, so the heading never swings past the target.
                        fSteerThetaAngle = fRDistanceSteer;
                        if (fSteerThetaAngle > fFollowUnitSteeredAngle)
                        {
                            fSteerThetaAngle = fFollowUnitSteeredAngle;
                        }

                        // Path length estimate is the arc π·R·angle/180 plus the tangent, e.g. R
                        // 318 and 90 degrees give about 500 plus the tangent.
                        fCurDistance = (3.14159265358979323846 * fRDistance * fFollowUnitSteeredAngle) / 180 + fInscribePointToTarget;
                    }
                    else
                    {
                        // Mirror case: the shorter turn goes toward decreasing angle by 360 minus
                        // the computed angle, with the center at theta−90. The negation below
                        // makes the steps decrease theta.
                        fFollowUnitSteeredAngle = 360 - fFollowUnitSteeredAngle;
                        CFloatVector2 posOfCenter = BlockDefine.GetLinePos(m_oCurPos, (float)BlockDefine.To360Angle(m_oMoveFollowUnitData.m_fTheta - 90), (float)fRDistance);
                        double fCenterDistance = BlockDefine.Distance(posOfCenter, targetPos);
                        double fInscribePointToTarget = fCenterDistance > fRDistance ? Math.Sqrt(fCenterDistance * fCenterDistance - fRDistance * fRDistance) : 0;
                        CFloatVector2 slidePoint;
                        if (!BlockDefine.zero(fInscribePointToTarget))
                        {
                            slidePoint = BlockDefine.GetLinePos(m_oCurPos, m_oMoveFollowUnitData.m_fTheta, (float)fInscribePointToTarget);
                            fFollowUnitSteeredAngle = BlockDefine.GetAngleDistance(BlockDefine.GetAngle(posOfCenter, targetPos), BlockDefine.GetAngle(posOfCenter, slidePoint));
                        }
                        if (fFollowUnitSteeredAngle < 0)
                        {
                            fFollowUnitSteeredAngle = 0;
                        }
                        // A negative value means turning toward decreasing angle; the clamp keeps
                        // the step no larger in magnitude than the remaining turn.
                        fFollowUnitSteeredAngle = -fFollowUnitSteeredAngle;
                        fSteerThetaAngle = -fRDistanceSteer;
                        if (fSteerThetaAngle < fFollowUnitSteeredAngle)
                        {
                            fSteerThetaAngle = fFollowUnitSteeredAngle;
                        }

                        fCurDistance = (3.14159265358979323846 * fRDistance * -fFollowUnitSteeredAngle) / 180 + fInscribePointToTarget;
                    }

                    // Pitch still needed is the pitch angle of the height gap (times 100) over the
                    // estimated path length, minus the current pitch m_fPhi. It is limited by the
                    // same per-frame budget.
                    double fThetaOffsetAngle = BlockDefine.GetPitchAngle((float)(fCurFollowUnitHeigth * 100), (float)fCurDistance) - m_oMoveFollowUnitData.m_fPhi;

                    if (fThetaOffsetAngle < 0)
                    {
                        fSteerPhiAngle = -fRDistanceSteer;
                        if (fSteerPhiAngle < fThetaOffsetAngle)
                        {
                            fSteerPhiAngle = fThetaOffsetAngle;
                        }
                    }
                    else
                    {
                        fSteerPhiAngle = fRDistanceSteer;
                        if (fSteerPhiAngle > fThetaOffsetAngle)
                        {
                            fSteerPhiAngle = fThetaOffsetAngle;
                        }
                    }

                    // When both yaw and pitch are needed, the budget is split between them by
                    // their ratio t. Yaw gets budget / sqrt(1 + t²) and pitch gets that times t,
                    // e.g. yaw 40, pitch 30 and budget 10 give 8 and 6.
                    if (!BlockDefine.zero(fFollowUnitSteeredAngle))
                    {
                        double fTangent = Math.Abs(fThetaOffsetAngle / fFollowUnitSteeredAngle);
                        double fCosA = 1 / Math.Sqrt((1 + fTangent * fTangent)) * fRDistanceSteer;
                        double fSinA = fCosA * fTangent;
                        if (Math.Abs(fSteerThetaAngle) > fCosA)
                        {
                            if (fSteerThetaAngle > 0)
                            {
                                fSteerThetaAngle = fCosA;
                            }
                            else
                            {
                                fSteerThetaAngle = -fCosA;
                            }
                        }

                        if (Math.Abs(fSteerPhiAngle) > fSinA)
                        {
                            if (fSteerPhiAngle > 0)
                            {
                                fSteerPhiAngle = fSinA;
                            }
                            else
                            {
                                fSteerPhiAngle = -fSinA;
                            }
                        }
                    }

                    // Heading is wrapped into 0–360, and pitch is normalized by ToPitchAngle.
                    m_oMoveFollowUnitData.m_fTheta = (float)BlockDefine.To360Angle(m_oMoveFollowUnitData.m_fTheta + fSteerThetaAngle);
                    m_oMoveFollowUnitData.m_fPhi = (float)BlockDefine.ToPitchAngle(m_oMoveFollowUnitData.m_fPhi + fSteerPhiAngle);

                    // The step is split into a vertical part (sine of pitch) and a horizontal part
                    // (cosine of pitch). Height rises by the vertical part / 100, unless a track
                    // range fixes it.
                    double fZ = fZongDistance * BlockDefine.PolarSin(m_oMoveFollowUnitData.m_fPhi);
                    double fLegDistance = fZongDistance * BlockDefine.PolarCos(m_oMoveFollowUnitData.m_fPhi);

                    if (m_oMoveFollowUnitData.m_oTrackRange != null)
                    {
                        m_fAirHeight = m_oMoveFollowUnitData.m_fStartAirHeight + fOffsetScale;
                    }
                    else
                    {
                        m_fAirHeight += (float)fZ / 100;
                    }

                    // The horizontal part is applied along the heading; a negative speed moves the
                    // unit backwards along it.
                    m_oCurPos = BlockDefine.GetLinePos(m_oCurPos, m_oMoveFollowUnitData.m_fTheta, (float)fLegDistance * (m_oMoveFollowUnitData.m_fSpeed < 0 ? -1 : 1));
                }
            }

            // Units with IgnoreBlock skip block clipping, unit collision and the floor check.
            if (!m_pUnitBase.IgnoreBlock())
            {
                // Floor height at the starting point; GetMaxLineMove then shortens m_oCurPos to
                // how far the line from oKeepPos can go at that height.
                float fOriFeetHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, oKeepPos.m_fX, oKeepPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                    
                m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oKeepPos, fOriFeetHeight, ref m_oCurPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);

                // If the unit ends closer to the followed unit than their summed collide radii
                // (Distance2 / 10000 compared with the squared sum), it is placed on that contact
                // circle on oKeepPos's side and clipped again.
                if (!m_oMoveFollowUnitData.m_bIsIgnoreUnitColide && m_oMoveFollowUnitData.m_pFollowUnitBase != null && m_oMoveFollowUnitData.m_pFollowUnitBase.IsInScene)
                {
                    double fFollowDis = BlockDefine.Distance2(m_oMoveFollowUnitData.m_pFollowUnitBase.MoveController.BaseMoveController.CurPos, m_oCurPos) / 10000;
                    float fFollowUnitRadius = m_oMoveFollowUnitData.m_pFollowUnitBase.ColideRadius();
                    float fSelfRadius = m_pUnitBase.ColideRadius();
                    double fFollowBorderDis = (fFollowUnitRadius + fSelfRadius) * (fFollowUnitRadius + fSelfRadius);
                    if (fFollowDis < fFollowBorderDis)
                    {
                        float fTargetAngle = BlockDefine.GetAngle(m_oMoveFollowUnitData.m_pFollowUnitBase.MoveController.BaseMoveController.CurPos, oKeepPos);
                        m_oCurPos = BlockDefine.GetLinePos(m_oMoveFollowUnitData.m_pFollowUnitBase.MoveController.BaseMoveController.CurPos, fTargetAngle, (fFollowUnitRadius + fSelfRadius) * 100);
                        m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oKeepPos, fOriFeetHeight, ref m_oCurPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);
                    }
                }
                
                // The unit may not sink below the floor at its new point. Touching the floor also
                // cancels a downward pitch so steering does not keep diving.
                float fFixFeetHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                
                if (m_fAirHeight < fFixFeetHeight)
                {
                    m_fAirHeight = fFixFeetHeight;
                    if (m_oMoveFollowUnitData.m_fPhi < 0)
                    {
                        m_oMoveFollowUnitData.m_fPhi = 0;
                    }
                }
            }

            // The line is checked again at the current air height on a copy. If the copy was
            // shortened, the path crosses a block. In the air, OnBulletCrossingBlock is raised. On
            // the ground without m_bConstSpeed, the move stops and the frame ends here.
            CFloatVector2 lastCurPos = m_oCurPos;

            m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oKeepPos, m_fAirHeight, ref lastCurPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);

            if (m_oCurPos != lastCurPos)
            {
                if (InAir)
                {
                    m_pSceneBase.SceneCallBack.OnBulletCrossingBlock(m_pUnitBase);
                }
                else
                {
                    if (!m_oMoveFollowUnitData.m_bConstSpeed)
                    {
                        _RealyStopFirstMove();
                        return;
                    }
                }
            }

            // AISteer ends once the facing is within 5 degrees of the target bearing, or at the
            // stop time. OnAISteerEnd is called at once, not queued.
            if (m_eMoveType == EMoveType.AISteer)
            {
                if (BlockDefine.GetAngleDistance(BlockDefine.GetAngle(m_oCurPos, targetPos), FaceDirection) <= 5 || dwStopPassTimeStamp == 0)
                {
                    _RealyStopFirstMove();
                    m_pSceneBase.SceneCallBack.OnAISteerEnd(m_pUnitBase);
                    return;
                }
            }

            // Straight modes face the target, keeping the old facing when exactly on it; steered
            // flight faces its heading m_fTheta.
            m_fFaceDirection = m_oMoveFollowUnitData.m_fSteer == 0 ? (m_oCurPos != targetPos ? BlockDefine.GetAngle(ref m_oCurPos, ref targetPos) : m_fFaceDirection) : m_oMoveFollowUnitData.m_fTheta;

            // Displayed pitch is 0 for m_bNofly. Straight modes use the pitch of the height gap
            // over the gap; steered flight uses m_fPhi.
            if (m_oMoveFollowUnitData.m_bNofly)
            {
                m_fAirPhi = 0;
            }
            else
            {
                if (m_oMoveFollowUnitData.m_fSteer == 0)
                {
                    m_fAirPhi = BlockDefine.GetPitchAngle((float)(fCurFollowHeight * 100), (float)fCurFollowDistance);
                }
                else
                {
                    m_fAirPhi = m_oMoveFollowUnitData.m_fPhi;
                }
            }

            _UpdateWaitStopFace();

            // Arrival also needs no height gap. FollowUnitArrive is queued only when a handler is
            // attached, and _DoMoveEvent fires it later.
            if (bArriveTarget || fCurFollowDistance < 0 || BlockDefine.zero(fCurFollowDistance))
            {
                if (BlockDefine.zero(fCurFollowHeight))
                {
                    if (OnFollowUnitArrive != null)
                    {
                        m_oVecMoveEvent.Add(EMoveEventType.FollowUnitArrive);
                    }

                    if (m_oMoveFollowUnitData.m_bArriveStop)
                    {
                        _RealyStopFirstMove();
                    }
                }
            }

            // At the stop time the move ends whether or not the target was reached.
            if (dwStopPassTimeStamp == 0)
            {
                _RealyStopFirstMove();
            }
        }

        /// <summary>
        /// Changes the turn rate of a running follow move; it returns false only when not in follow
        /// mode. Steer 0 switches later frames to straight-line motion.
        /// </summary>
        public bool ChangeFollowSteer(float fSteer)
        {
            if (m_eMoveMode != EBaseMoveMode.MoveFollowUnit)
            {
                return false;
            }

            if (m_oMoveFollowUnitData.m_fSteer == fSteer)
            {
                return true;
            }

            m_oMoveFollowUnitData.m_fSteer = fSteer;
            return true;
        }

        /// <summary>
        /// Changes the speed of a running follow move; it returns false only when not in follow
        /// mode. In steered flight, the sign of the speed chooses forward or backward along the
        /// heading.
        /// </summary>
        public bool ChangeFollowSpeed(float fSpeed)
        {
            if (m_eMoveMode != EBaseMoveMode.MoveFollowUnit)
            {
                return false;
            }

            if (m_oMoveFollowUnitData.m_fSpeed == fSpeed)
            {
                return true;
            }

            m_oMoveFollowUnitData.m_fSpeed = fSpeed;
            return true;
        }

        /// <summary>
        /// Fires queued events in queue order; duplicates fire once each, and events with no
        /// handler are dropped. The queue is swapped with the spare list before the loop. Handlers
        /// that queue new events therefore add to the fresh list, not the one being enumerated
        /// (which List would reject), and those events fire on the next call.
        /// </summary>
        private void _DoMoveEvent()
        {
            if (m_oVecMoveEvent.Count > 0)
            {
                m_oVecMoveEventCopy.Clear();
                List<EMoveEventType> tmp = m_oVecMoveEvent;
                m_oVecMoveEvent = m_oVecMoveEventCopy;
                m_oVecMoveEventCopy = tmp;
                foreach (EMoveEventType item in m_oVecMoveEventCopy)
                {
                    switch (item)
                    {
                        case EMoveEventType.StartMove:
                            if (OnStartMove != null)
                            {
                                OnStartMove(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.MoveStateChange:
                            if (OnMoveStateChange != null)
                            {
                                OnMoveStateChange(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.StopMove:
                            if (OnStopMove != null)
                            {
                                OnStopMove(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.FollowUnitArrive:
                            if (OnFollowUnitArrive != null)
                            {
                                OnFollowUnitArrive(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.DashCharge:
                            if (OnDashCharge != null)
                            {
                                OnDashCharge(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.DashBrake:
                            if (OnDashBrake != null)
                            {
                                OnDashBrake(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.DashStiff:
                            if (OnDashStiff != null)
                            {
                                OnDashStiff(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.AIChargeStop:
                            if (OnAIChargeStop != null)
                            {
                                OnAIChargeStop(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.NavigateStop:
                            if (OnNavigateStop != null)
                            {
                                OnNavigateStop(m_pUnitBase);
                            }
                            break;
                        case EMoveEventType.AlongUnitMove:
                            if (OnAlongUnitMove != null)
                            {
                                OnAlongUnitMove(m_pUnitBase);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// After the direction update and the vector step, the direction move is re-based at the
        /// new position. Its remaining duration, start point and time are reset, and the
        /// per-segment state is cleared.
        /// </summary>
        public void _UpdateMoveByDirectionWithVector(uint dwCurTimeStamp)
        {
            // Remaining duration is start + duration − now, taken before the vector step runs.
            uint dwDurationLeftTimeStamp = m_oMoveByDirectionData.m_dwControlRunStartLocalTimeStamp + m_oMoveByDirectionData.m_dwDurationTime - dwCurTimeStamp;
            _StartMoveByVectorUpdate(dwCurTimeStamp);
            if (dwDurationLeftTimeStamp > 0)
            {
                m_oMoveByDirectionData.m_dwDurationTime = dwDurationLeftTimeStamp;
                m_oMoveByDirectionData.m_nCurDirOffset = 0;
                m_oMoveByDirectionData.m_bAlongWallFail = false;
                m_oMoveByDirectionData.m_oControlRunStartPos = m_oCurPos;
                m_oMoveByDirectionData.m_dwControlRunStartLocalTimeStamp = dwCurTimeStamp;
                m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = 0;
                m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = 0;
                // Per-segment deltas for a segment of length sm_fMinCheckDistance along the
                // control direction.
                m_oMoveByDirectionData.m_fDiscreteSegmentDeltaX = BlockDefine.sm_fMinCheckDistance * BlockDefine.Cos(m_oMoveByDirectionData.m_fControlRunDirection);
                m_oMoveByDirectionData.m_fDiscreteSegmentDeltaY = BlockDefine.sm_fMinCheckDistance * BlockDefine.Sin(m_oMoveByDirectionData.m_fControlRunDirection);
            }
        }

        /// <summary>
        /// After the vector step, the track move's stop point becomes the current position.
        /// </summary>
        public void _UpdateMoveByTrackWithVector(uint dwCurTimeStamp)
        {
            _StartMoveByVectorUpdate(dwCurTimeStamp);
            if (m_oMoveByTrackData != null)
            {
                m_oMoveByTrackData.m_oStopPos = m_oCurPos;
            }
        }

        /// <summary>
        /// Remaining time and distance are read before the vector step. If both are left (distance
        /// over 0.01), the constant-speed move restarts from the new position in the same direction
        /// for that distance; otherwise only the stop point is set to the current position.
        /// </summary>
        public void _UpdateMoveToDestByConstSpeedWithVector(uint dwCurTimeStamp)
        {
            uint dwDurationLeftTimeStamp = GetRemainTime();
            double fDurationLeftDistance = m_oMoveToDestSpeedData.m_fTotalDistance - m_oMoveToDestSpeedData.m_fCurTotalDistance;
            _StartMoveByVectorUpdate(dwCurTimeStamp);
            if (m_oMoveToDestSpeedData != null)
            {
                if (dwDurationLeftTimeStamp > 0 && fDurationLeftDistance > 0.01)
                {
                    m_oMoveToDestSpeedData.m_oStartPos = m_oCurPos;
                    m_oMoveToDestSpeedData.m_oStopPos = BlockDefine.GetLinePos(m_oCurPos, m_oMoveToDestSpeedData.m_fMoveDirection, (float)fDurationLeftDistance);
                    m_oMoveToDestSpeedData.m_fTotalDistance = fDurationLeftDistance;
                    m_oMoveToDestSpeedData.m_fCurTotalDistance = 0;
                    m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp = dwCurTimeStamp;
                }
                else
                {
                    m_oMoveToDestSpeedData.m_oStopPos = m_oCurPos;
                }
            }
        }

        /// <summary>
        /// A body part copies its position, height, facing and pitch from GetBodyPartPos each
        /// frame. In Stop mode its offsets are zeroed. In follow mode,
        /// _StartBodyPartFollowMoveUpdate then runs. Other modes only skip the copy.
        /// </summary>
        private void _UpdateBodyPart(uint dwCurTimeStamp)
        {
            CFloatVector2 pos = new CFloatVector2();
            float airHeight = 0;
            float faceDirection = 0;
            float fAirPhi = 0;

            m_pSceneBase.SceneCallBack.GetBodyPartPos(m_pUnitBase, out pos, out airHeight, out faceDirection, out fAirPhi);

            //更新位置信息
            switch (m_eMoveMode)
            {
                case EBaseMoveMode.Stop:
                    m_oCurPos = pos;
                    m_fAirHeight = airHeight;
                    m_fFaceDirection = faceDirection;
                    m_fAirPhi = fAirPhi;
                    m_oBodyPartPosData.m_fDistance = 0;
                    m_oBodyPartPosData.m_fYawAngle = 0;
                    m_oBodyPartPosData.m_fPitchAngle = 0;
                    m_oBodyPartPosData.m_fFaceOffset = 0;
                    m_oBodyPartPosData.m_fPhiOffset = 0;
                    break;
                case EBaseMoveMode.MoveFollowUnit:
                    m_oCurPos = pos;
                    m_fAirHeight = airHeight;
                    m_fFaceDirection = faceDirection;
                    m_fAirPhi = fAirPhi;
                    _StartBodyPartFollowMoveUpdate(dwCurTimeStamp);
                    break;
            }
        }

        /// <summary>
        /// Main per-frame entry point; the order is the idle path or mode update, then the vector
        /// overlay, lock face, timestamp, standable position, and events.
        /// </summary>
        public void Update()
        {
            uint dwCurTimeStamp = m_pSceneBase.SceneCallBack.GetCurTimeStamp();
            // Time that has not moved forward does nothing, so a second call at the same timestamp
            // (as from FriendStopMove) is harmless.
            if (dwCurTimeStamp <= m_nLastUpdateTimeStamp)
            {
                return;
            }

            // The position from before this frame's movement is kept in m_oPrePos.
            m_oPrePos = m_oCurPos;

            bool bBodyPart = m_pSceneBase.SceneCallBack.IsBodyPart(m_pUnitBase);

            // Idle path: not moving, no vector move, not a body part. In priority order, it
            // resumes a durative move, or walks to a waiting server position, or applies a synced
            // facing once. Then it stamps the time and fires events.
            if (m_eMoveMode == EBaseMoveMode.Stop && m_oMoveByVectorData == null && !bBodyPart)
            {
                if (m_oDurativeMoveState.m_eBaseMoveMode != EBaseMoveMode.Stop)
                {
                    _RestartDurativeMove();
                }
                else
                {
                    if (m_oWaitStopMoveByServer.m_bHasWaitStopMove)
                    {
                        _StartMoveToServerPos();
                    }
                    else if (m_oWaitStopMoveByServer.m_bHasSyncFace)
                    {
                        FaceTo(m_oWaitStopMoveByServer.m_fFace, true);
                        m_oWaitStopMoveByServer.m_bHasSyncFace = false;
                    }
                }
                m_nLastUpdateTimeStamp = dwCurTimeStamp;
                _DoMoveEvent();
                return;
            }

            // While smoothing runs, mode updates are skipped below, though body parts still follow
            // their host.
            if (m_oSmoothProcessData.m_bSmoothProcessing)
            {
                _UpdateSmoothProcess(dwCurTimeStamp);
            }

            uint dwPassTime = dwCurTimeStamp - m_nLastUpdateTimeStamp;

            // A body part takes its data object from the cache on first use and zeroes its
            // offsets.
            if (bBodyPart && dwPassTime > 0)
            {
                if (m_oBodyPartPosData == null)
                {
                    m_oBodyPartPosData = m_pSceneBase.BodyPartPosDataCacheMgr.GetObj();
                    m_oBodyPartPosData.m_fDistance = 0;
                    m_oBodyPartPosData.m_fYawAngle = 0;
                    m_oBodyPartPosData.m_fPitchAngle = 0;
                    m_oBodyPartPosData.m_fFaceOffset = 0;
                    m_oBodyPartPosData.m_fPhiOffset = 0;
                }
                _UpdateBodyPart(dwCurTimeStamp);
            }
            else
            {
                if (!m_oSmoothProcessData.m_bSmoothProcessing && dwPassTime > 0)
                {
                    switch (m_eMoveMode)
                    {
                        case EBaseMoveMode.StartMoveByDirection:
                            _StartMoveByDirectionUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.VertexMove:
                            _VertexMoveUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.AgentMove:
                            _AgentMoveUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.MultiBaseMove:
                            _MultiTrackUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.FreeFall:
                            _FreeFallUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.MoveByTrack:
                            _MoveByTrackUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.SpiralMove:
                            _SpiralMoveUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.MoveToDestByConstSpeed:
                            _MoveToDestByConstSpeedUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.StartMoveByPath:
                            _StartMoveByPathUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.MoveFollowUnit:
                            _StartMoveFollowUnitUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.StartNavigateMoveToDest:
                            _StartNavigateMoveToDestUpdate(dwCurTimeStamp);
                            break;
                        case EBaseMoveMode.StartNavigateMoveFollowUnit:
                            _StartNavigateMoveFollowUnitUpdate(dwCurTimeStamp);
                            break;
                    }

                    // The vector overlay runs after the mode update. Path and navigate moves are
                    // stopped first so that only the vector moves the unit. Direction, track and
                    // constant-speed moves are re-based afterward.
                    if (m_oMoveByVectorData != null)
                    {
                        switch (m_eMoveMode)
                        {
                            case EBaseMoveMode.StartMoveByDirection:
                                _UpdateMoveByDirectionWithVector(dwCurTimeStamp);
                                break;
                            case EBaseMoveMode.MoveByTrack:
                                _UpdateMoveByTrackWithVector(dwCurTimeStamp);
                                break;
                            case EBaseMoveMode.MoveToDestByConstSpeed:
                                _UpdateMoveToDestByConstSpeedWithVector(dwCurTimeStamp);
                                break;
                            case EBaseMoveMode.StartMoveByPath:
                                _RealyStopFirstMove();
                                _StartMoveByVectorUpdate(dwCurTimeStamp);
                                break;
                            case EBaseMoveMode.MoveFollowUnit:
                                _StartMoveByVectorUpdate(dwCurTimeStamp);
                                break;
                            case EBaseMoveMode.StartNavigateMoveToDest:
                                _RealyStopFirstMove();
                                _StartMoveByVectorUpdate(dwCurTimeStamp);
                                break;
                            case EBaseMoveMode.StartNavigateMoveFollowUnit:
                                _RealyStopFirstMove();
                                _StartMoveByVectorUpdate(dwCurTimeStamp);
                                break;
                            default:
                                _StartMoveByVectorUpdate(dwCurTimeStamp);
                                break;
                        }

                    }
                }
            }

            // Lock face turns the facing toward the locked unit, or to m_fFixLockFace when locked
            // on itself. The turn is at most the steer for the elapsed time and overrides the
            // mode's facing.
            if (m_dwLockFaceUnitID != 0)
            {
                CUnitBase unitBase = m_pUnitBase.SceneBase.SceneCallBack.GetUnit(m_dwLockFaceUnitID);
                if (unitBase != null)
                {
                    float fAngle = m_fFaceDirection;
                    if (unitBase == m_pUnitBase)
                    {
                        fAngle = m_fFixLockFace;
                    }
                    else
                    {
                        fAngle = BlockDefine.GetAngle(RealCurPos, unitBase.MoveController.RealCurPos);
                    }

                    // The elapsed time here relies on m_nLastUpdateTimeStamp still holding the
                    // previous frame's time, so this must run before it is updated.
                    float fSteer = BlockDefine.GetSteerDiffAngle(m_fLockFaceDirection, fAngle, m_fLockFaceSteer, dwCurTimeStamp - m_nLastUpdateTimeStamp);
                    m_fLockFaceDirection = m_fFaceDirection = (float)BlockDefine.To360Angle(m_fLockFaceDirection + fSteer);
                }
            }

            m_nLastUpdateTimeStamp = dwCurTimeStamp;

            // m_oCurCanStandPos is refreshed when HasBlock is false, IsUnderGrounded is false, or
            // the unit is in the air.
            if (!m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref m_oCurPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) ||
                !m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) ||
                InAir)
            {
                m_oCurCanStandPos = m_oCurPos;
            }

            // Events queued during this frame fire now, after position and facing are final.
            _DoMoveEvent();
        }

        /// <summary>
        /// Brings the position up to date, then clears the durative move, smoothing and waiting
        /// server move so none of them restarts. A moving unit is then stopped. It always returns
        /// true.
        /// </summary>
        public bool FriendStopMove()
        {
            Update();
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
            if (m_eMoveMode == EBaseMoveMode.Stop && m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.Stop)
            {
                return true;
            }

            _RealyStopFirstMove();
            return true;
        }

        /// <summary>
        /// Like FriendStopMove, but it also stops the vector move. It does nothing further only
        /// when already stopped and at zero off-floor height, so a stopped unit above the floor is
        /// still stopped. It always returns true.
        /// </summary>
        public bool ForceStopMove()
        {
            Update();
            m_oDurativeMoveState.m_eBaseMoveMode = EBaseMoveMode.Stop;
            m_oSmoothProcessData.m_bSmoothProcessing = false;
            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
            if (IsStopMove() && m_oDurativeMoveState.m_eBaseMoveMode == EBaseMoveMode.Stop 
                && BlockDefine.zero(m_pUnitBase.MoveController.GetOffFloorHeight()))
            {
                return true;
            }

            StopMoveByVector();
            _RealyStopFirstMove();
            return true;
        }

        /// <summary>
        /// Moves to the server-reported position once the wait sm_dwWaitStartMoveToServerPos has
        /// passed. While casting or still waiting, the flag stays set, so the idle path retries.
        /// </summary>
        public void _StartMoveToServerPos()
        {
            if (!m_oWaitStopMoveByServer.m_bHasWaitStopMove)
            {
                return;
            }

            // 技能施法过程中不能移动向服务器位置
            if (m_pUnitBase.SceneBase.SceneCallBack.IsCastingSkill(m_pUnitBase))
            {
                return;
            }
            
            if (m_pSceneBase.SceneCallBack.GetCurTimeStamp() - m_oWaitStopMoveByServer.m_dwStartTime <= sm_dwWaitStartMoveToServerPos)
            {
                return;
            }

            CFloatVector2 pos = new CFloatVector2(m_oWaitStopMoveByServer.m_fX, m_oWaitStopMoveByServer.m_fY);
            // Only a gap larger than sm_fSmoothProcessThreshold causes a run at Run speed; either
            // way the waiting flag is cleared below.
            if (BlockDefine.Distance2(m_oCurPos, pos) > sm_fSmoothProcessThreshold * sm_fSmoothProcessThreshold)
            {
                // m_bHasSyncFace is false during the MoveToDestByConstSpeed call and true after
                // it, so the idle path in Update applies m_fFace once the unit is stopped again.
                m_oWaitStopMoveByServer.m_bHasSyncFace = false;
                
                float fSpeed = m_pUnitBase.SceneBase.SceneCallBack.GetSpeed(m_pUnitBase, EMoveType.Run, 0, 0);
                MoveToDestByConstSpeed(m_pUnitBase.SceneBase.SceneCallBack.GetCurServerTimeStamp(), m_oCurPos, new CFloatVector2(m_oWaitStopMoveByServer.m_fX, m_oWaitStopMoveByServer.m_fY), false, m_oWaitStopMoveByServer.m_fFace, fSpeed, EMoveType.Run, 0, 0, true, true, false, 0);
                m_oWaitStopMoveByServer.m_bHasSyncFace = true;
            }

            m_oWaitStopMoveByServer.m_bHasWaitStopMove = false;
        }
    }
}
