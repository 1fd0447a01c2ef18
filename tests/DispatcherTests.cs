/*
 * Checks the message dispatcher's delivery rules. Posted messages wait in a queue until Update,
 * while sent messages reach their handlers at once. A message posted from a handler during Update
 * waits for the next Update. Handlers that remove another handler or clear the queue in the middle
 * of a dispatch leave that dispatch and the queue consistent. Each test builds its own Dispatcher
 * and records what handlers see in local lists and counters.
 */
using System.Collections.Generic;
using Xunit;

namespace OBBENOR.Tests
{
    public class DispatcherTests
    {
        /// <summary>
        /// A bare Message subclass, so the tests can make messages of any type number through the
        /// base constructor.
        /// </summary>
        private class CTestMessage : Message
        {
            public CTestMessage(uint dwType) : base(dwType)
            {
            }
        }

        [Fact]
        public void PostedMessageWaitsForUpdateAndSentOneArrivesAtOnce()
        {
            var oDispatcher = new Dispatcher(4);
            var oVecSeen = new List<uint>();
            oDispatcher.AddHandler(2, msg => oVecSeen.Add(msg.Type));
            int nTriggered = 0;
            // OnTriggered is expected to fire for the posted message and for the sent one alike,
            // so the count reaches 2 at the end.
            oDispatcher.OnTriggered += msg => ++nTriggered;

            oDispatcher.PostMessage(new CTestMessage(2));
            Assert.Empty(oVecSeen);
            oDispatcher.Update();
            Assert.Equal(new uint[] { 2 }, oVecSeen);

            oDispatcher.SendMessage(new CTestMessage(2));
            Assert.Equal(2, oVecSeen.Count);
            Assert.Equal(2, nTriggered);
        }

        [Fact]
        public void MessagesPostedDuringUpdateWaitForTheNextOne()
        {
            var oDispatcher = new Dispatcher(4);
            int nCount = 0;
            oDispatcher.AddHandler(1, msg =>
            {
                // Only the first delivery posts another type 1 message. The assertions expect that
                // message to be handled on the second Update, not inside the first one.
                if (++nCount == 1)
                {
                    oDispatcher.PostMessage(new CTestMessage(1));
                }
            });
            // Queues 600 type 3 messages that no handler takes, so the type 1 message sits behind
            // them in the queue.
            for (int i = 0; i < 600; ++i)
            {
                oDispatcher.PostMessage(new CTestMessage(3));
            }
            oDispatcher.PostMessage(new CTestMessage(1));

            oDispatcher.Update();
            Assert.Equal(1, nCount);
            oDispatcher.Update();
            Assert.Equal(2, nCount);
        }

        [Fact]
        public void HandlersThatChangeAnOuterDispatchOrClearTheQueueLeaveItWhole()
        {
            var oDispatcher = new Dispatcher(4);
            var oVecSeen = new List<string>();
            System.Action<Message> pFirst = msg => oVecSeen.Add("first");
            oDispatcher.AddHandler(1, pFirst);
            oDispatcher.AddHandler(1, msg => oDispatcher.SendMessage(new CTestMessage(2)));
            oDispatcher.AddHandler(1, msg => oVecSeen.Add("third"));
            // type 2's handler drops type 1's first handler while type 1 is still being dispatched
            oDispatcher.AddHandler(2, msg => oDispatcher.RemoveHandler(1, pFirst));
            // The second handler's nested send of type 2 removes pFirst in the middle of this
            // dispatch. Third still runs now, and the next send skips first.
            oDispatcher.SendMessage(new CTestMessage(1));
            Assert.Equal(new[] { "first", "third" }, oVecSeen);
            oDispatcher.SendMessage(new CTestMessage(1));
            Assert.Equal(new[] { "first", "third", "third" }, oVecSeen);

            // Clearing from the handler of a sent message drops the type 1 message posted just
            // before it. Update then delivers nothing, and the list stays at three entries.
            oDispatcher.AddHandler(3, msg => oDispatcher.ClearMessage());
            oDispatcher.PostMessage(new CTestMessage(1));
            oDispatcher.SendMessage(new CTestMessage(3));
            oDispatcher.Update();
            Assert.Equal(3, oVecSeen.Count);
        }
    }
}
