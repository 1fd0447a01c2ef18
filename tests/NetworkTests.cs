/*
 * Runs CTestClient against a CGameServer on loopback, each test making its own pair in using
 * blocks so both are disposed. The client only moves forward inside Tick, so every wait on it
 * ticks in a loop with a deadline. The server's side is read through its Replies and RecvCount.
 * The tests cover session open and close, protocols with their send and receive handlers, RPC
 * replies, timeouts and delayed replies, and ids with no template that fall back to Lua. The xUnit
 * collection "Network" keeps these tests from running alongside other tests in the same
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GameServer;
using Xunit;

namespace OBBENOR.Tests
{
    // Sessions, protocols and RPC against the stand-in game server on loopback, driven as a game's loop drives them.
    [Collection("Network")]
    public class NetworkTests
    {
        /// <summary>
        /// Neither id has a template in CTestProtocolCfgMgr, which is what sends them through
        /// CallLuaFunction.
        /// </summary>
        private const uint LUA_PTC_ID = 300, LUA_RPC_ID = 301;

        private static CGameServer _Server()
        {
            return new CGameServer(0, new uint[] { CRpcTest.CALL_ID, CRpcTest.SERVE_ID, CRpcTest.IGNORED_ID, LUA_RPC_ID });
        }

        /// <summary>
        /// Writes the uint the same way CPtcTest and CTestValue marshal it. A raw-stream send of 9
        /// therefore arrives as a CPtcTest with value 9.
        /// </summary>
        private static COctetsStream _Stream(uint dwValue)
        {
            COctetsStream os = new COctetsStream();
            os.Marshal(dwValue);
            return os;
        }

        // Ticks the client until the stand-in holds the reply to its call dwHandle.
        private static uint _ServerReply(CGameServer oServer, CTestClient oClient, uint dwHandle)
        {
            // Ticking is what lets the processor answer the server's call. The reply is read as
            // the first four bytes in machine byte order, matching BitConverter.GetBytes on the
            // calling side.
            DateTime oDeadline = DateTime.UtcNow.AddSeconds(5);
            byte[] pRes;
            while (!oServer.Replies.TryGetValue(dwHandle, out pRes))
            {
                Assert.True(DateTime.UtcNow < oDeadline, "no reply to the stand-in's call " + dwHandle);
                oClient.Tick();
                System.Threading.Thread.Sleep(1);
            }
            return BitConverter.ToUInt32(pRes, 0);
        }

        [Fact]
        public void SessionConnectsClosesAndRefusedConnectIsReportedClosed()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                uint dwLinkID = oClient.Connect(oServer.Port);
                ulong qwSessionID = oClient.m_oCallBack.m_qwSessionID;
                // A session that opened gets a non-zero id.
                Assert.NotEqual(0UL, qwSessionID);
                Assert.True(oClient.m_pProcessor.SessionCloseByTcpLinkID(dwLinkID));
                // The close line has to carry the same session id that the connect reported.
                oClient.WaitFor("OnSessionClose " + dwLinkID + " " + qwSessionID);

                ushort wDeadPort = CTestClient.DeadPort();
                // This returns a link id at once; the failure only shows up later, through the
                // callbacks.
                uint dwDeadLinkID = oClient.m_pProcessor.SessionConnect(0, IPAddress.Loopback, wDeadPort, 1000);
                // A refused connect is reported as a session close with session id 0, and never as
                // a connect.
                oClient.WaitFor("OnSessionClose " + dwDeadLinkID + " 0");
                Assert.DoesNotContain("OnSessionConnect " + dwDeadLinkID, oClient.m_oCallBack.m_oVecLog);
            }
        }

        [Fact]
        public void ProtocolsComeBackThroughProcessAndHandlersWithSendHandlersAround()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                List<string> oVecLog = oClient.m_oCallBack.m_oVecLog;
                uint dwLinkID = oClient.Connect(oServer.Port);
                oClient.m_pProcessor.AddBeforeSendProtocolHandlerDelegate(CPtcTest.ID, (dwID, o) => oVecLog.Add("before " + o.GetType().Name));
                oClient.m_pProcessor.AddAfterSendProtocolHandlerDelegate(CPtcTest.ID, (dwID, o) => oVecLog.Add("after " + o.GetType().Name));
                oClient.m_pProcessor.AddProtocolHandlerDelegate(CPtcTest.ID, (dwID, o, oExtend) => oVecLog.Add("handler " + ((CPtcTest)o).m_dwValue));

                // One CPtcTest object and one raw stream, both under id 100.
                Assert.True(oClient.m_pProcessor.Send(dwLinkID, new CPtcTest(7), 0, true));
                Assert.True(oClient.m_pProcessor.Send(dwLinkID, CPtcTest.ID, _Stream(9), 0, true));
                oClient.WaitFor("handler 7");
                oClient.WaitFor("handler 9");

                // The send handlers see the type actually passed to Send, in order: a before and
                // after pair for the object, then one for the stream.
                Assert.Equal(new[] { "before CPtcTest", "after CPtcTest", "before COctetsStream", "after COctetsStream" },
                    oVecLog.FindAll(s => s.StartsWith("before") || s.StartsWith("after")));
                // Process still runs next to the registered handler.
                Assert.Contains("Process 7", oVecLog);
                Assert.Contains("Process 9", oVecLog);
            }
        }

        [Fact]
        public void CallRpcReachesReplyOrTimeOut()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                List<string> oVecLog = oClient.m_oCallBack.m_oVecLog;
                uint dwLinkID = oClient.Connect(oServer.Port);
                // Set after connecting, so only the 103 call goes unanswered and times out after
                // its 200 ms.
                oServer.IgnoreRpcID.Add(CRpcTest.IGNORED_ID);
                oClient.m_pProcessor.AddRpcHandlerDelegate(CRpcTest.CALL_ID, (dwID, oArg, oRes, oExtend) => oVecLog.Add("rpc handler " + ((CTestValue)oRes).m_dwValue));
                oClient.m_pProcessor.AddRpcTimeOutHandlerDelegate(CRpcTest.IGNORED_ID, (dwID, oArg) => oVecLog.Add("timeout handler " + ((CTestValue)oArg).m_dwValue));

                Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.CALL_ID, new CTestValue(5), 0, 0, true));
                Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.IGNORED_ID, new CTestValue(6), 0, 0, true));
                oClient.WaitFor("OnReply 5 5");
                oClient.WaitFor("rpc handler 5");
                oClient.WaitFor("OnTimeOut 6");
                oClient.WaitFor("timeout handler 6");
                // A call that got its reply must not also time out.
                Assert.DoesNotContain("OnTimeOut 5", oVecLog);
            }
        }

        [Fact]
        public void AReplyHandlerKeepsItsOwnArgumentWhenAnEarlierHandlerCallsAgain()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                List<string> oVecLog = oClient.m_oCallBack.m_oVecLog;
                uint dwLinkID = oClient.Connect(oServer.Port);
                oClient.m_pProcessor.AddRpcHandlerDelegate(CRpcTest.CALL_ID, (dwID, oArg, oRes, oExtend) =>
                {
                    oVecLog.Add("rpc handler " + ((CTestValue)oArg).m_dwValue + " " + ((CTestValue)oRes).m_dwValue);
                    if (((CTestValue)oArg).m_dwValue == 11)
                    {
                        // A new call made from inside the first reply's handler.
                        oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.CALL_ID, new CTestValue(20), 0, 0, true);
                    }
                });
                for (uint dwValue = 11; dwValue <= 13; dwValue++)
                {
                    Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.CALL_ID, new CTestValue(dwValue), 0, 0, true));
                }
                // the three replies come in before any handler runs
                while (oServer.RecvCount(CRpcTest.CALL_ID) < 3)
                {
                    System.Threading.Thread.Sleep(1);
                }
                System.Threading.Thread.Sleep(100);
                oClient.WaitFor("rpc handler 20 20");
                // Each handler keeps its own argument despite the nested call: 12 and 13 are not
                // overwritten by 20, and the reply to 20 comes last.
                Assert.Equal(new[] { "rpc handler 11 11", "rpc handler 12 12", "rpc handler 13 13", "rpc handler 20 20" },
                    oVecLog.FindAll(s => s.StartsWith("rpc handler")));
            }
        }

        [Fact]
        public void PeerCallIsAnsweredAtOnceOrThroughReplyDelayRpc()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                oClient.Connect(oServer.Port);
                // OnCall answers 21 plus 1.
                Assert.Equal(22u, _ServerReply(oServer, oClient, oServer.CallRpc(CRpcTest.SERVE_ID, BitConverter.GetBytes(21u))));

                oClient.m_oCallBack.m_bDelayCall = true;
                uint dwHandle = oServer.CallRpc(CRpcTest.SERVE_ID, BitConverter.GetBytes(30u));
                oClient.WaitFor("OnCall 30");
                // One more tick after OnCall. The deferred call must still have no reply at this
                // point.
                oClient.Tick();
                Assert.False(oServer.Replies.ContainsKey(dwHandle));
                // The id saved by OnCall connects this answer to the server's waiting call.
                Assert.True(oClient.m_pProcessor.ReplyDelayRpc(oClient.m_oCallBack.m_dwDelayRpcID, new CTestValue(77)));
                Assert.Equal(77u, _ServerReply(oServer, oClient, dwHandle));
            }
        }

        [Fact]
        public void ProtocolAndRpcWithoutTemplateGoThroughLua()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                List<string> oVecLog = oClient.m_oCallBack.m_oVecLog;
                oClient.m_oCallBack.m_oLua = (strName, oArgs) =>
                {
                    uint dwValue = 0;
                    switch (strName)
                    {
                        case "IsRpc":
                            // Only 301 counts as an RPC.
                            return new object[] { (uint)oArgs[0] == LUA_RPC_ID };
                        case "ProcessProtocol":
                            ((COctetsStream)oArgs[3]).UnMarshal(ref dwValue);
                            oVecLog.Add("lua protocol " + oArgs[2] + " " + dwValue);
                            return new object[] { true, dwValue };
                        case "OnReplyRpc":
                            ((COctetsStream)oArgs[4]).UnMarshal(ref dwValue);
                            oVecLog.Add("lua reply " + oArgs[2] + " " + dwValue);
                            return null;
                    }
                    return null;
                };
                uint dwLinkID = oClient.Connect(oServer.Port);
                oClient.m_pProcessor.AddProtocolHandlerDelegate(LUA_PTC_ID, (dwID, o, oExtend) => oVecLog.Add("handler " + o));

                Assert.True(oClient.m_pProcessor.Send(dwLinkID, LUA_PTC_ID, _Stream(11), 0, true));
                Assert.NotEqual(0u, oClient.m_pProcessor.CallLuaRpc(dwLinkID, LUA_RPC_ID, 5000, "LuaRpc", _Stream(12), 0, 0, true));
                oClient.WaitFor("lua protocol " + LUA_PTC_ID + " 11");
                oClient.WaitFor("handler 11");
                oClient.WaitFor("lua reply " + LUA_RPC_ID + " 12");
            }
        }

        // CRpcTag slip: the tag object is reused, so after the peer's call every reply was taken for a call.
        [Fact]
        public void ReplyAfterAPeerCallStillReachesOnReply()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                uint dwLinkID = oClient.Connect(oServer.Port);
                // Serving a peer call first must not stop the client's own call from reaching
                // OnReply afterwards.
                Assert.Equal(2u, _ServerReply(oServer, oClient, oServer.CallRpc(CRpcTest.SERVE_ID, BitConverter.GetBytes(1u))));
                oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.CALL_ID, new CTestValue(3), 0, 0, true);
                oClient.WaitFor("OnReply 3 3");
            }
        }

        // CTcpProcessor counter slip: linkers used up the count, and 0 (no limit) processed no event.
        [Theory]
        [InlineData(0u)]
        [InlineData(1u)]
        public void ProcessMessageHandlesEventsWithCountZeroOrOne(uint dwCount)
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient(dwCount))
            {
                // Connect is the check here: it throws TimeoutException unless events get
                // processed with this count.
                oClient.Connect(oServer.Port);
            }
        }
    }
}
