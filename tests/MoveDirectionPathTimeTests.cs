/*
 * Drives units of the example scene through direction, path, constant-speed, skill, hit-back,
 * charge, dash and jump moves, stepping 50 ms frames, and checks where each move ends relative to
 * the wall. It also checks how time dilatation changes the distance covered, and how server and
 * local time convert after benchmark samples. Another test checks that a pause does not feed the
 * paused time to per-frame processes, and another covers navigation for a unit that ignores
 * dynamic blocks. Each test gets a fresh scene from the constructor, and the callback's m_dwNow
 * serves as local time.
 */
using System;
using System.Collections.Generic;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// Moves by direction, by path and at constant speed, time dilatation and the
    /// scene's clocks, on the example's map (wall.bmp: a wall over x = 7.5..8.5 m up to
    /// y = 10 m) through the example's caller classes; the unit runs at 4 m/s.
    /// </summary>
    public class MoveDirectionPathTimeTests
    {
        /// <summary>
        /// A game whose units turn at 3600 degrees a second (the example's don't turn).
        /// </summary>
        private class CSteerCallBack : ExampleSceneCallBack, ISceneCallBack
        {
            /// <summary>
            /// The class hides the base GetSteer with new and lists ISceneCallBack again, so
            /// interface calls reach this version. At 3600 degrees a second, one 50 ms frame allows
            /// a turn of up to 180 degrees.
            /// </summary>
            public new float GetSteer(CUnitBase pUnitBase, EMoveType eMoveType, uint wMoveSubType) { return 3600f; }
        }

        /// <summary>
        /// A game's per-frame task that notes the time each frame hands it.
        /// </summary>
        private class CDeltaProcess : Process
        {
            /// <summary>
            /// Public, so the test can read the elapsed times in the order the frames handed them
            /// over.
            /// </summary>
            public List<uint> m_oVecElapsed = new List<uint>();
            public override void Update(uint elapsedMS) { m_oVecElapsed.Add(elapsedMS); }
        }

        /// <summary>
        /// Typed as the base callback but holding CSteerCallBack, so the scene gets the steering
        /// override through the interface.
        /// </summary>
        private ExampleSceneCallBack m_oCallBack = new CSteerCallBack();
        private ExampleScene m_oScene;

        public MoveDirectionPathTimeTests()
        {
            m_oScene = SceneExample.NewScene(m_oCallBack);
        }

        /// <summary>
        /// oEachFrame runs before each 50 ms frame, for example to re-issue the stick direction
        /// every frame as held input.
        /// </summary>
        private void _Frames(int nCount, Action oEachFrame = null)
        {
            for (int i = 0; i < nCount; i++)
            {
                if (oEachFrame != null)
                {
                    oEachFrame();
                }
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
        }

        /// <summary>
        /// Checks each axis separately against the tolerance, in metres, rather than checking the
        /// distance between the points.
        /// </summary>
        private static void _Near(float fX, float fY, CFloatVector2 oPos, float fTolerance = 0.05f)
        {
            Assert.True(Math.Abs(oPos.m_fX - fX) <= fTolerance && Math.Abs(oPos.m_fY - fY) <= fTolerance, "expected (" + fX + ", " + fY + ") got " + oPos);
        }

        [Fact]
        public void ControlRunMovesThatWayStopsSlidesAlongTheWallAndSkillSteerChargeAndAfraidDriveIt()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            CMoveController oMove = oUnit.MoveController;

            // Ten frames at 4 m/s cover 2 m. The first frame goes 0.2 m north and the other nine
            // go 1.8 m east, so the unit ends near (4.8, 5.2).
            _Frames(10, () => Assert.True(oMove.StartControlRun(90f)));
            Assert.Equal(EBaseMoveMode.StartMoveByDirection, oMove.BaseMoveController.MoveMode);
            _Near(4.8f, 5.2f, oMove.RealCurPos);       // the first frame it still faces north (0°), then east
            oMove.StopControlRun();
            Assert.True(oMove.IsStopMove());
            CFloatVector2 oStop = oMove.RealCurPos;
            // After StopControlRun, five more frames must leave the position exactly unchanged.
            _Frames(5);
            Assert.Equal(oStop, oMove.RealCurPos);

            // north-east into the wall at x = 7.5 m: it slides north along it
            _Frames(25, () => oMove.StartControlRun(45f));
            // x stays below the wall face at 7.5 m. The y above 8.5 shows that the 25 frames, 5 m
            // of running, kept pushing the unit north along the wall.
            Assert.InRange(oMove.RealCurPos.m_fX, 7.2f, 7.5f);
            Assert.True(oMove.RealCurPos.m_fY > 8.5f, "no slide along the wall: " + oMove.RealCurPos);
            oMove.StopControlRun();

            oStop = oMove.RealCurPos;
            // the skill runs 500 ms; the stick, held west, steers it
            Assert.True(oMove.SkillSteer(270f, 500));
            Assert.Equal(EMoveType.SkillSteer, oMove.MoveType);
            // The ten frames span the skill's 500 ms. The two extra frames, without stick input,
            // let the steer end, so the unit must then be stopped.
            _Frames(10, () => oMove.StartControlRun(270f));
            _Frames(2);
            Assert.True(oMove.IsStopMove());
            Assert.True(oMove.RealCurPos.m_fX < oStop.m_fX - 1f, "SkillSteer did not move west: " + oMove.RealCurPos);

            // the steer that ran out is over: what follows is a charge
            oStop = oMove.RealCurPos;
            // Same shape as the steer: 500 ms plus two frames, this time south.
            Assert.True(oMove.SkillCharge(180f, 500));
            Assert.Equal(EMoveType.SkillCharge, oMove.MoveType);
            _Frames(10, () => oMove.StartControlRun(180f));
            _Frames(2);
            Assert.True(oMove.IsStopMove());
            Assert.True(oMove.RealCurPos.m_fY < oStop.m_fY - 1f, "SkillCharge did not move south: " + oMove.RealCurPos);

            // Unit 2 is placed 1 m north of the unit, so StartAfraid with its ID makes the unit
            // run south, away from it.
            SceneExample.AddUnit(m_oScene, m_oCallBack, 2, oMove.RealCurPos.m_fX, oMove.RealCurPos.m_fY + 1f);
            oStop = oMove.RealCurPos;
            Assert.True(oMove.StartAfraid(2, 100));
            _Frames(10);
            // Fleeing uses the same direction mode as the control run.
            Assert.Equal(EBaseMoveMode.StartMoveByDirection, oMove.BaseMoveController.MoveMode);
            Assert.True(oMove.RealCurPos.m_fY < oStop.m_fY - 1f, "did not flee south: " + oMove.RealCurPos);
            // StopAfraid stops the unit at once, without another frame.
            oMove.StopAfraid();
            Assert.True(oMove.IsStopMove());
        }

        [Fact]
        public void PathAndConstantSpeedMovesEndWhereTheirArgumentsSay()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            CMoveController oMove = oUnit.MoveController;
            CBaseMoveController oBase = oMove.BaseMoveController;
            List<CFloatVector2> oVecStopAt = new List<CFloatVector2>();
            // Each Message_StopMove position is recorded and compared in metres, although the path
            // below is given in centimetres.
            m_oCallBack.MessageDispatcher().AddHandler(Message_StopMove.MessageType, m => oVecStopAt.Add(((Message_StopMove)m).m_oCurPos));

            // by path (centimetres): 2 m north, then 2 m east, at 4 m/s
            List<CFloatVector2> oVecPath = new List<CFloatVector2> { oBase.CurPos, new CFloatVector2(300f, 700f), new CFloatVector2(500f, 700f) };
            // The path starts at (300, 500) cm. 2 m north at 4 m/s takes 500 ms, or ten frames,
            // reaching the corner (3, 7). Eleven more frames cover the 2 m east plus one frame for
            // the stop.
            Assert.True(oBase.StartMoveByPath(m_oCallBack.GetCurServerTimeStamp(), oVecPath, EMoveType.Run, 0, false, false));
            _Frames(10);
            _Near(3f, 7f, oMove.RealCurPos);
            _Frames(11);
            Assert.True(oMove.IsStopMove());
            // A single stop message at the last point shows that the corner did not count as a
            // stop.
            Assert.Equal(new[] { new CFloatVector2(5f, 7f) }, oVecStopAt);

            // at 2 m/s (0.2 cm/ms) 4 m south takes 2 s; after 1 s it turns east for the other half
            Assert.True(oBase.MoveToDestByConstSpeed(m_oCallBack.GetCurServerTimeStamp(), oBase.CurPos, new CFloatVector2(500f, 300f), true, 0f, 0.2f, EMoveType.Run, 0, 0, true));
            _Frames(20);
            _Near(5f, 5f, oMove.RealCurPos);
            // Turning keeps the remaining second of the move, which at 2 m/s carries the unit 2 m
            // east to (7, 5). The extra frame lets it stop.
            Assert.True(oMove.ChangeMoveDirection(90f));
            _Frames(21);
            _Near(7f, 5f, oMove.RealCurPos);
            Assert.True(oMove.IsStopMove());

            // into the wall at x = 7.5 m: 3 m east ends at the wall
            Assert.True(oMove.SkillMove(3f, 90f, 0.01f, 0, false));
            _Frames(10);
            Assert.True(oMove.IsStopMove());
            Assert.InRange(oMove.RealCurPos.m_fX, 7.2f, 7.5f);

            // A negative distance moves against the given direction: 2 m west from the wall edge
            // ends between 5.2 and 5.5 m, with y still 5.
            Assert.True(oMove.SkillMove(-2f, 90f, 0.01f, 0, false));
            _Frames(10);
            // Passing the unit's own x to _Near checks only y.
            _Near(oMove.RealCurPos.m_fX, 5f, oMove.RealCurPos);
            Assert.InRange(oMove.RealCurPos.m_fX, 5.2f, 5.5f);

            // With a null source and the last argument false, a 1 m hit-back along direction 0
            // takes y from 5 to 6.
            Assert.True(oMove.HitBack(null, 1f, 0f, 0.01f, 0, false));
            Assert.Equal(EMoveType.HitBackStart, oMove.MoveType);
            _Frames(10);
            Assert.True(oMove.IsStopMove());
            _Near(oMove.RealCurPos.m_fX, 6f, oMove.RealCurPos);

            // by vector: 0.01 m/ms for 200 ms
            Assert.True(oMove.HitBack(null, 1f, 180f, 0.01f, 200, true));
            // With the last argument true, distance comes from speed times time: 0.01 × 200 ms = 2
            // m south, so y goes from 6 to 4, whatever the 1 m argument says.
            _Frames(10);
            Assert.True(oMove.IsStopMove());
            _Near(oMove.RealCurPos.m_fX, 4f, oMove.RealCurPos);

            // 3 m east of the unit with 1 m kept: 2 m in 500 ms
            CFloatVector2 oFrom = oMove.RealCurPos;
            // Three metres east with 1 m kept leaves 2 m to cover in 500 ms. Five frames (250 ms)
            // cover 1 m, and six more reach 2 m and stop.
            Assert.True(oMove.KillChargeToDest(new CFloatVector2(oFrom.m_fX + 3f, 4f), 500, 1f));
            _Frames(5);
            _Near(oFrom.m_fX + 1f, 4f, oMove.RealCurPos);
            Assert.Equal(EMoveType.KillChargeToDest, oMove.MoveType);
            _Frames(6);
            Assert.True(oMove.IsStopMove());
            _Near(oFrom.m_fX + 2f, 4f, oMove.RealCurPos);

            oFrom = oMove.RealCurPos;
            // DashEnd holds the unit for 300 ms. After 250 ms the unit is still in DashEnd, and
            // after 350 ms it is stopped, still in place and facing 270.
            Assert.True(oMove.DashEnd(270f, 300));
            _Frames(5);
            Assert.Equal(EMoveType.DashEnd, oMove.MoveType);
            _Frames(2);
            Assert.True(oMove.IsStopMove());
            Assert.Equal(oFrom, oMove.RealCurPos);
            Assert.Equal(270f, oMove.FaceDirection);
        }

        [Fact]
        public void DilatationHalvesTheDistanceRunInItsWindow()
        {
            // Starting at y = 1 and facing north, ten frames at 4 m/s give 2 m, so y becomes 3.
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 1f);
            CMoveController oMove = oUnit.MoveController;

            _Frames(10, () => oMove.StartControlRun(0f));
            Assert.Equal(3f, oMove.RealCurPos.m_fY, 2);
            // For the 500 ms from now the rate is 0.5, so the next ten frames cover 1 m, to y = 4.
            // Once the window is over, full speed returns for 2 m more, to y = 6.
            oMove.BaseMoveController.SetTimeDilatation(m_oCallBack.m_dwNow, 500, 0.5f);
            _Frames(10, () => oMove.StartControlRun(0f));
            Assert.Equal(4f, oMove.RealCurPos.m_fY, 2);
            _Frames(10, () => oMove.StartControlRun(0f));
            Assert.Equal(6f, oMove.RealCurPos.m_fY, 2);
        }

        [Fact]
        public void ServerAndLocalTimeConvertAfterABenchmarkAndPauseResumeKeepsTheFrameTime()
        {
            ExampleScene oOnline = new ExampleScene();
            // A second scene on the same timer manager and map, built with its own flags. Before
            // any benchmark it converts the current local time to server time 0.
            Assert.True(oOnline.Init(m_oScene.TimerMgr, m_oCallBack.m_dwNow, true, false, 1, new ExampleFileReader(AppContext.BaseDirectory),
                m_oCallBack, 1, false, "wall.bmp", SceneExample.RECT_WIDTH, 0f, 0f));
            Assert.Equal(0u, oOnline.LocalTime2ServerTime(m_oCallBack.m_dwNow));
            // Benchmark 500000 is tied to the current local time. So local now+200 converts to
            // 500200, and server 500300 converts to local now+300.
            oOnline.UpdateServerBenchmarkTimeStamp(500000);
            Assert.Equal(500200u, oOnline.LocalTime2ServerTime(m_oCallBack.m_dwNow + 200));
            Assert.Equal(m_oCallBack.m_dwNow + 300, oOnline.ServerTime2LocalTime(500300));
            // 100 ms later the server is 150 ms on: a sample that came quicker, so it is the new benchmark
            m_oCallBack.m_dwNow += 100;
            // The old mapping predicts 500100 for local now+100. The sample 500150 is 50 ms later,
            // so the assertion expects it to become the mapping.
            oOnline.UpdateServerBenchmarkTimeStamp(500150);
            Assert.Equal(500150u, oOnline.LocalTime2ServerTime(m_oCallBack.m_dwNow));
            Assert.Equal(1234u, m_oScene.LocalTime2ServerTime(1234));      // offline: one clock

            // Attached to the offline scene to record the elapsed time each frame hands over.
            CDeltaProcess oProcess = new CDeltaProcess();
            m_oScene.ProcessManager.Attach(oProcess);
            _Frames(2);
            // The Update during the pause adds no entry. After Resume the frames hand over 50, not
            // the 5000 ms gap, so the list is 0 (first frame after attaching), then 50, 50, 50.
            m_oScene.Pause();
            m_oCallBack.m_dwNow += 5000;
            m_oScene.Update(m_oCallBack.m_dwNow);
            m_oScene.Resume(m_oCallBack.m_dwNow);
            _Frames(2);
            Assert.Equal(new uint[] { 0, 50, 50, 50 }, oProcess.m_oVecElapsed);
        }

        [Fact]
        public void AUnitThatIgnoresDynamicBlocksJumpsAndNavigatesAgainstTheStaticWall()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 6f, 5f);
            // With IgnoreDynamicBlock set, the unit holds no dynamic block proxy. The proxy used
            // for Navigate below is read from the unit again after the jump.
            oUnit.IgnoreDynamicBlock = true;
            CMoveController oMove = oUnit.MoveController;
            Assert.Null(oUnit.DynamicBlockProxy);

            // 3 m east stops at the wall at x = 7.5 m
            oMove.FaceTo(90f);
            // A 3 m jump from x = 6 would land at 9, past the wall face at 7.5, so the unit must
            // stop between 7 and 7.5.
            Assert.True(oMove.SmallJump(3f));
            _Frames(20);
            Assert.True(oMove.IsStopMove());
            Assert.InRange(oMove.RealCurPos.m_fX, 7f, 7.5f);

            List<CFloatVector2> oVecPath = new List<CFloatVector2>();
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)oUnit.DynamicBlockProxy;
            // The route from (3, 5) to (12, 5) m, given in cm, is expected to go round the wall's
            // north end, so some point lies at y of 10 m or more.
            Assert.True(m_oScene.NavigateProxy.Navigate(m_oScene.BlockInfo, oProxy, new CFloatVector2(300f, 500f), new CFloatVector2(1200f, 500f), oVecPath, uint.MaxValue, true));
            Assert.Contains(oVecPath, oPos => oPos.m_fY >= 1000f);
            CFloatVector2 oFree;
            // (8, 5) m is inside the wall. FindCanMovePos must return a point that HasBlock
            // reports as free.
            Assert.True(m_oScene.NavigateProxy.FindCanMovePos(m_oScene.BlockInfo, oProxy, new CFloatVector2(800f, 500f), out oFree));
            Assert.False(m_oScene.BlockInfo.HasBlock(ref oFree, null));
        }
    }
}
