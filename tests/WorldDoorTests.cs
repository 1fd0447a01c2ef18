/*
 * Runs door, block-map change and cross-block routing scenarios on a fresh example scene per test.
 * The callback lets units use transfer doors. Messages are read from the callback's dispatcher
 * after Update, and units move by stepping frames of 50. Routes are checked with the scene's
 * navigate proxy over its block info and tile-based dynamic proxy. Closing a door adds a dynamic
 * block that cuts a route. An open transfer door joins regions that
 * GetCrossBlockNavigateConnectionInfo otherwise keeps apart.
 */
using System;
using System.Collections.Generic;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// A game whose units may use transfer doors.
    /// </summary>
    public class CDoorSceneCallBack : ExampleSceneCallBack, ISceneCallBack
    {
        /// <summary>
        /// The new method hides the base one. The class re-implements ISceneCallBack, so calls made
        /// through that interface reach this version.
        /// </summary>
        public new bool CanTransferDoor(CUnitBase pUnitBase) { return true; }
    }

    /// <summary>
    /// Block changes, doors and cross-block routes on the example's map (wall.bmp: a wall over
    /// x = 7.5..8.5 m up to y = 10 m, a closed room x = 12.5..15.5 m, y = 0..3 m). The scene's
    /// public calls take metres; block queries take centimetres.
    /// </summary>
    public class WorldDoorTests
    {
        private CDoorSceneCallBack m_oCallBack = new CDoorSceneCallBack();
        private ExampleScene m_oScene;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own scene on wall.bmp.
        /// </summary>
        public WorldDoorTests()
        {
            m_oScene = WorldScene.New(m_oCallBack);
        }

        private bool _Navigate(CFloatVector2 oSrc, CFloatVector2 oDest)
        {
            // Only the bool result is used. A fresh output list is made for each call, and the
            // last two arguments are the same for every check.
            return m_oScene.NavigateProxy.Navigate(m_oScene.BlockInfo, (CTileBaseDynamicBlockProxy)m_oScene.DynamicBlockProxy, oSrc, oDest, new List<CFloatVector2>(), uint.MaxValue, true);
        }

        [Fact]
        public void ChangeSceneBlockLoadsTheNewMapAndMovesBlockedUnitsTowardsItsCentre()
        {
            List<string> oVecSeen = new List<string>();
            Dispatcher oDispatcher = m_oCallBack.MessageDispatcher();
            oDispatcher.AddHandler(Message_ChangeSceneBlock.MessageType, m => oVecSeen.Add("change " + ((Message_ChangeSceneBlock)m).m_strMsg));
            oDispatcher.AddHandler(Message_CorrectByBlockCentor.MessageType, m => oVecSeen.Add("correct " + ((Message_CorrectByBlockCentor)m).m_pUnitBase.UnitID));
            // Unit 1 at (3, 5) m stands where moved.bmp blocks; unit 2 at (10, 5) m does not.
            ExampleUnit oBlocked = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            ExampleUnit oFree = SceneExample.AddUnit(m_oScene, m_oCallBack, 2, 10f, 5f);

            // moved.bmp: 160 by 160 cells of 10 cm, blocked over x = 2..4 m, y = 4..6 m
            Assert.True(m_oScene.ChangeSceneBlock("data/world/moved.bmp", 3f, 8f, "moved"));
            oDispatcher.Update();

            // The new map has 160 cells across. Only the blocked unit gets a correction: it keeps
            // x 3 and is pushed along y to just past the block's 6 m edge.
            Assert.Equal(160u, m_oScene.BlockInfo.GetRectNumX());
            Assert.True(WorldScene.HasBlock(m_oScene, 300f, 500f));
            Assert.False(WorldScene.HasBlock(m_oScene, 800f, 500f));
            Assert.Equal(new[] { "change moved", "correct 1" }, oVecSeen);
            Assert.Equal(3f, oBlocked.MoveController.RealCurPos.m_fX, 2);
            Assert.InRange(oBlocked.MoveController.RealCurPos.m_fY, 6f, 6.2f);
            Assert.Equal(new CFloatVector2(10f, 5f), oFree.MoveController.RealCurPos);
            // A bitmap that cannot be loaded makes ChangeSceneBlock return false.
            Assert.False(m_oScene.ChangeSceneBlock("data/world/none.bmp", 3f, 8f, "none"));
        }

        [Fact]
        public void ADoorClosesAPassageAndOpensIt()
        {
            List<string> oVecSeen = new List<string>();
            m_oCallBack.MessageDispatcher().AddHandler(Message_DoorChange.MessageType, m =>
            {
                Message_DoorChange oMsg = (Message_DoorChange)m;
                oVecSeen.Add((oMsg.m_bIsClose ? "close " : "open ") + oMsg.m_dwDoorID + "/" + oMsg.m_dwDynamicBlockID + (oMsg.m_bIsTransferDoor ? " transfer" : ""));
            });
            CFloatVector2 oSrc = new CFloatVector2(300f, 500f);
            CFloatVector2 oDest = new CFloatVector2(1200f, 500f);

            // the door fills the gap above the wall: x = 7.5..8.5 m, y = 10..16 m
            uint dwBlockID = m_oScene.CloseDoor(true, 0, 7, 8f, 13f, 1f, 6f, 0f);
            Assert.NotEqual(0u, dwBlockID);
            Assert.True(WorldScene.HasBlock(m_oScene, 800f, 1500f));
            // With the wall below and the door above, no route joins the two sides of the wall.
            Assert.False(_Navigate(oSrc, oDest));

            Assert.True(m_oScene.OpenDoor(7, dwBlockID));
            Assert.False(WorldScene.HasBlock(m_oScene, 800f, 1500f));
            Assert.True(_Navigate(oSrc, oDest));
            // A second open of the same door fails and posts nothing, so only two messages are
            // seen.
            Assert.False(m_oScene.OpenDoor(7, dwBlockID));
            m_oCallBack.MessageDispatcher().Update();
            Assert.Equal(new[] { "close 7/" + dwBlockID, "open 7/" + dwBlockID }, oVecSeen);
        }

        [Fact]
        public void ATransferDoorSendsAUnitInItToItsTargetOnTheDoorTimerUntilItCloses()
        {
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 10f, 2f);
            // Door 3 covers a 1 by 1 m square at (10, 2) and sends units to (14, 1.5) inside the
            // closed room.
            Assert.True(m_oScene.OpenTransferDoor(3, 10f, 2f, 1f, 1f, 0f, 14f, 1.5f, 200, true));
            CTransferDoorInfo oDoor;
            Assert.True(m_oScene.GetOpenTransferDoor(3, out oDoor));
            // the scene checks its doors every sm_dwTransferDoorIntervalTime (1 s) from Init
            for (int nFrame = 0; nFrame < 19; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            // After 19 frames of 50 the clock is at 950, short of the first door check, so the
            // unit has not moved yet.
            Assert.Equal(new CFloatVector2(10f, 2f), oUnit.MoveController.RealCurPos);
            for (int nFrame = 0; nFrame < 6; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            // Six more frames pass 1000, and the check has moved the unit to the door's target.
            Assert.Equal(new CFloatVector2(14f, 1.5f), oUnit.MoveController.RealCurPos);

            // Once closed, the door leaves the open list. A unit placed on it stays put through 25
            // frames, more than one check interval.
            m_oScene.CloseTransferDoor(3);
            Assert.False(m_oScene.GetOpenTransferDoor(3, out oDoor));
            ExampleUnit oLater = SceneExample.AddUnit(m_oScene, m_oCallBack, 2, 10f, 2f);
            for (int nFrame = 0; nFrame < 25; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            Assert.Equal(new CFloatVector2(10f, 2f), oLater.MoveController.RealCurPos);
        }

        [Fact]
        public void CrossBlockNavigateWalksToTheTransferDoorIntoTheClosedRoomAndOnToTheDestination()
        {
            List<EMoveType> oVecMoveType = new List<EMoveType>();
            m_oCallBack.MessageDispatcher().AddHandler(Message_StartMove.MessageType, m => oVecMoveType.Add(((Message_StartMove)m).m_eMoveType));
            ExampleUnit oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 5f);
            Assert.True(m_oScene.OpenTransferDoor(3, 10f, 2f, 1f, 1f, 0f, 14f, 1.5f, 200, true));
            CFloatVector2 oDest = new CFloatVector2(14f, 2f);

            // The unit walks around the wall to the door at (10, 2), is sent to (14, 1.5) and
            // walks on. The loop stops once the unit is within 0.01 of the destination, or after
            // 400 frames.
            Assert.True(oUnit.MoveController.StartCrossBlockNavigate(oDest));
            for (int nFrame = 0; nFrame < 400 && BlockDefine.Distance(oUnit.MoveController.RealCurPos, oDest) > 0.01; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }

            Assert.Equal(oDest, oUnit.MoveController.RealCurPos);
            // The jump through the door must have been started as a move of type TransferDoor.
            Assert.Contains(EMoveType.TransferDoor, oVecMoveType);
        }

        [Fact]
        public void CrossBlockRoutesStayInOneRegionNeedAnOpenDoorOutOfTheStartRegionAndFreeEnds()
        {
            List<CCrossBlockNavPathNode> oVecPath = new List<CCrossBlockNavPathNode>();
            // Both points are in one region, so the path is a single node straight to the
            // destination.
            Assert.True(m_oScene.GetCrossBlockNavigateConnectionInfo(new CFloatVector2(3f, 5f), new CFloatVector2(12f, 5f), oVecPath));
            Assert.Single(oVecPath);
            Assert.Equal(new CFloatVector2(12f, 5f), oVecPath[0].m_oDestPos);
            // The closed room needs a door, and (8, 5) m lies in the wall, so both searches fail.
            Assert.False(m_oScene.GetCrossBlockNavigateConnectionInfo(new CFloatVector2(3f, 5f), new CFloatVector2(14f, 2f), oVecPath));
            Assert.False(m_oScene.GetCrossBlockNavigateConnectionInfo(new CFloatVector2(3f, 5f), new CFloatVector2(8f, 5f), oVecPath));

            m_oScene.OpenTransferDoor(3, 10f, 2f, 1f, 1f, 0f, 14f, 1.5f, 200, true);
            Assert.True(m_oScene.GetCrossBlockNavigateConnectionInfo(new CFloatVector2(3f, 5f), new CFloatVector2(14f, 2f), oVecPath));
            // With the door open, the path has two legs: to the door's centre, then from its
            // target on to the destination.
            Assert.Equal(new[] { new CFloatVector2(10f, 2f), new CFloatVector2(14f, 2f) }, oVecPath.ConvertAll(n => n.m_oDestPos));
            m_oScene.CloseTransferDoor(3);
            Assert.False(m_oScene.GetCrossBlockNavigateConnectionInfo(new CFloatVector2(3f, 5f), new CFloatVector2(14f, 2f), oVecPath));
        }

        [Fact]
        public void ACrossBlockSearchGoesOnPastANearerRegionWithNoDoorsOut()
        {
            // rooms.bmp: one row of 32 cells of 50 cm, cells 10 and 21 blocked: regions A, B and C
            ExampleScene oScene = WorldScene.New(m_oCallBack, "data/world/rooms.bmp");
            // Door 1 leads from A into B at 7 m and door 2 from A into C at 12 m. B has no door
            // out, so the route to 14 m in C must take door 2, though door 1 is nearer the 2.5 m
            // start.
            oScene.OpenTransferDoor(1, 1.5f, 0.25f, 0.5f, 0.5f, 0f, 7f, 0.25f, 200, true);
            oScene.OpenTransferDoor(2, 4.5f, 0.25f, 0.5f, 0.5f, 0f, 12f, 0.25f, 200, true);

            List<CCrossBlockNavPathNode> oVecPath = new List<CCrossBlockNavPathNode>();
            Assert.True(oScene.GetCrossBlockNavigateConnectionInfo(new CFloatVector2(2.5f, 0.25f), new CFloatVector2(14f, 0.25f), oVecPath));
            Assert.Equal(new[] { new CFloatVector2(4.5f, 0.25f), new CFloatVector2(14f, 0.25f) }, oVecPath.ConvertAll(n => n.m_oDestPos));
        }
    }
}
