/*
 * Manages outgoing TCP links and the sessions layered on top of them. Each link the TCP processor
 * reports gets a CPeerLink, whose protocol processor sends protocols, RPCs and raw bytes. A
 * session ID can be bound to a link through a pair of mirrored maps. Init must run first: it calls
 * UnInit, registers the system message handlers, and hands this object to the TCP processor as its
 * callback, so OnConnect, OnRecv and OnClose arrive here. When a confirmed session's link closes
 * without being asked to, OnClose parks its pending RPC timers in a reconnect timer, and
 * OnSessionReconnectTimer redials and moves them onto the new link. Per-RPC argument objects and
 * RPC timers are pooled for reuse.
 */
#region 系统引用
using System;
using System.Collections.Generic;
using System.Net;
#endregion

namespace OBBENOR
{
    /// <summary>
    /// The link-to-session map holds every link opened by SessionConnect; its session may be 0
    /// until the peer confirms one. The session-to-link map holds confirmed sessions, with link 0
    /// while a session waits between links. The closed-session map marks links whose session is
    /// being closed on purpose, so OnClose removes the session instead of reconnecting it. The
    /// connect-request map keeps each link's dial parameters for redials.
    /// </summary>
    public class CNetServerProcessor : INetServerProcessor, ITcpCallBack
    {
        /// <summary>
        /// Protocols and RPCs whose profile level is at or below this value have their text written
        /// to the shared string builder after sending. It starts at 0, and ushort.MaxValue turns
        /// profiling off (see CanProtocolProfile).
        /// </summary>
        private ushort m_wProtocolProfileLevel;
        //网络回调接口
        private INetworkCallBack m_pNetworkCallBack;
        //是否不处理协议
        private bool m_bNotProcessProtocol;
        //Tcp网络接口
        private ITcpProcessor m_pTcpProcessor;
        //协议信息管理器
        private CProtocolInfoMgr m_pProtocolInfoMgr;
        //协议配置管理器
        private IProtocolCfgMgr m_pProtocolCfgMgr;
        //延后远程过程调用管理器
        private CDelayRpcMgr m_pDelayRpcMgr;
        //发送保活包时间
        private uint m_dwKeepLiveTime;
        //检查连接时间
        private uint m_dwCheckLinkTime;
        //远程过程调用超时时间
        private uint m_dwPtcWaitReplyTime;
        //发送保活包时间间隔
        private uint m_dwSendKeepLiveTime;
        //定时器管理器
        private CTimerMgr m_pTimerMgr;
        //消息分发器
        private Dispatcher m_pDispatcher;
        //TcpLinkID对端连接管理器
        private Dictionary<uint, CPeerLink> m_oTcpLinkID2PeerLinkMgr;
        //会话重连定时管理器
        private Dictionary<ulong, CSessionReconnectTimer> m_oMapSessionReconnectTimer = new Dictionary<ulong, CSessionReconnectTimer>();
        //连接关闭的删除列表
        private Dictionary<uint, ulong> m_oMapClosedSession = new Dictionary<uint, ulong>();
        //消息二进制流对象
        private COctetsStream m_pOctetsStream;
        //TcpLinkID和SessionID映射关系
        private Dictionary<uint, ulong> m_oMapTcpLinkID2SessionID = new Dictionary<uint, ulong>();
        //SessionID和TcpLinkID映射关系
        private Dictionary<ulong, uint> m_oMapSessionID2TcpLinkID = new Dictionary<ulong, uint>();
        //TcpLinkID和连接请求信息的映射关系
        private Dictionary<uint, CConnectReqInfo> m_oMapTcpLinkID2ConnectReqInfo = new Dictionary<uint, CConnectReqInfo>();
        //RpcTimer对象池
        private CCacheObjMgr<CRpcTimer> m_oRpcTimerCacheObjMgr = new CCacheObjMgr<CRpcTimer>();
        //字符串临时对象
        private IStringBuilder m_pStringBuilder;
        //协议ID到参数列表队列列表
        private List<CVariableCircularQueue<CData>> m_oVecFreeRpcArg = new List<CVariableCircularQueue<CData>>();
        //RPCID到参数对象
        private List<CVariableCircularQueue<CData>> m_oVecAllRpcArg = new List<CVariableCircularQueue<CData>>();

        /// <summary>
        /// The keep-alive receive and send times start at uint.MaxValue and the link check time at
        /// 3000 until the setters change them. The RPC wait time is set by Init instead.
        /// </summary>
        public CNetServerProcessor()
        {
            m_pTcpProcessor = null;
            m_pProtocolInfoMgr = null;
            m_pDelayRpcMgr = null;
            m_dwKeepLiveTime = uint.MaxValue;
            m_dwCheckLinkTime = 3000;
            m_dwSendKeepLiveTime = uint.MaxValue;
        }

        /// <summary>
        /// Binds the three common message IDs to their static handlers on the dispatcher. Init
        /// calls it right after storing pDispatcher, so the dispatcher given to Init must not be
        /// null.
        /// </summary>
        private void _RegisterSystemMessage()
        {
            //注册系统消息处理器，服务器和客户端运用一致
            m_pDispatcher.AddHandler((uint)E_COMMON_MESSAGEID.E_CMID_PROTOCOL, ProtocolProcessMessage.OnProcess);
            m_pDispatcher.AddHandler((uint)E_COMMON_MESSAGEID.E_CMID_RPCREPLY, RpcReplyMessage.OnProcess);
            m_pDispatcher.AddHandler((uint)E_COMMON_MESSAGEID.E_CMID_RPCTIMEOUT, RpcTimeOutMessage.OnProcess);
        }

        /// <summary>
        /// 初始化网络
        /// </summary>
        /// <param name="pDispatcher">消息分发器</param>
        /// <param name="pNetworkCallBack">网络回调对象</param>
        /// <param name="pProtocolCfgMgr">协议配置管理器</param>
        /// <param name="pTimerMgr">定时器管理器</param>
        /// <param name="pOctetsStream">消息二进制流对象</param>
        /// <param name="pStringBuilder">字符串临时对象</param>
        /// <param name="bNotProcessProtocol">是否不处理协议</param>
        /// <returns>true表示成功，false表示失败</returns>
        public bool Init(Dispatcher pDispatcher,
            INetworkCallBack pNetworkCallBack,
            IProtocolCfgMgr pProtocolCfgMgr,
            CTimerMgr pTimerMgr,
            COctetsStream pOctetsStream,
            IStringBuilder pStringBuilder,
            bool bNotProcessProtocol)
        {
            // Releases whatever an earlier Init built, so calling Init twice rebuilds the TCP
            // processor, the managers and the peer-link contents instead of keeping the old ones
            // alongside.
            UnInit();

            // The callback, the timer pool and the flag are stored before the null checks below,
            // so they stay set even when Init returns false.
            m_pNetworkCallBack = pNetworkCallBack;
            m_oRpcTimerCacheObjMgr.Init(false);
            m_bNotProcessProtocol = bNotProcessProtocol;

            // Only the protocol config manager and the octets stream are checked for null; the
            // dispatcher and the timer manager are used as given.
            if (pProtocolCfgMgr == null)
            {
                return false;
            }

            if (pOctetsStream == null)
            {
                return false;
            }

            // Each Init resets the RPC wait time to 3000, overriding any earlier
            // SetPtcWaitReplyTime call.
            m_dwPtcWaitReplyTime = 3000;
            m_pTimerMgr = pTimerMgr;
            m_pDispatcher = pDispatcher;

            m_pOctetsStream = pOctetsStream;
            m_pStringBuilder = pStringBuilder;
            m_pProtocolCfgMgr = pProtocolCfgMgr;
            _RegisterSystemMessage();

            // Both the protocol info manager and the TCP processor receive this object. The
            // processor calls back into OnConnect, OnRecv and OnClose through ITcpCallBack.
            m_pProtocolInfoMgr = new CProtocolInfoMgr();
            if (!m_pProtocolInfoMgr.Init(pProtocolCfgMgr, this))
            {
                return false;
            }

            m_pTcpProcessor = Network.CreateTcpProcessor();
            if (!m_pTcpProcessor.Init(this, pTimerMgr))
            {
                return false;
            }

            // The peer-link map is created only after the TCP processor has initialised.
            // GetPeerLink treats a null map as "no link".
            m_oTcpLinkID2PeerLinkMgr = new Dictionary<uint, CPeerLink>();

            m_pDelayRpcMgr = new CDelayRpcMgr(this);
            return true;
        }

