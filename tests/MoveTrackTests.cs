using System;
using System.Collections.Generic;
using System.IO;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// Track moves on the example's map, in the open rows above the wall. The track files are
    /// written at run time into a folder of their own, as CTrackInfo.Init reads them: a uint frame
    /// count, then per frame ms (uint), r (m), theta, h (m) and face (floats).
    /// </summary>
    public class MoveTrackTests : IDisposable
    {
        /// <summary>
        /// The example's callback that hands out the loaded tracks, and two chained state tracks:
        /// 7 runs "line" at half length then goes on to 8, which runs it at a quarter length.
        /// </summary>
        private class CTrackCallBack : ExampleSceneCallBack, ISceneCallBack
        {
            public Dictionary<string, CTrackInfo> m_oMapTrack = new Dictionary<string, CTrackInfo>();
            public int m_nSyncRealyStop;

            public new CTrackInfo GetTrackInfo(string strTrack)
            {
                CTrackInfo oTrackInfo;
                m_oMapTrack.TryGetValue(strTrack, out oTrackInfo);
                return oTrackInfo;
            }

            public new bool GetStateTrack(uint dwID, EMoveType eMoveType, bool bGrounded, CUnitBase pUnitBase,
                out uint dwRealID, out EMoveType eNewMoveType, out CTrackInfo oTrackInfo, out uint dwNextID, out float fHorizontalScale,
                out float fVerticalScale, out float fTimeScale, out float fDirection, out bool bGroundStop,
                out uint dwWallNextID, out uint dwDurativeFrames, out bool bColide, out uint dwCanBreakFrames)
            {
                base.GetStateTrack(dwID, eMoveType, bGrounded, pUnitBase, out dwRealID, out eNewMoveType, out oTrackInfo, out dwNextID,
                    out fHorizontalScale, out fVerticalScale, out fTimeScale, out fDirection, out bGroundStop, out dwWallNextID,
                    out dwDurativeFrames, out bColide, out dwCanBreakFrames);
                oTrackInfo = GetTrackInfo("line");
                eNewMoveType = dwID == 7 ? EMoveType.HitBackStart : EMoveType.HitBackEnd;
                dwNextID = dwID == 7 ? 8u : 0u;
                fHorizontalScale = dwID == 7 ? 0.5f : 0.25f;
                dwDurativeFrames = 31;      // frames of 33 ms: the whole 1000 ms track
                return dwID == 7 || dwID == 8;
            }

            public new void SyncRealyStopMove(CUnitBase pUnitBase, float fFaceDiection, ref CFloatVector2 roCurPos, float fAirHeight, uint dwStartServerTimeStamp, EBaseMoveMode eBaseMoveMode, EMoveType eMoveType)
            {
                m_nSyncRealyStop++;
            }
        }

        private string m_strDir = Path.Combine(Path.GetTempPath(), "move2-" + Guid.NewGuid().ToString("N"));
        private CTrackCallBack m_oCallBack = new CTrackCallBack();
        private ExampleScene m_oScene;
        private ExampleUnit m_oUnit;

        public MoveTrackTests()
        {
            Directory.CreateDirectory(m_strDir);
            // 4 m straight ahead in 1 s, rising to 1 m halfway
            _LoadTrack("line", 0, 0f, 0f, 0f, 0f, 500, 2f, 0f, 1f, 0f, 1000, 4f, 0f, 0f, 0f);
            // 4 m to the right of the track direction in 1 s
            _LoadTrack("side", 0, 0f, 90f, 0f, 0f, 1000, 4f, 90f, 0f, 0f);
            m_oScene = SceneExample.NewScene(m_oCallBack);
            m_oUnit = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, 3f, 11f);
        }

        public void Dispose()
        {
            m_oScene.UnInit();
            Directory.Delete(m_strDir, true);
        }

        private void _LoadTrack(string strName, params object[] aFrame)
        {
            using (BinaryWriter oWriter = new BinaryWriter(File.Create(Path.Combine(m_strDir, strName + ".trk"))))
            {
                oWriter.Write((uint)(aFrame.Length / 5));
                for (int i = 0; i < aFrame.Length; i += 5)
                {
                    oWriter.Write(Convert.ToUInt32(aFrame[i]));
                    for (int j = 1; j < 5; j++)
                    {
                        oWriter.Write((float)aFrame[i + j]);
                    }
                }
            }
            CTrackInfo oTrackInfo = new CTrackInfo();
            Assert.True(oTrackInfo.Init(new ExampleFileReader(m_strDir), strName + ".trk"));
            m_oCallBack.m_oMapTrack[strName] = oTrackInfo;
        }

        private void _Frames(int nCount)
        {
            for (int i = 0; i < nCount; i++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
        }

        private static void _Near(float fX, float fY, CFloatVector2 oPos)
        {
            Assert.True(BlockDefine.Distance(new CFloatVector2(fX, fY), oPos) < 0.02, "at " + oPos + ", not (" + fX + ", " + fY + ")");
        }

        [Fact]
        public void DashStateTrackAndSpiralMoveOverTimeAndEndInStop()
        {
            CMoveController oMove = m_oUnit.MoveController;
            Assert.Equal(1000u, m_oCallBack.m_oMapTrack["line"].Duration);
            Assert.True(oMove.Dash("line", 90f, false));
            _Frames(10);
            _Near(5f, 11f, oMove.RealCurPos);
            Assert.Equal(1f, oMove.BaseMoveController.AirHeight, 3);
            _Frames(11);
            Assert.Equal(EBaseMoveMode.Stop, oMove.BaseMoveController.MoveMode);
            _Near(7f, 11f, oMove.RealCurPos);
            Assert.Equal(0f, oMove.BaseMoveController.AirHeight, 3);

            // state 7 runs 2 m back, then its next state 8 runs 1 m more
            Assert.True(oMove.StateTrack(null, 270f, 270f, 7, true));
            Assert.Equal(EMoveType.HitBackStart, oMove.MoveType);
            _Frames(21);
            Assert.Equal(EMoveType.HitBackEnd, oMove.MoveType);
            _Near(5f, 11f, oMove.RealCurPos);
            _Frames(21);
            Assert.Equal(EBaseMoveMode.Stop, oMove.BaseMoveController.MoveMode);
            _Near(4f, 11f, oMove.RealCurPos);

            // a quarter turn around (4, 12) at 90 degrees a second while the radius grows from 1 to 1.5 m
            Assert.True(oMove.SkillSpiralMove(new CFloatVector2(4f, 12f), 0.5f, 90f, 1000, true, false));
            _Frames(10);
            Assert.Equal(1.25, BlockDefine.Distance(new CFloatVector2(4f, 12f), oMove.RealCurPos), 2);
            _Frames(10);
            Assert.Equal(EBaseMoveMode.Stop, oMove.BaseMoveController.MoveMode);
            _Near(2.5f, 12f, oMove.RealCurPos);
        }

        [Fact]
        public void AStateTimeLimitCountsFromTheServerStampTakenToLocalTime()
        {
            // an online scene whose server clock runs 100 s ahead of the local one
            ExampleScene oOnline = new ExampleScene();
            Assert.True(oOnline.Init(m_oScene.TimerMgr, m_oCallBack.m_dwNow, true, false, 1, new ExampleFileReader(AppContext.BaseDirectory),
                m_oCallBack, 1, false, "wall.bmp", SceneExample.RECT_WIDTH, 0f, 0f));
            oOnline.UpdateServerBenchmarkTimeStamp(m_oCallBack.m_dwNow + 100000);
            CBaseMoveController oBase = SceneExample.AddUnit(oOnline, m_oCallBack, 2, 3f, 11f).MoveController.BaseMoveController;
            Assert.True(oBase.MoveByTrack(m_oCallBack.m_dwNow + 100000, 0, oBase.CurPos, 0f, 90f, 90f, null, m_oCallBack.m_oMapTrack["line"],
                EMoveType.HitBackStart, 0, 1f, 1f, 1f, true));
            SceneExample.Frame(oOnline, m_oCallBack, 100);
            // 100 ms into the 1 s track, a state allows 100 ms more
            Assert.True(oBase.MoveByTrackState(m_oCallBack.m_dwNow + 100000, EMoveType.HitBackEnd, 0, 0, false, 0, 100, true, uint.MaxValue));
            SceneExample.Frame(oOnline, m_oCallBack, 50);
            Assert.Equal(EBaseMoveMode.MoveByTrack, oBase.MoveMode);
            SceneExample.Frame(oOnline, m_oCallBack, 50);
            Assert.Equal(EBaseMoveMode.FreeFall, oBase.MoveMode);      // the track ends in the air
            oOnline.UnInit();
        }

        [Fact]
        public void MultiTrackBlendsChangeMultiTrackSwitchesAndTheUnitStopsOnceWhenTheTracksEnd()
        {
            CMoveController oMove = m_oUnit.MoveController;
            List<CFloatVector2> oVecStopAt = new List<CFloatVector2>();
            m_oCallBack.MessageDispatcher().AddHandler(Message_StopMove.MessageType, m => oVecStopAt.Add(((Message_StopMove)m).m_oCurPos));
            oMove.FaceTo(90f);
            Assert.True(oMove.MultiTrack(EMoveType.FreeCharge, 2, 0, 200, new List<string> { "line", "side" }));
            _Frames(5);
            _Near(4f, 11f, oMove.RealCurPos);

            Assert.True(oMove.BaseMoveController.ChangeMultiTrack(1));
            Assert.False(oMove.BaseMoveController.ChangeMultiTrack(1));
            _Frames(5);     // 200 ms to slide over to the second track
            _Near(3f, 11f - 2f, oMove.RealCurPos);

            _Frames(11);
            Assert.Equal(EBaseMoveMode.Stop, oMove.BaseMoveController.MoveMode);
            _Near(3f, 7f, oMove.RealCurPos);
            Assert.Equal(1, m_oCallBack.m_nSyncRealyStop);
            Assert.Single(oVecStopAt);
            _Near(3f, 7f, oVecStopAt[0]);
        }
    }
}
