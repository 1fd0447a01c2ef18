using System;
using OBBENOR.Example;
using Xunit;

namespace OBBENOR.Tests
{
    /// <summary>
    /// A unit follows another on the example's map, in the open row y = 13 m above the wall.
    /// Unit 1 follows, unit 2 is the target; frames of 50 ms are stepped by the callback's clock.
    /// </summary>
    public class MoveFollowTests
    {
        /// <summary>
        /// The example's callback with a slower target (2 m/s) and, when asked, unit 1 as a body part
        /// whose pose the game gives as where it stands, facing 0.
        /// </summary>
        private class CFollowCallBack : ExampleSceneCallBack, ISceneCallBack
        {
            public bool m_bBodyPart;

            public new float GetSpeed(CUnitBase pUnitBase, EMoveType eMoveType, uint dwMoveSubType, float fV0)
            {
                return pUnitBase.UnitID == 2 ? 0.2f : m_fRunSpeed;
            }

            public new bool IsBodyPart(CUnitBase pUnitBase) { return m_bBodyPart && pUnitBase.UnitID == 1; }
        }

        private CFollowCallBack m_oCallBack = new CFollowCallBack();
        private ExampleScene m_oScene;
        private ExampleUnit m_oFollower;
        private ExampleUnit m_oTarget;
        private int m_nArrive;

        private void _NewScene(float fTargetX, bool bBodyPart = false, float fFollowerX = 3f)
        {
            m_oCallBack = new CFollowCallBack { m_bBodyPart = bBodyPart };
            m_oScene = SceneExample.NewScene(m_oCallBack);
            m_oFollower = SceneExample.AddUnit(m_oScene, m_oCallBack, 1, fFollowerX, 13f);
            m_oTarget = SceneExample.AddUnit(m_oScene, m_oCallBack, 2, fTargetX, 13f);
            m_nArrive = 0;
            m_oFollower.MoveController.BaseMoveController.OnFollowUnitArrive += u => m_nArrive++;
        }

        private double _Distance()
        {
            return BlockDefine.Distance(m_oFollower.MoveController.RealCurPos, m_oTarget.MoveController.RealCurPos);
        }

        /// <summary>
        /// Steps frames until the follower stops (or nMaxFrame frames) and gives its distance to the target in metres.
        /// </summary>
        private double _RunUntilStop(int nMaxFrame = 100)
        {
            for (int nFrame = 0; nFrame < nMaxFrame && !m_oFollower.MoveController.IsStopMove(); nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            return _Distance();
        }

        [Fact]
        public void NavigateFollowCatchesUpTrailsAMovingTargetAndStopsWithinKeepDistanceWithArrive()
        {
            _NewScene(5f, false, 1f);
            int nNavigateStop = 0;
            m_oFollower.MoveController.BaseMoveController.OnNavigateStop += u => nNavigateStop++;
            Assert.True(m_oTarget.MoveController.MoveToDest(new CFloatVector2(11f, 13f)));
            Assert.True(m_oFollower.MoveController.StartNavigateMoveFollowUnit(2, 1.5f, 200));

            // it closes the 4 m gap while the target runs at 2 m/s, then trails it by at most the keep
            // distance plus what the target covers between two updates of the follow point (250 ms)
            for (int nFrame = 0; nFrame < 60; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
                Assert.True(nFrame < 30 || _Distance() <= 1.5 + 0.5, "fell behind to " + _Distance() + " m at frame " + nFrame);
            }
            Assert.False(m_oTarget.MoveController.IsStopMove());
            Assert.Equal(0, nNavigateStop);

            for (int nFrame = 0; nFrame < 40; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            Assert.Equal(new CFloatVector2(11f, 13f), m_oTarget.MoveController.RealCurPos);
            Assert.True(_Distance() <= 1.5, "stopped at " + _Distance() + " m");
            Assert.True(m_nArrive > 0);
            Assert.Equal(1, nNavigateStop);
        }

        [Fact]
        public void AIRunSkillAndBulletFollowEndAtTheirKeepDistanceFromTheTarget()
        {
            _NewScene(9f);
            Assert.True(m_oFollower.MoveController.AIRunFollowUnitMove(2, 5000, 0f));
            Assert.Equal(0.6, _RunUntilStop(), 2);      // the two collision radii
            Assert.True(m_nArrive > 0);

            _NewScene(9f);
            Assert.True(m_oFollower.MoveController.SkillFollowUnitMove(2, 5000, 0.4f, 0f, true, 0f, 0f, 1.5f));
            Assert.Equal(1.5, _RunUntilStop(), 2);
            Assert.True(m_nArrive > 0);

            _NewScene(9f);
            Assert.True(m_oFollower.MoveController.BulletFollowUnitMove(2, 2000));
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.InRange(_Distance(), 5.7, 5.9);    // flies at 4 m/s, not there at once
            Assert.True(_RunUntilStop() <= 0.2);
            Assert.True(m_nArrive > 0);
        }

        [Fact]
        public void KillChargeFollowKeepDistanceIsInMetresLikeTheBaseFollowCall()
        {
            _NewScene(9f);
            Assert.True(m_oFollower.MoveController.KillChargeFollowByConstTime(2, 500, 1.5f));
            SceneExample.Frame(m_oScene, m_oCallBack, 250);
            Assert.InRange(_Distance(), 3.5, 4.0);      // halfway through the 4.5 m in 500 ms
            Assert.Equal(1.5, _RunUntilStop(), 2);

            _NewScene(9f);
            Assert.True(m_oFollower.MoveController.KillChargeFollowByConstSpeed(2, 5000, 0.005f, 1.5f));
            Assert.Equal(1.5, _RunUntilStop(), 2);
            Assert.True(m_nArrive > 0);
        }

        [Fact]
        public void BodyPartFollowRunsForItsDurationTurningABodyPartAndMovingANormalUnit()
        {
            _NewScene(9f, true);
            SceneExample.Frame(m_oScene, m_oCallBack, 50);
            Assert.True(m_oFollower.MoveController.SkillBodyPartFollowMove(2, 1000, 90f, 0f));
            for (int nFrame = 0; nFrame < 10; nFrame++)
            {
                SceneExample.Frame(m_oScene, m_oCallBack, 50);
            }
            Assert.Equal(EBaseMoveMode.MoveFollowUnit, m_oFollower.MoveController.BaseMoveController.MoveMode);
            Assert.InRange(m_oFollower.MoveController.FaceDirection, 40f, 50f);    // 90 degrees a second toward the target at 90
            _RunUntilStop();
            Assert.Equal(90f, m_oFollower.MoveController.FaceDirection, 1);
            Assert.Equal(new CFloatVector2(3f, 13f), m_oFollower.MoveController.RealCurPos);

            _NewScene(9f);
            Assert.True(m_oFollower.MoveController.SkillBodyPartFollowMove(2, 1000, 90f, 0f));
            SceneExample.Frame(m_oScene, m_oCallBack, 500);
            Assert.InRange(_Distance(), 3.0, 4.5);      // on its way, not on the target
            Assert.Equal(0.6, _RunUntilStop(), 2);
        }
    }
}