        /// <summary>
        /// 反初始化网络
        /// </summary>
        public void UnInit()
        {
            // The TCP processor is shut down first, before the peer links it reported are
            // destructed below.
            if (m_pTcpProcessor != null)
            {
                m_pTcpProcessor.UnInit();
                Network.DestroyTcpProcessor(ref m_pTcpProcessor);
            }

            if (m_pProtocolInfoMgr != null)
            {
                m_pProtocolInfoMgr.UnInit();
                m_pProtocolInfoMgr = null;
            }
            if (m_pDelayRpcMgr != null)
            {
                m_pDelayRpcMgr.Destructor();
            }
            // Every peer link is destructed and the map emptied, but the map object itself is
            // kept.
            if (m_oTcpLinkID2PeerLinkMgr != null)
            {
                foreach (CPeerLink oPeerLink in m_oTcpLinkID2PeerLinkMgr.Values)
                {
                    oPeerLink.Destructor();
                }
                m_oTcpLinkID2PeerLinkMgr.Clear();
            }
            if (m_oRpcTimerCacheObjMgr != null)
            {
                m_oRpcTimerCacheObjMgr.UnInit();
            }

            // Pending session reconnect timers are killed so none fires after teardown. The map is
            // cleared even when no timer manager was ever set.
            foreach (var vTimer in m_oMapSessionReconnectTimer.Values)
            {
                if (m_pTimerMgr != null)
                {
                    m_pTimerMgr.KillTimer(vTimer);
                }
            }
            m_oMapSessionReconnectTimer.Clear();

            // Both RPC argument pools are dropped, so objects handed out by GetRpcArg are no
            // longer tracked here.
            m_oVecAllRpcArg.Clear();
            m_oVecFreeRpcArg.Clear();
            m_pNetworkCallBack = null;
        }

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="dwCount">消息数量，0表示不限制数量，非0表示指定处理消息数量</param>
        /// <returns>消息数量</returns>
        public UInt32 ProcessMessage(uint dwCount)
        {
            uint dwMsgCount = 0;
            // Returns 0 before Init. Otherwise it returns whatever count the TCP processor
            // reports; dwCount 0 means no limit, as documented above.
            if (m_pTcpProcessor != null)
            {
                dwMsgCount = m_pTcpProcessor.ProcessMessage(dwCount);
            }
            return dwMsgCount;
        }

        /// <summary>
        /// 获取TCP网络处理器
        /// </summary>
        /// <returns>TCP网络处理器</returns>
        public ITcpProcessor GetTCPProcessor()
        {
            return m_pTcpProcessor;
        }

        /// <summary>
        /// Hands the reply to the delay RPC manager; returns false before Init.
        /// </summary>
        public bool ReplyDelayRpc(uint dwDelayRpcID, CData roRes)
        {
            if (m_pDelayRpcMgr == null)
            {
                return false;
            }
            return m_pDelayRpcMgr.ReplyDelayRpc(dwDelayRpcID, roRes);
        }

        /// <summary>
        /// 获取远程过程调用超时时间
        /// </summary>
        /// <returns>
        /// 成功:超时时间
        /// 失败:0
        /// </returns>
        public UInt32 GetPtcWaitReplyTime()
        {
            return m_dwPtcWaitReplyTime;
        }

        /// <summary>
        /// 设置远程过程调用超时时间
        /// </summary>
        /// <param name="dwPtcWaitReplyTime">超时时间</param>
        public void SetPtcWaitReplyTime(UInt32 dwPtcWaitReplyTime)
        {
            // There is no range check. The value is only read back through GetPtcWaitReplyTime in
            // this class.
            m_dwPtcWaitReplyTime = dwPtcWaitReplyTime;
        }

        /// <summary>
        /// 设置接收保活包时间
        /// </summary>
        /// <param name="dwKeepLiveTime">接收保活包时间</param>
        public void SetKeepLiveTime(UInt32 dwKeepLiveTime)
        {
            // Stored only. Like the check-link and send keep-alive times, it is read back through
            // its getter and not used by this class itself.
            m_dwKeepLiveTime = dwKeepLiveTime;
        }

        /// <summary>
        /// 设置检查连接时间
        /// </summary>
        /// <param name="dwCheckLinkTime">检查连接时间</param>
        public void SetCheckLinkTime(UInt32 dwCheckLinkTime)
        {
            m_dwCheckLinkTime = dwCheckLinkTime;
        }

        /// <summary>
        /// 设置发送保活包时间
        /// </summary>
        /// <param name="dwSendKeepLiveTime">发送保活包时间</param>
        public void SetSendKeepLiveTime(uint dwSendKeepLiveTime)
        {
            m_dwSendKeepLiveTime = dwSendKeepLiveTime;
        }

        /// <summary>
        /// 获取接收保活包时间
        /// </summary>
        /// <returns>>接收保活包时间</returns>
        public uint GetKeepLiveTime()
        {
            return m_dwKeepLiveTime;
        }

        /// <summary>
        /// 获取检查连接时间
        /// </summary>
        /// <returns>>检查连接时间</returns>
        public uint GetCheckLinkTime()
        {
            return m_dwCheckLinkTime;
        }

        /// <summary>
        /// 获取发送保活包时间
        /// </summary>
        /// <returns>发送保活包时间</returns>
        public uint GetSendKeepLiveTime()
        {
            return m_dwSendKeepLiveTime;
        }

