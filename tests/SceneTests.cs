/*
 * Builds a fresh example scene for every test in the constructor, because xUnit creates a new
 * class instance per test. The tests check units entering and leaving, block queries, navigation
 * and movement against the wall map. Block queries and navigation take centimetres, while AddUnit,
 * MoveToDest and RealCurPos use metres, as 3f, 5f coming back as (3, 5) shows. The two helpers
 * wrap HasBlock and CheckLineMove with the scene's dynamic block proxy.
 */
using System;
using System.Collections.Generic;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// The scene on the example's block map (wall.bmp: 32 by 32 cells of 50 cm; a wall over
    /// x = 7.5..8.5 m from the bottom edge up to y = 10 m; a closed room with walls at
    /// x = 12.5..13 and 15..15.5 m, y = 0..0.5 and 2.5..3 m), driven through the example's caller
    /// classes.
    /// Positions given to the block queries are centimetres.
    /// </summary>
    public class SceneTests
    {
        private ExampleSceneCallBack m_oCallBack = new ExampleSceneCallBack();
        private ExampleScene m_oScene;

        public SceneTests()
        {
            m_oScene = SceneExample.NewScene(m_oCallBack);
        }

        private bool _HasBlock(CFloatVector2 oPos)
        {
            return m_oScene.HasBlock(0, ref oPos, 0f, m_oScene.DynamicBlockProxy);
        }

        private bool _CanLineMove(CFloatVector2 oFrom, CFloatVector2 oTo)
        {
            return m_oScene.CheckLineMove(0, oFrom, 0f, oTo, BlockDefine.sm_fMinCheckDistance, m_oScene.DynamicBlockProxy, false);
        }

        [Fact]
        public void InitAddUnitRemoveUnitPostTheirMessagesAndPlayersComeFromTheCallBack()
        {
            Assert.NotNull(m_oScene);
            List<string> oVecSeen = new List<string>();
            Dispatcher oDispatcher = m_oCallBack.MessageDispatcher();
            // Handlers record every add and remove message. Both lines are checked only after one
            // 50 ms Frame, which gives the posted messages a chance to be dispatched.
            oDispatcher.AddHandler(Message_AddUnitToScene.MessageType, m => oVecSeen.Add("add " + ((Message_AddUnitToScene)m).m_pUnitBase.UnitID));
            oDispatcher.AddHandler(Message_RemoveUnitFromScene.MessageType, m => oVecSeen.Add("remove " + ((Message_RemoveUnitFromScene)m).m_pUnitBase.UnitID));

            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 7, 3f, 5f);
            Assert.True(oUnit.IsInScene);
            Assert.Same(oUnit, m_oScene.GetUnitBase(7));
            Assert.Equal(new CFloatVector2(3f, 5f), oUnit.MoveController.RealCurPos);
            Assert.True(m_oScene.RemoveUnit(7, false));
            Assert.False(oUnit.IsInScene);
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.Equal(new[] { "add 7", "remove 7" }, oVecSeen);

            // The callback creates players in call order, and the first one created (account 1)
            // becomes SelfPlayer.
            m_oScene.OnCreatePlayer(1, null);
            m_oScene.OnCreatePlayer(2, null);
            Assert.Equal(new ulong[] { 1, 2 }, m_oCallBack.m_oVecCreatedPlayer);
            Assert.Equal(1UL, m_oScene.SelfPlayer.AccountID);
            m_oScene.UnInit();
        }

        [Fact]
        public void TheMapLoadsAndItsWallBlocksPointsLinesAndStandingPoints()
        {
            Assert.Equal(32u, m_oScene.BlockInfo.GetRectNumX());
            Assert.Equal(32u, m_oScene.BlockInfo.GetRectNumY());
            // (800, 500) lies inside the wall at 7.5..8.5 m. x = 700 is left of the wall and y =
            // 1050 is above its 10 m top. So a line along y = 500 from x = 300 to 1200 is blocked,
            // while one along x = 300 is not.
            Assert.True(_HasBlock(new CFloatVector2(800f, 500f)));
            Assert.False(_HasBlock(new CFloatVector2(700f, 500f)));
            Assert.False(_HasBlock(new CFloatVector2(800f, 1050f)));
            Assert.False(_CanLineMove(new CFloatVector2(300f, 500f), new CFloatVector2(1200f, 500f)));
            Assert.True(_CanLineMove(new CFloatVector2(300f, 500f), new CFloatVector2(300f, 1500f)));

            CFloatVector2 oFrom = new CFloatVector2(600f, 500f);
            CFloatVector2 oStand;
            // Angle 90 points along +x, as the GetAngle check at the end of the file confirms.
            // Starting at x = 600 with distance 200, the stand point must stop short of the wall
            // face at 750, landing between 700 and 750.
            Assert.True(m_oScene.GetCanStandPoint(null, ref oFrom, 0f, out oStand, 90f, 200.0, BlockDefine.sm_fMinCheckDistance, m_oScene.DynamicBlockProxy));
            Assert.False(_HasBlock(oStand));
            Assert.InRange(oStand.m_fX, 700f, 750f);

            // a free target 5 cm short of the wall is reached; only the points up to it are checked
            CFloatVector2 oStart = new CFloatVector2(300f, 500f);
            CFloatVector2 oTo = new CFloatVector2(745f, 500f);
            // Both overloads must reach 745: the first with an explicit target, the second as 300
            // + 445 along angle 90.
            Assert.True(m_oScene.GetMaxLineMove(0, ref oStart, 0f, ref oTo, 50f, m_oScene.DynamicBlockProxy));
            Assert.Equal(new CFloatVector2(745f, 500f), oTo);
            Assert.True(m_oScene.GetMaxLineMove(0, oStart, 0f, 90f, 445f, out oTo, 50f, m_oScene.DynamicBlockProxy));
            Assert.Equal(new CFloatVector2(745f, 500f), oTo);
        }

        [Fact]
        public void NavigateGoesAroundTheWallFindCanMovePosLeavesItAndAClosedRoomHasNoPath()
        {
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)m_oScene.DynamicBlockProxy;
            CFloatVector2 oSrc = new CFloatVector2(300f, 500f);
            CFloatVector2 oDest = new CFloatVector2(1200f, 500f);
            List<CFloatVector2> oVecPath = new List<CFloatVector2>();
            // The path must start at the source and end at the destination. Every point and every
            // segment must pass the same block and line checks the helpers use.
            Assert.True(m_oScene.NavigateProxy.Navigate(m_oScene.BlockInfo, oProxy, oSrc, oDest, oVecPath, uint.MaxValue, true));
            Assert.Equal(oSrc, oVecPath[0]);
            Assert.Equal(oDest, oVecPath[oVecPath.Count - 1]);
            for (int i = 1; i < oVecPath.Count; i++)
            {
                Assert.False(_HasBlock(oVecPath[i]));
                Assert.True(_CanLineMove(oVecPath[i - 1], oVecPath[i]), "segment " + i + " crosses the wall");
            }

            CFloatVector2 oFree;
            // (800, 500) is inside the wall. The free point found must be clear and between 1 and
            // 100 cm away.
            Assert.True(m_oScene.NavigateProxy.FindCanMovePos(m_oScene.BlockInfo, oProxy, new CFloatVector2(800f, 500f), out oFree));
            Assert.False(_HasBlock(oFree));
            Assert.InRange(BlockDefine.Distance(oFree, new CFloatVector2(800f, 500f)), 1.0, 100.0);

            // (1375, 125) is at 13.75 m, 1.25 m, inside the room walled at x = 12.5..13 and
            // 15..15.5 m and y = 0..0.5 and 2.5..3 m, so Navigate must report no path.
            Assert.False(m_oScene.NavigateProxy.Navigate(m_oScene.BlockInfo, oProxy, oSrc, new CFloatVector2(1375f, 125f), oVecPath, uint.MaxValue, true));
        }

        [Fact]
        public void MoveToDestWalksAroundTheWallToBehindItThenStops()
        {
            List<CFloatVector2> oVecStopAt = new List<CFloatVector2>();
            m_oCallBack.MessageDispatcher().AddHandler(Message_StopMove.MessageType, m => oVecStopAt.Add(((Message_StopMove)m).m_oCurPos));
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            int nOnStopMove = 0;
            oUnit.MoveController.BaseMoveController.OnStopMove += u => nOnStopMove++;

            Assert.True(oUnit.MoveController.MoveToDest(new CFloatVector2(12f, 5f)));
            CFloatVector2 oLast = oUnit.MoveController.BaseMoveController.CurPos;
            // Runs up to 400 frames of 50 ms and stops at the first StopMove message. Each step
            // between consecutive CurPos values must pass the line check, so any step through the
            // wall fails the test.
            for (int nFrame = 0; nFrame < 400 && oVecStopAt.Count == 0; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
                CFloatVector2 oCur = oUnit.MoveController.BaseMoveController.CurPos;
                Assert.True(_CanLineMove(oLast, oCur), "crossed the wall from " + oLast + " to " + oCur);
                oLast = oCur;
            }

            // The unit must end exactly at (12, 5) m, with one StopMove message at that point and
            // one OnStopMove event.
            Assert.Equal(new CFloatVector2(12f, 5f), oUnit.MoveController.RealCurPos);
            Assert.Equal(new[] { new CFloatVector2(12f, 5f) }, oVecStopAt);
            Assert.Equal(1, nOnStopMove);
        }

        [Fact]
        public void BlockInfoInitSetsTheMapSizeSoPointsInsideHaveCells()
        {
            CBlockInfo oBlockInfo = new CBlockInfo();
            // With 32 cells of 50 cm the map spans 0..1600 cm. So 1599 falls in cell 31 (1599 / 50
            // = 31.98), and 1600.5 is outside.
            Assert.True(oBlockInfo.Init(new ExampleFileReader(AppContext.BaseDirectory), "wall.bmp", SceneExample.RECT_WIDTH, 0f, 0f));
            URectIndex oIndex;
            Assert.True(oBlockInfo.GetRectIndex(1599.0, 1599.0, out oIndex));
            Assert.Equal(31, oIndex.m_dwX);
            Assert.False(oBlockInfo.GetRectIndex(1600.5, 10.0, out oIndex));
        }

        [Fact]
        public void BlockDefineTablesAreReadyWithoutAnInitCall()
        {
            // The tables are read without any Init call. Values are compared to 6 decimal places
            // and the angle to 1.
            Assert.Equal(1.0, BlockDefine.Sin(0), 6);
            Assert.Equal(1.0, BlockDefine.Cos(90), 6);
            Assert.Equal(90f, BlockDefine.GetAngle(new CFloatVector2(0f, 0f), new CFloatVector2(100f, 0f)), 1);
        }
    }
}
