/*
 * Drives the client network stack against a local game server and checks the lines its callback
 * logs, such as OnConnect, OnClose, OnReply and OnTimeOut, which carry link and session IDs. Each
 * test builds a server through _Server and connects a CTestClient. It then acts and blocks in
 * WaitFor or WaitUntil until the expected log line or condition appears. Tests that change the
 * static CTcpProcessor mode flags restore them in finally, so a failed assertion cannot leave
 * later tests in UDP or async mode. Two tests dispose the client by hand so they can still advance
 * its timer manager afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using GameServer;
using Xunit;

namespace OBBENOR.Tests
{
    // Keep-alive, reconnect and the transport modes against the stand-in game server on loopback. CTcpProcessor's transport modes are
    // static, so the network test classes share one collection and never run at the same time.
    [Collection("Network")]
    public class NetworkTransportTests
    {
        /// <summary>
        /// Registers the three RPC IDs and marks SLOW_ID and IGNORED_ID as ignored. The tests rely
        /// on calls to these two IDs going unanswered, so they end in OnTimeOut. CALL_ID calls come
        /// back as OnReply lines such as 5 5 for an argument of 5.
        /// </summary>
        private static CGameServer _Server()
        {
            CGameServer oServer = new CGameServer(0, new uint[] { CRpcTest.CALL_ID, CRpcTest.SLOW_ID, CRpcTest.IGNORED_ID });
            oServer.IgnoreRpcID.Add(CRpcTest.SLOW_ID);
            oServer.IgnoreRpcID.Add(CRpcTest.IGNORED_ID);
            return oServer;
        }

        // A protocol and an RPC go out on the link and come back.
        private static void _RoundTrip(CTestClient oClient, uint dwLinkID)
        {
            // Send must return true and CallRpc must return a non-zero handle, because the tests
            // treat zero as a failed call. The waits then need both the protocol (Process 7) and
            // the RPC reply to arrive.
            Assert.True(oClient.m_pProcessor.Send(dwLinkID, new CPtcTest(7), 0, true));
            Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.CALL_ID, new CTestValue(5), 0, 0, true));
            oClient.WaitFor("Process 7");
            oClient.WaitFor("OnReply 5 5");
        }

        [Fact]
        public void KeepLiveIsSentAndAnsweredAndASilentPeerIsClosed()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                // Sets a keep-live time of 300 ms, sends keep-alives every 100 ms and checks the
                // link every 100 ms. The single PTC_KEEP_LIVE the server then sends must be
                // answered by exactly one ACK.
                oClient.Net.SetKeepLiveTime(300);
                oClient.Net.SetSendKeepLiveTime(100);
                oClient.Net.SetCheckLinkTime(100);
                uint dwLinkID = oClient.Connect(oServer.Port);
                oServer.Send(CGameServer.PTC_KEEP_LIVE, new byte[0]);
                // Eight client keep-alives sent 100 ms apart take at least about 700 ms. That is
                // well past the 300 ms keep-live time, so the missing OnClose below shows the link
                // was kept up while the server was not silent.
                oClient.WaitUntil(() => oServer.RecvCount(CGameServer.PTC_KEEP_LIVE) >= 8 && oServer.RecvCount(CGameServer.PTC_KEEP_LIVE_ACK) == 1, "keep-alives");
                Assert.DoesNotContain(oClient.m_oCallBack.m_oVecLog, s => s.StartsWith("OnClose"));

                // Once the server goes silent, the client must close the link on its own. The
                // OnClose line carries both the link ID and the session ID.
                oServer.Silent = true;
                oClient.WaitFor("OnClose " + dwLinkID + " " + oClient.m_oCallBack.m_qwSessionID);
            }
        }

        [Fact]
        public void DroppedSessionReconnectsAndAPendingRpcEndsOnceOnTheNewLink()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                List<string> oVecLog = oClient.m_oCallBack.m_oVecLog;
                // Turns reconnect on and aims it back at the same server port, so after DropLinks
                // the same session ID returns on a new link.
                oClient.m_oCallBack.m_bReconnect = true;
                oClient.m_oCallBack.m_wReconnectPort = (ushort)oServer.Port;
                uint dwLinkID = oClient.Connect(oServer.Port);
                ulong qwSessionID = oClient.m_oCallBack.m_qwSessionID;
                // Leaves two calls pending on the old link. One is SLOW_ID with 8, which stays
                // pending across the reconnect. The other is IGNORED_ID with 6, whose handle is
                // kept to build a late answer.
                Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.SLOW_ID, new CTestValue(8), 0, 0, true));
                uint dwShortHandle = oClient.m_pProcessor.CallRpc(dwLinkID, CRpcTest.IGNORED_ID, new CTestValue(6), 0, 0, true);

                oServer.DropLinks();
                oClient.WaitFor("OnClose " + dwLinkID + " " + qwSessionID);
                // Finds the reconnected link by matching the session ID at the end of an OnConnect
                // line, because its new link ID is not known yet.
                oClient.WaitUntil(() => oVecLog.Exists(s => s.StartsWith("OnConnect ") && s.EndsWith(" " + qwSessionID)), "OnConnect of the session");
                uint dwNewLinkID = oClient.Net.GetTcpLinkIDBySessionID(qwSessionID);
                Assert.Contains("OnSessionReConnect " + dwNewLinkID, oVecLog);
                Assert.NotEqual(dwLinkID, dwNewLinkID);
                // the short RPC timed out while the session waited; its late answer on the new link is not taken
                Assert.Contains("OnTimeOut 6", oVecLog);
                // Builds the late answer by hand: the 4-byte RPC handle at offset 0 and the 4-byte
                // value 6 at offset 4, both in BitConverter's machine byte order.
                byte[] pLateAnswer = new byte[8];
                BitConverter.GetBytes(dwShortHandle).CopyTo(pLateAnswer, 0);
                BitConverter.GetBytes(6u).CopyTo(pLateAnswer, 4);
                oServer.Send(CRpcTest.IGNORED_ID, pLateAnswer);
                // The reply to 9 is requested after the late answer was sent, so waiting for it
                // gives that answer time to reach the client before the OnReply 6 6 check below.
                Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(dwNewLinkID, CRpcTest.CALL_ID, new CTestValue(9), 0, 0, true));
                oClient.WaitFor("OnReply 9 9");
                Assert.DoesNotContain("OnReply 6 6", oVecLog);

                // The SLOW_ID call survives the reconnect but still times out, and does so exactly
                // once. It also leaves no entry in the new link's RpcTimerMgr.
                oClient.WaitFor("OnTimeOut 8");
                Assert.Single(oVecLog, "OnTimeOut 8");
                Assert.Empty(oClient.Net.GetPeerLink(dwNewLinkID).GetProtocolProcessor().RpcTimerMgr);
            }
        }

        [Fact]
        public void ProtocolAndRpcRoundTripWithCompression()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                // Turns compression on at the server before the client connects with the extra
                // true argument, so the round trip runs over the compressed link.
                oServer.Compress = true;
                _RoundTrip(oClient, oClient.Connect(oServer.Port, true));
            }
        }

        [Fact]
        public void ProtocolAndRpcRoundTripWithEncryption()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                // Both ends use the same key bytes: the server's EncryptKey is copied into a
                // COctets and passed to the client's Connect.
                oServer.EncryptKey = Encoding.UTF8.GetBytes("test key");
                COctets oKey = new COctets();
                oKey.PushBack(oServer.EncryptKey);
                _RoundTrip(oClient, oClient.Connect(oServer.Port, false, oKey));
            }
        }

        [Fact]
        public void SessionProtocolAndRpcOverUdp()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                // The flag is static and read by every processor, so finally resets it even when
                // an assertion throws. In this mode the client connects to UdpPort instead of
                // Port.
                CTcpProcessor.m_bUseTcpMode = false;
                try
                {
                    uint dwLinkID = oClient.Connect(oServer.UdpPort);
                    _RoundTrip(oClient, dwLinkID);
                    // Closing the session by its link ID must be reported as OnSessionClose, with
                    // the same link and session IDs.
                    Assert.True(oClient.m_pProcessor.SessionCloseByTcpLinkID(dwLinkID));
                    oClient.WaitFor("OnSessionClose " + dwLinkID + " " + oClient.m_oCallBack.m_qwSessionID);
                }
                finally
                {
                    CTcpProcessor.m_bUseTcpMode = true;
                }
            }
        }

        [Fact]
        public void AsyncTcpRoundTripAndLocalCloseIsReported()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                // Turns off poll mode for the async TCP path. Like the UDP flag, it is static and
                // restored in finally.
                CTcpProcessor.m_bUsePollMode = false;
                try
                {
                    uint dwLinkID = oClient.Connect(oServer.Port);
                    _RoundTrip(oClient, dwLinkID);
                    // A close that the client starts itself must still reach the callback as
                    // OnClose.
                    Assert.True(oClient.m_pProcessor.Close(dwLinkID));
                    oClient.WaitFor("OnClose " + dwLinkID + " " + oClient.m_oCallBack.m_qwSessionID);
                }
                finally
                {
                    CTcpProcessor.m_bUsePollMode = true;
                }
            }
        }

        [Fact]
        public void RawStreamLinkSendsStringAndBytesAndReceivesTheEcho()
        {
            using (CGameServer oServer = _Server())
            using (CTestClient oClient = new CTestClient())
            {
                oServer.StreamEcho = true;
                // A raw stream connect has no session, so its callback lines end in session ID 0.
                uint dwLinkID = oClient.Net.Connect(true, IPAddress.Loopback, (ushort)oServer.Port, 3000);
                oClient.WaitFor("OnConnect " + dwLinkID + " 0");
                Assert.True(oClient.Net.Send(dwLinkID, "hello"));
                Assert.True(oClient.Net.Send(dwLinkID, new byte[] { 1, 2, 255 }));
                // Echoed bytes are logged as uppercase hex, as 0102FF for { 1, 2, 255 } shows. The
                // string and the array must each come back as their own OnRecvStream line.
                oClient.WaitFor("OnRecvStream " + dwLinkID + " 68656C6C6F");
                oClient.WaitFor("OnRecvStream " + dwLinkID + " 0102FF");

                // a refused connect ends in OnClose only
                ushort wDeadPort = CTestClient.DeadPort();
                uint dwDeadLinkID = oClient.Net.Connect(true, IPAddress.Loopback, wDeadPort, 3000);
                oClient.WaitFor("OnClose " + dwDeadLinkID + " 0");
                Assert.DoesNotContain("OnConnect " + dwDeadLinkID + " 0", oClient.m_oCallBack.m_oVecLog);
            }
        }

        // CPeerLink slip: the check-link timer outlived its link, and UnInit left every link's
        // timers running, so the next timer update dereferenced the processor UnInit had cleared.
        [Fact]
        public void NoLinkTimerFiresAfterUnInit()
        {
            using (CGameServer oServer = _Server())
            {
                // The client is disposed by hand rather than through using, because its timer
                // manager is still needed after Dispose.
                CTestClient oClient = new CTestClient();
                // Sets a keep-live time so that links carry timers. The first link is closed as a
                // session, then a second link gets a pending SLOW_ID call, so at Dispose there are
                // timers for both a closed link and a live one.
                oClient.Net.SetKeepLiveTime(300);
                uint dwClosedLinkID = oClient.Connect(oServer.Port);
                Assert.True(oClient.m_pProcessor.SessionCloseByTcpLinkID(dwClosedLinkID));
                oClient.WaitFor("OnSessionClose " + dwClosedLinkID + " " + oClient.m_oCallBack.m_qwSessionID);
                oClient.Connect(oServer.Port);
                Assert.NotEqual(0u, oClient.m_pProcessor.CallRpc(oClient.Net.GetTcpLinkIDBySessionID(oClient.m_oCallBack.m_qwSessionID), CRpcTest.SLOW_ID, new CTestValue(1), 0, 0, true));
                oClient.Dispose();
                // Moves the timer clock 5000 ms past now so every timer due by then is passed. No
                // OnTimeOut 1 may follow, and the update must not throw.
                oClient.m_oTimerMgr.Update((ulong)Environment.TickCount64 + 5000);
                Assert.DoesNotContain("OnTimeOut 1", oClient.m_oCallBack.m_oVecLog);
            }
        }

        // A session that waits to reconnect ends when it is closed by ID (no more tries) or when
        // the processor is torn down (its reconnect timer no longer fires).
        [Fact]
        public void ASessionWaitingToReconnectEndsAtSessionCloseOrUnInit()
        {
            using (CGameServer oServer = _Server())
            {
                // This client is also disposed by hand, so its timer manager can be advanced after
                // Dispose at the end.
                CTestClient oClient = new CTestClient();
                List<string> oVecLog = oClient.m_oCallBack.m_oVecLog;
                oClient.m_oCallBack.m_bReconnect = true;
                // Aims reconnects at a port with no listener, so after DropLinks the session keeps
                // waiting to reconnect instead of coming back.
                oClient.m_oCallBack.m_wReconnectPort = CTestClient.DeadPort();
                uint dwLinkID = oClient.Connect(oServer.Port);
                ulong qwSessionID = oClient.m_oCallBack.m_qwSessionID;
                oServer.DropLinks();
                oClient.WaitFor("OnClose " + dwLinkID + " " + qwSessionID);
                Assert.True(oClient.Net.SessionCloseBySessionID(qwSessionID));
                // The session has no link while it waits, so OnSessionClose carries link ID 0.
                Assert.Contains("OnSessionClose 0 " + qwSessionID, oVecLog);
                // Takes the log size right after the close. Waiting 1.5 s and finding the same
                // count shows that no reconnect attempt or other callback followed.
                int nCount = oVecLog.Count;
                System.Diagnostics.Stopwatch oWatch = System.Diagnostics.Stopwatch.StartNew();
                oClient.WaitUntil(() => oWatch.ElapsedMilliseconds > 1500, "the reconnect delay");
                Assert.Equal(nCount, oVecLog.Count);

                // Drops a second session and leaves it waiting to reconnect, then disposes the
                // client and moves the clock 5000 ms ahead. This part checks only that the update
                // does not throw.
                uint dwSecondLinkID = oClient.Connect(oServer.Port);
                oServer.DropLinks();
                oClient.WaitFor("OnClose " + dwSecondLinkID + " " + oClient.m_oCallBack.m_qwSessionID);
                oClient.Dispose();
                oClient.m_oTimerMgr.Update((ulong)Environment.TickCount64 + 5000);
            }
        }
    }
}
