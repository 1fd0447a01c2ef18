/*
 * Builds example scenes on small bitmap block maps and checks what HasBlock,
 * GetGroundTypeByClient, line moves and region numbers report as static and dynamic blocks change.
 * Dynamic blocks come from bounding boxes or bitmap moulds. They can be found by name or ID and
 * are removed by ID. A cell stays blocked while any block covering it remains. Editor blocks
 * loaded from a bin file keep IDs separate from blocks added later. Region numbers label connected
 * free cells, and blocked cells carry 0.
 */
using System;
using System.Collections.Generic;
using LevelEditor;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// Tests that touch process-wide state (CDebugLineMgr's scene, the nav-mesh wrapper of
    /// CNavDynamicBlockProxy) run alone.
    /// </summary>
    [CollectionDefinition("World statics", DisableParallelization = true)]
    public class WorldStaticsCollection
    {
    }

    /// <summary>
    /// A scene as the game sets it up, on a block map under the test output (wall.bmp of the
    /// example, or data/world/...), with the editor's block file if one is named.
    /// </summary>
    public static class WorldScene
    {
        /// <summary>
        /// Each scene gets its own CTimerMgr started at the callback's clock, and files are read
        /// from the test output folder. An existing scene may be passed in and is initialised here
        /// instead of a new one. Init must succeed, so later asserts never run on a scene that
        /// failed to load.
        /// </summary>
        public static ExampleScene New(ExampleSceneCallBack oCallBack, string strBmp = "wall.bmp", string strBin = "", bool bOpenWorld = false, ExampleScene oScene = null)
        {
            CTimerMgr oTimerMgr = new CTimerMgr();
            oTimerMgr.Init(oCallBack.m_dwNow);
            oScene = oScene ?? new ExampleScene();
            Assert.True(oScene.Init(oTimerMgr, oCallBack.m_dwNow, false, false, 1, new ExampleFileReader(AppContext.BaseDirectory),
                oCallBack, 1, bOpenWorld, strBmp, SceneExample.RECT_WIDTH, 0f, 0f, strBin));
            return oScene;
        }

        /// <summary>
        /// Passes the scene's own dynamic-block proxy, so the answer covers dynamic blocks as well
        /// as the bitmap.
        /// </summary>
        public static bool HasBlock(CSceneBase oScene, float fX, float fY)
        {
            return oScene.HasBlock(0, fX, fY, 0f, oScene.DynamicBlockProxy);
        }

        /// <summary>
        /// Maps the position to a cell index and returns that cell's block number. A position off
        /// the map fails the assert here.
        /// </summary>
        public static ushort BlockNumber(CSceneBase oScene, float fX, float fY)
        {
            URectIndex uRectIndex;
            Assert.True(oScene.BlockInfo.GetRectIndex(fX, fY, out uRectIndex));
            return oScene.BlockInfo.GetBlockNumber(uRectIndex);
        }
    }

    /// <summary>
    /// Dynamic blocks and region numbers on the example's map (wall.bmp: 32 by 32 cells of 50 cm,
    /// a wall over x = 7.5..8.5 m up to y = 10 m, a closed room x = 12.5..15.5 m, y = 0..3 m).
    /// Positions are centimetres.
    /// </summary>
    public class WorldBlockTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh callback.
        /// </summary>
        private ExampleSceneCallBack m_oCallBack = new ExampleSceneCallBack();

        [Fact]
        public void BoxAndBmpMouldBlocksAreAddedFoundByNameAndRemoved()
        {
            ExampleScene oScene = WorldScene.New(m_oCallBack);
            // The mould-block calls below belong to the tile-based proxy, so the scene's proxy is
            // cast to it.
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)oScene.DynamicBlockProxy;

            // The checks below fit a box centred on (300, 1300) whose 300 cm side runs along y. A
            // point at 1420 lies within 150 of the centre; 1520 does not.
            uint dwBox = oProxy.AddBoundBoxMouldBlock(0, 300.0, 1300.0, 100.0, 300.0, 0.0, 0f, LevelEditorBlock.GroundType.Normal, "box");
            Assert.NotEqual(0u, dwBox);
            Assert.True(WorldScene.HasBlock(oScene, 300f, 1420f));
            Assert.False(WorldScene.HasBlock(oScene, 300f, 1520f));
            // The name lookup returns the ID as an int, and -1 once the block is gone.
            Assert.Equal((int)dwBox, oProxy.GetDynamicMouldBlockIDByName("box"));

            // bar.bmp: one row of 32 cells, cells 14..17 blocked, stamped turned by 90 degrees
            uint dwBar = oProxy.AddBoundBoxMouldBlock(oScene, 0, 1000.0, 1300.0, "data/world/bar.bmp", 90.0, 0f, LevelEditorBlock.GroundType.Normal, "bar");
            Assert.NotEqual(dwBox, dwBar);
            Assert.True(WorldScene.HasBlock(oScene, 1000f, 1380f));
            Assert.False(WorldScene.HasBlock(oScene, 1100f, 1300f));

            // Removing one block leaves the other's cells blocked, and removing the same ID a
            // second time returns false.
            Assert.True(oProxy.RemoveDynamicBlock(dwBox));
            Assert.False(WorldScene.HasBlock(oScene, 300f, 1420f));
            Assert.Equal(-1, oProxy.GetDynamicMouldBlockIDByName("box"));
            Assert.False(oProxy.RemoveDynamicBlock(dwBox));
            Assert.True(WorldScene.HasBlock(oScene, 1000f, 1380f));

            // a block of another ground type marks its cells with it and does not block them
            oProxy.AddBoundBoxMouldBlock(0, 300.0, 500.0, 100.0, 100.0, 0.0, 0f, (LevelEditorBlock.GroundType)2, "mud");
            // GetGroundTypeByClient takes metres. (3, 5) is the mud box's centre at (300, 500) cm,
            // and (3, 7) lies outside its 450..550 span.
            Assert.Equal((LevelEditorBlock.GroundType)2, oScene.GetGroundTypeByClient(null, 3f, 5f));
            Assert.Equal(LevelEditorBlock.GroundType.Normal, oScene.GetGroundTypeByClient(null, 3f, 7f));
            Assert.False(WorldScene.HasBlock(oScene, 300f, 500f));
        }

        [Fact]
        public void EditorBlocksComeFromTheBinFileBesideTheMap()
        {
            // gate.bin: the block "gate" closes the gap above the wall (cells x 15..16, y 20..31)
            ExampleScene oScene = WorldScene.New(m_oCallBack, "wall.bmp", "data/world/gate");
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)oScene.DynamicBlockProxy;
            Assert.True(WorldScene.HasBlock(oScene, 800f, 1300f));
            // With the gate in place, a straight move at y 1300 from one side of the wall to the
            // other fails.
            Assert.False(oScene.CheckLineMove(0, new CFloatVector2(300f, 1300f), 0f, new CFloatVector2(1200f, 1300f), BlockDefine.sm_fMinCheckDistance, oProxy, false));

            // Editor blocks are looked up with GetBlockID, which gives uint.MaxValue for an
            // unknown name rather than -1.
            Assert.True(oProxy.RemoveDynamicBlock(oProxy.GetBlockID("gate")));
            Assert.False(WorldScene.HasBlock(oScene, 800f, 1300f));
            Assert.Equal(uint.MaxValue, oProxy.GetBlockID("gate"));
        }

        [Fact]
        public void ACellUnderTwoBlocksStaysBlockedUntilBothAreRemoved()
        {
            ExampleScene oScene = WorldScene.New(m_oCallBack);
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)oScene.DynamicBlockProxy;
            // Two identical boxes cover the same cells. Removing the second must not free the
            // cells the first still holds.
            uint dwFirst = oProxy.AddBoundBoxMouldBlock(0, 325.0, 1325.0, 40.0, 40.0, 0.0, 0f, LevelEditorBlock.GroundType.Normal);
            uint dwSecond = oProxy.AddBoundBoxMouldBlock(0, 325.0, 1325.0, 40.0, 40.0, 0.0, 0f, LevelEditorBlock.GroundType.Normal);

            Assert.True(oProxy.RemoveDynamicBlock(dwSecond));
            Assert.True(WorldScene.HasBlock(oScene, 325f, 1325f));
            // Big-block index 2 follows the same rule: still set after one removal, and cleared
            // only after both.
            Assert.True(oProxy.HasBigBlockRectIndex(0, 2));
            Assert.True(oProxy.RemoveDynamicBlock(dwFirst));
            Assert.False(WorldScene.HasBlock(oScene, 325f, 1325f));
            Assert.False(oProxy.HasBigBlockRectIndex(0, 2));
        }

        [Fact]
        public void EditorBlocksKeepTheirOwnIDsSoABlockAddedOverOneComesAndGoesAlone()
        {
            ExampleScene oScene = WorldScene.New(m_oCallBack, "wall.bmp", "data/world/gate");
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)oScene.DynamicBlockProxy;
            // This box overlaps the gate's cells but gets a different ID, so removing it leaves
            // those cells blocked by the gate.
            uint dwBox = oProxy.AddBoundBoxMouldBlock(0, 800.0, 1325.0, 60.0, 40.0, 0.0, 0f, LevelEditorBlock.GroundType.Normal);
            Assert.NotEqual(oProxy.GetBlockID("gate"), dwBox);
            Assert.True(oProxy.RemoveDynamicBlock(dwBox));
            Assert.True(WorldScene.HasBlock(oScene, 800f, 1325f));
        }

        [Fact]
        public void FreeCellsJoinedByAnyOfEightStepsShareARegionNumberAndBlockedCellsHaveNone()
        {
            ExampleScene oScene = WorldScene.New(m_oCallBack);
            // Points on both sides of the wall share one number, because the free cells join
            // around the wall's end. The closed room gets a different number.
            ushort wOutside = WorldScene.BlockNumber(oScene, 300f, 500f);
            ushort wRoom = WorldScene.BlockNumber(oScene, 1375f, 125f);
            Assert.NotEqual(0, wOutside);
            Assert.NotEqual(0, wRoom);
            Assert.NotEqual(wOutside, wRoom);
            Assert.Equal(wOutside, WorldScene.BlockNumber(oScene, 1200f, 500f));
            Assert.Equal(wRoom, WorldScene.BlockNumber(oScene, 1475f, 225f));
            // (800, 500) lies inside the wall, whose cells carry 0.
            Assert.Equal(0, WorldScene.BlockNumber(oScene, 800f, 500f));
        }
    }

    /// <summary>
    /// Runs in the World statics collection, which xUnit keeps from running in parallel with other
    /// tests.
    /// </summary>
    [Collection("World statics")]
    public class WorldDebugLineTests
    {
        [Fact]
        public void ShowBlockPostsTheOutlinesOfBlockedCellsAndHideBlockTakesThemBack()
        {
            ExampleSceneCallBack oCallBack = new ExampleSceneCallBack();
            ExampleScene oScene = WorldScene.New(oCallBack);
            CTileBaseDynamicBlockProxy oProxy = (CTileBaseDynamicBlockProxy)oScene.DynamicBlockProxy;
            List<Message_DebugLineChange> oVecSeen = new List<Message_DebugLineChange>();
            // Each posting is copied into a new message, so oVecSeen holds its own name, lines and
            // colour per posting.
            oCallBack.MessageDispatcher().AddHandler(Message_DebugLineChange.MessageType, m =>
            {
                Message_DebugLineChange oMsg = (Message_DebugLineChange)m;
                Message_DebugLineChange oCopy = new Message_DebugLineChange();
                oCopy.m_strName = oMsg.m_strName;
                oCopy.m_oVecLine = oMsg.m_oVecLine;
                oCopy.m_nColor = oMsg.m_nColor;
                oVecSeen.Add(oCopy);
            });

            // 1 m around (8, 5): cells x 14..18, y 8..12 of which x 15..16 are the wall
            Assert.True(oScene.BlockInfo.ShowBlock(new CFloatVector2(800f, 500f), 100f, 0xff0000, true, oProxy, 0.0));
            oProxy.AddBoundBoxMouldBlock(0, 325.0, 1325.0, 40.0, 40.0, 0.0, 0f, LevelEditorBlock.GroundType.Normal);
            oProxy.ShowBlock(0x00ff00, 0.0);
            oScene.BlockInfo.HideBlock();
            // The checks below come after this Update and expect the three postings in the order
            // they were made.
            oCallBack.MessageDispatcher().Update();

            Assert.Equal(new[] { "StaticBlockData", "DynamicBlockData", "StaticBlockData" }, oVecSeen.ConvertAll(m => m.m_strName));
            // The window holds 2 by 5 wall cells, giving ten outlines of four lines each. Every
            // line has x between 7.5 and 8.5, which shows the lines are posted in metres.
            Assert.Equal(10 * 4, oVecSeen[0].m_oVecLine.Count);
            Assert.Equal(0xff0000, oVecSeen[0].m_nColor);
            Assert.All(oVecSeen[0].m_oVecLine, l => Assert.InRange(l.a.x, 7.5, 8.5));
            Assert.Equal(4, oVecSeen[1].m_oVecLine.Count);
            // The 40 cm box lies inside the single 50 cm cell spanning 3.0 to 3.5 m by 13.0 to
            // 13.5 m. Its outline is therefore that cell's four lines, one of which starts at (3,
            // 13).
            Assert.Contains(oVecSeen[1].m_oVecLine, l => l.a.x == 3.0 && l.a.y == 13.0);
            // HideBlock's posting repeats the static name and carries null lines.
            Assert.Null(oVecSeen[2].m_oVecLine);
            oScene.UnInit();
        }
    }
}
