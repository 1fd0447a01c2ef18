/*
 * Advances a unit's position each tick for several movement modes, and takes movement down when it
 * stops. Direction-controlled movement runs along a straight line checked in fixed-length
 * segments; when blocked, it slides along a wall segment set up by _SelectAlongWallInitDirection
 * and _StartNewAlongWall. Navigation-agent and multi-track modes copy or blend positions from
 * other sources instead. The stop paths shown here go through _RealyStopFirstMove: it returns the
 * mode's pooled data through _ReleaseMoveDataCache, resets the mode to Stop, queues move events
 * and may restart a durative move. _OnRealStopMove then settles the height and reports the stop.
 * Position (m_oCurPos), height (m_fAirHeight), pitch and facing are shared state that all of these
 * paths write.
 */
using System;
using OBBENOR.common;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        #region 移动实现

        /// <summary>
        /// Per-tick step for direction-controlled movement, with checks in a fixed order. Runs that
        /// have not started or have expired leave first. A floating check may end the run. An
        /// active wall-slide segment is advanced and returns. Only when no wall slide applies does
        /// the straight-line run advance. Straight-line progress is a total distance from
        /// m_oControlRunStartPos, so each tick recomputes its target from that total rather than
        /// from the previous position.
        /// </summary>
        private void _StartMoveByDirectionUpdate(uint dwCurTimeStamp)
        {
            // A start stamp at or after the current stamp means the run has not begun, so the unit
            // stays put this tick.
            if (this.m_oMoveByDirectionData.m_dwControlRunStartLocalTimeStamp >= dwCurTimeStamp)
                return;

            // uint.MaxValue marks an unlimited duration. Otherwise the run ends once the elapsed
            // time reaches it: start 1000 with duration 500 stops on the first tick at or after
            // 1500.
            if (this.m_oMoveByDirectionData.m_dwDurationTime != uint.MaxValue
                && dwCurTimeStamp >= this.m_oMoveByDirectionData.m_dwControlRunStartLocalTimeStamp + this.m_oMoveByDirectionData.m_dwDurationTime)
            {
                _RealyStopFirstMove();
                return;
            }

            // 检查空中高度，不允许浮空的玩家维持空中高度向前移动
            float fGroundHeight = this.m_pSceneBase.Get3DRectHeight(
                (int)m_pUnitBase.SampleNpcType,
                m_oCurPos.m_fX,
                m_oCurPos.m_fY,
                m_pSceneBase.DynamicBlockProxy);
            // Only a height above the ground by more than BlockDefine.zero's tolerance counts as
            // floating. Open-world scenes drop the unit to the ground and keep moving; other
            // scenes end the run.
            if ((m_fAirHeight > fGroundHeight) && !BlockDefine.zero(AirHeight - fGroundHeight))
            {
                if (m_pSceneBase.IsOpenWorld)
                {
                    m_fAirHeight = fGroundHeight;
                }
                else
                {
                    _RealyStopFirstMove();
                    return;
                }
            }

            // While the wall-slide failure flag is set, this method changes no position.
            if (this.m_oMoveByDirectionData.m_bAlongWallFail)
                return;

            // 移动过程同步一次服务器
            if (this.m_oMoveByDirectionData.m_bFromServer == false && this.m_oMoveByDirectionData.m_nCurDirOffset != 0
                    && dwCurTimeStamp - this.m_oMoveByDirectionData.m_dwLastSyncServerLocalTimerStamp > sm_dwAlongWallSyncIntervalTime)
            {
                // Only locally driven runs that are currently sliding along a wall are synced, and
                // at most once per sm_dwAlongWallSyncIntervalTime.
                this.m_pSceneBase.SceneCallBack.SyncMoveByDirectionState(m_pUnitBase, this.m_oMoveByDirectionData);
                // Stamping the sync time here is what throttles the next sync.
                this.m_oMoveByDirectionData.m_dwLastSyncServerLocalTimerStamp = dwCurTimeStamp;
            }

            // oPrePos is the position before any movement this tick. The wall-slide height clamps
            // use it as the line start for GetMaxLineMove, and the 1e9 height check restores it.
            CFloatVector2 oPrePos = m_oCurPos;
            // Elapsed milliseconds since the last update, adjusted by
            // GetRealPassTimeWithDilatation.
            uint dwPassTime = GetRealPassTimeWithDilatation(this.m_nLastUpdateTimeStamp, dwCurTimeStamp);
            // fAirMove is the height the unit may climb this tick: the horizontal distance
            // travelled times sm_fMaxSlope. For example, speed 300 per second, rate 1, 100 ms and
            // slope 1 give 30. The block and ground checks below are run at m_fAirHeight +
            // fAirMove.
            float fAirMove = this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * dwPassTime / 1000f * sm_fMaxSlope;
            // A dash loses height at sm_fDashFallSpeed per second. Landing clamps the unit to the
            // ground and levels the pitch; otherwise GetPitchAngle derives the pitch from the fall
            // rate and the horizontal speed.
            if (this.m_eMoveType == EMoveType.Dash)
            {
                // Example: fall speed 500 per second over 40 ms lowers the height by 20.
                this.m_fAirHeight -= dwPassTime * sm_fDashFallSpeed / 1000f;
                if (this.m_fAirHeight < fGroundHeight)
                {
                    this.m_fAirHeight = fGroundHeight;
                    this.m_fAirPhi = 0;
                }
                else
                {
                    this.m_fAirPhi = BlockDefine.GetPitchAngle(-sm_fDashFallSpeed / 1000f * 100f,
                        this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate);
                }
            } //if (this.m_eMoveType == EMoveType.Dash)

            // The do/while(false) block lets break leave the wall-slide branch and fall through to
            // the straight-line code when a renewed wall segment comes back with no direction
            // offset.
            do
            {
                // A non-zero m_nCurDirOffset means the unit is sliding along a wall rather than
                // running straight.
                if (this.m_oMoveByDirectionData.m_nCurDirOffset != 0)
                {
                    // The direction is re-chosen at most once per
                    // sm_dwSelectAlongWallIIntervalTime, measured with the scene's current stamp
                    // rather than with dwCurTimeStamp.
                    if (this.m_pSceneBase.SceneCallBack.GetCurTimeStamp() - this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp > sm_dwSelectAlongWallIIntervalTime)
                    {
                        // fSpeed is the distance covered in sm_nMinAlongWallMoveIntervalTime at
                        // the current speed and rate. It is passed to both the selection and the
                        // segment setup.
                        float fSpeed = (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * sm_nMinAlongWallMoveIntervalTime);
                        Boolean reSelectDir = this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp == 0
                                            || this.m_pSceneBase.SceneCallBack.GetCurTimeStamp() - this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp > sm_dwSelectAlongWallIIntervalTime
                                            || m_pUnitBase.SceneBase.GetColideUnit(m_pUnitBase) != null;
                        // 重新选径
                        if (reSelectDir) // 如果存在碰撞，则重新选径
                        {
                            // The selection writes the new offset straight into m_nCurDirOffset
                            // through out, and it probes at the height including the climb
                            // allowance.
                            _SelectAlongWallInitDirection(m_oCurPos, m_fAirHeight + fAirMove, this.m_oMoveByDirectionData.m_fControlRunDirection, out this.m_oMoveByDirectionData.m_nCurDirOffset, fSpeed);
                            this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp = this.m_pSceneBase.SceneCallBack.GetCurTimeStamp();
                            _StartNewAlongWall(fSpeed);
                        }

                        // A failed segment setup ends this tick with no movement.
                        if (this.m_oMoveByDirectionData.m_bAlongWallFail)
                            return;
                    }

                    // Tested again because the reselection above may have written a zero offset.
                    if (this.m_oMoveByDirectionData.m_nCurDirOffset != 0)
                    {
                        // Progress along the current wall segment: the stored progress plus this
                        // tick's travel, scaled by m_fAlongWallSpeedXiShu.
                        double fHaveMovDis = this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance + (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * dwPassTime * this.m_oMoveByDirectionData.m_fAlongWallSpeedXiShu);
                        // A segment is renewed once its minimum slide time has passed or when this
                        // tick would overshoot its length.
                        if (this.m_oMoveByDirectionData.m_dwStartAlongWallLocalTimeStamp + sm_nMinAlongWallMoveIntervalTime < dwCurTimeStamp
                                || fHaveMovDis > this.m_oMoveByDirectionData.m_fAlongWallTotalDistance)
                        {
                            // 绕墙结束
                            // 重新选径，计算新的绕墙路径
                            float fSpeed = (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * sm_nMinAlongWallMoveIntervalTime);
                            _StartNewAlongWall(fSpeed);
                            if (this.m_oMoveByDirectionData.m_bAlongWallFail)
                                return;

                            // The renewed segment has no sideways offset, so break hands this tick
                            // to the straight-line code below.
                            if (this.m_oMoveByDirectionData.m_nCurDirOffset == 0)
                            {
                                break;
                            }
                        }// if (this.m_oMoveByDirectionData.m_dwStartAlongWallLocalTimeStamp + sm_nMinAlongWallMoveIntervalTime < dwCurTimeStamp

                        // 沿绕墙路径移动
                        fHaveMovDis = this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance + (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * dwPassTime * this.m_oMoveByDirectionData.m_fAlongWallSpeedXiShu);
                        // Progress is recomputed after a possible renewal so that it is measured
                        // against the current segment's stored values.
                        if (fHaveMovDis >= this.m_oMoveByDirectionData.m_fAlongWallTotalDistance)
                        {
                            // Reaching or passing the segment length snaps the unit to the stop
                            // point and stores the full length, so the next tick's overshoot test
                            // renews the segment.
                            this.m_oCurPos = this.m_oMoveByDirectionData.m_oAlongWallStopPos;
                            this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance = this.m_oMoveByDirectionData.m_fAlongWallTotalDistance;
                            return;
                        }
                        else
                        {
                            // Linear interpolation along the segment: with start (0,0), stop
                            // (100,0), length 100 and progress 25, the unit lands at (25,0).
                            this.m_oCurPos.m_fX = (float)(this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fX
                                + (this.m_oMoveByDirectionData.m_oAlongWallStopPos.m_fX - this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fX) * (fHaveMovDis / this.m_oMoveByDirectionData.m_fAlongWallTotalDistance));
                            this.m_oCurPos.m_fY = (float)(this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fY
                                + (this.m_oMoveByDirectionData.m_oAlongWallStopPos.m_fY - this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fY) * (fHaveMovDis / this.m_oMoveByDirectionData.m_fAlongWallTotalDistance));
                            this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance = (float)fHaveMovDis;

                            float fGroundHeight2 = this.m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                            // When the ground at the new spot is above the unit and lies beyond
                            // even the climb allowance, GetMaxLineMove shortens the move from
                            // oPrePos toward m_oCurPos. In either case the height is then taken
                            // from the ground at the final position.
                            if (m_fAirHeight < fGroundHeight2)
                            {
                                if (m_fAirHeight + fAirMove < fGroundHeight2)
                                    m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oPrePos,
                                        m_fAirHeight + fAirMove, ref m_oCurPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);
                                m_fAirHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                            }
                            // A wall-slide tick never continues into the straight-line code.
                            return;
                        }
                    }//if (this.m_oMoveByDirectionData.m_nCurDirOffset != 0)
                } //if (this.m_oMoveByDirectionData.m_nCurDirOffset != 0)
            }
            while (false);

            // A negative index stored at the end of an earlier tick (such as the -1 result handled
            // below) sends this tick to wall-slide selection before any straight run.
            if (this.m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex < 0)
            {
                // 每移动一次
                float fSpeed = (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * sm_nMinAlongWallMoveIntervalTime);
                // A new direction is chosen when none has been chosen since the last clear
                // straight step (the stamp is reset to 0 there), when the interval has passed, or
                // when GetColideUnit reports an overlapping unit.
                if (this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp == 0
                            || this.m_pSceneBase.SceneCallBack.GetCurTimeStamp() - this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp > sm_dwSelectAlongWallIIntervalTime
                            || m_pUnitBase.SceneBase.GetColideUnit(m_pUnitBase) != null)
                {
                    // 重新选径
                    _SelectAlongWallInitDirection(m_oCurPos, m_fAirHeight + fAirMove, this.m_oMoveByDirectionData.m_fControlRunDirection, out this.m_oMoveByDirectionData.m_nCurDirOffset, fSpeed);
                    this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp = this.m_pSceneBase.SceneCallBack.GetCurTimeStamp();
                    _StartNewAlongWall(fSpeed);
                }

                if (this.m_oMoveByDirectionData.m_bAlongWallFail)
                    return;

                // With an offset, the unit slides along the new segment exactly as in the branch
                // above and returns. With zero, it falls through to the straight-line run.
                if (this.m_oMoveByDirectionData.m_nCurDirOffset != 0)
                {
                    float fHaveMovDis = this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance + (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * dwPassTime * this.m_oMoveByDirectionData.m_fAlongWallSpeedXiShu);
                    if (fHaveMovDis >= this.m_oMoveByDirectionData.m_fAlongWallTotalDistance)
                    {
                        this.m_oCurPos = this.m_oMoveByDirectionData.m_oAlongWallStopPos;
                        this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance = this.m_oMoveByDirectionData.m_fAlongWallTotalDistance;
                        return;
                    }
                    else
                    {
                        this.m_oCurPos.m_fX = this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fX
                            + (this.m_oMoveByDirectionData.m_oAlongWallStopPos.m_fX - this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fX) * (float)(fHaveMovDis / this.m_oMoveByDirectionData.m_fAlongWallTotalDistance);
                        this.m_oCurPos.m_fY = this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fY
                            + (this.m_oMoveByDirectionData.m_oAlongWallStopPos.m_fY - this.m_oMoveByDirectionData.m_oAlongWallStartPos.m_fY) * (float)(fHaveMovDis / this.m_oMoveByDirectionData.m_fAlongWallTotalDistance);
                        this.m_oMoveByDirectionData.m_fLastAlongWallUpdateDistance = (float)fHaveMovDis;

                        float fGroundHeight3 = this.m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                        if (m_fAirHeight < fGroundHeight3)
                        {
                            if (m_fAirHeight + fAirMove < fGroundHeight3)
                                m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oPrePos,
                                    m_fAirHeight + fAirMove, ref m_oCurPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);
                            m_fAirHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                        }
                        return;
                    }
                }//if (this.m_oMoveByDirectionData.m_nCurDirOffset != 0)
            }

            // The total distance from the run's start: the stored progress plus this tick's
            // travel.
            double fTotalMoveDis = this.m_oMoveByDirectionData.m_fLastControlRunUpdateDistance + (float)(this.m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, this.MoveType, this.m_dwMoveSubType) * this.m_oMoveByDirectionData.m_fSpeedRate * dwPassTime);
            // The number of sm_fMinCheckDistance segments covering that distance, counting a
            // partial one: a total of 250 with segment length 100 gives (int)(2.5 + 1) = 3.
            int nNowBlockCheckCount = (int)(fTotalMoveDis / BlockDefine.sm_fMinCheckDistance + 1);
            int nDisCheckedIndex = 0;
            // Only segments not yet checked on earlier ticks are checked, from the stored index +
            // 1 up to the new count. Units that ignore blocks treat every segment as clear.
            if (this.m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex < nNowBlockCheckCount)
            {
                if (!m_pUnitBase.IgnoreBlock())
                    nDisCheckedIndex = m_pSceneBase.CheckDiscreteLineMove((int)m_pUnitBase.SampleNpcType, this.m_oMoveByDirectionData.m_oControlRunStartPos.m_fX, this.m_oMoveByDirectionData.m_oControlRunStartPos.m_fY, m_fAirHeight + fAirMove,
                        this.m_oMoveByDirectionData.m_fDiscreteSegmentDeltaX, this.m_oMoveByDirectionData.m_fDiscreteSegmentDeltaY,
                        this.m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex + 1, nNowBlockCheckCount, m_pSceneBase.DynamicBlockProxy);
                else
                    nDisCheckedIndex = nNowBlockCheckCount;
            }
            else
            {
                // The stored index already reaches this count, so nothing new is checked.
                nDisCheckedIndex = nNowBlockCheckCount;
            }

            // outVector2 keeps the pre-move position for the final height clamp; vector2 becomes
            // the full target.
            CFloatVector2 outVector2 = m_oCurPos;
            CFloatVector2 vector2 = m_oCurPos;
            // m_fDiscreteSegmentDeltaX/Y is the displacement of one check segment, so dividing by
            // sm_fMinCheckDistance gives the displacement per unit of distance. With delta
            // (100,0), segment length 100 and total 250, the target is start + (250,0).
            vector2.m_fX = (float)(this.m_oMoveByDirectionData.m_oControlRunStartPos.m_fX + fTotalMoveDis * this.m_oMoveByDirectionData.m_fDiscreteSegmentDeltaX / BlockDefine.sm_fMinCheckDistance);
            vector2.m_fY = (float)(this.m_oMoveByDirectionData.m_oControlRunStartPos.m_fY + fTotalMoveDis * this.m_oMoveByDirectionData.m_fDiscreteSegmentDeltaY / BlockDefine.sm_fMinCheckDistance);

            // 完全可以前进下一步
            if (nDisCheckedIndex == nNowBlockCheckCount
                && !m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, vector2.m_fX, vector2.m_fY, m_fAirHeight + fAirMove, m_pSceneBase.DynamicBlockProxy))
            {
                // The target is taken only when every segment passed and the spot is not under
                // ground at the climb height. Resetting the selection stamp to 0 makes the next
                // blocked tick choose a wall direction at once.
                m_oCurPos = vector2;
                this.m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = fTotalMoveDis;
                this.m_oMoveByDirectionData.m_dwLastSelectAlongWallDirLocalTimeStamp = 0;
            }
            else
            {
                // When blocked part way, the unit falls back to the boundary of segment
                // nDisCheckedIndex, but only if that lies beyond the progress already made (the
                // 0.01 margin absorbs float noise); otherwise it stays put. Example: segment
                // length 100, index 2 and progress 150 move the unit to start + 2 × delta, with
                // progress 200.
                if (nDisCheckedIndex != -1 && (BlockDefine.sm_fMinCheckDistance * nDisCheckedIndex > this.m_oMoveByDirectionData.m_fLastControlRunUpdateDistance + 0.01))
                {
                    this.m_oCurPos.m_fX = (float)(this.m_oMoveByDirectionData.m_oControlRunStartPos.m_fX + this.m_oMoveByDirectionData.m_fDiscreteSegmentDeltaX * nDisCheckedIndex);
                    this.m_oCurPos.m_fY = (float)(this.m_oMoveByDirectionData.m_oControlRunStartPos.m_fY + this.m_oMoveByDirectionData.m_fDiscreteSegmentDeltaY * nDisCheckedIndex);
                    this.m_oMoveByDirectionData.m_fLastControlRunUpdateDistance = BlockDefine.sm_fMinCheckDistance * nDisCheckedIndex;
                }
            }

            // The same climb clamp as in the wall slide, with the pre-move position as the line
            // start.
            float fGroundHeight4 = this.m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
            if (m_fAirHeight < fGroundHeight4 && m_fAirHeight + fAirMove < fGroundHeight4)
                m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref outVector2,
                    m_fAirHeight + fAirMove, ref m_oCurPos, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);

            // On a straight-line tick, the height is always set from the ground at the final
            // position.
            m_fAirHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);

            // 错误检查
            if (this.m_fAirHeight > 1e9)
            {
                // A height above 1e9 is rejected: it is logged, and the unit goes back to its
                // position from the start of this tick.
                CLogProcessor.Instance().LOG_CRI("WALK BAD HEIGHT!!! {0}, {1}", m_oCurPos, m_fAirHeight);
                m_oCurPos = oPrePos;
                m_fAirHeight = this.m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
            }

            // Storing the check index lets the next tick resume checks where this one stopped; a
            // negative value routes that tick to wall-slide selection.
            this.m_oMoveByDirectionData.m_nCurControlRunHasCheckBlockIndex = nDisCheckedIndex;
        } //_StartMoveByDirectionUpdate

        #endregion

        #region 接口
        /// <summary>
        /// Places the unit directly at a given spot. A spot that is both reported by HasBlock and
        /// under ground is refused with false, and nothing changes. HasBlock receives vector2 by
        /// ref, and whatever it leaves there is what gets stored. The new spot also becomes
        /// m_oCurCanStandPos, the fallback that _OnRealStopMove restores. Unless bOnlySetPos is
        /// set, vector movement and the current move are stopped, which runs the full stop path.
        /// </summary>
        public bool SetPos(float fX, float fY, float fAirHeight, bool bNeedSyncToServer = true, bool bOnlySetPos = false)
        {
            CFloatVector2 vector2;
            vector2.m_fX = fX;
            vector2.m_fY = fY;
            if (this.m_pSceneBase.HasBlock((int)this.m_pUnitBase.SampleNpcType, ref vector2, fAirHeight, m_pSceneBase.DynamicBlockProxy)
                && m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, vector2.m_fX, vector2.m_fY, fAirHeight, m_pSceneBase.DynamicBlockProxy))
            {
                return false;
            }

            this.m_oCurPos = vector2;
            this.m_fAirHeight = fAirHeight;
            this.m_oCurCanStandPos = vector2;
            if (!bOnlySetPos)
            {
                this.StopMoveByVector();
                _RealyStopFirstMove();
            }
            return true;
        }
        #endregion

        #region 移动实现2
        /// <summary>
        /// Returns the current mode's pooled data object to the matching scene cache manager and
        /// nulls the reference so this controller stops using it. Modes without a case are left
        /// untouched. The switch reads m_eMoveMode, so this must run before the mode is reset.
        /// </summary>
        void _ReleaseMoveDataCache()
        {
            switch (m_eMoveMode)
            {
                case EBaseMoveMode.StartMoveByDirection:
                    this.m_pSceneBase.MoveByDirectionDataCacheMgr.Release<SMoveByDirectionData>(this.m_oMoveByDirectionData);
                    this.m_oMoveByDirectionData = null;
                    break;

                case EBaseMoveMode.VertexMove:
                    // Pulls the final agent position into m_oCurPos before the agent is stopped.
                    _VertexMoveUpdate(0);
                    CNavDynamicBlockProxy._StopAgent(m_pUnitBase.MoveController.AgentID);
                    break;

                case EBaseMoveMode.AgentMove:
                    CNavDynamicBlockProxy._StopAgent(m_pUnitBase.MoveController.AgentID);
                    this.m_pSceneBase.AgentMoveDataCacheMgr.Release<SAgentMoveData>(this.m_oAgentMoveData);
                    this.m_oAgentMoveData = null;
                    break;

                case EBaseMoveMode.MultiBaseMove:
                    // Sub-controllers are released recursively. Each one releases its own mode
                    // data, then Destructor runs, then the controller goes back to
                    // BaseMoveControllerCacheMgr. Each slot is nulled before the list is cleared.
                    for (int i = 0; i < this.m_oMultiBaseMoveData.m_dwBaseCount; i++)
                    {
                        m_oMultiBaseMoveData.m_oBaseMoveControllers[i]._ReleaseMoveDataCache();
                        m_oMultiBaseMoveData.m_oBaseMoveControllers[i].Destructor();
                        this.m_pSceneBase.BaseMoveControllerCacheMgr.Release<CBaseMoveController>(m_oMultiBaseMoveData.m_oBaseMoveControllers[i]);
                        m_oMultiBaseMoveData.m_oBaseMoveControllers[i] = null;
                    }
                    m_oMultiBaseMoveData.m_dwBaseCount = 0;
                    m_oMultiBaseMoveData.m_oBaseMoveControllers.Clear();
                    this.m_pSceneBase.MultiBaseMoveDataCacheMgr.Release<SMultiBaseMoveData>(this.m_oMultiBaseMoveData);
                    this.m_oMultiBaseMoveData = null;
                    break;

                case EBaseMoveMode.FreeFall:
                    this.m_pSceneBase.FreeFallDataCacheMgr.Release<SFreeFallData>(this.m_oFreeFallData);
                    m_oFreeFallData = null;
                    break;

                case EBaseMoveMode.MoveByTrack:
                    // The track range reference is dropped before the object goes back to the
                    // pool; the follow-unit case does the same.
                    m_oMoveByTrackData.m_oTrackRange = null;
                    this.m_pSceneBase.MoveByTrackDataCacheMgr.Release<SMoveByTrackData>(m_oMoveByTrackData);
                    m_oMoveByTrackData = null;
                    break;

                // 螺旋果实吸附
                case EBaseMoveMode.SpiralMove:
                    this.m_pSceneBase.SpiralMoveDataCacheMgr.Release<SSpiralMoveData>(m_oSpiralMoveData);
                    m_oSpiralMoveData = null;
                    break;

                // 单位朝目的地移动
                case EBaseMoveMode.MoveToDestByConstSpeed:
                    this.m_pSceneBase.MoveToDestSpeedDataCacheMgr.Release<SMoveToDestSpeedData>(m_oMoveToDestSpeedData);
                    m_oMoveToDestSpeedData = null;
                    break;

                case EBaseMoveMode.MoveFollowUnit:
                    m_oMoveFollowUnitData.m_oTrackRange = null;
                    this.m_pSceneBase.MoveFollowUnitDataCacheMgr.Release<SMoveFollowUnitData>(m_oMoveFollowUnitData);
                    m_oMoveFollowUnitData = null;
                    break;

                // 寻路移动
                case EBaseMoveMode.StartNavigateMoveToDest:
                    this.m_pSceneBase.NavigateMoveToDestCacheMgr.Release<SNavigateMoveToDest>(m_oNavigateMoveToDest);
                    m_oNavigateMoveToDest = null;
                    break;

                case EBaseMoveMode.StartNavigateMoveFollowUnit:
                    // A follower holding an angle around the followed unit gives it back if that
                    // unit still has a move controller. The flag is cleared so the pooled object
                    // does not carry it to its next user.
                    if (m_oNavigateMoveFollowUnit.m_bAngleToFollowUnitValid)
                    {
                        if (m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController != null)
                            m_oNavigateMoveFollowUnit.m_pFollowUnitBase.MoveController.BaseMoveController.ReleaseFollowAngle(m_oNavigateMoveFollowUnit.m_nAngleToFollowUnit);

                        m_oNavigateMoveFollowUnit.m_bAngleToFollowUnitValid = false;
                    }
                    this.m_pSceneBase.NavigateMoveFollowUnitCacheMgr.Release<SNavigateMoveFollowUnit>(m_oNavigateMoveFollowUnit);
                    m_oNavigateMoveFollowUnit = null;
                    break;
            }
        }

        /// <summary>
        /// Null-guarded, so a second call does nothing.
        /// </summary>
        void _ReleaseMoveByVectorCache()
        {
            if (m_oMoveByVectorData == null)
            {
                return;
            }

            m_pSceneBase.MoveByVectorDataCacheMgr.Release<SMoveByVectorData>(this.m_oMoveByVectorData);

            m_oMoveByVectorData = null;
        }

        /// <summary>
        /// Releases only the vector movement data; the mode-based move is untouched.
        /// </summary>
        public void StopMoveByVector()
        {
            if (this.m_oMoveByVectorData != null)
                this._ReleaseMoveByVectorCache();
        }

        /// <summary>
        /// Stops the current move. The previous type is captured through MoveType before the reset.
        /// m_eOldMoveType and m_dwLastStopMoveTime are written only on a real transition, so
        /// stopping an already stopped controller keeps the earlier record.
        /// </summary>
        void _RealyStopFirstMove()
        {
            EMoveType eOldMoveType = this.MoveType;
            if (this.m_eMoveType != EMoveType.Stop)
            {
                this.m_eOldMoveType = this.m_eMoveType;
                this.m_dwLastStopMoveTime = this.m_pSceneBase.SceneCallBack.GetCurServerTimeStamp();
            }

            // Data is released while m_eMoveMode still names the old mode.
            _ReleaseMoveDataCache();
            m_eMoveMode = EBaseMoveMode.Stop;
            m_eMoveType = EMoveType.Stop;
            m_dwMoveSubType = 0;
            if (m_pUnitBase.MoveController.BaseMoveController != this)
            {
                return;     // a MultiTrack sub-controller: the unit's own controller reports the stop
            }

            // 通知移动事件
            if (OnStopMove != null) {
                // Events are queued in m_oVecMoveEvent rather than raised here, and only when a
                // handler is subscribed.
                m_oVecMoveEvent.Add(EMoveEventType.StopMove);
            }
            if (OnMoveStateChange != null) {
                m_oVecMoveEvent.Add(EMoveEventType.MoveStateChange);
            }

            // 重新根据MoveByVectorData移动
            if (m_oMoveByVectorData == null)
            {
                // With no vector move pending, _RestartDurativeMove may start another move, which
                // is why the mode is tested again below.
                _RestartDurativeMove();
            }

            // The stop message is posted only if no move was restarted, the move that ended was
            // not a hit-back, skill move or small jump, and the unit ID is below 0x80000000.
            if (EBaseMoveMode.Stop == this.m_eMoveMode
                && eOldMoveType != EMoveType.HitBackStart
                && eOldMoveType != EMoveType.SkillMove
                && eOldMoveType != EMoveType.SmallJump
                && m_pUnitBase.UnitID < 0x80000000) // BossEnemy 不需要同步3D始终位置
            {
                _PosStopMove();
            }

            // Height settling and the stop sync come last, once the mode is final.
            _OnRealStopMove();
        }

        /// <summary>
        /// Acts only when the unit is stopped and does not ignore blocks. It restarts any durative
        /// move and pulls the unit back to m_oCurCanStandPos if it sits in a block under ground. It
        /// then settles the height of a living unit and sends SyncRealyStopMove. A living unit left
        /// floating outside a skill cast falls through FallToGround, and no stop sync is sent.
        /// </summary>
        void _OnRealStopMove()
        {
            // Casting a skill suppresses both the fall and the snap to ground when the unit hovers
            // above the ground.
            bool bMovableSkill = m_pUnitBase.SceneBase.SceneCallBack.IsCastingSkill(m_pUnitBase);

            if (IsStopMove() && !m_pUnitBase.IgnoreBlock())
            {
                // 当前还在动态碰撞中
                this._RestartDurativeMove();

                if (this.m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref m_oCurPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy)
                    && m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, this.AirHeight, m_pSceneBase.DynamicBlockProxy)
                    && !m_pUnitBase.IgnoreBlock())
                {
                    this.m_oCurPos = this.m_oCurCanStandPos;
                    this.m_fAirHeight = this.m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, this.m_oCurPos.m_fX, this.m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
                }

                if (!this.m_pUnitBase.SceneBase.SceneCallBack.IsDead(m_pUnitBase))
                {
                    // 最终检查当前高度
                    float fLastGroundHeight = this.m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, this.m_oCurPos.m_fX, this.m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);

                    // 更新空中高度
                    this.m_fAirPhi = 0;
                    // Below ground, or in any open-world scene, the unit is put on the ground.
                    if (this.m_fAirHeight < fLastGroundHeight || this.m_pSceneBase.IsOpenWorld)
                    {
                        this.m_fAirHeight = fLastGroundHeight;
                    }
                    else if (this.m_fAirHeight > fLastGroundHeight
                        && !BlockDefine.zero(this.m_fAirHeight - fLastGroundHeight)
                        && !bMovableSkill)
                    {
                        m_pUnitBase.MoveController.FallToGround(m_fAirHeight);
                        return;
                    }
                    else
                    {
                        if (!bMovableSkill)
                        {
                            this.m_fAirHeight = fLastGroundHeight;
                        }
                    }
                }

                // 发送停止消息
                m_pUnitBase.MoveController.ColideRunOnce = true;
                // The reported mode is always Stop, sent together with the current m_eMoveType and
                // ColideRunOnce set just before.
                m_pSceneBase.SceneCallBack.SyncRealyStopMove(m_pUnitBase, m_fFaceDirection, ref m_oCurPos, m_fAirHeight, m_dwMoveStartServerTime, EBaseMoveMode.Stop, m_eMoveType);
            }
        }

        /// <summary>
        /// Keeps a pending server stop's face in step with the current facing, but only when that
        /// stop carries a face.
        /// </summary>
        void _UpdateWaitStopFace()
        {
            if (m_oWaitStopMoveByServer.m_bHasSyncFace)
            {
                m_oWaitStopMoveByServer.m_fFace = m_fFaceDirection;
            }
        }

        /// <summary>
        /// Posts a Message_StopMove with RealCurPos and the move type that was active before the
        /// stop.
        /// </summary>
        void _PosStopMove()
        {
            // 通知服务器位置停止
            Message_StopMove oMsgStopMove = this.m_pSceneBase.SceneCallBack.MessageDispatcher().CreateMessage<Message_StopMove>();

            oMsgStopMove.m_pUnitBase = m_pUnitBase;
            oMsgStopMove.m_fFaceDirection = m_fFaceDirection;
            oMsgStopMove.m_oCurPos = this.RealCurPos;
            oMsgStopMove.m_oldMoveType = m_eOldMoveType;
            this.m_pSceneBase.SceneCallBack.MessageDispatcher().PostMessage(oMsgStopMove);
        }


        /// <summary>
        /// Shifts the target track by one in the direction of nDir's sign. This is refused outside
        /// multi-track mode, while a switch is still blending, at either end of the track list, or
        /// when nDir is 0.
        /// </summary>
        public bool ChangeMultiTrack(int nDir)
        {
            if (this.MoveMode != EBaseMoveMode.MultiBaseMove)
                return false;

            if (this.m_oMultiBaseMoveData.m_fBaseIndex != this.m_oMultiBaseMoveData.m_fNextIndex)
                return false;

            // The 0.9 and 1.1 offsets make truncation land on the neighbouring integer even if the
            // stored index carries small float error: 2 gives (int)1.1 = 1, and 1 gives (int)2.1 =
            // 2.
            if (nDir < 0 && !BlockDefine.zero(this.m_oMultiBaseMoveData.m_fNextIndex))
                this.m_oMultiBaseMoveData.m_fNextIndex = (int)(this.m_oMultiBaseMoveData.m_fNextIndex - 0.9f);
            else if (nDir > 0 && !BlockDefine.zero((this.m_oMultiBaseMoveData.m_dwBaseCount - 1) - this.m_oMultiBaseMoveData.m_fNextIndex))
                this.m_oMultiBaseMoveData.m_fNextIndex = (int)(this.m_oMultiBaseMoveData.m_fNextIndex + 1.1f);
            else
                return false;

            return true;
        }

        // 取导航代理的位置和朝向, 返回代理位置(米)
        CFloatVector2 _VertexMoveUpdate(uint dwCurTimeStamp)
        {
            float fX = 0;
            float fAirHeight = 0;
            float fY = 0;

            float fDirX = 0;
            float fDirY = 0;
            float fDirZ = 0;

            // The agent's position comes back as (x, height, y): the second value is the height
            // and the third is the ground-plane Y.
            CNavDynamicBlockProxy._GetPosition(m_pUnitBase.MoveController.AgentID, ref fX, ref fAirHeight, ref fY, ref fDirX, ref fDirY, ref fDirZ);
            // Agent x and y are scaled by 100 into this controller's position units, the height is
            // stored as is, and the returned vector stays unscaled.
            m_oCurPos.m_fX = fX * 100;
            m_oCurPos.m_fY = fY * 100;
            m_fAirHeight = fAirHeight;
            // Facing is atan2 of direction X over Z, converted to degrees and passed through
            // To360Angle; direction (1,0,0) gives 90. A zero horizontal direction keeps the old
            // facing.
            if (fDirX != 0 || fDirZ != 0)
                m_fFaceDirection = (float)BlockDefine.To360Angle(57.29577951308232 * Math.Atan2(fDirX, fDirZ));
            return new CFloatVector2(fX, fY);
        }

        void _AgentMoveUpdate(uint dwCurTimeStamp)
        {
            // Ends an agent move once the agent is within m_fKeepDistance of m_oFinalPos,
            // comparing against the square of that distance on the unscaled agent position. So
            // m_oFinalPos and m_fKeepDistance are in agent units.
            if (BlockDefine.Distance2(_VertexMoveUpdate(dwCurTimeStamp), this.m_oAgentMoveData.m_oFinalPos) < this.m_oAgentMoveData.m_fKeepDistance * this.m_oAgentMoveData.m_fKeepDistance)
            {
                _RealyStopFirstMove();
                return;
            }

            // Otherwise the scaled position is recorded as the last one.
            this.m_oAgentMoveData.m_oLastPos = m_oCurPos;
        }

        void _MultiTrackUpdate(uint dwCurTimeStamp)
        {
            if (this.m_oMultiBaseMoveData.m_oBaseMoveControllers.Count <= 0)
                return;

            // m_bLoopUpdating is raised around the sub-controller updates. A child that stops
            // during them leaves _RealyStopFirstMove before the event and sync work, because it is
            // not the unit's primary controller.
            this.m_oMultiBaseMoveData.m_bLoopUpdating = true;
            bool bTracksEnd = true;
            for (int i = 0; i < this.m_oMultiBaseMoveData.m_dwBaseCount; i++)
            {
                m_oMultiBaseMoveData.m_oBaseMoveControllers[i].Update();
                // bTracksEnd stays true only if every sub-controller reports stopped.
                bTracksEnd &= m_oMultiBaseMoveData.m_oBaseMoveControllers[i].IsStopMove();
            }
            this.m_oMultiBaseMoveData.m_bLoopUpdating = false;

            if (this.m_oMultiBaseMoveData.m_fNextIndex != this.m_oMultiBaseMoveData.m_fBaseIndex)
            {
                // fGap is the fraction of one track step covered this tick: 50 ms elapsed with a
                // 200 ms switch time moves the blend index by 0.25.
                float fGap = (float)(dwCurTimeStamp - this.m_nLastUpdateTimeStamp) / this.m_oMultiBaseMoveData.m_dwSwitchMiliSeconds;
                if (this.m_oMultiBaseMoveData.m_fNextIndex < this.m_oMultiBaseMoveData.m_fBaseIndex)
                {
                    this.m_oMultiBaseMoveData.m_fBaseIndex -= fGap;
                    // Clamping stops the index from passing the target track.
                    if (this.m_oMultiBaseMoveData.m_fBaseIndex < this.m_oMultiBaseMoveData.m_fNextIndex)
                        this.m_oMultiBaseMoveData.m_fBaseIndex = this.m_oMultiBaseMoveData.m_fNextIndex;
                }
                else
                {
                    this.m_oMultiBaseMoveData.m_fBaseIndex += fGap;
                    if (this.m_oMultiBaseMoveData.m_fBaseIndex > this.m_oMultiBaseMoveData.m_fNextIndex)
                        this.m_oMultiBaseMoveData.m_fBaseIndex = this.m_oMultiBaseMoveData.m_fNextIndex;
                }
            }

            // The fractional part of m_fBaseIndex is the blend weight between two neighbouring
            // tracks: index 1.25 blends tracks 1 and 2 at 0.25. On the last track, nIndex2 falls
            // back to nIndex1, so nothing is blended.
            float fGapUsed = this.m_oMultiBaseMoveData.m_fBaseIndex - (int)this.m_oMultiBaseMoveData.m_fBaseIndex;
            int nIndex1 = (int)this.m_oMultiBaseMoveData.m_fBaseIndex;
            int nIndex2 = nIndex1 + 1;
            if (nIndex2 >= this.m_oMultiBaseMoveData.m_dwBaseCount)
                nIndex2 = nIndex1;

            // Position, height and pitch blend linearly; facing goes through InterpolateAngle.
            this.m_oCurPos = this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_oCurPos
                + (this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex2].m_oCurPos - this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_oCurPos) * fGapUsed;

            this.m_fAirHeight = this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_fAirHeight
                             + (this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex2].m_fAirHeight - this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_fAirHeight) * fGapUsed;
            this.m_fAirPhi = this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_fAirPhi
                            + (this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex2].m_fAirPhi - this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_fAirPhi) * fGapUsed;

            this.m_fFaceDirection = (float)BlockDefine.InterpolateAngle(this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex1].m_fFaceDirection,
                this.m_oMultiBaseMoveData.m_oBaseMoveControllers[nIndex2].m_fFaceDirection, fGapUsed);

            // The whole multi-track move ends once every track has stopped.
            if (bTracksEnd)
            {
                _RealyStopFirstMove();
            }
        }
        #endregion
    }
}