        /// <summary>
		/// 创建一个TCP连接
		/// </summary>
		/// <param name="bStreamLink">流模式标志，true表示流模式，false表示短连接</param>
		/// <param name="dwIP">IP地址</param>
		/// <param name="wPort">端口</param>
        /// <param name="dwMsecTimerOut">连接超时时间，单位为毫秒</param>
		/// <param name="bCompress">是否压缩</param>
		/// <param name="bEncrypt">是否加密</param>
		/// <param name="oEncryptKey">加密密钥</param>
		/// <returns>
		/// 成功:TCP连接ID
		/// 失败:0
		/// </returns>
        public UInt32 Connect(bool bStreamLink,
            IPAddress dwIP, 
            UInt16 wPort,
            uint dwMsecTimerOut,
            bool bCompress = false, 
            bool bEncrypt = false, 
            COctets oEncryptKey = null) 
        {
            // Fails with 0 before Init. 0 is also what the TCP processor returns when it cannot
            // start the connection, so 0 never names a valid link here.
            if (m_pTcpProcessor == null)
            {
                return 0;
            }

            UInt32 dwTcpLinkID = m_pTcpProcessor.Connect(dwIP, wPort, dwMsecTimerOut);
            if (dwTcpLinkID == 0)
            {
                return 0;
            }

            // A link ID already in the map keeps its existing peer link. The call reports failure
            // and records nothing new.
            if (m_oTcpLinkID2PeerLinkMgr.ContainsKey(dwTcpLinkID))
            {
                return 0;
            }

            // The dial parameters are kept per link, so OnClose can arm a reconnect timer that
            // redials with the same timeout, compression and encryption settings.
            CConnectReqInfo oConnectReqInfo = new CConnectReqInfo();
            oConnectReqInfo.m_dwIP = dwIP;
            oConnectReqInfo.m_wPort = wPort;
            oConnectReqInfo.m_dwMsecTimerOut = dwMsecTimerOut;
            oConnectReqInfo.m_bCompress = bCompress;
            oConnectReqInfo.m_bEncrypt = bEncrypt;
            oConnectReqInfo.m_oEncryptKey = null;
            // The stored request gets its own COctets built from the caller's key. The peer link
            // below receives the caller's object itself.
            if (oEncryptKey != null)
            {
                oConnectReqInfo.m_oEncryptKey = new COctets(oEncryptKey);
            }
            m_oMapTcpLinkID2ConnectReqInfo[dwTcpLinkID] = oConnectReqInfo;

            // The peer link exists as soon as the dial is issued, before OnConnect, so callbacks
            // from the TCP layer can find it through GetPeerLink.
            CPeerLink oPeerLink = new CPeerLink(bStreamLink, dwTcpLinkID,
                dwIP, wPort, this,
                bEncrypt, bCompress, oEncryptKey);
            m_oTcpLinkID2PeerLinkMgr.Add(dwTcpLinkID, oPeerLink);
            return dwTcpLinkID;
        }

        /// <summary>
        /// 创建一个TCP会话连接
        /// </summary>
        /// <param name="qwSessionID">会话ID</param>
        /// <param name="dwIP">IP地址</param>
        /// <param name="wPort">端口</param>
        /// <param name="dwMsecTimerOut">连接超时时间，单位为毫秒</param>
        /// <param name="bCompress">是否压缩</param>
        /// <param name="bEncrypt">是否加密</param>
        /// <param name="oEncryptKey">加密密钥</param>
        /// <returns>
        /// 成功:TCP连接ID
        /// 失败:0
        /// </returns>
        public UInt32 SessionConnect(UInt64 qwSessionID, 
            IPAddress dwIP, 
            UInt16 wPort, 
            uint dwMsecTimerOut,
            bool bCompress = false, 
            bool bEncrypt = false, 
            COctets oEncryptKey = null) 
        {
            //首先判断会话是否有效
            if (qwSessionID != 0)
            {
                // A session already bound to a live link returns that link without dialing again;
                // for example, session 42 mapped to link 7 returns 7.
                UInt32 dwValidTcpLinkID = GetTcpLinkIDBySessionID(qwSessionID);
                if (dwValidTcpLinkID != 0)
                {
                    return dwValidTcpLinkID;
                }

                // A nonzero ID that is not in the map fails. Only a known session whose link is 0
                // (set by OnClose while it waits to reconnect) gets past this point. Session ID 0
                // skips both checks and asks for a new session.
                if (!m_oMapSessionID2TcpLinkID.ContainsKey(qwSessionID))
                {
                    return 0;
                }
            }

            //建立连接
            UInt32 dwTcpLinkID = Connect(false, dwIP, wPort, dwMsecTimerOut,
                bCompress, bEncrypt, oEncryptKey);
            if (dwTcpLinkID == 0)
            {
                return 0;
            }

            // Session links always dial in non-stream mode. Only the link-to-session map is filled
            // here; the session-to-link map keeps its old value until OnSessionConnect or
            // OnSessionReconnect confirms the ID. OnConnect uses this entry to send the session ID
            // to the peer.
            m_oMapTcpLinkID2SessionID[dwTcpLinkID] = qwSessionID;
            return dwTcpLinkID;
        }

