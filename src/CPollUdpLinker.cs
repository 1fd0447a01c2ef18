/*
 * Runs the client end of a sequenced link over two non-blocking UDP sockets, driven entirely by
 * repeated ProcessMsg calls rather than callbacks. Init opens both sockets and sends a connect
 * request from the first one. ProcessMsg resends that request until a connect reply supplies the
 * peer's link ID and port; the link is then marked connected. Outgoing bytes go straight out
 * through _SendUdpDataPacket when nothing is queued, and otherwise wait in m_oSendBuf for _OnSend.
 * Every numbered packet stays in m_oWaitAckSendPack until a keep-alive or resend request from the
 * peer acknowledges it. Incoming data packets are placed by ID into m_oRecvPack and handed to the
 * processor's OnRecv in order, while gaps, silence and resets lead to resend requests or _Close.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace OBBENOR
{
    public class CPollUdpLinker : CTcpLinker
    {
        /// <summary>
        /// Every datagram is read into a buffer of this many bytes before being trimmed to the
        /// received length.
        /// </summary>
        public static Int32 MAX_UDP_PACKET_SIZE = 550;
        /// <summary>
        /// Largest payload put into one numbered packet. With the 12-byte header (8-byte ID plus
        /// 4-byte link ID), a full packet is 512 bytes, within MAX_UDP_PACKET_SIZE.
        /// </summary>
        public static Int32 MAX_LOGIC_DATA_PACKET_SIZE = 500;
        /// <summary>
        /// ProcessMsg sends a keep-alive only when this many milliseconds have passed both since
        /// the last data packet and since the stored keep-alive tick.
        /// </summary>
        public static Int32 m_nKeepLiveIntervalTime = 1000;
        /// <summary>
        /// Interval between REQ_RESEND packets, which report m_qwCurHasRecvPackID to the peer as
        /// the last in-order packet received.
        /// </summary>
        public static Int32 m_nRecvAckIntervalTime = 5000;
        /// <summary>
        /// Minimum gap between hole-resend requests, and also between two resends of the same
        /// waiting packet.
        /// </summary>
        public static Int32 m_nHoleResendIntervalTime = 50;
        /// <summary>
        /// Cap on how many missing IDs one hole-resend request lists.
        /// </summary>
        public static Int32 m_nMaxResendCount = 5;
        /// <summary>
        /// A connected link closes if nothing at all arrives for this long, or if a gap in the
        /// receive window stays unfilled this long.
        /// </summary>
        public static Int32 m_nKeepLiveMaxTime = 5000;
        /// <summary>
        /// The min and max counts below are passed to the two queues' Init as their initial and
        /// maximum capacities.
        /// </summary>
        public static Int32 UDP_MAX_WAIT_ACK_SEND_PACK_COUNT = 1000000;
        public static Int32 UDP_MAX_RECV_PACK_COUNT = 1000000;
        public static Int32 UDP_MIN_WAIT_ACK_SEND_PACK_COUNT = 1000;
        public static Int32 UDP_MIN_RECV_PACK_COUNT = 1000;
        /// <summary>
        /// IDs up to this one are control packets (UDP_DATA_PACKET_FLAG); data packets are numbered
        /// from the next one.
        /// </summary>
        public const UInt64 UDP_RESET_ID_COUNT = 16;
        /// <summary>
        /// Shared by every instance and keyed by tick count. _Close parks each closed data socket
        /// here after sending the reset.
        /// </summary>
        public static SortedDictionary<Int32, Socket> sm_oMapWaitCloseSocket = new SortedDictionary<int, Socket>();
        public static Int32 m_nCloseWaitTime = 3000;
        public static Int32 m_nReqConnectCount = 5;
        /// <summary>
        /// While not connected, the connect request is repeated at most once per this many
        /// milliseconds.
        /// </summary>
        public static Int32 m_nReqConnectResendIntervalTime = 100;
        public static Int32 m_nAckConnectSuccessCount = 5;

        /// <summary>
        /// Sends the connect requests and is polled for reads. Data never goes out through it.
        /// </summary>
        private Socket m_oSocket;
        /// <summary>
        /// Carries data, control packets, connect acknowledgements and the reset. _Close sets it to
        /// null, which ends sending and the connected-state checks in ProcessMsg.
        /// </summary>
        private Socket m_oSocket2;
        /// <summary>
        /// Packets whose immediate send failed. _OnSend flushes them, in order, before any buffered
        /// data. While this queue is non-empty, Send routes new data into m_oSendBuf.
        /// </summary>
        private CVariableCircularQueue<CUdpDataPacket> m_oListPrioritySendPack = new CVariableCircularQueue<CUdpDataPacket>(1, (UInt32)Int32.MaxValue);

        /// <summary>
        /// Set by _OnConnect once a valid connect reply arrives. It gates _OnSend, the timeout
        /// checks and the meaning of incoming packets in _OnRecv.
        /// </summary>
        private Boolean m_bConnected;
        private Int32 m_nLastResendConnectTime;
        /// <summary>
        /// Holds bytes that Send could not put into a packet at once. _OnSend drains it one chunk
        /// per call.
        /// </summary>
        private CMemPipe m_oSendBuf;
        private CTcpProcessor m_pTcpProcessor;

        /// <summary>
        /// Makes sure OnClose is reported only once, even though _Close can run from several paths.
        /// </summary>
        private Boolean m_bHasOnClose;

        /// <summary>
        /// Link ID taken from the peer's connect reply. It is written into every outgoing header
        /// and must match on every incoming data or control packet.
        /// </summary>
        private UInt32 m_dwSendUdpLinkID;
        /// <summary>
        /// ID of the next numbered packet. Zero means none has been sent yet, so _SendUdpDataPacket
        /// starts at UDP_RESET_ID_COUNT + 1.
        /// </summary>
        private UInt64 m_qwNextSendPackID;
        /// <summary>
        /// Highest ID the peer has acknowledged. Waiting packets are pushed with consecutive IDs,
        /// so index i of m_oWaitAckSendPack holds ID m_qwCurMaxAckSendPackID + 1 + i.
        /// </summary>
        private UInt64 m_qwCurMaxAckSendPackID;
        /// <summary>
        /// ID of the last packet delivered in order. Index i of m_oRecvPack stands for ID
        /// m_qwCurHasRecvPackID + 1 + i.
        /// </summary>
        private UInt64 m_qwCurHasRecvPackID;

        /// <summary>
        /// Numbered packets that were sent, in ID order, kept for resending until acknowledged.
        /// </summary>
        private CVariableCircularQueue<CUdpDataPacket> m_oWaitAckSendPack = new CVariableCircularQueue<CUdpDataPacket>(1, (UInt32)Int32.MaxValue);

        /// <summary>
        /// Receive window: null slots are IDs not yet received (holes), and non-null slots arrived
        /// early.
        /// </summary>
        private CVariableCircularQueue<CUdpDataPacket> m_oRecvPack = new CVariableCircularQueue<CUdpDataPacket>(1, (UInt32)Int32.MaxValue);

        /// <summary>
        /// Pool for all packet objects. Each packet obtained here is either kept by one of the
        /// queues or returned with Release.
        /// </summary>
        private CCacheObjMgr<CUdpDataPacket> m_oCacheUdpDataPacketMgr = new CCacheObjMgr<CUdpDataPacket>();

        /// <summary>
        /// Tick at or after which ProcessMsg may send the next hole-resend request. Zero makes it
        /// due at once.
        /// </summary>
        private Int32 m_nCheckHoleResendTickCount;
        private Int32 m_nLastSendHasRecvAckTickCount;
        private Int32 m_nLastRecvPackTickCount;
        private Int32 m_nLastRecvDataPackTickCount;
        private Int32 m_nLastKeepLiveTickCount;
        /// <summary>
        /// Tick when the current receive gap was first seen. Zero means there is no gap.
        /// </summary>
        private Int32 m_nStartHoleTickCount;

        /// <summary>
        /// Resets all counters and queues, opens both sockets in non-blocking mode, starts a
        /// connect timer unless dwMsecTimerOut is UInt32.MaxValue, and sends the first connect
        /// request. Any exception makes it return false.
        /// </summary>
        public override Boolean Init(CTcpProcessor pTcpProcessor, UInt32 dwTcpLinkID, IPAddress dwRemoteIP, UInt16 wRemotePort, UInt32 dwMsecTimerOut)
        {
            try
            {
                m_nStartHoleTickCount = 0;
                m_nCheckHoleResendTickCount = 0;

                m_oCacheUdpDataPacketMgr.Init(false);

                // A next-send ID of zero is replaced by UDP_RESET_ID_COUNT + 1 on the first send.
                m_qwNextSendPackID = 0;
                m_qwCurMaxAckSendPackID = 0;

                m_oWaitAckSendPack.Init((UInt32)UDP_MIN_WAIT_ACK_SEND_PACK_COUNT, (UInt32)UDP_MAX_WAIT_ACK_SEND_PACK_COUNT);

                m_qwCurHasRecvPackID = UDP_RESET_ID_COUNT;

                m_oRecvPack.Init((UInt32)UDP_MIN_RECV_PACK_COUNT, (UInt32)UDP_MAX_RECV_PACK_COUNT);
                // This overrides the zero set above, so the first packet sent, ID
                // UDP_RESET_ID_COUNT + 1, sits at index 0 of the wait queue. The receive side
                // starts from the same base.
                m_qwCurMaxAckSendPackID = UDP_RESET_ID_COUNT;

                // One snapshot starts the silence and acknowledgement timers, so the
                // connected-state checks count from Init rather than from zero.
                Int32 nCurTickCount = Environment.TickCount;
                m_nLastSendHasRecvAckTickCount = nCurTickCount;
                m_nLastRecvPackTickCount = nCurTickCount;
                m_nLastRecvDataPackTickCount = nCurTickCount;

                m_pCloseTcpLinkTimer = null;

                m_oRemotePoint = new IPEndPoint(dwRemoteIP, wRemotePort);

                m_oSocket = new Socket(m_oRemotePoint.AddressFamily,
                    SocketType.Dgram, ProtocolType.Udp);
                m_oSocket.ReceiveBufferSize = CTcpProcessor.SOCKET_RECV_BUF_SIZE;
                m_oSocket.SendBufferSize = CTcpProcessor.SOCKET_SEND_BUF_SIZE;


                m_oSocket2 = new Socket(m_oRemotePoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                m_oSocket2.ReceiveBufferSize = CTcpProcessor.SOCKET_RECV_BUF_SIZE;
                m_oSocket2.SendBufferSize = CTcpProcessor.SOCKET_SEND_BUF_SIZE;

                m_bConnected = false;
                m_nLastResendConnectTime = 0;

                // Non-blocking sockets keep Poll, SendTo and ReceiveFrom from stalling ProcessMsg.
                // WouldBlock errors are treated below as "try again on the next poll".
                m_oSocket.Blocking = false;
                m_oSocket2.Blocking = false;

                m_oSendBuf = new CMemPipe();
                m_oSendBuf.Init((Int32)ConfigDefine.MIN_SEND_BUF_SIZE, (Int32)ConfigDefine.MAX_SEND_BUF_SIZE, false);

                m_pTcpProcessor = pTcpProcessor;
                m_dwTcpLinkID = dwTcpLinkID;

                m_pConnectTimer = null;

                if (dwMsecTimerOut != UInt32.MaxValue)
                {
                    m_pConnectTimer = new CConnectTimer(m_pTcpProcessor, m_dwTcpLinkID);
                    m_pTcpProcessor.GetTimerMgr().SetTimer(m_pConnectTimer, "connect timer", dwMsecTimerOut, 1, 0);
                }

                // The reply to this request is handled by the not-connected branch of _OnRecv.
                _SendReqConnect();

                m_nLastKeepLiveTickCount = nCurTickCount;

            }
            catch (System.Exception)
            {
                if (m_oSocket != null)
                {
                    m_oSocket.Close();
                    m_oSocket = null;
                }
                if (m_oSocket2 != null)
                {
                    m_oSocket2.Close();
                    m_oSocket2 = null;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the connect request flag followed by the local link ID from the first socket. It
        /// stamps the time so ProcessMsg can space out the resends.
        /// </summary>
        private void _SendReqConnect()
        {
            if (m_oSocket == null)
            {
                return;
            }

            var pooled = SharedPools.Default<COctetsStream>().GetPooledObject();
            pooled.Object.Marshal((UInt64)UDP_CONNECT_FLAG.UCF_REQ);
            pooled.Object.Marshal(m_dwTcpLinkID);
            m_oSocket.SendTo(pooled.Object.Data(), (Int32)pooled.Object.Size(), SocketFlags.None, m_oRemotePoint);
            m_nLastResendConnectTime = Environment.TickCount;
            pooled.Dispose();
        }
        /// <summary>
        /// Counts only bytes waiting in m_oSendBuf, not packets in the priority queue or the wait
        /// queue.
        /// </summary>
        public override Int32 SendBufRemain()
        {
            return m_oSendBuf.Size();
        }
        /// <summary>
        /// Kills both timers before _Close, so neither fires on a link that has already sent its
        /// reset.
        /// </summary>
        public override void UnInit()
        {
            m_pTcpProcessor.GetTimerMgr().KillTimer(m_pCloseTcpLinkTimer);
            m_pTcpProcessor.GetTimerMgr().KillTimer(m_pConnectTimer);
            m_pConnectTimer = null;

            _Close();
        }
        /// <summary>
        /// One polling step: resend the connect request if due, flush sends, read both sockets,
        /// then, while connected, run the timeout checks and send any due control packets.
        /// </summary>
        public override void ProcessMsg()
        {
            if (m_oSocket == null && m_oSocket2 == null)
            {
                return;
            }
            try
            {
                // Worked example: the last request was sent at tick 1000 with a 100 ms interval,
                // so the next one goes out on the first poll after tick 1100.
                if (!m_bConnected)
                {
                    Int32 nCurTickCounter = Environment.TickCount;
                    if (m_nLastResendConnectTime + m_nReqConnectResendIntervalTime <
                        nCurTickCounter)
                    {
                        _SendReqConnect();
                    }
                }
                // Sending happens only once connected and when the data socket reports it can
                // accept a datagram.
                if (m_bConnected && m_oSocket2 != null &&
                    m_oSocket2.Poll(0, SelectMode.SelectWrite))
                {
                    _OnSend();
                }

                if (m_oSocket != null &&
                    m_oSocket.Poll(0, SelectMode.SelectRead))
                {
                    _OnRecv(m_oSocket);
                }

                if (m_oSocket2 != null &&
                    m_oSocket2.Poll(0, SelectMode.SelectRead))
                {
                    _OnRecv(m_oSocket2);
                }

                // After _Close has set the data socket to null, the timer checks below are
                // skipped, so a closed link sends no more control packets.
                if (m_oSocket2 == null)
                {
                    return;
                }

            }
            catch (Exception)
            {
            }

            if (m_bConnected == true)
            {
                Int32 nCurTickCount = Environment.TickCount;
                // Differences of Environment.TickCount values stay correct across its wrap under
                // unchecked integer arithmetic.
                if (nCurTickCount - m_nLastRecvPackTickCount > m_nKeepLiveMaxTime)
                {
                    _Close();
                    return;
                }

                // A gap that stays unfilled longer than m_nKeepLiveMaxTime closes the link, even
                // while other packets keep arriving.
                if (m_nStartHoleTickCount != 0 && nCurTickCount - m_nStartHoleTickCount > m_nKeepLiveMaxTime)
                {
                    _Close();
                    return;
                }

                // When a REQ_RESEND arrives on this side, it is read as that last-received ID and
                // releases waiting packets up to it. This packet gives the peer the same
                // information about this side.
                if (nCurTickCount - m_nLastSendHasRecvAckTickCount > m_nRecvAckIntervalTime)
                {
                    CUdpDataPacket pUdpDataPacket = m_oCacheUdpDataPacketMgr.GetObj();
                    pUdpDataPacket.m_qwUdpDataPacketID = (UInt64)UDP_DATA_PACKET_FLAG.UDPF_REQ_RESEND;
                    pUdpDataPacket.m_oDataBuffer.Clear();
                    pUdpDataPacket.m_oDataBuffer.Marshal(pUdpDataPacket.m_qwUdpDataPacketID);
                    pUdpDataPacket.m_oDataBuffer.Marshal(m_dwSendUdpLinkID);
                    pUdpDataPacket.m_oDataBuffer.Marshal(m_qwCurHasRecvPackID);

                    // _SendPrioritySendPack either releases this pooled control packet after a
                    // full send or queues it for _OnSend. The resend bit is applied only to IDs of
                    // UDP_RESET_ID_COUNT + 1 and above.
                    _SendPrioritySendPack(pUdpDataPacket);

                    m_nLastSendHasRecvAckTickCount = nCurTickCount;
                }

                // A keep-alive is sent only while the receive window is empty. While holes exist,
                // hole-resend requests take its place.
                if (m_oRecvPack.Size() == 0 && nCurTickCount - m_nLastRecvDataPackTickCount > m_nKeepLiveIntervalTime && nCurTickCount - m_nLastKeepLiveTickCount > m_nKeepLiveIntervalTime)
                {
                    CUdpDataPacket pUdpDataPacket = m_oCacheUdpDataPacketMgr.GetObj();
                    pUdpDataPacket.m_qwUdpDataPacketID = (UInt64)UDP_DATA_PACKET_FLAG.UDPF_KEEP_LIVE;
                    pUdpDataPacket.m_oDataBuffer.Clear();
                    pUdpDataPacket.m_oDataBuffer.Marshal(pUdpDataPacket.m_qwUdpDataPacketID);
                    pUdpDataPacket.m_oDataBuffer.Marshal(m_dwSendUdpLinkID);
                    pUdpDataPacket.m_oDataBuffer.Marshal(m_qwCurHasRecvPackID);

                    // The stored tick is set one interval ahead, so keep-alives come more than two
                    // intervals apart. Example: one is sent at 10000 and 11000 is stored, so the
                    // next can go only after 12000.
                    m_nLastKeepLiveTickCount = nCurTickCount + m_nKeepLiveIntervalTime;

                    _SendPrioritySendPack(pUdpDataPacket);
                }

                // Asks the peer to resend missing IDs. The delivery loop in _OnRecvUdpDataPack
                // leaves the window front null whenever it is non-empty, so at least one ID is
                // listed.
                if (m_oRecvPack.Size() > 0 && nCurTickCount >= m_nCheckHoleResendTickCount)
                {
                    CUdpDataPacket pUdpDataPacket = m_oCacheUdpDataPacketMgr.GetObj();
                    pUdpDataPacket.m_qwUdpDataPacketID = (UInt64)UDP_DATA_PACKET_FLAG.UDPF_HOLE_RESEND;
                    pUdpDataPacket.m_oDataBuffer.Clear();
                    pUdpDataPacket.m_oDataBuffer.Marshal(pUdpDataPacket.m_qwUdpDataPacketID);
                    pUdpDataPacket.m_oDataBuffer.Marshal(m_dwSendUdpLinkID);

                    Int32 nCount = 0;
                    // Lists only the leading run of holes, stopping at the first packet already
                    // held or at m_nMaxResendCount. Example: last delivered is 100 and the window
                    // is [null, null, packet], so IDs 101 and 102 are listed.
                    for (nCount = 0; nCount < m_nMaxResendCount && nCount < m_oRecvPack.Size(); nCount++)
                    {
                        if (m_oRecvPack[nCount] != null)
                        {
                            break;
                        }

                        pUdpDataPacket.m_oDataBuffer.Marshal(m_qwCurHasRecvPackID + (UInt64)nCount + 1);
                    }
                    m_nCheckHoleResendTickCount = nCurTickCount + m_nHoleResendIntervalTime;

                    _SendPrioritySendPack(pUdpDataPacket);
                }
            }
        }

        /// <summary>
        /// Handles one packet whose link ID matched. Hole-resend, resend-request, keep-alive and
        /// reset packets are consumed and released here, and any other ID is treated as a data
        /// packet for the receive window.
        /// </summary>
        private void _OnRecvUdpDataPack(CUdpDataPacket oUdpDataPack, Boolean bResendPackge)
        {
            Int32 nCurTickCount = Environment.TickCount;
            // Any packet from the peer, control or data, refreshes the silence timer checked in
            // ProcessMsg.
            m_nLastRecvPackTickCount = nCurTickCount;
            if (oUdpDataPack.m_qwUdpDataPacketID == (UInt64)UDP_DATA_PACKET_FLAG.UDPF_HOLE_RESEND)
            {
                UInt64 nWaitAckSendPackId = 0;
                // Reads 8-byte IDs until fewer than 8 bytes remain after the header.
                while (oUdpDataPack.m_oDataBuffer.Size() > oUdpDataPack.m_oDataBuffer.GetCurReadPos()
                                                         && oUdpDataPack.m_oDataBuffer.Size() - oUdpDataPack.m_oDataBuffer.GetCurReadPos() >= 8)
                {
                    oUdpDataPack.m_oDataBuffer.UnMarshal(ref nWaitAckSendPackId);

                    if (nWaitAckSendPackId <= m_qwCurMaxAckSendPackID)
                    {
                        continue;
                    }

                    // Maps the requested ID to a wait-queue index. Example: acknowledged up to 200
                    // and 203 requested gives index 2.
                    UInt32 dwIndex = (UInt32)(nWaitAckSendPackId - (m_qwCurMaxAckSendPackID + 1));

                    if ((Int64)dwIndex < m_oWaitAckSendPack.Size())
                    {
                        CUdpDataPacket pUdpDataPacket;
                        pUdpDataPacket = m_oWaitAckSendPack[(Int32)dwIndex];
                        // Resends only if the last send is older than m_nHoleResendIntervalTime.
                        // It then stamps the packet so repeated requests inside that interval do
                        // not resend it again. The packet stays owned by the wait queue.
                        if (pUdpDataPacket.m_nSendTickCount < nCurTickCount
                            && nCurTickCount - pUdpDataPacket.m_nSendTickCount > m_nHoleResendIntervalTime)
                        {
                            pUdpDataPacket.m_nSendTickCount = nCurTickCount;
                            _SendPrioritySendPack(pUdpDataPacket);
                        }
                    }
                }

                m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);
                return;
            }
            else if (oUdpDataPack.m_qwUdpDataPacketID == (UInt64)UDP_DATA_PACKET_FLAG.UDPF_REQ_RESEND)
            {
                try
                {
                    UInt64 qwHasRecvPackID = 0;
                    oUdpDataPack.m_oDataBuffer.UnMarshal(ref qwHasRecvPackID);
                    // Zero means the peer has received nothing yet, which is the same base as
                    // UDP_RESET_ID_COUNT.
                    if (qwHasRecvPackID == 0)
                    {
                        qwHasRecvPackID = UDP_RESET_ID_COUNT;
                    }
                    // Releases every waiting packet up to the acknowledged ID. Example: waiting
                    // IDs are 11 to 15 and the ack is 13, so 11, 12 and 13 are released,
                    // m_qwCurMaxAckSendPackID becomes 13 and 14 is now at the front.
                    while (!m_oWaitAckSendPack.Empty())
                    {
                        if (m_oWaitAckSendPack.Front.m_qwUdpDataPacketID > qwHasRecvPackID)
                        {
                            break;
                        }

                        m_qwCurMaxAckSendPackID = qwHasRecvPackID;
                        m_oCacheUdpDataPacketMgr.Release(m_oWaitAckSendPack.Front);
                        m_oWaitAckSendPack.Pop();
                    }
                }
                catch (Exception)
                {
                }

                m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);
                return;
            }
            else if (oUdpDataPack.m_qwUdpDataPacketID == (UInt64)UDP_DATA_PACKET_FLAG.UDPF_KEEP_LIVE)
            {
                try
                {
                    UInt64 qwHasRecvPackID = 0;
                    oUdpDataPack.m_oDataBuffer.UnMarshal(ref qwHasRecvPackID);
                    if (qwHasRecvPackID == 0)
                    {
                        qwHasRecvPackID = UDP_RESET_ID_COUNT;
                    }
                    // Same acknowledgement handling as REQ_RESEND. A keep-alive then also triggers
                    // the resend pass below for everything still waiting.
                    while (!m_oWaitAckSendPack.Empty())
                    {
                        if (m_oWaitAckSendPack.Front.m_qwUdpDataPacketID > qwHasRecvPackID)
                        {
                            break;
                        }

                        m_qwCurMaxAckSendPackID = qwHasRecvPackID;
                        m_oCacheUdpDataPacketMgr.Release(m_oWaitAckSendPack.Front);
                        m_oWaitAckSendPack.Pop();
                    }

                    //All resend
                    for (Int32 i = 0; i < m_oWaitAckSendPack.Size(); ++i)
                    {
                        CUdpDataPacket pUdpDataPacket;
                        pUdpDataPacket = m_oWaitAckSendPack[i];
                        if (pUdpDataPacket.m_nSendTickCount < nCurTickCount
                            && nCurTickCount - pUdpDataPacket.m_nSendTickCount > m_nHoleResendIntervalTime)
                        {
                            pUdpDataPacket.m_nSendTickCount = nCurTickCount;
                            _SendPrioritySendPack(pUdpDataPacket);
                        }
                    }
                }
                catch (Exception)
                {
                }

                m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);
                return;
            }
            else if (oUdpDataPack.m_qwUdpDataPacketID == (UInt64)UDP_DATA_PACKET_FLAG.UDPF_RST)
            {

                // A reset from the peer releases the packet and then closes, which sends a reset
                // back and reports OnClose once.
                m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);

                _Close();

                return;
            }

            if (m_qwCurHasRecvPackID == 0)
            {
                m_qwCurHasRecvPackID = UDP_RESET_ID_COUNT;
            }

            // Only IDs after the last delivered one are kept. Older IDs are duplicates and are
            // released in the else branch.
            if (oUdpDataPack.m_qwUdpDataPacketID >= m_qwCurHasRecvPackID + 1)
            {
                m_nLastRecvDataPackTickCount = nCurTickCount;
                // Example: last delivered is 100 and packet 104 arrives, so it goes to index 3.
                UInt32 nIndex = (UInt32)(oUdpDataPack.m_qwUdpDataPacketID - m_qwCurHasRecvPackID - 1);

                if (nIndex >= m_oRecvPack.MaxSize())
                {
                    m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);
                    return;
                }

                // True when the window already held packets before this one arrived. It decides
                // how the hole-resend timer is adjusted below.
                Boolean isRecvPackZero = (m_oRecvPack.Size() > 0) ? true : false;

                // Pads the window with holes up to the packet's slot. Example: size 1 and index 3
                // means three nulls are pushed, giving size 4.
                while (m_oRecvPack.Size() < nIndex + 1 && !m_oRecvPack.Full())
                {
                    m_oRecvPack.Push(null);
                }

                // Padding stops at the window's capacity, so a slot still beyond the end means the
                // packet is dropped.
                if (nIndex >= m_oRecvPack.Size())
                {
                    m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);
                    return;
                }

                m_oRecvPack[(Int32)nIndex] = oUdpDataPack;
                oUdpDataPack.m_nRecvTickCount = nCurTickCount;

                // Delivers the contiguous run at the front. The payload starts at the read
                // position, which lies past the 12-byte header. Each delivery advances
                // m_qwCurHasRecvPackID and clears the gap timer.
                while (!m_oRecvPack.Empty())
                {
                    if (m_oRecvPack.Front == null)
                    {
                        break;
                    }

                    m_pTcpProcessor.OnRecv(m_dwTcpLinkID,
                        m_oRecvPack.Front.m_oDataBuffer.Data(),
                        (Int32)m_oRecvPack.Front.m_oDataBuffer.GetCurReadPos(),
                        (Int32)(m_oRecvPack.Front.m_oDataBuffer.Size() - m_oRecvPack.Front.m_oDataBuffer.GetCurReadPos())
                        );
                    m_qwCurHasRecvPackID = m_oRecvPack.Front.m_qwUdpDataPacketID;
                    m_oCacheUdpDataPacketMgr.Release(m_oRecvPack.Front);
                    m_oRecvPack.Pop();

                    m_nStartHoleTickCount = 0;
                }

                // Holes remain, so the gap timer starts if it is not already running. ProcessMsg
                // closes the link when it runs past m_nKeepLiveMaxTime.
                if (m_oRecvPack.Size() > 0 && m_nStartHoleTickCount == 0)
                {
                    m_nStartHoleTickCount = nCurTickCount;
                }

                // The window has just become non-empty, so the first hole-resend request waits one
                // interval, giving reordered packets time to arrive.
                if (!isRecvPackZero && m_oRecvPack.Size() > 0)
                {
                    m_nCheckHoleResendTickCount = nCurTickCount + m_nHoleResendIntervalTime;
                }

                // The window was emptied by this packet, so the hole-resend tick is reset.
                if (isRecvPackZero && m_oRecvPack.Size() == 0)
                {
                    m_nCheckHoleResendTickCount = 0;
                    return;
                }
            }
            else
            {
                m_oCacheUdpDataPacketMgr.Release(oUdpDataPack);
                return;
            }
        }
        /// <summary>
        /// Reads datagrams from one socket. The loop continues after a data or control packet from
        /// the linked peer, after a foreign link ID, or after a wrong source address. Every other
        /// outcome returns or breaks, leaving the remaining datagrams for the next poll.
        /// </summary>
        private void _OnRecv(Socket oSocket)
        {
            if (oSocket == null)
            {
                return;
            }

            while (true)
            {
                // Starts as the known peer. ReceiveFrom replaces it with the actual sender.
                EndPoint dwRecvAddr = m_oRemotePoint;
                CUdpDataPacket pUdpDataPacket = m_oCacheUdpDataPacketMgr.GetObj();
                pUdpDataPacket.m_oDataBuffer.Clear();
                pUdpDataPacket.m_oDataBuffer.Resize((UInt32)MAX_UDP_PACKET_SIZE);
                Int32 nRecvRet = 0;
                try
                {
                    nRecvRet = oSocket.ReceiveFrom(pUdpDataPacket.m_oDataBuffer.Data(), 0, (Int32)pUdpDataPacket.m_oDataBuffer.Size(), SocketFlags.None, ref dwRecvAddr);
                }
                catch (System.Net.Sockets.SocketException err)
                {
                    m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                    // WouldBlock means no datagram is waiting and ends the loop. Any other socket
                    // error closes the link.
                    if (err.SocketErrorCode != SocketError.Interrupted &&
                        err.SocketErrorCode != SocketError.WouldBlock)
                    {
                        _Close();
                    }
                    break;
                }
                catch (System.Exception)
                {
                }

                // Fewer than 12 bytes cannot hold the 8-byte ID and 4-byte link ID header.
                if (nRecvRet < 12)
                {
                    m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                    return;
                }

                pUdpDataPacket.m_oDataBuffer.Resize((UInt32)nRecvRet);

                UInt32 dwUdpLinkID = 0;

                pUdpDataPacket.m_oDataBuffer.UnMarshal(ref pUdpDataPacket.m_qwUdpDataPacketID);
                Boolean isResendPackage = false;
                // The sender marks resent packets with this bit, as _SendPrioritySendPack does
                // here. Stripping it restores the plain sequence ID for window placement.
                if ((pUdpDataPacket.m_qwUdpDataPacketID & (UInt64)UDP_PACK_ID_FLAG.UPIF_RESEND_PACK) > 0)
                {
                    isResendPackage = true;
                    pUdpDataPacket.m_qwUdpDataPacketID = pUdpDataPacket.m_qwUdpDataPacketID - (pUdpDataPacket.m_qwUdpDataPacketID & (UInt64)UDP_PACK_ID_FLAG.UPIF_RESEND_PACK);
                }
                pUdpDataPacket.m_oDataBuffer.UnMarshal(ref dwUdpLinkID);

                //无效包，不理
                if (pUdpDataPacket.m_qwUdpDataPacketID == (UInt64)UDP_DATA_PACKET_FLAG.UDPF_RESERVED)
                {
                    m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                    return;
                }

                if (m_bConnected == false)
                {
                    // Before connecting, only a 14-byte connect reply is accepted: 8-byte ID,
                    // 4-byte link ID and a 2-byte port.
                    if (pUdpDataPacket.m_oDataBuffer.Size() != 14)//2 + 4 + 8
                    {
                        m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                        return;
                    }

                    if (pUdpDataPacket.m_qwUdpDataPacketID != (UInt64)UDP_DATA_PACKET_FLAG.UDPF_CONNECT)
                    {
                        m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                        return;
                    }
                    m_dwSendUdpLinkID = dwUdpLinkID;

                    // A zero link ID is rejected, so the link stays unconnected and the connect
                    // request keeps repeating.
                    if (m_dwSendUdpLinkID == 0)
                    {
                        m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                        return;
                    }

                    // Takes the sender's address but replaces its port with the one carried in the
                    // reply. All later sends go to that point.
                    m_oRemotePoint = (IPEndPoint)dwRecvAddr;
                    UInt16 wPort = 0;
                    pUdpDataPacket.m_oDataBuffer.UnMarshal(ref wPort);
                    m_oRemotePoint.Port = wPort;
                    m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                    m_nLastRecvPackTickCount = Environment.TickCount;
                    _OnConnect();
                    return;
                }
                else
                {
                    // A connect reply arriving after connection gets another success
                    // acknowledgement each time.
                    if (pUdpDataPacket.m_qwUdpDataPacketID == (UInt64)UDP_DATA_PACKET_FLAG.UDPF_CONNECT)
                    {
                        m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                        _SendAckConnectSuccess();
                        return;
                    }
                    else if (dwUdpLinkID == m_dwSendUdpLinkID)
                    {
                        // Packets must come from the connected IP address. Their port is adopted,
                        // so the peer may change ports.
                        IPEndPoint oRecvPoint = dwRecvAddr as IPEndPoint;
                        if (oRecvPoint == null || !oRecvPoint.Address.Equals(m_oRemotePoint.Address))
                        {
                            m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                            continue;
                        }

                        m_oRemotePoint = oRecvPoint;

                        _OnRecvUdpDataPack(pUdpDataPacket, isResendPackage);
                    }
                    else
                    {
                        m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for null or empty data, or once a close timer exists. Otherwise the bytes
        /// are sent or buffered and true is returned, unless the buffer refuses them.
        /// </summary>
        public override Boolean Send(Byte[] pData, Int32 nLen)
        {
            if (pData == null || nLen == 0)
            {
                return false;
            }

            if (m_pCloseTcpLinkTimer != null)
            {
                return false;
            }

            // Data is buffered whenever anything is already queued, so it cannot overtake earlier
            // bytes. Writes larger than one packet are also buffered, so _OnSend can split them.
            if (m_oListPrioritySendPack.Size() > 0
                || m_oSendBuf.Size() > 0
                || nLen > MAX_LOGIC_DATA_PACKET_SIZE
                || !m_bConnected)
            {
                if (!m_oSendBuf.Write(pData, nLen))
                {
                    return false;
                }
            }
            else
            {
                // A failed direct send falls back to the buffer, so the bytes are retried later.
                if (!_SendUdpDataPacket(pData, 0, nLen))
                {
                    if (!m_oSendBuf.Write(pData, nLen))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the header (8-byte ID, 4-byte link ID) followed by the payload and sends it from
        /// the data socket. Only a full send advances the ID and moves the packet into the wait
        /// queue. On failure the ID is unchanged, so a retry reuses it.
        /// </summary>
        private Boolean _SendUdpDataPacket(Byte[] pData, Int32 nOffset, Int32 nLen)
        {
            // A full wait queue refuses new data, and the caller keeps it in m_oSendBuf.
            if (m_oWaitAckSendPack.Full())
            {
                return false;
            }

            CUdpDataPacket pUdpDataPacket = m_oCacheUdpDataPacketMgr.GetObj();

            if (m_qwNextSendPackID == 0)
            {
                m_qwNextSendPackID = UDP_RESET_ID_COUNT + 1;
            }

            pUdpDataPacket.m_qwUdpDataPacketID = m_qwNextSendPackID;
            pUdpDataPacket.m_oDataBuffer.Clear();

            pUdpDataPacket.m_oDataBuffer.Marshal(pUdpDataPacket.m_qwUdpDataPacketID);
            pUdpDataPacket.m_oDataBuffer.Marshal(m_dwSendUdpLinkID);

            pUdpDataPacket.m_oDataBuffer.PushBack(pData, (UInt32)nOffset, (UInt32)nLen);

            Int32 nSendLen = 0;

            try
            {
                if (m_oSocket2 != null)
                {
                    nSendLen = m_oSocket2.SendTo(pUdpDataPacket.m_oDataBuffer.Data(), 0, (Int32)pUdpDataPacket.m_oDataBuffer.Size(), SocketFlags.None, m_oRemotePoint);
                }
            }
            catch (System.Net.Sockets.SocketException err)
            {
                if (err.SocketErrorCode != SocketError.Interrupted && err.SocketErrorCode != SocketError.WouldBlock)
                {
                    _Close();
                    return false;
                }
            }
            catch (Exception)
            {
                _Close();
                return false;
            }

            // WouldBlock or a null data socket leaves nSendLen at 0. The packet is then released
            // here and false is returned.
            if (nSendLen != (Int32)pUdpDataPacket.m_oDataBuffer.Size())
            {
                m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);
                return false;
            }

            pUdpDataPacket.m_nSendTickCount = Environment.TickCount;
            ++m_qwNextSendPackID;

            m_oWaitAckSendPack.Push(pUdpDataPacket);

            return true;
        }

        /// <summary>
        /// Sends a control packet, or resends a numbered one, ahead of normal data. Numbered
        /// packets stay owned by the wait queue. Control packets are released after a full send and
        /// queued otherwise.
        /// </summary>
        private void _SendPrioritySendPack(CUdpDataPacket oUdpDataPacket)
        {
            if (oUdpDataPacket == null)
            {
                return;
            }

            if (oUdpDataPacket.m_qwUdpDataPacketID >= UDP_RESET_ID_COUNT + 1)
            {
                // Sets the resend bit in the first 8 bytes of the buffer in place. Later resends
                // of the same packet carry it too, while m_qwUdpDataPacketID keeps the plain ID.
                oUdpDataPacket.m_oDataBuffer.Set(0, (oUdpDataPacket.m_qwUdpDataPacketID | (UInt64)UDP_PACK_ID_FLAG.UPIF_RESEND_PACK));
            }

            Int32 nSendLen = 0;
            try
            {
                if (m_oSocket2 != null)
                {
                    nSendLen = m_oSocket2.SendTo(oUdpDataPacket.m_oDataBuffer.Data(), 0, (Int32)oUdpDataPacket.m_oDataBuffer.Size(), SocketFlags.None, m_oRemotePoint);
                }
            }
            catch (Exception)
            {
            }

            if (nSendLen == (Int32)oUdpDataPacket.m_oDataBuffer.Size())
            {
                if (oUdpDataPacket.m_qwUdpDataPacketID < (UInt64)UDP_RESET_ID_COUNT + 1)
                {
                    m_oCacheUdpDataPacketMgr.Release(oUdpDataPacket);
                }
                return;
            }
            if (oUdpDataPacket.m_qwUdpDataPacketID >= UDP_RESET_ID_COUNT + 1)
            {
                // A copy is queued because _OnSend releases whatever it pops from the priority
                // queue, and the original still belongs to the wait queue.
                CUdpDataPacket pUdpDataPacket = m_oCacheUdpDataPacketMgr.GetObj();
                pUdpDataPacket.m_nRecvTickCount = oUdpDataPacket.m_nRecvTickCount;
                pUdpDataPacket.m_qwUdpDataPacketID = oUdpDataPacket.m_qwUdpDataPacketID;
                pUdpDataPacket.m_oDataBuffer.Clear();
                pUdpDataPacket.m_oDataBuffer.Assign(oUdpDataPacket.m_oDataBuffer.Data(), (UInt32)oUdpDataPacket.m_oDataBuffer.Size());

                m_oListPrioritySendPack.Push(pUdpDataPacket);
                return;
            }

            m_oListPrioritySendPack.Push(oUdpDataPacket);

        }
        /// <summary>
        /// Flushes the priority queue in order, stopping at the first incomplete send and leaving
        /// that packet at the front. Only when the queue is empty does it send one chunk from
        /// m_oSendBuf per call.
        /// </summary>
        private void _OnSend()
        {
            if (m_bConnected == false)
            {
                return;
            }

            if (m_dwSendUdpLinkID == 0)
            {
                return;
            }

            if (m_oSocket2 == null)
            {
                return;
            }
            while (m_oListPrioritySendPack.Size() > 0)
            {
                CUdpDataPacket pUdpDataPacket = m_oListPrioritySendPack.Front;
                Int32 nSendLen = 0;
                try
                {
                    nSendLen = m_oSocket2.SendTo(pUdpDataPacket.m_oDataBuffer.Data(), 0, (Int32)pUdpDataPacket.m_oDataBuffer.Size(), SocketFlags.None, m_oRemotePoint);
                }
                catch (System.Net.Sockets.SocketException err)
                {
                    if (err.SocketErrorCode != SocketError.Interrupted && err.SocketErrorCode != SocketError.WouldBlock)
                    {
                        _Close();
                        return;
                    }
                }
                catch (Exception)
                {
                    _Close();
                    return;
                }

                // WouldBlock leaves nSendLen at 0, so the packet is retried on a later poll.
                if (nSendLen != (Int32)pUdpDataPacket.m_oDataBuffer.Size())
                {
                    return;
                }

                m_oCacheUdpDataPacketMgr.Release(pUdpDataPacket);

                m_oListPrioritySendPack.Pop();
            }

            if (m_oListPrioritySendPack.Size() == 0)
            {
                if (m_oSendBuf.Size() > 0)
                {
                    // Takes the contiguous bytes at the buffer front and sends at most
                    // MAX_LOGIC_DATA_PACKET_SIZE of them. Discard runs only after success, so a
                    // failed send retries the same bytes. Example: 1200 contiguous bytes go out as
                    // 500, 500 and 200 over three calls.
                    ArraySegment<Byte> pBuff = m_oSendBuf.TryFirstSerialRead();
                    if (pBuff.Count == 0 || pBuff.Array == null)
                    {
                        return;
                    }
                    Int32 nLen = pBuff.Count;

                    if (pBuff.Count > MAX_LOGIC_DATA_PACKET_SIZE)
                    {
                        nLen = MAX_LOGIC_DATA_PACKET_SIZE;
                    }

                    if (!_SendUdpDataPacket(pBuff.Array, pBuff.Offset, nLen))
                    {
                        return;
                    }

                    m_oSendBuf.Discard(nLen);
                }
            }
        }

        /// <summary>
        /// Sends a reset from the data socket, parks that socket in the shared map, sets it to null
        /// and reports OnClose once. Later calls find the socket null and do nothing.
        /// </summary>
        private Boolean _Close()
        {

            if (m_oSocket2 != null)
            {
                try
                {
                    CUdpDataPacket pUdpDataPacket = new CUdpDataPacket();
                    pUdpDataPacket.m_qwUdpDataPacketID = (UInt64)UDP_DATA_PACKET_FLAG.UDPF_RST;
                    pUdpDataPacket.m_oDataBuffer.Marshal(pUdpDataPacket.m_qwUdpDataPacketID);
                    pUdpDataPacket.m_oDataBuffer.Marshal(m_dwSendUdpLinkID);

                    Int32 nCurTickCount = Environment.TickCount;
                    // Bumps the key until it is unique. Example: two links closing at tick 5000
                    // use keys 5000 and 5001.
                    while (sm_oMapWaitCloseSocket.ContainsKey(nCurTickCount))
                    {
                        ++nCurTickCount;
                    }

                    // The socket is added before SendTo, so it is parked even if the send throws.
                    sm_oMapWaitCloseSocket.Add(nCurTickCount, m_oSocket2);
                    m_oSocket2.SendTo(pUdpDataPacket.m_oDataBuffer.Data(), 0, (Int32)pUdpDataPacket.m_oDataBuffer.Size(), SocketFlags.None, m_oRemotePoint);

                }
                catch (Exception)
                {
                }
                finally
                {
                    m_oSocket2 = null;
                }
            }

            if (m_oSocket != null)
            {
                m_oSocket.Close();
                m_oSocket = null;
            }

            if (m_bHasOnClose == false)
            {
                m_pTcpProcessor.OnClose(m_dwTcpLinkID);
                m_bHasOnClose = true;
            }

            return true;
        }

        /// <summary>
        /// Acknowledges the connect reply, then notifies the processor. m_bConnected is still false
        /// while OnConnect runs, so _OnSend and the timeout checks start only after it returns.
        /// </summary>
        private void _OnConnect()
        {
            _SendAckConnectSuccess();

            m_pTcpProcessor.OnConnect(m_dwTcpLinkID);



            m_bConnected = true;
        }

        /// <summary>
        /// Sends the success flag and the local link ID from the data socket to the peer point
        /// adopted in _OnRecv.
        /// </summary>
        private void _SendAckConnectSuccess()
        {
            if (m_oSocket2 == null)
            {
                return;
            }

            var pooled = SharedPools.Default<COctetsStream>().GetPooledObject();
            pooled.Object.Marshal((UInt64)UDP_CONNECT_FLAG.UCF_SUCCESS);
            pooled.Object.Marshal(m_dwTcpLinkID);
            m_oSocket2.SendTo(pooled.Object.Data(), (Int32)pooled.Object.Size(), SocketFlags.None, m_oRemotePoint);
            m_nLastResendConnectTime = Environment.TickCount;
            pooled.Dispose();
        }

    }
}
