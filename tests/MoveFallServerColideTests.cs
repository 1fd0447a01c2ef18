/*
 * Tests vertical moves (AI falls, free fall after being placed in the air, dash falls and small
 * jumps), server-driven stop and position correction, and moves resumed from synced state structs.
 * It also tests collision queries between units. All run on the example scene at 50 ms frames
 * unless a frame passes a longer step. A callback subclass records fall reports in order, and a
 * unit subclass can pass through the wall until its flag is cleared. Heights recorded per frame by
 * _FramesUntilStop let tests check how a fall progresses and where it ends.
 */
using System;
using System.Collections.Generic;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// Free fall and jumps, server correction and unit collision queries on the
    /// example's map (wall over x = 7.5..8.5 m up to y = 10 m). Base controller positions are
    /// centimetres, air heights metres.
    /// </summary>
    public class MoveFallServerColideTests
    {
        /// <summary>
        /// The game's callback that also notes the fall reports.
        /// </summary>
        private class CFallCallBack : ExampleSceneCallBack, ISceneCallBack
        {
            public List<string> m_oVecSeen = new List<string>();

            /// <summary>
            /// The new methods, with ISceneCallBack listed again, make interface calls reach these
            /// recorders. Each string carries the ground flag and the stiff time so that
            /// comparisons are exact.
            /// </summary>
            public new void OnFreeFall(CUnitBase pUnitBase, bool bGround, uint dwStiffTime) { m_oVecSeen.Add("fall " + bGround + " " + dwStiffTime); }
            public new void OnDashFallEnd(CUnitBase pUnitBase) { m_oVecSeen.Add("dash fall end"); }
        }

        /// <summary>
        /// A unit the game lets pass through blocks while m_bIgnoreBlock is set.
        /// </summary>
        private class CGhostUnit : ExampleUnit
        {
            public bool m_bIgnoreBlock = true;

            public CGhostUnit(uint dwUnitID, CSceneBase pSceneBase) : base(dwUnitID, pSceneBase) { }

            /// <summary>
            /// Lets the test move the ghost into the wall, then have it pushed out once the flag is
            /// cleared.
            /// </summary>
            public override bool IgnoreBlock() { return m_bIgnoreBlock; }
        }

        private CFallCallBack m_oCallBack = new CFallCallBack();
        private ExampleScene m_oScene;

        public MoveFallServerColideTests()
        {
            m_oScene = SceneExample.NewScene(m_oCallBack);
        }

        /// <summary>
        /// Steps frames until the unit stops; returns the air heights seen while it moved.
        /// </summary>
        private List<float> _FramesUntilStop(CUnitBase oUnit, int nMaxFrame = 100)
        {
            List<float> oVecHeight = new List<float>();
            // Ends at Stop or at nMaxFrame, whichever comes first. The assert after the loop fails
            // the test if the limit, 100 frames or 5 s by default, is reached.
            for (int nFrame = 0; nFrame < nMaxFrame && oUnit.MoveController.MoveType != EMoveType.Stop; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
                // Recorded after each frame, so the last entry is the height on the frame the move
                // stopped.
                oVecHeight.Add(oUnit.MoveController.BaseMoveController.AirHeight);
            }
            Assert.Equal(EMoveType.Stop, oUnit.MoveController.MoveType);
            return oVecHeight;
        }

        [Fact]
        public void AIFallFallsOverFramesFallToGroundAndDashFallLandAndReportSmallJumpLandsAhead()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            CMoveController oMove = oUnit.MoveController;

            // A 5 m AI fall is expected to take 6 to 12 frames, with a first height just under 5
            // and a last one of 0. It produces a start report off the ground and a landing report,
            // both with stiff time 0.
            Assert.True(oMove.AIFall(5f));
            Assert.Equal(EMoveType.AIFall, oMove.MoveType);
            List<float> oVecHeight = _FramesUntilStop(oUnit);
            Assert.InRange(oVecHeight.Count, 6, 12);
            Assert.InRange(oVecHeight[0], 4f, 5f);
            Assert.Equal(0f, oVecHeight[oVecHeight.Count - 1]);
            Assert.Equal(new[] { "fall False 0", "fall True 0" }, m_oCallBack.m_oVecSeen);

            // set into the air, the unit falls to the ground by itself and stays stiff a while
            m_oCallBack.m_oVecSeen.Clear();
            // SetPos at 3 m height puts the unit into FreeFall with no further call. The landing
            // report carries sm_dwFreeFallStiffTime, and frames × 50 ms must be at least that
            // long.
            Assert.True(oMove.SetPos(3f, 5f, 3f));
            Assert.Equal(EMoveType.FreeFall, oMove.MoveType);
            oVecHeight = _FramesUntilStop(oUnit);
            Assert.InRange(oVecHeight.Count * 50, (int)CBaseMoveController.sm_dwFreeFallStiffTime, 2000);
            Assert.Equal(new[] { "fall False 0", "fall True " + CBaseMoveController.sm_dwFreeFallStiffTime }, m_oCallBack.m_oVecSeen);

            // Refused while the unit is on the ground after the fall, then accepted once the unit
            // is placed at 3 m with the extra true argument.
            Assert.False(oMove.DashFall(3f, 90f));
            Assert.True(oMove.SetPos(3f, 5f, 3f, true));
            m_oCallBack.m_oVecSeen.Clear();
            Assert.True(oMove.DashFall(3f, 90f));
            // One frame lowers the height without reaching the ground. After six frames the unit
            // is in DashFallEnd, and only the dash-fall-end report was made.
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.InRange(oMove.BaseMoveController.AirHeight, 1f, 3f);
            for (int nFrame = 0; nFrame < 5; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            Assert.Equal(EMoveType.DashFallEnd, oMove.MoveType);
            Assert.Equal(new[] { "dash fall end" }, m_oCallBack.m_oVecSeen);
            _FramesUntilStop(oUnit);
            Assert.Equal(0f, oMove.BaseMoveController.AirHeight);
            // The dash direction of 90 becomes the facing.
            Assert.Equal(90f, oMove.FaceDirection);

            // Facing 90, a 2 m small jump takes the unit from (3, 5) to exactly (5, 5) and back to
            // height 0.
            Assert.True(oMove.SmallJump(2f));
            Assert.Equal(EMoveType.SmallJump, oMove.MoveType);
            _FramesUntilStop(oUnit);
            Assert.Equal(new CFloatVector2(5f, 5f), oMove.RealCurPos);
            Assert.Equal(0f, oMove.BaseMoveController.AirHeight);
        }

        [Fact]
        public void AIFallInTheAirFallsFromTheNewHeightNotTheOldOne()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            // The unit is already at 2 m when AIFall(5) is called. The first frame shows 4 to 5 m,
            // so the fall starts from 5. Unlike a fall from the ground, the landing then carries
            // the free-fall stiff time.
            Assert.True(oUnit.MoveController.SetPos(3f, 5f, 2f, true));
            Assert.True(oUnit.MoveController.AIFall(5f));
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.InRange(oUnit.MoveController.BaseMoveController.AirHeight, 4f, 5f);
            _FramesUntilStop(oUnit);
            Assert.Equal(new[] { "fall False 0", "fall True " + CBaseMoveController.sm_dwFreeFallStiffTime }, m_oCallBack.m_oVecSeen);
        }

        [Fact]
        public void ServerStopSetPosCorrectionTimerAndSyncedStatesPlaceTheUnit()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            CBaseMoveController oBase = oUnit.MoveController.BaseMoveController;

            // the server says the idle unit stands at (6, 5) facing +x: it runs there after a wait
            Assert.True(oBase.ForceStopMoveByServer(m_oCallBack.m_dwNow, 600f, 500f, 90f));
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.Equal(EMoveType.Stop, oUnit.MoveController.MoveType);
            for (int nFrame = 0; nFrame < 100 && oUnit.MoveController.MoveType == EMoveType.Stop; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            _FramesUntilStop(oUnit);
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.Equal(new CFloatVector2(6f, 5f), oUnit.MoveController.RealCurPos);
            Assert.Equal(90f, oBase.FaceDirection);

            // SetPos takes metres. (8, 5) is inside the wall, so it is refused and the unit stays
            // at (6, 4).
            Assert.True(oUnit.MoveController.SetPos(6f, 4f, 0f));
            Assert.False(oUnit.MoveController.SetPos(8f, 5f, 0f));
            Assert.Equal(new CFloatVector2(6f, 4f), oUnit.MoveController.RealCurPos);

            // a unit left inside the wall is put out of it by the correction timer of the offline scene
            CGhostUnit oGhost = new CGhostUnit(2, m_oScene);
            // The ghost goes into the callback's unit map under ID 2 before the scene adds it.
            m_oCallBack.m_oMapUnit[2] = oGhost;
            CFloatVector2 oGhostPos = new CFloatVector2(6f, 8f);
            Assert.True(m_oScene.AddUnit(2, ref oGhostPos, 90f, 0, false));
            CBaseMoveController oGhostBase = oGhost.MoveController.BaseMoveController;
            // With blocks ignored, the 2 m east at 0.4 cm/ms ends exactly at (800, 800) cm, inside
            // the wall.
            Assert.True(oGhostBase.MoveToDestByConstSpeed(m_oCallBack.m_dwNow, oGhostBase.CurPos, new CFloatVector2(800f, 800f), true, 90f, 0.4f, EMoveType.Run, 0, 0, true));
            _FramesUntilStop(oGhost);
            Assert.Equal(new CFloatVector2(800f, 800f), oGhostBase.CurPos);
            // Clearing the flag leaves the ghost inside the wall. Within eight frames it must be
            // moved to a free spot between 1 and 100 cm away.
            oGhost.m_bIgnoreBlock = false;
            for (int nFrame = 0; nFrame < 8; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            CFloatVector2 oOut = oGhostBase.CurPos;
            Assert.False(m_oScene.HasBlock(0, ref oOut, 0f, m_oScene.DynamicBlockProxy));
            Assert.InRange(BlockDefine.Distance(oOut, new CFloatVector2(800f, 800f)), 1.0, 100.0);

            // moves resumed from a state run to their end
            SMoveToDestSpeedState oSpeedState = new SMoveToDestSpeedState();
            // Unit 1 stands at (600, 400) cm. This state runs to (600, 200) at 0.4 cm/ms over 500
            // ms. One 250 ms frame covers 100 cm, to (6, 3) m, and the rest ends at (6, 2).
            oSpeedState.m_oStartPos = oBase.CurPos;
            oSpeedState.m_oStopPos = new CFloatVector2(600f, 200f);
            oSpeedState.m_fSpeed = 0.4f;
            oSpeedState.m_fMoveDirection = 180f;
            oSpeedState.m_dwStartLocalTimeStamp = m_oCallBack.m_dwNow;
            oSpeedState.m_dwStopLocalTimeStamp = m_oCallBack.m_dwNow + 500;
            oSpeedState.m_dwDurationTimeStamp = m_oCallBack.m_dwNow + 500;
            oBase.SyncMoveToDestSpeedState(ref oSpeedState, EMoveType.Run, 0);
            SceneExample.Frame(m_oScene, m_oCallBack, 250);
            Assert.Equal(new CFloatVector2(6f, 3f), oUnit.MoveController.RealCurPos);
            _FramesUntilStop(oUnit);
            Assert.Equal(new CFloatVector2(6f, 2f), oUnit.MoveController.RealCurPos);

            SMoveByPathState oPathState = new SMoveByPathState();
            // Goes 200 cm west, then 400 cm north. A 750 ms frame at 0.4 cm/ms covers 300 cm: the
            // 200 west plus 100 north, giving (4, 3) m. The move ends at (4, 6).
            oPathState.m_oVecPath = new List<CFloatVector2> { new CFloatVector2(600f, 200f), new CFloatVector2(400f, 200f), new CFloatVector2(400f, 600f) };
            oPathState.m_oDestPos = new CFloatVector2(400f, 600f);
            oPathState.m_dCurSegmentDistance = 200.0;
            oBase.SyncMoveByPathState(ref oPathState, EMoveType.Run, 0);
            SceneExample.Frame(m_oScene, m_oCallBack, 750);
            Assert.Equal(new CFloatVector2(4f, 3f), oUnit.MoveController.RealCurPos);
            _FramesUntilStop(oUnit);
            Assert.Equal(new CFloatVector2(4f, 6f), oUnit.MoveController.RealCurPos);

            SMoveByDirectionState oDirectionState = new SMoveByDirectionState();
            oDirectionState.m_oControlRunStartPos = oBase.CurPos;
            oDirectionState.m_dwControlRunStartLocalTimeStamp = m_oCallBack.m_dwNow;
            oDirectionState.m_dDiscreteSegmentDeltaY = BlockDefine.sm_fMinCheckDistance;
            // Runs from (4, 6) m at speed rate 1 for 1000 ms. A 500 ms frame covers 2 m, to (4,
            // 8), and the end must lie between 9.5 and 10 m.
            oDirectionState.m_dwDurationTime = 1000;
            oDirectionState.m_fSpeedRate = 1f;
            oBase.SyncMoveByDirectionState(ref oDirectionState, EMoveType.Run, 0);
            SceneExample.Frame(m_oScene, m_oCallBack, 500);
            Assert.Equal(new CFloatVector2(4f, 8f), oUnit.MoveController.RealCurPos);
            _FramesUntilStop(oUnit);
            Assert.InRange(oUnit.MoveController.RealCurPos.m_fY, 9.5f, 10f);
        }

        [Fact]
        public void CollisionQueriesFindTheUnitInTheWayAndNothingElsewhere()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            ExampleUnit oInWay = SceneExample.AddUnit(m_oScene, m_oCallBack, 2, 5f, 5f);
            CFloatVector2 oFrom = new CFloatVector2(300f, 500f);
            CFloatVector2 oAcross = new CFloatVector2(700f, 500f);
            CFloatVector2 oUp = new CFloatVector2(300f, 900f);
            // The line east from (3, 5) to (7, 5) m passes unit 2 at (5, 5). It is expected to
            // report no hit with false and a hit with true. The line north to (3, 9) is expected
            // to report a hit with false.
            Assert.False(m_oScene.CheckColide(oUnit, ref oFrom, ref oAcross, false));
            Assert.True(m_oScene.CheckColide(oUnit, ref oFrom, ref oAcross, true));
            Assert.True(m_oScene.CheckColide(oUnit, ref oFrom, ref oUp, false));

            // Four metres east from (3, 5) stops at 4.37, before unit 2 at x = 5. Four metres
            // north ends exactly at (3, 9).
            CFloatVector2 oStop = m_oScene.GetColidePos(oUnit, 4f, 90f);
            Assert.Equal(4.37, oStop.m_fX, 2);
            Assert.Equal(5.0, oStop.m_fY, 2);
            Assert.Equal(new CFloatVector2(3f, 9f), m_oScene.GetColidePos(oUnit, 4f, 0f));

            Assert.Null(m_oScene.GetColideUnit(oUnit));
            // Unit 3, 0.5 m from unit 1, is expected as unit 1's collide unit. Unit 2, about 2 m
            // from both, gets none.
            ExampleUnit oTouching = SceneExample.AddUnit(m_oScene, m_oCallBack, 3, 3f, 5.5f);
            Assert.Same(oTouching, m_oScene.GetColideUnit(oUnit));
            Assert.Null(m_oScene.GetColideUnit(oInWay));

            // (5, 5.05) lies 0.05 m from unit 2, inside the 0.1 m range.
            Assert.True(m_oScene.HasHeroInRange(new CFloatVector2(5f, 5.05f), 0.1f));
            Assert.False(m_oScene.HasHeroInRange(new CFloatVector2(12f, 12f), 1f));

            // a unit sliding past the others meets the one in its way on its last step
            CBaseMoveController oBase = oUnit.MoveController.BaseMoveController;
            // At 0.4 cm/ms a frame moves 20 cm. The loop ends on the first frame that reports a
            // unit, and a report before x passes 440 cm fails the assert. The expected hit is unit
            // 2 at (440, 500) cm.
            Assert.True(oBase.MoveToDestByConstSpeed(m_oCallBack.m_dwNow, oBase.CurPos, oAcross, true, 90f, 0.4f, EMoveType.Run, 0, 0, true));
            CFloatVector2 oColidePos = new CFloatVector2();
            CUnitBase pMet = null;
            for (int nFrame = 0; nFrame < 20 && pMet == null; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
                pMet = m_oScene.GetLineColideUnit(oUnit, out oColidePos);
                Assert.True(pMet == null || oBase.CurPos.m_fX > 440f);
            }
            Assert.Same(oInWay, pMet);
            Assert.Equal(440.0, oColidePos.m_fX, 0);
            Assert.Equal(500.0, oColidePos.m_fY, 0);
        }
    }
}
