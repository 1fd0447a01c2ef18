/*
 * Drives ProcessManager with CStepProcess, a process that counts its updates, runs an optional
 * hook and calls Succeed once the count reaches m_nSucceedAt. The tests check that a child runs
 * after its parent succeeds, that an OnStateChanging handler can cancel a state change, and when
 * processes added during an Update start running.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace OBBENOR.Tests
{
    public class ProcessTests
    {
        private sealed class CStepProcess : Process
        {
            public int m_nSucceedAt = 1;
            public int m_nUpdates;
            public Action m_oOnUpdate;

            public override void Update(uint elapsedMS)
            {
                ++m_nUpdates;
                if (m_oOnUpdate != null)
                {
                    m_oOnUpdate();
                }
                if (m_nUpdates >= m_nSucceedAt)
                {
                    Succeed();
                }
            }
        }

        [Fact]
        public void AttachedProcessRunsUntilItSucceedsThenItsChildRuns()
        {
            ProcessManager oMgr = new ProcessManager();
            var oFirst = new CStepProcess { m_nSucceedAt = 3 };
            var oChild = new CStepProcess();
            oFirst.Child = oChild;
            var oListChanges = new List<string>();
            oFirst.OnStateChanging += (p, e) => oListChanges.Add("changing " + e.OldState + ">" + e.NewState);
            oFirst.OnStateChanged += (p, e) => oListChanges.Add("changed " + e.OldState + ">" + e.NewState);

            oMgr.Attach(oFirst);
            // Runs four 16 ms frames. The first process succeeds on its third update, and its
            // child (which succeeds at 1) runs on the fourth. The child's own state events are not
            // recorded.
            for (int i = 0; i < 4; ++i)
            {
                oMgr.Update(16);
            }

            Assert.Equal(3, oFirst.m_nUpdates);
            Assert.Equal(ProcessState.Succeeded, oFirst.State);
            Assert.Equal(1, oChild.m_nUpdates);
            Assert.Equal(ProcessState.Succeeded, oChild.State);
            Assert.Equal(new[] { "changing Ready>Running", "changed Ready>Running", "changing Running>Succeeded", "changed Running>Succeeded" }, oListChanges);
        }

        [Fact]
        public void HandlerCanCancelAStateChange()
        {
            var oProcess = new CStepProcess { m_nSucceedAt = 2 };
            oProcess.OnStateChanging += (p, e) => e.Cancel = e.NewState == ProcessState.Failed;
            ProcessManager oMgr = new ProcessManager();
            oMgr.Attach(oProcess);

            // No Update has run, yet the state after the cancelled Fail is Running. So Attach
            // alone moves a process from Ready to Running.
            oProcess.Fail();

            Assert.Equal(ProcessState.Running, oProcess.State);
        }

        [Fact]
        public void RunImmediatelyDuringUpdateLeavesLaterAttachesForTheNextFrame()
        {
            ProcessManager oMgr = new ProcessManager();
            var oLater = new CStepProcess();
            var oOuter = new CStepProcess { m_nSucceedAt = 2 };
            oOuter.m_oOnUpdate = () =>
            {
                // On the outer process's second update, RunImmediately and Attach are both called
                // from inside ProcessManager.Update. The assertions below show that oLater is
                // skipped in that frame and first updated in the next one.
                if (oOuter.m_nUpdates == 2)
                {
                    oMgr.RunImmediately(new CStepProcess());
                    oMgr.Attach(oLater);
                }
            };
            oMgr.Attach(oOuter);
            oMgr.Update(16);

            oMgr.Update(16);
            Assert.Equal(0, oLater.m_nUpdates);

            oMgr.Update(16);
            Assert.Equal(1, oLater.m_nUpdates);
        }
    }
}
