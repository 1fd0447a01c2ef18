/*
 * Drives CTimerMgr with a clock advanced by hand one tick per Update from a start of 5000. Each
 * timer records the elapsed ticks at which OnTimer ran. The four timers cover a fixed count, a
 * long-running count stopped by KillTimer, a non-zero offset and a 90000-tick interval. The offset
 * timer's list shows that the offset sets the first firing, with later ones one interval apart.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace OBBENOR.Tests
{
    public class TimerTests
    {
        private sealed class CRecordTimer : CTimer
        {
            public List<ulong> m_oListFire = new List<ulong>();
            public Func<ulong> m_oNow;

            public override void OnTimer()
            {
                m_oListFire.Add(m_oNow());
            }
        }

        [Fact]
        public void TimersFireAtTheirIntervalsCountsOffsetsAndMinutesUntilKilled()
        {
            CTimerMgr oMgr = new CTimerMgr();
            ulong qwStart = 5000;
            ulong qwNow = qwStart;
            oMgr.Init(qwNow);
            // Times are taken relative to qwStart, so the expected values read as elapsed ticks.
            Func<ulong> oNow = () => qwNow - qwStart;
            var oThree = new CRecordTimer { m_oNow = oNow };
            var oRepeat = new CRecordTimer { m_oNow = oNow };
            var oOffset = new CRecordTimer { m_oNow = oNow };
            var oMinute = new CRecordTimer { m_oNow = oNow };
            Assert.True(oMgr.SetTimer(oThree, "three", 10, 3, 0));
            // A count of uint.MaxValue is far more than the 200000-tick loop can use up, so only
            // KillTimer stops this timer.
            Assert.True(oMgr.SetTimer(oRepeat, "repeat", 7, uint.MaxValue, 0));
            Assert.True(oMgr.SetTimer(oOffset, "offset", 100, 2, 30));
            // At 90000 ticks apart, the two allowed firings land at 90000 and 180000, both inside
            // the loop.
            Assert.True(oMgr.SetTimer(oMinute, "minute", 90000, 2, 0));

            while (qwNow - qwStart < 200000)
            {
                qwNow++;
                oMgr.Update(qwNow);
                // The kill comes right after the Update at tick 70, so the firing at 70 is kept.
                // HasWait is false afterwards.
                if (qwNow - qwStart == 70)
                {
                    Assert.True(oMgr.KillTimer(oRepeat));
                }
            }

            Assert.Equal(new ulong[] { 10, 20, 30 }, oThree.m_oListFire);
            Assert.Equal(new ulong[] { 7, 14, 21, 28, 35, 42, 49, 56, 63, 70 }, oRepeat.m_oListFire);
            Assert.False(oRepeat.HasWait());
            Assert.Equal(new ulong[] { 30, 130 }, oOffset.m_oListFire);
            Assert.Equal(new ulong[] { 90000, 180000 }, oMinute.m_oListFire);
        }
    }
}
