/*
 * Per-frame movement updates for a unit. Each one takes the current local timestamp and rewrites
 * the controller's shared position, air height and facing. The supported moves are a free fall
 * under constant acceleration with optional landing stiffness, a move along a sampled track with
 * terrain clamping and wall or unit sliding, a spiral around a centre, a constant-speed move to a
 * destination, and navigation along a straight checked line or a waypoint path. GetColidePos,
 * track offsets and StepRunTrack use positions divided by 100, which is why values are scaled by
 * 100 around those calls. Moves end through _RealyStopFirstMove, or for tracks by chaining into
 * another track through StateTrack or StepRunTrack. Several updates take the frame's elapsed time
 * from m_nLastUpdateTimeStamp, so it must hold the previous update's timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        /// <summary>
        /// Samples the ground under the unit each frame. While the unit is above the ground, the
        /// height is recomputed from the fall's starting height and total elapsed time rather than
        /// stepped from the last frame, so uneven frame gaps do not build up error. Once the unit
        /// is at or below ground, landing is handled. With no stiffness the move ends at once.
        /// Otherwise the first grounded frame records when stiffness ends, and later frames hold
        /// the unit on the ground until then.
        /// </summary>
        void _FreeFallUpdate(uint dwCurTimeStamp)
        {
            float currentGrandHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
            uint passLocalTime = dwCurTimeStamp - m_oFreeFallData.m_dwStartLocalTimeStamp;

            if (m_fAirHeight > currentGrandHeight)
            {
                // 下次高度 = 初始高度 - (初始速度*经过时间 + 0.5 * 重力加速度 * 经过时间平方)
                double offsetHeight = m_oFreeFallData.m_fInitSpeed * passLocalTime / 1000.0 + 0.5 * m_oFreeFallData.m_fGravity * (passLocalTime * passLocalTime / 1000000.0);
                // Example: a start height of 500, zero initial speed, gravity 2000 and 500 ms
                // elapsed give an offset of 0.5 × 2000 × 0.25 = 250, so the height becomes 250.
                m_fAirHeight = m_oFreeFallData.m_fAirHeight - (float)offsetHeight;
            }
            else
            {
                // Already at or below ground, so the height is pinned to it and the landing branch
                // below runs in this same frame.
                m_fAirHeight = currentGrandHeight;
            }

            if (m_fAirHeight <= currentGrandHeight)
            {
                // Zero stiffness: the landing is reported with zero duration and the move ends
                // immediately.
                if (m_oFreeFallData.m_dwStiffDuration == 0)
                {
                    m_fAirHeight = currentGrandHeight;
                    m_pUnitBase.SceneBase.SceneCallBack.OnFreeFall(m_pUnitBase, true, m_oFreeFallData.m_dwStiffDuration); // 落地反馈，表现层通知呆直
                    _RealyStopFirstMove();
                }
                else
                {
                    // A zero stop timestamp marks a landing not yet handled, so this branch runs
                    // once per fall. It fixes when stiffness ends and sends the landing notice. A
                    // dash fall instead switches to DashFallEnd and reports through its own
                    // callback; any other move type gets no notice here.
                    if (m_oFreeFallData.m_dwStopLocalTimeStamp == 0)
                    {
                        m_fAirHeight = currentGrandHeight;
                        m_oFreeFallData.m_dwStopLocalTimeStamp = dwCurTimeStamp + m_oFreeFallData.m_dwStiffDuration;

                        if (m_eMoveType == EMoveType.FreeFall || m_eMoveType == EMoveType.AIFall)
                        {
                            m_pUnitBase.SceneBase.SceneCallBack.OnFreeFall(m_pUnitBase, true, m_oFreeFallData.m_dwStiffDuration); // 落地反馈，表现层通知呆直
                        }
                        else if (m_eMoveType == EMoveType.DashFall)
                        {
                            m_eMoveType = EMoveType.DashFallEnd;

                            // 瞬移冲刺结束位移类型
                            m_pUnitBase.SceneBase.SceneCallBack.OnDashFallEnd(m_pUnitBase);
                        }
                    }
                    else if (dwCurTimeStamp >= m_oFreeFallData.m_dwStopLocalTimeStamp)
                    {
                        // Stiffness has run out, so the unit is kept on the ground and the move
                        // ends.
                        m_fAirHeight = currentGrandHeight;
                        _RealyStopFirstMove();
                    }
                }
            }
        }

        /// <summary>
        /// Places the unit by sampling the track at the scaled elapsed time and adding the result
        /// to the recorded start position. It then corrects for terrain height, walls, wall sliding
        /// and unit collisions, and finally decides whether the track ends and what follows it.
        /// bStoped requests an early end. bCanStartWallMove allows a switch to the wall track named
        /// by m_dwWallNextID.
        /// </summary>
        void _MoveByTrackUpdate(uint dwCurTimeStamp)
        {
            bool bStoped = false;
            bool bCanStartWallMove = false;
            uint passTime = GetRealPassTimeWithDilatation(m_oMoveByTrackData.m_dwStartLocalTimeStamp, dwCurTimeStamp);
            // A larger m_fTimeScale slows the track: 600 ms elapsed with a scale of 2 samples the
            // track at 300 ms.
            uint workingPassTime = (uint)(passTime / m_oMoveByTrackData.m_fTimeScale);

            CFloatVector2 oPrevPos = m_oCurPos;
            float fPrevHeight = m_fAirHeight;

            // Track offsets are scaled horizontally, then multiplied by 100 to reach position
            // units; an offset of (1.5, 0) at scale 1 moves the unit 150 along X from the start.
            // The position is absolute from m_oStartPos, so a correction only lasts into later
            // frames if the start is rebased, as the unit collision branch does.
            CFloatVector2 oRangePosInc = m_oMoveByTrackData.m_oTrackRange.GetPos(workingPassTime, m_oMoveByTrackData.m_fMoveDirection) * m_oMoveByTrackData.m_fHorizontalScale;
            CFloatVector2 oNewPos = m_oMoveByTrackData.m_oStartPos + oRangePosInc * 100;
            m_oCurPos = oNewPos;

            float fRangeHeight = m_oMoveByTrackData.m_oTrackRange.GetHeight(workingPassTime) * m_oMoveByTrackData.m_fVerticalScale;
            m_fAirHeight = m_oMoveByTrackData.m_fAirHeight + fRangeHeight;

            float fRangeFace = m_oMoveByTrackData.m_oTrackRange.GetFace(workingPassTime);
            // Facing is the starting facing plus the track's facing offset, wrapped by To360Angle.
            m_fFaceDirection = (float)BlockDefine.To360Angle(m_oMoveByTrackData.m_fFaceDirection + fRangeFace);

            // Ground heights at the new and previous positions, used to keep the track from
            // sinking into the terrain.
            float fNewGrandHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);
            float fPrevGrandHegit = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, oPrevPos.m_fX, oPrevPos.m_fY, m_pSceneBase.DynamicBlockProxy);

            // 角色只能在地面上，地面可以下沉，地面一下不能走
            if (m_fAirHeight < fNewGrandHeight && m_oMoveByTrackData.m_bCheckBlock)
            {
                // The new ground is no higher than the unit's previous height, so the unit steps
                // onto it.
                if (fNewGrandHeight <= fPrevHeight)
                {// 地面在之前的空中高度下
                    m_fAirHeight = fNewGrandHeight;

                    // With m_bGroundStop set, touching the ground ends the track this frame.
                    if (m_oMoveByTrackData.m_bGroundStop)
                    {
                        bStoped = true;
                    }
                }
                else if (m_fAirHeight < fPrevGrandHegit)
                {// 当前时间，在地面完全在上一次地面之下，则在地表走
                    // The ground rose above the unit's previous height, but the track dipped below
                    // the previous ground, so the unit stays at the previous ground height.
                    m_fAirHeight = fPrevGrandHegit;

                    if (m_oMoveByTrackData.m_bGroundStop)
                    {
                        bStoped = true;
                    }
                }
            }

            // After a final stop, the sampled position is discarded and the unit stays at the
            // recorded stop point.
            if (m_oMoveByTrackData.m_bStoped && m_oMoveByTrackData.m_bFinalStoped)
            {// 已经停止
                m_oCurPos = m_oMoveByTrackData.m_oStopPos;
            }
            else if (m_oMoveByTrackData.m_bCheckBlock)
            {// 检测障碍
                // Length and angle of this frame's step, used by the block sweep and the wall
                // slide below.
                double oldMoveDistance = BlockDefine.Distance(oPrevPos, m_oCurPos);
                float oldPhi = BlockDefine.GetAngle(oPrevPos, m_oCurPos);

                // 当前的位移方向是否可以成为沿墙走方向
                bool bAlongWallDirection = true;
                // Angle from the step direction to the stored wall direction, kept in [0, 360).
                // Wall 30 and step 350 give 40. Wall 350 and step 30 give 320, which is folded
                // below to 40 with bAlongWallDirection false. The flag thus records which side of
                // the step the wall lies on.
                float newAlongWallDirection = m_oMoveByTrackData.m_fWallDirection > oldPhi ? m_oMoveByTrackData.m_fWallDirection - oldPhi : m_oMoveByTrackData.m_fWallDirection + 360 - oldPhi;
                // 沿墙走的有效范围是180度
                if (newAlongWallDirection > 180)
                {
                    newAlongWallDirection = 360 - newAlongWallDirection;
                    bAlongWallDirection = false;
                }

                // If the wall is now on the other side from the one stored in m_bClock, sliding
                // and the stop are cancelled, so the step is tested against blocks afresh.
                if (m_oMoveByTrackData.m_bAlongWall && bAlongWallDirection != m_oMoveByTrackData.m_bClock)
                {
                    m_oMoveByTrackData.m_bAlongWall = false;
                    m_oMoveByTrackData.m_bStoped = false;
                }

                if (!m_oMoveByTrackData.m_bAlongWall && oldMoveDistance > 0)
                {
                    // One sweep step of length sm_fMinCheckDistance along the step direction.
                    double offsetX = BlockDefine.sm_fMinCheckDistance * BlockDefine.Cos(oldPhi);
                    double offsetY = BlockDefine.sm_fMinCheckDistance * BlockDefine.Sin(oldPhi);
                    // Number of sweep samples: a distance of 250 with a step of 100 gives 3.
                    int moveCheckCount = (int)(oldMoveDistance / BlockDefine.sm_fMinCheckDistance + 1);
                    int lastCheckCount = 0;
                    if (!m_pUnitBase.IgnoreBlock())
                    {
                        // The sweep starts at the previous position and the current air height. A
                        // result equal to moveCheckCount is treated as clear, and a smaller one as
                        // the number of steps that can be taken. Units that ignore blocks skip the
                        // sweep and count as clear.
                        lastCheckCount = m_pSceneBase.CheckDiscreteLineMove((int)m_pUnitBase.SampleNpcType, oPrevPos.m_fX, oPrevPos.m_fY, m_fAirHeight, offsetX, offsetY, 0, moveCheckCount, m_pSceneBase.DynamicBlockProxy);
                    }
                    else
                    {
                        lastCheckCount = moveCheckCount;
                    }

                    // The step is blocked if the sweep stopped short, or, for units that respect
                    // blocks, if the end point lies inside a block and below the ground there.
                    if (lastCheckCount != moveCheckCount || (!m_pUnitBase.IgnoreBlock() && m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) && m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy)))
                    {// 撞墙了,这个时候应该不再计算轨迹走的时间
                        // No step was clear, so the unit stays where it was last frame.
                        if (lastCheckCount <= 0)
                        {
                            m_oCurPos = oPrevPos;
                        }
                        else
                        {
                            // Moves to the last clear sample and keeps only the leftover distance
                            // for sliding: 2 clear steps of 100 on a 250 step leave 50.
                            m_oCurPos.m_fX = (float)(oPrevPos.m_fX + offsetX * lastCheckCount);
                            m_oCurPos.m_fY = (float)(oPrevPos.m_fY + offsetY * lastCheckCount);
                            oldMoveDistance = oldMoveDistance - lastCheckCount * BlockDefine.sm_fMinCheckDistance;
                        }

                        // The blocked point becomes the stop point and the anchor for wall sliding
                        // in this and later frames.
                        m_oMoveByTrackData.m_oStopPos = m_oCurPos;
                        m_oMoveByTrackData.m_bStoped = true;
                        // 开始沿墙走
                        m_oMoveByTrackData.m_bAlongWall = true;

                        // 寻找初始方向
                        int iInitAngleOffset = 0;
                        float fSimulationMovePathRate = 0;
                        float locationPosUnit = 100;
                        // Picks a starting angle offset for the wall search from the blocked
                        // point; its sign chooses the turning side.
                        _SelectAlongWallInitDirection(m_oCurPos, m_fAirHeight, oldPhi, out iInitAngleOffset, locationPosUnit, true);

                        int iLastAlongWallDirection = 0;

                        // The minimum search offset takes the sign of the initial offset, and both
                        // are halved before the search.
                        int ibStartAngleOffset = sm_nMinAlongWallAngleOffset;
                        if (iInitAngleOffset<0)
                        {
                            ibStartAngleOffset = -sm_nMinAlongWallAngleOffset;
                        }

                        // 开始寻找沿墙走的点
                        CFloatVector2 oNextAlongWallPos;
                        // Sliding is accepted only if a next point is found and its direction lies
                        // within 90 degrees of the step. In both outcomes the wall direction and
                        // side come from the search result; on failure the move is marked as
                        // finally stopped instead.
                        if (_FindAlongWallNextPos(ref m_oCurPos, m_fAirHeight, out oNextAlongWallPos, oldPhi, iInitAngleOffset / 2, ibStartAngleOffset / 2, out iLastAlongWallDirection, locationPosUnit, out fSimulationMovePathRate, true) && Math.Abs(iLastAlongWallDirection) < 90)
                        { // 可以沿墙走则进行距离减少
                            m_oMoveByTrackData.m_fWallDirection = (float)BlockDefine.To360Angle(oldPhi + iLastAlongWallDirection);

                            m_oMoveByTrackData.m_bClock = iLastAlongWallDirection > 0;
                        }
                        else
                        { // 无法沿墙走则直接停止
                            m_oMoveByTrackData.m_fWallDirection = (float)BlockDefine.To360Angle(oldPhi + iLastAlongWallDirection);
                            m_oMoveByTrackData.m_bClock = iLastAlongWallDirection > 0;
                            m_oMoveByTrackData.m_bFinalStoped = true;
                        }

                        // If the unit is still above the ground at the wall by a gap that
                        // BlockDefine.zero does not treat as zero, and a wall track is configured,
                        // the track ends and the wall track is tried in the end handling below.
                        float fWallGrandHeight = m_pSceneBase.Get3DRectHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY, m_pSceneBase.DynamicBlockProxy);

                        if (m_fAirHeight > fWallGrandHeight && !BlockDefine.zero(m_fAirHeight - fWallGrandHeight))
                        {
                            if (m_oMoveByTrackData.m_dwWallNextID != 0)
                            {
                                bStoped = true;
                                bCanStartWallMove = true;
                            }
                        }
                    }
                }

                // Slides along the wall from the stop point. The remaining distance is scaled by
                // PolarCos of the angle between step and wall, then laid out along
                // m_fWallDirection.
                if (m_oMoveByTrackData.m_bAlongWall && !m_oMoveByTrackData.m_bFinalStoped)
                {
                    oldMoveDistance = oldMoveDistance * BlockDefine.PolarCos(newAlongWallDirection);

                    CFloatVector2 oWallEndPos = BlockDefine.GetLinePos(m_oMoveByTrackData.m_oStopPos, m_oMoveByTrackData.m_fWallDirection, (float)oldMoveDistance);

                    // If the slide end lies inside a block below ground, it is first moved 10
                    // units to the side given by bAlongWallDirection, then 10 units back against
                    // the wall direction.
                    if (m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref oWallEndPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) && m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, oWallEndPos.m_fX, oWallEndPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy))
                    {// 墙阻挡走下去了，要进行墙旋转
                     // 旋转墙角尝试走法
                        oWallEndPos = BlockDefine.GetLinePos(oWallEndPos, (float)BlockDefine.To360Angle(m_oMoveByTrackData.m_fWallDirection + (bAlongWallDirection ? 90 : -90)), 10);

                        if (m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref oWallEndPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) && m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, oWallEndPos.m_fX, oWallEndPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy))
                        {// 两个可以走方向都不可以走，则往后走一点试试
                            oWallEndPos = BlockDefine.GetLinePos(oWallEndPos, (float)BlockDefine.To360Angle(m_oMoveByTrackData.m_fWallDirection + 180), 10);
                        }
                    }

                    // Still blocked after all three tries: GetMaxLineMove pulls the target back
                    // along the line from the previous position. That point becomes the final
                    // stop, and the distance is measured again for the unit collision step.
                    if (m_pSceneBase.HasBlock((int)m_pUnitBase.SampleNpcType, ref oWallEndPos, m_fAirHeight, m_pSceneBase.DynamicBlockProxy) && m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, oWallEndPos.m_fX, oWallEndPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy))
                    {//三个方向都不可以走，则停止
                        m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oPrevPos, AirHeight, ref oWallEndPos, BlockDefine.sm_fMinCheckDistance,m_pSceneBase.DynamicBlockProxy);

                        // 墙走结束位置
                        m_oCurPos = m_oMoveByTrackData.m_oStopPos = oWallEndPos;
                        m_oMoveByTrackData.m_bFinalStoped = true;
                        oldMoveDistance = BlockDefine.Distance(oPrevPos, m_oCurPos);
                    }
                    else
                    {
                        // 墙走结束位置
                        m_oCurPos = m_oMoveByTrackData.m_oStopPos = oWallEndPos;
                    }
                }

                // Unit collision runs whenever blocks are checked, unless the track ignores units.
                // A false result from CheckColide is handled as a hit.
                if (!m_oMoveByTrackData.m_bIsIgnoreUnitColide)
                {
                    // 碰撞了怪物不开始沿墙走
                    if (!m_pUnitBase.SceneBase.CheckColide(m_pUnitBase, ref oPrevPos, ref m_oCurPos, false, true))
                    {
                        CFloatVector2 oFinalPos = m_oCurPos;
                        oldPhi = BlockDefine.GetAngle(oPrevPos, m_oCurPos);
                        m_oCurPos = oPrevPos;
                        CFloatVector2 colidePos = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, (float)oldMoveDistance / 100f, oldPhi, false, false);
                        colidePos.m_fX *= 100f;
                        colidePos.m_fY *= 100f;

                        // If enabled and the hit point differs from the intended end, the
                        // remaining way from the hit point to that end is tried as a slide around
                        // the unit, searched the same way as the wall slide. If the found
                        // direction is within 90 degrees, the unit moves along it by the distance
                        // times fSimulationMovePathRate.
                        if (m_oMoveByTrackData.m_bAlongUnitMove && oFinalPos != colidePos)
                        {
                            // 开始沿怪走
                            double distance = BlockDefine.Distance(colidePos, oFinalPos);
                            oldPhi = BlockDefine.GetAngle(colidePos, oFinalPos);

                            int iInitAngleOffset = 0;
                            float fSimulationMovePathRate = 0;
                            float locationPosUnit = 100;
                            _SelectAlongUnitInitDirection(m_oCurPos, m_fAirHeight, oldPhi, out iInitAngleOffset, locationPosUnit);

                            int iLastAlongWallDirection = 0;

                            int ibStartAngleOffset = sm_nMinAlongWallAngleOffset;
                            if (iInitAngleOffset < 0)
                            {
                                ibStartAngleOffset = -sm_nMinAlongWallAngleOffset;
                            }

                            // 开始寻找沿怪走的点
                            CFloatVector2 oNextAlongUnitPos;
                            if (_FindAlongUnitNextPos(ref m_oCurPos, m_fAirHeight, out oNextAlongUnitPos, oldPhi, iInitAngleOffset / 2, ibStartAngleOffset / 2, out iLastAlongWallDirection,(float)distance, out fSimulationMovePathRate) && Math.Abs(iLastAlongWallDirection) < 90)
                            { // 可以沿怪走则进行距离减少
                                oFinalPos = m_pSceneBase.GetColidePos(m_pUnitBase, (float)distance * fSimulationMovePathRate / 100f, (float)BlockDefine.To360Angle(oldPhi + iLastAlongWallDirection), false, false) * 100f;
                                colidePos = oFinalPos;
                            }

                            // The along-unit event is queued whenever a handler is subscribed,
                            // whether or not a slide direction was found.
                            if (OnAlongUnitMove != null)
                            {
                                m_oVecMoveEvent.Add(EMoveEventType.AlongUnitMove);
                            }
                        }

                        m_oCurPos = colidePos;

                        // Rebases the track start so that next frame's start plus offset continues
                        // from the collision point instead of jumping back onto the original path.
                        m_oMoveByTrackData.m_oStartPos = m_oCurPos - oRangePosInc * 100;
                    }
                }
            }

            // 救生员技能让死循环的位移时间快速减少
            if (MoveType == EMoveType.DeadLoop && m_pUnitBase.MoveController.HelpReviveTimeCoef > 0)
            {
                // The frame's elapsed time times HelpReviveTimeCoef is taken off the track's
                // maximum time, clamped at zero: a 50 ms frame with a coefficient of 2 removes 100
                // ms.
                uint deltaTime = (uint)((dwCurTimeStamp - m_nLastUpdateTimeStamp) * m_pUnitBase.MoveController.HelpReviveTimeCoef);
                if (m_oMoveByTrackData.m_dwMoveTypeMaxTime > deltaTime)
                {
                    m_oMoveByTrackData.m_dwMoveTypeMaxTime -= deltaTime;
                }
                else
                {
                    m_oMoveByTrackData.m_dwMoveTypeMaxTime = 0;
                }
            }

            // The track ends on a requested stop, on reaching its maximum time, or when the scene
            // reports a status break. Follow-ups are tried in order: wall track, then step run,
            // then next state track. A successful start returns without stopping; if none starts,
            // the move stops.
            if (bStoped || passTime >= m_oMoveByTrackData.m_dwMoveTypeMaxTime || m_pSceneBase.SceneCallBack.IsStatusBreak(m_pUnitBase))
            {
                if (bCanStartWallMove && m_oMoveByTrackData.m_dwWallNextID != 0)
                { // 落地检测
                    // The wall track moves at 90 degrees to the wall on the recorded side. Facing
                    // within 90 degrees of that direction counts as forward and keeps it;
                    // otherwise the facing is set to its opposite.
                    float wallDirection = (float)BlockDefine.To360Angle(m_oMoveByTrackData.m_fWallDirection + (m_oMoveByTrackData.m_bClock ? 90 : -90));
                    float angle = (float)BlockDefine.To360Angle(FaceDirection - wallDirection);
                    // 靠墙是正向，还是反向靠墙
                    bool bForward = angle <= 90 || angle >= 270;

                    if (m_pUnitBase.MoveController.StateTrack(null, wallDirection, (float)BlockDefine.To360Angle(wallDirection + (bForward ? 0 : 180)), m_oMoveByTrackData.m_dwWallNextID, false))
                    {
                        return;
                    }
                }

                if (m_oMoveByTrackData.m_dwNextStateTrackID != 0 || m_oMoveByTrackData.m_bStepRun)
                { // 有下一个轨迹
                    if (m_oMoveByTrackData.m_bStepRun)
                    {
                        // A step run that hit something ends here instead of chaining.
                        if (m_oMoveByTrackData.m_bStoped)
                        {
                            _RealyStopFirstMove();
                            // 可能会存在下一个轨迹开始的问题
                            return;
                        }
                        else
                        {
                            CFloatVector2 oDest = m_oMoveByTrackData.m_oStepRunDest;
                            // The angle to the destination selects the step run state through the
                            // scene callback, and the destination is passed on divided by 100.
                            float fPhi = BlockDefine.GetAngle(m_oCurPos, oDest);

                            oDest.m_fX = oDest.m_fX / 100;
                            oDest.m_fY = oDest.m_fY / 100;

                            if (m_pUnitBase.MoveController.StepRunTrack(m_pUnitBase.SceneBase.SceneCallBack.GetStepRunTrackStateID(m_pUnitBase, fPhi),  oDest))
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (m_pUnitBase.MoveController.StateTrack(null, m_oMoveByTrackData.m_fMoveDirection, FaceDirection, m_oMoveByTrackData.m_dwNextStateTrackID, false))
                        {
                            return;
                        }
                    }
                }

                _RealyStopFirstMove();
            }
        }

        /// <summary>
        /// Places the unit on a spiral by time since the start. Angle and radius change linearly
        /// per second of elapsed time, and the point is laid out from the centre. Facing follows
        /// the tangent, adjusted by m_fVPhi. A unit collision stops the move at the collision
        /// point; otherwise the move stops once the stop timestamp is reached.
        /// </summary>
        void _SpiralMoveUpdate(uint dwCurTimeStamp)
        {
            uint passTime = GetRealPassTimeWithDilatation(m_oSpiralMoveData.m_dwStartLocalTimeStamp, dwCurTimeStamp);

            CFloatVector2 oPrevPos = m_oCurPos;

            // Example: a start angle of 0, m_fAngleChange of 90 and 2000 ms elapsed give 180
            // degrees.
            float nextAngle = (float)BlockDefine.To360Angle(m_oSpiralMoveData.m_fStartAngle + m_oSpiralMoveData.m_fAngleChange * passTime / 1000);
            float nextRadius = m_oSpiralMoveData.m_fStartRadius + m_oSpiralMoveData.m_fRadiusChange * passTime / 1000;
            // A shrinking radius stops at the centre instead of going negative.
            if (nextRadius < 0)
            {
                nextRadius = 0;
            }

            CFloatVector2 nextPos = BlockDefine.GetLinePos(m_oSpiralMoveData.m_oCenterPos, nextAngle, nextRadius);
            m_oCurPos = nextPos;

            // Facing is perpendicular to the radius on the turning side: angle + 90 − m_fVPhi for
            // positive turning, and angle − 90 − m_fVPhi otherwise.
            if (m_oSpiralMoveData.m_fAngleChange > 0)
            {
                m_fFaceDirection = (float)BlockDefine.To360Angle(nextAngle + (90 - m_oSpiralMoveData.m_fVPhi));
            }
            else
            {
                m_fFaceDirection = (float)BlockDefine.To360Angle(nextAngle - (90 + m_oSpiralMoveData.m_fVPhi));
            }
            
            if (m_oSpiralMoveData.m_bCheckBlock)
            {
                double oldMoveDistance = BlockDefine.Distance(oPrevPos, m_oCurPos);
                float oldPhi = BlockDefine.GetAngle(oPrevPos, nextPos);

                // 碰撞了怪物，则只能停留在怪物之前
                if (!m_pUnitBase.SceneBase.CheckColide(m_pUnitBase, ref oPrevPos, ref m_oCurPos, m_oSpiralMoveData.m_bIsIgnoreUnitColide, false))
                {
                    // On a hit, the unit moves as far along this frame's chord as GetColidePos
                    // allows, and the move ends.
                    m_oCurPos = oPrevPos;
                    CFloatVector2 stopPos = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, (float)oldMoveDistance / 100f, oldPhi, m_oSpiralMoveData.m_bIsIgnoreUnitColide, false);
                    stopPos.m_fX *= 100f;
                    stopPos.m_fY *= 100f;
                    m_oCurPos = stopPos;
                    _RealyStopFirstMove();
                    return;
                }
            }

            if (dwCurTimeStamp >= m_oSpiralMoveData.m_dwStopLocalTimeStamp)
            {
                _RealyStopFirstMove();
                return;
            }
        }
        /// <summary>
        /// Moves the unit toward m_oStopPos at constant speed and handles arrival and collision.
        /// For Dash it also applies a steady descent.
        /// </summary>
        void _MoveToDestByConstSpeedUpdate(uint dwCurTimeStamp)
        {
            CFloatVector2 oPrevPos = m_oCurPos;
            float groundHeight = m_pSceneBase.GetHeight((int)m_pUnitBase.SampleNpcType, m_oCurPos.m_fX, m_oCurPos.m_fY);

            uint timeDiff = dwCurTimeStamp - m_nLastUpdateTimeStamp;

            if (m_eMoveType == EMoveType.Dash)
            {
                // Dash descends by sm_fDashFallSpeed per second of frame time. On reaching the
                // ground the pitch resets; otherwise the pitch is derived from the fall rate and
                // the horizontal speed.
                m_fAirHeight -= timeDiff * sm_fDashFallSpeed / 1000;

                if (m_fAirHeight < groundHeight)
                {
                    m_fAirHeight = groundHeight;
                    m_fAirPhi = 0;
                }
                else
                {
                    m_fAirPhi = BlockDefine.GetPitchAngle(-sm_fDashFallSpeed / 1000 * 100f, m_oMoveToDestSpeedData.m_fSpeed);
                }
            }

            // Past the stop time the unit snaps to the stop point, clipped by collision when
            // blocks are checked. It stays there until m_dwDurationTimeStamp, so the move can
            // outlast the arrival.
            if (dwCurTimeStamp >= m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp)
            {
                // 进行轨迹检测
                m_oCurPos = m_oMoveToDestSpeedData.m_oStopPos;

                m_oMoveToDestSpeedData.m_fCurTotalDistance = m_oMoveToDestSpeedData.m_fTotalDistance;

                if (m_oMoveToDestSpeedData.m_bCheckBlock)
                {
                    double oldMoveDistance = BlockDefine.Distance(oPrevPos, m_oCurPos);

                    // 已经被卡住了，生成真实需要卡住的轨迹的终点
                    if (!m_pUnitBase.SceneBase.CheckColide(m_pUnitBase, ref oPrevPos, ref m_oCurPos, m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide, false))
                    {
                        m_oCurPos = oPrevPos;
                        CFloatVector2 colidePos = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, (float)oldMoveDistance / 100f, m_oMoveToDestSpeedData.m_fMoveDirection, m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide, false);
                        colidePos.m_fX *= 100f;
                        colidePos.m_fY *= 100f;
                        m_oCurPos = colidePos;
                    }
                }

                if (dwCurTimeStamp >= m_oMoveToDestSpeedData.m_dwDurationTimeStamp)
                {
                    _RealyStopFirstMove();
                    return;
                }

                return;
            }

            // Nothing moves until the start time has passed.
            if (dwCurTimeStamp <= m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp)
            {
                return;
            }

            if (!m_oMoveToDestSpeedData.m_bCheckBlock)
            {// 如果一帧不是至少10个检测点，则不进行校验
                // Progress here is by time: with start 1000, stop 3000 and now 1500, the unit is
                // 0.25 of the way.
                double xiShu = (1.0 * (dwCurTimeStamp - m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp) / (m_oMoveToDestSpeedData.m_dwStopLocalTimeStamp - m_oMoveToDestSpeedData.m_dwStartLocalTimeStamp));

                if (xiShu > 1)
                {
                    xiShu = 1;
                }

                m_oCurPos.m_fX = (float)(m_oMoveToDestSpeedData.m_oStartPos.m_fX + (m_oMoveToDestSpeedData.m_oStopPos.m_fX - m_oMoveToDestSpeedData.m_oStartPos.m_fX) * xiShu);
                m_oCurPos.m_fY = (float)(m_oMoveToDestSpeedData.m_oStartPos.m_fY + (m_oMoveToDestSpeedData.m_oStopPos.m_fY - m_oMoveToDestSpeedData.m_oStartPos.m_fY) * xiShu);

                m_oMoveToDestSpeedData.m_fCurTotalDistance = m_oMoveToDestSpeedData.m_fTotalDistance * xiShu;
            }
            else
            {
                // 第一种方式，先朝着这个方向移动一次
                double oldDistance = m_oMoveToDestSpeedData.m_fSpeed * timeDiff;
                // With block checks, progress is by distance. The frame step, speed × timeDiff, is
                // added to the distance covered and divided by the total, capped at 1.
                double xiShu = 1.0 * (m_oMoveToDestSpeedData.m_fCurTotalDistance + oldDistance) / m_oMoveToDestSpeedData.m_fTotalDistance;

                if (xiShu > 1)
                {
                    xiShu = 1;
                }

                m_oCurPos.m_fX = (float)(m_oMoveToDestSpeedData.m_oStartPos.m_fX + (m_oMoveToDestSpeedData.m_oStopPos.m_fX - m_oMoveToDestSpeedData.m_oStartPos.m_fX) * xiShu);
                m_oCurPos.m_fY = (float)(m_oMoveToDestSpeedData.m_oStartPos.m_fY + (m_oMoveToDestSpeedData.m_oStopPos.m_fY - m_oMoveToDestSpeedData.m_oStartPos.m_fY) * xiShu);

                // On a hit, the unit stops at the collision point and only the distance actually
                // covered is added, so progress along the line falls behind time.
                if (!m_pUnitBase.SceneBase.CheckColide(m_pUnitBase, ref oPrevPos, ref m_oCurPos, m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide, false))
                {
                    m_oCurPos = oPrevPos;

                    CFloatVector2 colidePos = m_pUnitBase.SceneBase.GetColidePos(m_pUnitBase, (float)oldDistance / 100f, m_oMoveToDestSpeedData.m_fMoveDirection, m_oMoveToDestSpeedData.m_bIsIgnoreUnitColide, false);
                    colidePos.m_fX *= 100f;
                    colidePos.m_fY *= 100f;
                    m_oCurPos = colidePos;

                    m_oMoveToDestSpeedData.m_fCurTotalDistance += BlockDefine.Distance(ref oPrevPos, ref m_oCurPos);
                }
                else
                {
                    m_oMoveToDestSpeedData.m_fCurTotalDistance += oldDistance;
                }
            }

            // In the air, a line test from the previous position detects crossing a block. It only
            // fires OnBulletCrossingBlock and leaves the position unchanged.
            if (InAir)
            {
                CFloatVector2 tmpDest = m_oCurPos;
                m_pSceneBase.GetMaxLineMove((int)m_pUnitBase.SampleNpcType, ref oPrevPos, AirHeight, ref tmpDest, BlockDefine.sm_fMinCheckDistance, m_pSceneBase.DynamicBlockProxy);

                if (m_oCurPos != tmpDest)
                {
                    // 穿越了阻挡回调
                    m_pSceneBase.SceneCallBack.OnBulletCrossingBlock(m_pUnitBase);
                }
            }
        }

        /// <summary>
        /// Advances along a polyline by fMoveDistance and carries any overflow into the next
        /// segments. The caller keeps the segment index, segment length and distance into it across
        /// calls through the ref parameters. Example: points (0,0), (100,0), (100,100), index 0,
        /// length 100, 80 covered, move 50. The 30 overflow goes to segment 1, giving (100,30) with
        /// 30 covered. Overshooting the last segment snaps to the last point, moves the index past
        /// it and sets rbStopMove.
        /// </summary>
        void _CalMoveByPathInfo(double fMoveDistance, ref CFloatVector2 roResultPos, ref float rfFaceDirection, ref int rnResultPathIndex, ref double fResultCurSegmentDistance, ref double fResultLastSegmentUpdateDistance, List<CFloatVector2> roVecPath, out bool rbStopMove)
        {
            // A floor on the segment length prevents division by zero; a zero-length segment
            // therefore hands any positive move straight to the next one.
            if (fResultCurSegmentDistance < 0.00001)
            {
                fResultCurSegmentDistance = 0.00001;
            }
            rbStopMove = false;

            // A path with fewer than two points cannot be followed, so the move stops at once
            // without moving.
            if (roVecPath.Count < 2)
            {
                rbStopMove = true;
                return;
            }

            double arrivePosDistance = fResultLastSegmentUpdateDistance + fMoveDistance;
            // Still inside the current segment, so the position is interpolated and facing follows
            // the segment. Landing exactly on the segment end does not stop the move.
            if (arrivePosDistance <= fResultCurSegmentDistance)
            {
                double xiShu = arrivePosDistance / fResultCurSegmentDistance;

                CFloatVector2 oPrevPos = roVecPath[rnResultPathIndex];
                CFloatVector2 nextPos = roVecPath[rnResultPathIndex + 1];

                roResultPos.m_fX = (float)(oPrevPos.m_fX + (nextPos.m_fX - oPrevPos.m_fX) * xiShu);
                roResultPos.m_fY = (float)(oPrevPos.m_fY + (nextPos.m_fY - oPrevPos.m_fY) * xiShu);

                fResultLastSegmentUpdateDistance = arrivePosDistance;

                rfFaceDirection = BlockDefine.GetAngle(oPrevPos, nextPos);
            }
            else
            {

                double handleDistance = arrivePosDistance - fResultCurSegmentDistance;

                while (true)
                {
                    if (handleDistance <= 0)
                    {
                        break;
                    }

                    // There is no next segment, so the path is complete.
                    if (rnResultPathIndex >= roVecPath.Count - 2)
                    {    // 已经走到头了，也是停止走标志
                        roResultPos = roVecPath[roVecPath.Count - 1];
                        rbStopMove = true;
                        ++rnResultPathIndex;
                        break;
                    }

                    ++rnResultPathIndex;

                    // Entering a new segment resets the covered distance and turns the facing
                    // along it.
                    fResultCurSegmentDistance = BlockDefine.Distance(roVecPath[rnResultPathIndex], roVecPath[rnResultPathIndex + 1]);
                    fResultLastSegmentUpdateDistance = 0;
                    rfFaceDirection = BlockDefine.GetAngle(roVecPath[rnResultPathIndex], roVecPath[rnResultPathIndex + 1]);


                    if (handleDistance <= fResultCurSegmentDistance)
                    {   // 没有超出新的段
                        double xiShu = handleDistance / fResultCurSegmentDistance;

                        CFloatVector2 oPrevPos = roVecPath[rnResultPathIndex];
                        CFloatVector2 nextPos = roVecPath[rnResultPathIndex + 1];

                        roResultPos.m_fX = (float)(oPrevPos.m_fX + (nextPos.m_fX - oPrevPos.m_fX) * xiShu);
                        roResultPos.m_fY = (float)(oPrevPos.m_fY + (nextPos.m_fY - oPrevPos.m_fY) * xiShu);

                        fResultLastSegmentUpdateDistance = handleDistance;

                        handleDistance = 0;
                    }
                    else
                    {   // 超出了新的段
                        handleDistance -= fResultCurSegmentDistance;
                    }
                }
            }
        }

        // 移动过程中都是开始线段移动的
        void _StartLineMoveForNavigateMoveToDestUpdate(uint dwCurTimeStamp, ref SNavigateMoveToDest roNavigateMoveToDest, out bool rbIsStopMove, out bool rbIsBlock, float fSpeedXiShu = 1.0f)
        {
            // Walks the straight line from m_oStartPos with a block sweep that is checked bit by
            // bit. m_nCurHasCheckBlockIndex holds how many samples are known to be clear. A
            // negative value marks a block found earlier, after which every call reports both stop
            // and block.
            rbIsStopMove = false;
            rbIsBlock = false;

            // Not started yet, so the outputs stay false and nothing changes.
            if (roNavigateMoveToDest.m_dwStartLocalTimeStamp >= dwCurTimeStamp)
            {
                return;
            }

            if (roNavigateMoveToDest.m_nCurHasCheckBlockIndex < 0)
            {
                rbIsStopMove = true;
                rbIsBlock = true;
                return;
            }

            uint nTimeDiff = (dwCurTimeStamp - m_nLastUpdateTimeStamp);
            // The covered distance grows by speed × frame time × fSpeedXiShu and is capped at the
            // total, which ends the move.
            double fNewLastUpdateDistance = roNavigateMoveToDest.m_fLastUpdateDistance + m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, MoveType, m_dwMoveSubType) * nTimeDiff * fSpeedXiShu;

            if (fNewLastUpdateDistance >= roNavigateMoveToDest.m_fTotalDistance)
            {
                fNewLastUpdateDistance = roNavigateMoveToDest.m_fTotalDistance;
                rbIsStopMove = true;
            }

            // Samples needed for the covered distance: 250 with a step of 100 needs 3. Only
            // samples after those already checked are swept.
            int nCheckCount = (int)(fNewLastUpdateDistance / (BlockDefine.sm_fMinCheckDistance) + 1);

            int nInitBlockCheckIndex = 0;
            // 进行轨迹检测
            if (roNavigateMoveToDest.m_nCurHasCheckBlockIndex < nCheckCount)
            {
                if(!m_pUnitBase.IgnoreBlock())
                nInitBlockCheckIndex = m_pSceneBase.CheckDiscreteLineMove((int)m_pUnitBase.SampleNpcType, roNavigateMoveToDest.m_oStartPos.m_fX, roNavigateMoveToDest.m_oStartPos.m_fY, AirHeight, roNavigateMoveToDest.m_fDiscreteSegmentDeltaX, roNavigateMoveToDest.m_fDiscreteSegmentDeltaY, roNavigateMoveToDest.m_nCurHasCheckBlockIndex + 1, nCheckCount, m_pSceneBase.DynamicBlockProxy);
                else
                    nInitBlockCheckIndex = nCheckCount;
            }
            else
            {
                nInitBlockCheckIndex = nCheckCount;
            }

            CFloatVector2 oNewPos = m_oCurPos;
            // m_fDiscreteSegmentDelta is one sample step, so dividing by the step length turns the
            // covered distance into an offset.
            oNewPos.m_fX = (float)(roNavigateMoveToDest.m_oStartPos.m_fX + fNewLastUpdateDistance * roNavigateMoveToDest.m_fDiscreteSegmentDeltaX / BlockDefine.sm_fMinCheckDistance);
            oNewPos.m_fY = (float)(roNavigateMoveToDest.m_oStartPos.m_fY + fNewLastUpdateDistance * roNavigateMoveToDest.m_fDiscreteSegmentDeltaY / BlockDefine.sm_fMinCheckDistance);
            // 判断一下是否卡住了。并且还不能再地下怪物位置。
            if (nInitBlockCheckIndex == nCheckCount && (!m_pSceneBase.IsUnderGrounded((int)m_pUnitBase.SampleNpcType, oNewPos.m_fX, oNewPos.m_fY, m_fAirHeight, m_pSceneBase.DynamicBlockProxy)))
            {
                // All samples are clear and the point is not below ground, so the unit takes it.
                m_oCurPos = oNewPos;
                roNavigateMoveToDest.m_fLastUpdateDistance = fNewLastUpdateDistance;
            }
            else
            {
                // Otherwise, unless the sweep returned -1, the unit is placed on the last clear
                // sample and the covered distance is set to match. The index is then marked -1 so
                // the move stops. A -1 result from the sweep leaves the position unchanged.
                if (nInitBlockCheckIndex != -1)
                {
                    m_oCurPos.m_fX = (float)(roNavigateMoveToDest.m_oStartPos.m_fX + roNavigateMoveToDest.m_fDiscreteSegmentDeltaX * nInitBlockCheckIndex);
                    m_oCurPos.m_fY = (float)(roNavigateMoveToDest.m_oStartPos.m_fY + roNavigateMoveToDest.m_fDiscreteSegmentDeltaY * nInitBlockCheckIndex);
                    roNavigateMoveToDest.m_fLastUpdateDistance = BlockDefine.sm_fMinCheckDistance * nInitBlockCheckIndex;
                    nInitBlockCheckIndex = -1;
                    rbIsStopMove = true;
                }
            }

            if (nInitBlockCheckIndex < 0)
            {
                // Block is reported only when new samples were checked in this call; the move
                // stops either way.
                if (roNavigateMoveToDest.m_nCurHasCheckBlockIndex < nCheckCount)
                {
                    rbIsBlock = true;
                }
                rbIsStopMove = true;
            }

            // Storing the index lets the next call sweep only new samples, or return early on a
            // negative value.
            roNavigateMoveToDest.m_nCurHasCheckBlockIndex = nInitBlockCheckIndex;
        }

        /// <summary>
        /// Follows a waypoint path. Only this frame's distance is passed to _CalMoveByPathInfo,
        /// which keeps the progress in the navigation data and writes position and facing straight
        /// into the controller.
        /// </summary>
        void _StartNagateMoveForNavigateMoveToDestUpdate(uint dwCurTimeStamp, ref SNavigateMoveToDest roNavigateMoveToDest, out bool rbIsStopMove, float fSpeedXiShu = 1.0f)
        {
            rbIsStopMove = false;

            if (roNavigateMoveToDest.m_dwStartLocalTimeStamp >= dwCurTimeStamp)
            {
                return;
            }

            uint nTimeDiff = dwCurTimeStamp - m_nLastUpdateTimeStamp;
            // 更新距离，求出更新后路点信息
            double fNewLastUpdateDistance = m_pSceneBase.SceneCallBack.GetSpeed(m_pUnitBase, MoveType, m_dwMoveSubType) * nTimeDiff * fSpeedXiShu;

            _CalMoveByPathInfo(fNewLastUpdateDistance, ref m_oCurPos, ref m_fFaceDirection, ref roNavigateMoveToDest.m_nCurPathIndex, ref roNavigateMoveToDest.m_fCurSegmentDistance, ref roNavigateMoveToDest.m_fLastSegmentUpdateDistance, roNavigateMoveToDest.m_oVecPath, out rbIsStopMove);
        }
    }
}