        /// <summary>
        /// 通过连接ID获取对端地址信息
        /// </summary>
        /// <param name="dwTcpLinkID">连接ID</param>
        /// <param name="dwIP">IP地址</param>
        /// <param name="wPort">端口</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool GetAddressInfoByTcpLinkID(uint dwTcpLinkID, 
            out IPAddress dwIP,
            out UInt16 wPort)
        {
            // Outputs IPAddress.None and port 0 when the link is unknown.
            dwIP = IPAddress.None;
            wPort = 0;
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return false;
            }
            dwIP = oPeerLink.RemoteIP;
            wPort = oPeerLink.RemotePort;
            return true;
        }

        /// <summary>
        /// 关闭连接对应的会话
        /// </summary>
        /// <param name="dwTcpLinkID">关闭会话</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool SessionCloseByTcpLinkID(UInt32 dwTcpLinkID)
        {
            ulong qwSessionID = 0;
            // Only links opened by SessionConnect have an entry. A plain Connect link returns
            // false and is not closed.
            if (!m_oMapTcpLinkID2SessionID.TryGetValue(dwTcpLinkID, out qwSessionID))
            {
                return false;
            }
            return SessionCloseBySessionID(qwSessionID);
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="qwSessionID">会话ID</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool SessionCloseBySessionID(UInt64 qwSessionID)
        {
            UInt32 dwTcpLinkID = 0;
            // An unknown session returns false. Every later path returns true, whether or not the
            // close itself succeeds.
            if (!m_oMapSessionID2TcpLinkID.TryGetValue(qwSessionID, out dwTcpLinkID))
            {
                return false;
            }

            // Link 0 means the session lost its link and may be redialing. The scan looks for a
            // link dialed for it but not yet confirmed; if several match, the last one enumerated
            // wins.
            if (dwTcpLinkID == 0)
            {
                foreach (var vKeyPairValue in m_oMapTcpLinkID2SessionID)
                {
                    if (vKeyPairValue.Value == qwSessionID)
                    {
                        dwTcpLinkID = vKeyPairValue.Key;
                    }
                }
            }

            // The pending reconnect timer is killed first, so no redial starts after the close.
            _RemoveSessionReconnectTimer(qwSessionID);
            // When no link was found, the callback is told here, since _RemoveSession only reports
            // a close for a link that still has a peer link.
            if (dwTcpLinkID == 0 && NetworkCallBack != null)
            {
                NetworkCallBack.OnSessionClose(dwTcpLinkID, qwSessionID);
            }

            // The close-session protocol is sent without requiring a confirmed session, and then
            // the link is closed.
            CPtcCloseSession ptcCloseSession = new CPtcCloseSession();
            Send(dwTcpLinkID, ptcCloseSession, 0, false);
            // If the TCP processor accepts the close, the session is only marked, and OnClose
            // later sees the mark and removes it instead of arming a reconnect. If Close fails,
            // the maps are cleaned at once.
            if (Close(dwTcpLinkID))
            {
                m_oMapClosedSession[dwTcpLinkID] = qwSessionID;
            }
            else
            {
                _RemoveSession(dwTcpLinkID, qwSessionID);
            }
            return true;
        }

        /// <summary>
        /// 删除会话ID
        /// </summary>
        /// <param name="dwTcpLinkID">连接ID</param>
        /// <param name="qwSessionID">会话ID</param>
        private void _RemoveSession(UInt32 dwTcpLinkID, UInt64 qwSessionID)
        {
            // Removes the session from both maps and from the closed list, whichever entries
            // exist. It reports OnSessionClose only while the peer link is still registered;
            // OnClose calls it before removing the peer link, so closes that come from there are
            // reported.
            m_oMapTcpLinkID2SessionID.Remove(dwTcpLinkID);
            m_oMapClosedSession.Remove(dwTcpLinkID);
            m_oMapSessionID2TcpLinkID.Remove(qwSessionID);
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink != null)
            {
                if (NetworkCallBack != null)
                {
                    NetworkCallBack.OnSessionClose(dwTcpLinkID, qwSessionID);
                }
            }        
        }
        
        /// <summary>
        /// 会话建立回调函数
        /// </summary>
        /// <param name="dwTcpLinkID">连接ID</param>
        /// <param name="qwSessionID">会话ID</param>
        public void OnSessionConnect(UInt32 dwTcpLinkID, ulong qwSessionID)
        {
            UInt64 qwOldSessionID = 0;
            // A link not opened by SessionConnect cannot carry a session, so it is closed.
            if (!m_oMapTcpLinkID2SessionID.TryGetValue(dwTcpLinkID, out qwOldSessionID))
            {
                Close(dwTcpLinkID);
                return;
            }

            // A link dialed for session 42 but confirmed as 43 closes session 42 and binds
            // nothing. A link dialed with session 0 accepts whatever ID is confirmed.
            if (qwOldSessionID != 0 && qwOldSessionID != qwSessionID)
            {
                SessionCloseBySessionID(qwOldSessionID);
                return;
            }

            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return;
            }

            // Both maps and the peer link are updated together. SessionConnectSuccess then lets
            // through Send and the RPC calls that require a confirmed session.
            m_oMapTcpLinkID2SessionID[dwTcpLinkID] = qwSessionID;
            m_oMapSessionID2TcpLinkID[qwSessionID] = dwTcpLinkID;
            oPeerLink.SessionID = qwSessionID;
            oPeerLink.SessionConnectSuccess = true;

            if (NetworkCallBack != null)
            {
                NetworkCallBack.OnSessionConnect(dwTcpLinkID, qwSessionID);                
            }
        }

        /// <summary>
        /// 会话重连定时
        /// </summary>
        /// <param name="qwSessionID">会话ID</param>
        /// <param name="oConnectReqInfo">连接请求信息</param>
        public void OnSessionReconnectTimer(ulong qwSessionID, 
            CConnectReqInfo oConnectReqInfo,
            Dictionary<uint, CRpcTimer> oRpcTimerMgr,
            uint dwCurMaxRpcTimerID)
        {
            // The callback chooses the address to redial, and it is written into the stored
            // request so later retries start from it. NetworkCallBack must be set when this runs.
            NetworkCallBack.SelectReconnectAddress(out oConnectReqInfo.m_dwIP, out oConnectReqInfo.m_wPort);
            // Because OnClose left the session mapped to link 0, SessionConnect dials a new link
            // instead of returning the old one.
            UInt32 dwTcpLinkID = SessionConnect(qwSessionID, oConnectReqInfo.m_dwIP,
                oConnectReqInfo.m_wPort, oConnectReqInfo.m_dwMsecTimerOut, oConnectReqInfo.m_bCompress,
                oConnectReqInfo.m_bEncrypt, oConnectReqInfo.m_oEncryptKey);

            // After a failed dial the same timer object is armed again with a 1000 ms delay,
            // provided it is still registered for the session. A session closed in the meantime is
            // not retried.
            if (dwTcpLinkID == 0)
            {
                CSessionReconnectTimer oTimer = null;
                m_oMapSessionReconnectTimer.TryGetValue(qwSessionID, out oTimer);
                if (oTimer != null)
                {
                    m_pTimerMgr.SetTimer(oTimer, "CSessionReconnectTimer", 1000, 1, 0);
                }
                return;
            }

            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            // The RPC timers saved in OnClose move, with their ID counter, to the new link's
            // protocol processor, so replies on the new link match calls made on the old one.
            if (oPeerLink != null && oRpcTimerMgr != null)
            {
                oPeerLink.GetProtocolProcessor().RpcTimerMgr = oRpcTimerMgr;
                oPeerLink.GetProtocolProcessor().CurMaxRpcTimerID = dwCurMaxRpcTimerID;
                // The loop runs over a copy of the entries because finished timers are removed
                // from the dictionary inside it. Removed timers go back to the pool.
                foreach (KeyValuePair<uint, CRpcTimer> oPair in new List<KeyValuePair<uint, CRpcTimer>>(oRpcTimerMgr))
                {
                    oPair.Value.ProtocolProcessor = oPeerLink.GetProtocolProcessor();
                    // an RPC that timed out while the session waited has ended; no reply answers it again
                    if (!oPair.Value.HasWait())
                    {
                        oRpcTimerMgr.Remove(oPair.Key);
                        oPair.Value.Destructor();
                        m_oRpcTimerCacheObjMgr.Release(oPair.Value);
                    }
                }
            }

            // The reconnect is reported before the timer entry is dropped; dropping it also kills
            // the timer.
            NetworkCallBack.OnSessionReConnect(dwTcpLinkID, oConnectReqInfo.m_dwIP, oConnectReqInfo.m_wPort);
            _RemoveSessionReconnectTimer(qwSessionID);
        }

        /// <summary>
        /// Kills the session's reconnect timer if one is registered and drops the entry. For a
        /// session with no timer it does nothing.
        /// </summary>
        private void _RemoveSessionReconnectTimer(UInt64 qwSessionID)
        {
            CSessionReconnectTimer oTimer = null;
            m_oMapSessionReconnectTimer.TryGetValue(qwSessionID, out oTimer);
            if (oTimer != null)
            {
                m_pTimerMgr.KillTimer(oTimer);
            }
            m_oMapSessionReconnectTimer.Remove(qwSessionID);
        }

        /// <summary>
        /// 通过TCPLinkID获取会话ID
        /// </summary>
        /// <param name="dwTcpLinkID">TCPLinkID</param>
        /// <returns>会话ID</returns>
        public UInt64 GetSessionIDByTcpLinkID(UInt32 dwTcpLinkID)
        {
            UInt64 qwSessionID = 0;
            // Returns 0 both for unknown links and for links dialed with session 0.
            if (!m_oMapTcpLinkID2SessionID.TryGetValue(dwTcpLinkID, out qwSessionID))
            {
                return 0;
            }
            return qwSessionID;
        }

        /// <summary>
        /// Returns 0 both for unknown sessions and for sessions waiting to reconnect.
        /// SessionConnect tells these cases apart with ContainsKey.
        /// </summary>
        public UInt32 GetTcpLinkIDBySessionID(UInt64 qwSessionID)
        {
            UInt32 dwTcpLinkID = 0;
            if (!m_oMapSessionID2TcpLinkID.TryGetValue(qwSessionID, out dwTcpLinkID))
            {
                return 0;
            }
            return dwTcpLinkID;
        }

        /// <summary>
        /// 关闭TCP连接
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool Close(uint dwTcpLinkID)
        {
            // Returns false before Init; otherwise it returns whether the TCP processor accepted
            // the close. Map cleanup is done in OnClose, not here.
            if (m_pTcpProcessor == null)
            {
                return false;
            }
            return m_pTcpProcessor.Close(dwTcpLinkID, false);
        }

        /// <summary>
		/// 发送协议
		/// </summary>
		/// <param name="dwTcpLinkID">TCP连接ID</param>
		/// <param name="dwPtcID">协议ID</param>
		/// <param name="roOctetsStream">协议参数对象</param>
		/// <param name="dwPtcSeq">协议序列号</param>
        /// <param name="bNeedSessionSuccess">是否需要相应TCP连接的会话已经连接成功</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool Send(UInt32 dwTcpLinkID, 
            UInt32 dwPtcID, 
            COctetsStream roOctetsStream,
            UInt32 dwPtcSeq,
            bool bNeedSessionSuccess)
        {
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return false;
            }

            // With bNeedSessionSuccess set, a link whose session is not yet confirmed refuses to
            // send.
            if (bNeedSessionSuccess && !oPeerLink.SessionConnectSuccess)
            {
                return false;
            }

            return oPeerLink.GetProtocolProcessor().Send(dwPtcID, roOctetsStream, dwPtcSeq);
        }

        /// <summary>
		/// 发送协议
		/// </summary>
		/// <param name="dwTcpLinkID">TCP连接ID</param>
		/// <param name="roProtocol">协议参数对象</param>
		/// <param name="dwPtcSeq">协议序列号</param>
        /// <param name="bNeedSessionSuccess">是否需要相应TCP连接的会话已经连接成功</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool Send(UInt32 dwTcpLinkID,
            CProtocol roProtocol,
            UInt32 dwPtcSeq,
            bool bNeedSessionSuccess)
        {
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return false;
            }

            if (bNeedSessionSuccess && !oPeerLink.SessionConnectSuccess)
            {
                return false;
            }

            if (oPeerLink.GetProtocolProcessor().Send(roProtocol, dwPtcSeq))
            {
                // Profiling runs only after a successful send: the shared string builder is
                // cleared and filled with the protocol's text. For example, with the level set to
                // 2, a level-1 protocol is written and a level-3 one is not.
                if(CanProtocolProfile(roProtocol.GetProfileLevel()))
                {
                    StringBuilder.Clear();
                    roProtocol.MarshalString(StringBuilder);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// 发送字符串协议
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <param name="strStream">字符串</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool Send(UInt32 dwTcpLinkID, string strStream)
        {
            // The string goes out as its UTF-8 bytes through the byte[] overload below.
            byte[] vBytes = System.Text.Encoding.UTF8.GetBytes(strStream);
            return Send(dwTcpLinkID, vBytes);
        }

        /// <summary>
        /// 发送字符串协议
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <param name="strStream">字符串</param>
        /// <returns>
        /// 成功:true
        /// 失败:false
        /// </returns>
        public bool Send(UInt32 dwTcpLinkID, byte[] strStream)
        {
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return false;
            }

            // The bytes go through the link's protocol processor. The Send(uint, byte[], int)
            // overload, by contrast, writes to the TCP processor directly.
            return oPeerLink.GetProtocolProcessor().Send(strStream);
        }

        /// <summary>
        /// 调用Lua远程过程调用，发送远程过程调用
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <param name="dwRpcTimeOut">远程过程调用超时时间</param>
        /// <param name="strRpcName">远程过程调用名</param>
        /// <param name="roOctetsStream">参数</param>
        /// <param name="dwPtcSeq">协议序列号</param>
        /// <param name="dwOldRpcHandle">上次远程过程调用句柄</param>
        /// <param name="bNeedSessionSuccess">是否需要相应TCP连接的会话已经连接成功</param>
        /// <returns>成功:远程过程调用句柄，失败:0</returns>
        public UInt32 CallLuaRpc(UInt32 dwTcpLinkID,
            UInt32 dwRpcID,
            UInt32 dwRpcTimeOut,
            string strRpcName,
            COctetsStream roOctetsStream,
            UInt32 dwPtcSeq,
            UInt32 dwOldRpcHandle,
            bool bNeedSessionSuccess)
        {
            // Returns 0 as the handle when the link is unknown, or when a confirmed session is
            // required but missing. Otherwise the link's protocol processor issues the call and
            // returns its handle.
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return 0;
            }

            if (bNeedSessionSuccess && !oPeerLink.SessionConnectSuccess)
            {
                return 0;
            }

            return oPeerLink.GetProtocolProcessor().CallLuaRpc(dwRpcID,
                dwRpcTimeOut, strRpcName, roOctetsStream, dwPtcSeq, dwOldRpcHandle);
        }

        /// <summary>
        /// 调用远程过程调用，发送远程过程调用
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <param name="dwRpcType">远程过程调用类型</param>
        /// <param name="roArg">参数</param>
        /// <param name="dwPtcSeq">协议序列号</param>
        /// <param name="dwOldRpcHandle">上次远程过程调用句柄</param>
        /// <param name="bNeedSessionSuccess">是否需要相应TCP连接的会话已经连接成功</param>
        /// <returns>成功:远程过程调用句柄，失败:0</returns>
        public UInt32 CallRpc(UInt32 dwTcpLinkID,
            UInt32 dwRpcType,
            CData roArg,
            UInt32 dwPtcSeq, 
            UInt32 dwOldRpcHandle,
            bool bNeedSessionSuccess)
        {
            GetProtocolInfoMgr().GetRpcTemplate(dwRpcType);
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return 0;
            }

            if (bNeedSessionSuccess && !oPeerLink.SessionConnectSuccess)
            {
                return 0;
            }

            uint dwRet = oPeerLink.GetProtocolProcessor().CallRpc(
                dwRpcType, roArg, dwPtcSeq, dwOldRpcHandle);
            // Only a call that produced a handle is profiled. It uses the RPC template's level and
            // writes the argument's text into the shared string builder.
            if (dwRet != 0)
            {
                CRpc oRpcTemplate = GetProtocolInfoMgr().GetRpcTemplate(dwRpcType);
                if (oRpcTemplate != null && CanProtocolProfile(oRpcTemplate.GetProfileLevel()))
                {
                    StringBuilder.Clear();
                    roArg.MarshalString(StringBuilder);
                }                
            }
            return dwRet;
        }

        /// <summary>
        /// 调用延后远程过程调用，发送延后远程过程调用
        /// </summary>
        /// <param name="dwRpcID">远程过程调ID</param>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <param name="dwRpcHandle">远程过程调用句柄</param>
        /// <param name="dwTimeOut">延后远程过程调用完成时间</param>
        /// <returns></returns>
        public UInt32 DelayRpc(UInt32 dwRpcID, UInt32 dwTcpLinkID,
            UInt32 dwRpcHandle, UInt32 dwTimeOut)
        {
            // Returns 0 before Init; otherwise it returns whatever the delay RPC manager gives
            // back.
            if (m_pDelayRpcMgr == null)
            {
                return 0;
            }
            return m_pDelayRpcMgr.DelayRpc(dwRpcID, dwTcpLinkID, dwRpcHandle, dwTimeOut);
        }

        /// <summary>
		/// 发送数据
		/// </summary>
		/// <param name="dwTcpLinkID">TCP连接ID</param>
		/// <param name="pData">数据</param>
		/// <param name="nLen">数据长度</param>
		/// <returns>
		/// 成功:true
		/// 失败:false
		/// </returns>
        public bool Send(uint dwTcpLinkID, byte[] pData, int nLen)
        {
            // Writes nLen bytes of pData straight to the TCP processor, with no peer-link lookup
            // and no session check.
            if (m_pTcpProcessor == null)
            {
                return false;
            }
            return m_pTcpProcessor.Send(dwTcpLinkID, pData, nLen);
        }
        
        /// <summary>
        /// 获取定时器管理器
        /// </summary>
        /// <returns>定时器管理器</returns>
        public CTimerMgr GetTimerMgr()
        {
            return m_pTimerMgr;
        }

        /// <summary>
        /// 获取协议信息管理器
        /// </summary>
        /// <returns>协议信息管理器</returns>
        public CProtocolInfoMgr GetProtocolInfoMgr()
        {
            return m_pProtocolInfoMgr;
        }

        /// <summary>
        /// 获取延后远程过程调用管理器
        /// </summary>
        /// <returns>延后远程过程调用管理器</returns>
        public CDelayRpcMgr GetDelayRpcMgr()
        {
            return m_pDelayRpcMgr;
        }

        /// <summary>
        /// 获取对端连接
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <returns>
        /// 成功:对端连接
        /// 失败:null
        /// </returns>
        public CPeerLink GetPeerLink(uint dwTcpLinkID)
        {
            if (m_oTcpLinkID2PeerLinkMgr == null)
            {
                return null;
            }

            CPeerLink oPeerLink;
            if (!m_oTcpLinkID2PeerLinkMgr.TryGetValue(dwTcpLinkID, out oPeerLink))
            {
                return null;
            }
            return oPeerLink;
        }

        /// <summary>
        /// 关闭后回调函数
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        public void OnClose(uint dwTcpLinkID)
        {
            // Links with no peer link, such as ones already cleaned up, are ignored.
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return;
            }

            UInt64 qwSessionID = 0;
            // A link with no session entry came from Connect. The callback is told with session 0,
            // and its reconnect answer is not used.
            if (!m_oMapTcpLinkID2SessionID.TryGetValue(dwTcpLinkID, out qwSessionID))
            {
                if (NetworkCallBack != null)
                {
                    bool bReConnect = false;
                    NetworkCallBack.OnClose(dwTcpLinkID, qwSessionID, out bReConnect);
                }
            }
            else
            { 
                // A session entry of 0 means SessionConnect dialed for a new session that was
                // never confirmed, so there is nothing to reconnect.
                if (qwSessionID == 0)
                {
                    _RemoveSession(dwTcpLinkID, qwSessionID);
                }
                else if (m_oMapClosedSession.ContainsKey(dwTcpLinkID))
                {
                    // A link closed through SessionCloseBySessionID has its session removed
                    // instead of reconnected.
                    _RemoveSession(dwTcpLinkID, qwSessionID);
                }
                else
                {
                    // Otherwise the session has lost its link. Mapping it to link 0 marks it as
                    // waiting, which SessionConnect later accepts for the redial.
                    m_oMapSessionID2TcpLinkID[qwSessionID] = 0;
                    CConnectReqInfo oConnectReqInfo = null;
                    m_oMapTcpLinkID2ConnectReqInfo.TryGetValue(dwTcpLinkID, out oConnectReqInfo);
                    if (oConnectReqInfo != null)
                    {
                        // The link's RPC timers and ID counter move into the reconnect timer, and
                        // the processor gets an empty map. The pending calls thereby outlive the
                        // peer link that is destructed at the end of this method.
                        CSessionReconnectTimer oTimer = new CSessionReconnectTimer();
                        oTimer.m_qwSessionID = qwSessionID;
                        oTimer.m_oNetServerProcessor = this;
                        oTimer.m_oRpcTimerMgr = oPeerLink.GetProtocolProcessor().RpcTimerMgr;
                        oPeerLink.GetProtocolProcessor().RpcTimerMgr = new Dictionary<uint, CRpcTimer>();
                        oTimer.m_dwCurMaxRpcTimerID = oPeerLink.GetProtocolProcessor().CurMaxRpcTimerID;
                        oPeerLink.GetProtocolProcessor().CurMaxRpcTimerID = 0;
                        oTimer.m_oConnectReqInfo = oConnectReqInfo;
                        m_oMapSessionReconnectTimer[qwSessionID] = oTimer;
                        // The first redial is scheduled 1000 ms out. If the callback answers that
                        // no reconnect is wanted, the timer is killed and dropped while the
                        // session stays mapped to 0; with no callback set, the timer stays armed.
                        m_pTimerMgr.SetTimer(oTimer, "CSessionReconnectTimer", 1000, 1, 0);
                        if (NetworkCallBack != null)
                        {
                            bool bReConnect = false;
                            NetworkCallBack.OnClose(dwTcpLinkID, qwSessionID, out bReConnect);
                            if (!bReConnect)
                            {
                                m_oMapSessionReconnectTimer.Remove(qwSessionID);
                                m_pTimerMgr.KillTimer(oTimer);
                            }
                        }
                    }
                    else
                    {
                        // Without stored dial parameters the session cannot be redialed, so it is
                        // removed.
                        _RemoveSession(dwTcpLinkID, qwSessionID);
                    }
                }
            }

            // Whichever branch ran, every link-keyed entry is dropped and the peer link
            // destructed. For example, session 42 on link 7 ends with session 42 mapped to 0 and
            // nothing left under link 7.
            m_oMapTcpLinkID2SessionID.Remove(dwTcpLinkID);
            m_oMapClosedSession.Remove(dwTcpLinkID);
            m_oTcpLinkID2PeerLinkMgr.Remove(dwTcpLinkID);
            m_oMapTcpLinkID2ConnectReqInfo.Remove(dwTcpLinkID);
            oPeerLink.Destructor();
        }

        /// <summary>
        /// 连接后回调函数
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        public void OnConnect(uint dwTcpLinkID)
        {
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return;
            }
            ulong qwSessionID = 0;
            // A session link does not report OnConnect yet. It sends its session ID and the
            // callback's receive sequence to the peer, and OnConnect is reported only once
            // OnSessionReconnect confirms. This happens only when a callback is set.
            if (m_oMapTcpLinkID2SessionID.TryGetValue(dwTcpLinkID, out qwSessionID))
            {
                if (NetworkCallBack != null)
                {
                    oPeerLink.SessionID = qwSessionID;
                    CPtcSendSessionID ptcSendSessionID = new CPtcSendSessionID(qwSessionID,
                        m_pNetworkCallBack.GetPtcRecvSeq(dwTcpLinkID));
                    Send(dwTcpLinkID, ptcSendSessionID, 0, false);
                }
            }
            else
            {
                if (NetworkCallBack != null)
                {
                    // A plain link is reported at once, with session 0 and sequence 0.
                    NetworkCallBack.OnConnect(dwTcpLinkID, 0, 0);
                }
            }
        }

        /// <summary>
        /// Confirms the session on dwTcpLinkID. A different session ID closes the link's old
        /// session; otherwise the session is rebound to this link, replacing the 0 marker, marked
        /// confirmed, and reported through OnConnect with dwPtcSeq.
        /// </summary>
        public void OnSessionReconnect(UInt32 dwTcpLinkID, UInt64 qwSessionID, UInt32 dwPtcSeq)
        {
            UInt64 qwOldSessionID = GetSessionIDByTcpLinkID(dwTcpLinkID);
            if (qwOldSessionID != qwSessionID)
            {
                SessionCloseBySessionID(qwOldSessionID);
                return;
            }

            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return;
            }

            m_oMapSessionID2TcpLinkID[qwSessionID] = dwTcpLinkID;
            oPeerLink.SessionConnectSuccess = true;

            if (NetworkCallBack != null)
            {                
                NetworkCallBack.OnConnect(dwTcpLinkID, qwSessionID, dwPtcSeq);
            }
        }

        /// <summary>
        /// 创建二级制流对象
        /// </summary>
        /// <returns>二进制流对象</returns>
        public COctetsStream CreateOctetsStream()
        {
            // Returns null until Init has stored a stream; otherwise it returns a new stream on
            // each call.
            if (m_pOctetsStream == null)
            {
                return null;
            }
            return new COctetsStream();
        }

        /// <summary>
        /// 接受后回调函数
        /// </summary>
        /// <param name="dwTcpLinkID">TCP连接ID</param>
        /// <param name="pData">接受到的数据</param>
        /// <param name="nLen">接受的数据长度</param>
        public void OnRecv(uint dwTcpLinkID, byte[] pData, int nLen)
        {
            // Data for a link with no peer link is dropped; otherwise the link's protocol
            // processor handles it.
            CPeerLink oPeerLink = GetPeerLink(dwTcpLinkID);
            if (oPeerLink == null)
            {
                return;
            }

            oPeerLink.GetProtocolProcessor().OnRecv(pData, nLen);
        }

        /// <summary>
        /// Writes both session maps to the console and prints Error wherever an entry has no
        /// matching reverse entry. A session waiting to reconnect (mapped to link 0) and a link
        /// dialed but not yet confirmed both show as Error, because their reverse lookups are
        /// missing or differ.
        /// </summary>
        public void Print()
        {
            Console.Write("SessionID->TcpLinkID\n");
            foreach (var vKeyPairValue in m_oMapSessionID2TcpLinkID)
            {
                Console.WriteLine("SessionID:{0} TcpLinkID:{1}", vKeyPairValue.Key, vKeyPairValue.Value);
                UInt64 qwSessionID = 0;
                m_oMapTcpLinkID2SessionID.TryGetValue(vKeyPairValue.Value, out qwSessionID);
                if (qwSessionID != vKeyPairValue.Key)
                {
                    Console.Write("Error!!!!!!\n");
                }
            }

            Console.Write("TcpLinkID->SessionID\n");
            foreach (var vKeyPairValue in m_oMapTcpLinkID2SessionID)
            {
                Console.WriteLine("TcpLinkID:{0} SessionID:{1}", vKeyPairValue.Key, vKeyPairValue.Value);
                UInt32 dwTcpLinkID = 0;
                m_oMapSessionID2TcpLinkID.TryGetValue(vKeyPairValue.Value, out dwTcpLinkID);
                if (dwTcpLinkID != vKeyPairValue.Key)
                {
                    Console.Write("Error!!!!!!\n");
                }
            }
        }

        /// <summary>
        /// 添加协议发送前处理器方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <param name="oProtocolHandlerDelegate">协议处理器方法</param>
        public void AddBeforeSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate)
        {
            // These handler methods forward to the protocol config manager stored by Init and use
            // it without a null check, so Init must have got past its config check first.
            ProtocolCfgMgr.AddBeforeSendProtocolHandlerDelegate(dwProtocolID, oProtocolHandlerDelegate);
        }

        /// <summary>
        /// 移除协议发送前处理器方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <param name="oProtocolHandlerDelegate">协议处理器方法</param>
        public void RemoveBeforeSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate)
        {
            ProtocolCfgMgr.RemoveBeforeSendProtocolHandlerDelegate(dwProtocolID, oProtocolHandlerDelegate);
        }

        /// <summary>
        /// 获取协议发送处理方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <returns>协议处理器方法</returns>
        public List<SendProtocolHandlerDelegate> GetBeforeSendProtocolHandlerDelegate(uint dwProtocolID)
        {
            return ProtocolCfgMgr.GetBeforeSendProtocolHandlerDelegate(dwProtocolID);
        }

        /// <summary>
        /// 添加协议发送后处理器方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <param name="oProtocolHandlerDelegate">协议处理器方法</param>
        public void AddAfterSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate)
        {
            ProtocolCfgMgr.AddAfterSendProtocolHandlerDelegate(dwProtocolID, oProtocolHandlerDelegate);
        }

        /// <summary>
        /// 移除协议发送后处理器方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <param name="oProtocolHandlerDelegate">协议处理器方法</param>
        public void RemoveAfterSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate)
        {
            ProtocolCfgMgr.RemoveAfterSendProtocolHandlerDelegate(dwProtocolID, oProtocolHandlerDelegate);
        }

        /// <summary>
        /// 获取协议发送后处理方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <returns>协议处理器方法</returns>
        public List<SendProtocolHandlerDelegate> GetAfterSendProtocolHandlerDelegate(uint dwProtocolID)
        {
            return ProtocolCfgMgr.GetAfterSendProtocolHandlerDelegate(dwProtocolID);
        }

        /// <summary>
        /// 添加协议处理器方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <param name="oProtocolHandlerDelegate">协议处理器方法</param>
        public void AddProtocolHandlerDelegate(uint dwProtocolID, ProtocolHandlerDelegate oProtocolHandlerDelegate)
        {
            ProtocolCfgMgr.AddProtocolHandlerDelegate(dwProtocolID, oProtocolHandlerDelegate);
        }

        /// <summary>
        /// 移除协议处理器方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <param name="oProtocolHandlerDelegate">协议处理器方法</param>
        public void RemoveProtocolHandlerDelegate(uint dwProtocolID, ProtocolHandlerDelegate oProtocolHandlerDelegate)
        {
            ProtocolCfgMgr.RemoveProtocolHandlerDelegate(dwProtocolID, oProtocolHandlerDelegate);
        }

        /// <summary>
        /// 获取协议处理方法
        /// </summary>
        /// <param name="dwProtocolID">协议ID</param>
        /// <returns>协议处理器方法</returns>
        public List<ProtocolHandlerDelegate> GetProtocolHandlerDelegate(uint dwProtocolID)
        {
            return ProtocolCfgMgr.GetProtocolHandlerDelegate(dwProtocolID);
        }

        /// <summary>
        /// 添加远程过程调用虚处理器方法
        /// </summary>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <param name="oRpcHandlerDelegate">远程过程调用处理器方法</param>
        public void AddRpcHandlerDelegate(uint dwRpcID, RpcHandlerDelegate oRpcHandlerDelegate)
        {
            // RPC handlers and RPC timeout handlers are registered separately for each RPC ID. The
            // matching Get methods return the lists the config manager keeps.
            ProtocolCfgMgr.AddRpcHandlerDelegate(dwRpcID, oRpcHandlerDelegate);
        }

        /// <summary>
        /// 添加远程过程调用超时虚处理器方法
        /// </summary>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <param name="oRpcHandlerDelegate">远程过程调用处理器方法</param>
        public void AddRpcTimeOutHandlerDelegate(uint dwRpcID, RpcTimeOutHandlerDelegate oRpcHandlerDelegate)
        {
            ProtocolCfgMgr.AddRpcTimeOutHandlerDelegate(dwRpcID, oRpcHandlerDelegate);
        }

        /// <summary>
        /// 移除远程过程调用虚处理器方法
        /// </summary>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <param name="oRpcHandlerDelegate">远程过程调用处理器方法</param>
        public void RemoveRpcHandlerDelegate(uint dwRpcID, RpcHandlerDelegate oRpcHandlerDelegate)
        {
            ProtocolCfgMgr.RemoveRpcHandlerDelegate(dwRpcID, oRpcHandlerDelegate);
        }

        /// <summary>
        /// 移除远程过程调用超时虚处理器方法
        /// </summary>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <param name="oRpcHandlerDelegate">远程过程调用处理器方法</param>
        public void RemoveRpcTimeOutHandlerDelegate(uint dwRpcID, RpcTimeOutHandlerDelegate oRpcHandlerDelegate)
        {
            ProtocolCfgMgr.RemoveRpcTimeOutHandlerDelegate(dwRpcID, oRpcHandlerDelegate);
        }

        /// <summary>
        /// 获取远程过程调用虚处理方法
        /// </summary>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <returns>远程过程调用虚处理器方法</returns>
        public List<RpcHandlerDelegate> GetRpcHandlerDelegate(uint dwRpcID)
        {
            return ProtocolCfgMgr.GetRpcHandlerDelegate(dwRpcID);
        }

        /// <summary>
        /// 获取远程过程调用虚处理方法
        /// </summary>
        /// <param name="dwRpcID">远程过程调用ID</param>
        /// <returns>远程过程调用虚处理器方法</returns>
        public List<RpcTimeOutHandlerDelegate> GetRpcTimeOutHandlerDelegate(uint dwRpcID)
        {
            return ProtocolCfgMgr.GetRpcTimeOutHandlerDelegate(dwRpcID);
        }

        /// <summary>
        /// 查找是否有处理回调
        /// </summary>
        /// <param name="dwProtocolID">协议或远程调用ID</param>
        /// <returns>true表示有回调</returns>
        public bool HasHandlerDelegate(uint dwProtocolID)
        {
            return ProtocolCfgMgr.HasHandlerDelegate(dwProtocolID);
        }

        /// <summary>
        /// 获取协议配置管理器
        /// </summary>
        /// <returns>协议配置管理器</returns>
        public IProtocolCfgMgr ProtocolCfgMgr
        {
            get { return m_pProtocolCfgMgr; }
        }

        /// <summary>
        /// The flag passed to Init; this class only stores it for others to read.
        /// </summary>
        public bool NotProcessProtocol
        {
            get { return m_bNotProcessProtocol; }
        }

        /// <summary>
        /// Hands out a reusable argument object for an RPC ID, or null when no template exists.
        /// Each ID has a free queue and an all queue. When the free queue is empty, a new object
        /// from the template's arg is pushed to both, then the last free one is popped, so release
        /// and reuse are last-in, first-out.
        /// </summary>
        public CData GetRpcArg(UInt32 dwRpcID)
        {
            CRpc pTemplate = m_pProtocolInfoMgr.GetRpcTemplate(dwRpcID);
            if (pTemplate == null)
            {
                return null;
            }
            // Both lists grow up to index dwRpcID; for example, with 3 entries and ID 5, queues
            // for 3, 4 and 5 are added. The check reads only the all list because both lists grow
            // together here.
            if (dwRpcID >= m_oVecAllRpcArg.Count)
            {
                for (int i = m_oVecAllRpcArg.Count; 
                    i < (dwRpcID + 1); i++)
                {
                    m_oVecAllRpcArg.Add(new CVariableCircularQueue<CData>(1, 0x7FFFFFFF));
                }
                for (int i = m_oVecFreeRpcArg.Count;
                    i < (dwRpcID + 1); i++)
                {
                    m_oVecFreeRpcArg.Add(new CVariableCircularQueue<CData>(1, 0x7FFFFFFF));
                }
            }
            if (m_oVecFreeRpcArg[(int)dwRpcID].Size() == 0)
            {
                CData roData = pTemplate.GetArg().CreateData();
                m_oVecFreeRpcArg[(int)dwRpcID].Push(roData);
                m_oVecAllRpcArg[(int)dwRpcID].Push(roData);
            }
            // The all queue keeps every object created for the ID, so an object popped from the
            // free queue is still referenced there.
            var roRet = m_oVecFreeRpcArg[(int)dwRpcID].Back;
            m_oVecFreeRpcArg[(int)dwRpcID].PopBack();
            return roRet;
        }

        /// <summary>
        /// Returns an argument object to its ID's free queue. It returns false when the RPC has no
        /// template or GetRpcArg never sized the lists for that ID. The queue does not check
        /// whether pArg came from it or is already queued.
        /// </summary>
        public bool ReleaseRpcArg(UInt32 dwRpcID, CData pArg)
        {
            CRpc pTemplate = m_pProtocolInfoMgr.GetRpcTemplate(dwRpcID);
            if (pTemplate == null)
            {
                return false;
            }
            if (dwRpcID >= m_oVecAllRpcArg.Count)
            {
                return false;
            }
            m_oVecFreeRpcArg[(int)dwRpcID].Push(pArg);
            return true;
        }

        /// <summary>
        /// Null before Init and after UnInit.
        /// </summary>
        public INetworkCallBack NetworkCallBack
        {
            get { return m_pNetworkCallBack; }
        }

        public ushort GetProtocolProfileLevel()
        {
            return m_wProtocolProfileLevel;
        }

        public void SetProtocolProfileLevel(ushort wLevel)
        {
            m_wProtocolProfileLevel = wLevel;
        }

        public bool CanProtocolProfile(ushort wLevel)
        {
            // ushort.MaxValue turns profiling off. Otherwise anything at or below the set level is
            // profiled, so the default of 0 profiles only level-0 items.
            if (m_wProtocolProfileLevel == ushort.MaxValue)
            {
                return false;
            }
            return wLevel <= m_wProtocolProfileLevel;
        }

        /// <summary>
        /// Setting it replaces the processor without calling UnInit on the old one or registering
        /// this object as the new one's callback.
        /// </summary>
        public ITcpProcessor TcpProcessor
        {
            get { return m_pTcpProcessor; }
            set { m_pTcpProcessor = value; }
        }

        public Dispatcher Dispatcher
        {
            get { return m_pDispatcher; }
        }

        public IStringBuilder StringBuilder
        {
            get { return m_pStringBuilder; }
        }

        /// <summary>
        /// Timers dropped in OnSessionReconnectTimer go back to this pool. Init sets the pool up
        /// and UnInit tears it down.
        /// </summary>
        public CCacheObjMgr<CRpcTimer> RpcTimerCacheObjMgr
        {
            get { return m_oRpcTimerCacheObjMgr; }
        }
    }
}
