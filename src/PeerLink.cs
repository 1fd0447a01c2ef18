using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace OBBENOR
{
    internal class CKeepLiveTimer : CTimer
    {
        CPeerLink m_pPeerLink;

        public CKeepLiveTimer(CPeerLink pPeerLink)
        {
            m_pPeerLink = pPeerLink;
        }

        public override void OnTimer()
        {
            m_pPeerLink.OnKeepLiveTimer();
        }
    }

    internal class CCheckLinkTimer : CTimer
    {
        CPeerLink m_pPeerLink;

        public CCheckLinkTimer(CPeerLink pPeerLink)
        {
            m_pPeerLink = pPeerLink;
        }

        public override void OnTimer()
        {
            m_pPeerLink.OnCheckLinkTimer();
        }
    }

    internal class CSendKeepLiveTimer : CTimer
    {
        CPeerLink m_pPeerLink;

        public CSendKeepLiveTimer(CPeerLink pPeerLink)
        {
            m_pPeerLink = pPeerLink;
        }

        public override void OnTimer()
        {
            m_pPeerLink.OnSendKeepLiveProtocol();
        }
    }

    public class CPeerLink
    {
        public CPeerLink(bool bStreamLink, uint dwTcpLinkID, IPAddress dwRemoteIP, ushort wRemotePort,
            CNetServerProcessor pNetServerProcessor, bool bEncrypt, bool bCompress, COctets oEncryptKey)
        {
            m_bSessionConnectSuccess = false;
            m_dwRemoteIP = dwRemoteIP;
            m_wRemotePort = wRemotePort;
            m_bStreamLink = bStreamLink;
            m_pNetServerProcessor = pNetServerProcessor;
            m_dwTcpLinkID = dwTcpLinkID;
            m_pProtocolProcessor = new CProtocolProcessor(bStreamLink, this, pNetServerProcessor, bEncrypt, bCompress, oEncryptKey);
            m_pCheckLinkTimer = null;
            m_pKeepLiveTimer = null;
            m_pSendKeepLiveTimer = null;
            if (pNetServerProcessor.GetKeepLiveTime() != uint.MaxValue)
            {
                m_pKeepLiveTimer = new CKeepLiveTimer(this);
                m_pCheckLinkTimer = new CCheckLinkTimer(this);
                m_pSendKeepLiveTimer = new CSendKeepLiveTimer(this);
                pNetServerProcessor.GetTimerMgr().SetTimer(m_pKeepLiveTimer,
                    "KeepLiveTimer",
                    pNetServerProcessor.GetKeepLiveTime(),
                    uint.MaxValue,
                    0);
                pNetServerProcessor.GetTimerMgr().SetTimer(m_pCheckLinkTimer,
                    "CheckLinkTimer",
                    pNetServerProcessor.GetCheckLinkTime(),
                    uint.MaxValue,
                    0);
                pNetServerProcessor.GetTimerMgr().SetTimer(m_pSendKeepLiveTimer,
                    "SendKeepLiveTimer",
                    pNetServerProcessor.GetSendKeepLiveTime(),
                    uint.MaxValue,
                    0);
            }
            m_bRecvKeepLive = true;
        }

        public void Destructor()
        {
            m_pNetServerProcessor.GetTimerMgr().KillTimer(m_pKeepLiveTimer);
            m_pKeepLiveTimer = null;
            m_pNetServerProcessor.GetTimerMgr().KillTimer(m_pSendKeepLiveTimer);
            m_pSendKeepLiveTimer = null;
            m_pProtocolProcessor.UnInit();
        }

        public uint GetTcpLinkID()
        {
            return m_dwTcpLinkID;
        }

        public CProtocolProcessor GetProtocolProcessor()
        {
            return m_pProtocolProcessor;
        }

        public bool Send(CProtocol roProtocol, uint dwPtcSeq)
        {
            if (m_pProtocolProcessor.Send(roProtocol, dwPtcSeq))
            {
                if (m_pNetServerProcessor.CanProtocolProfile(roProtocol.GetProfileLevel()))
                {
                    m_pNetServerProcessor.StringBuilder.Clear();
                    roProtocol.MarshalString(m_pNetServerProcessor.StringBuilder);
                }
                return true;
            }
            return false;
        }

        public bool Close()
        {
            return m_pNetServerProcessor.Close(m_dwTcpLinkID);
        }

        public void OnRecvProtocol(CProtocol roProtocol)
        {
            uint dwProtocolID = roProtocol.GetProtocolID();
            switch (dwProtocolID)
            {
                case (uint)EPtcID.PtcKeepLive:
                    {
                        CPtcKeepLiveAck roPtcKeepLiveAck = new CPtcKeepLiveAck();
                        Send(roPtcKeepLiveAck, 0);
                        m_bRecvKeepLive = true;
                        return;
                    }
                case (uint)EPtcID.PtcKeepLiveAck:
                    {
                        m_bRecvKeepLive = true;
                        return;
                    }
                case (uint)EPtcID.PtcNewSessionSuccess:
                    {
                        CPtcNewSessionSuccess roPtcNewSessionSuccess = roProtocol as CPtcNewSessionSuccess;
                        m_pNetServerProcessor.OnSessionConnect(m_dwTcpLinkID, roPtcNewSessionSuccess.m_qwSessionID);
                        break;
                    }
                case (uint)EPtcID.PtcReconnectSessionSuccess:
                    {
                        CPtcReconnectSessionSuccess roPtcReconnectSessionSuccess = roProtocol as CPtcReconnectSessionSuccess;
                        m_pNetServerProcessor.OnSessionReconnect(m_dwTcpLinkID,
                            roPtcReconnectSessionSuccess.m_qwSessionID,
                            roPtcReconnectSessionSuccess.m_dwPtcSeq);
                        break;
                    }
                case (uint)EPtcID.PtcCloseSession:
                    {
                        m_pNetServerProcessor.SessionCloseByTcpLinkID(m_dwTcpLinkID);
                        break;
                    }
                case (uint)EPtcID.PtcReqRecvSeq:
                    {
                        m_pNetServerProcessor.NetworkCallBack.OnProcessPtcReqRecvSeq(m_dwTcpLinkID);
                        break;
                    }
                case (uint)EPtcID.PtcAckRecvSeq:
                    {
                        CPtcAckRecvSeq roPtcAckRecvSeq = roProtocol as CPtcAckRecvSeq;
                        m_pNetServerProcessor.NetworkCallBack.OnProcessPtcAckRecvSeq(m_dwTcpLinkID, roPtcAckRecvSeq.m_dwPtcSeq);
                        break;
                    }
            }

            roProtocol.SetNetServerProcessor(m_pNetServerProcessor);

            if (!m_pNetServerProcessor.NotProcessProtocol)
            {
                if (m_pNetServerProcessor.CanProtocolProfile(roProtocol.GetProfileLevel()))
                {
                    m_pNetServerProcessor.StringBuilder.Clear();
                    roProtocol.MarshalString(m_pNetServerProcessor.StringBuilder);
                }
                try
                {
                    roProtocol.Process(m_pNetServerProcessor.NetworkCallBack, m_dwTcpLinkID);
                }
                catch (System.Exception e)
                {
                    CLogProcessor.Instance("").LOG_CRI("Something wrong in protocol {0}: {1}", roProtocol.GetName(), e.Message);
                    CLogProcessor.Instance("").LOG_CRI("Stacktrace {0}", e.StackTrace);
                }
            }
        }

        public void OnCallRpc(CRpc roRpc, CData roArg, CData roRes)
        {
            if (m_pNetServerProcessor.CanProtocolProfile(roRpc.GetProfileLevel()))
            {
                m_pNetServerProcessor.StringBuilder.Clear();
                roArg.MarshalString(m_pNetServerProcessor.StringBuilder);
            }
            roRpc.OnCall(m_pNetServerProcessor.NetworkCallBack, m_dwTcpLinkID, roArg, roRes);
        }

        public void OnReplyRpc(CRpc roRpc, CData roArg, CData roRes)
        {
            if (!m_pNetServerProcessor.NotProcessProtocol)
            {
                if (m_pNetServerProcessor.CanProtocolProfile(roRpc.GetProfileLevel()))
                {
                    m_pNetServerProcessor.StringBuilder.Clear();
                    roRes.MarshalString(m_pNetServerProcessor.StringBuilder);
                }
                try
                {
                    roRpc.OnReply(m_pNetServerProcessor.NetworkCallBack, m_dwTcpLinkID, roArg, roRes);
                }
                catch (System.Exception e)
                {
                    CLogProcessor.Instance("").LOG_CRI("Something wrong in RPC {0} reply: {1}", roRpc.GetName(), e.Message);
                    CLogProcessor.Instance("").LOG_CRI("Stacktrace {0}", e.StackTrace);
                }
            }
        }

        public void OnRpcTimeOut(CRpc roRpc, CData roArg)
        {
            if (!m_pNetServerProcessor.NotProcessProtocol)
            {
                if (m_pNetServerProcessor.CanProtocolProfile(roRpc.GetProfileLevel()))
                {
                    if (m_pNetServerProcessor.CanProtocolProfile(roRpc.GetProfileLevel()))
                    {
                        m_pNetServerProcessor.StringBuilder.Clear();
                        roArg.MarshalString(m_pNetServerProcessor.StringBuilder);
                    }
                }
                try
                {
                    roRpc.OnTimeOut(m_pNetServerProcessor.NetworkCallBack, m_dwTcpLinkID, roArg);
                }
                catch (System.Exception e)
                {
                    CLogProcessor.Instance("").LOG_CRI("Something wrong in RPC {0} timeout: {1}", roRpc.GetName(), e.Message);
                    CLogProcessor.Instance("").LOG_CRI("Stacktrace {0}", e.StackTrace);
                }
            }
        }

        public void OnCheckLinkTimer()
        {
            if (!m_pNetServerProcessor.TcpProcessor.HasLink(m_dwTcpLinkID))
                m_pNetServerProcessor.OnClose(m_dwTcpLinkID);
        }

        public void OnKeepLiveTimer()
        {
            if (!m_bRecvKeepLive)
                Close();
            m_bRecvKeepLive = false;
        }

        public void OnSendKeepLiveProtocol()
        {
            CPtcKeepLive roPtcKeepLive = new CPtcKeepLive();
            Send(roPtcKeepLive, 0);
        }

        ulong m_qwSessionID;

        public ulong SessionID
        {
            get { return m_qwSessionID; }
            set { m_qwSessionID = value; }
        }

        ushort m_wRemotePort;

        public ushort RemotePort
        {
            get { return m_wRemotePort; }
        }

        IPAddress m_dwRemoteIP;

        public IPAddress RemoteIP
        {
            get { return m_dwRemoteIP; }
        }

        bool m_bSessionConnectSuccess;

        public bool SessionConnectSuccess
        {
            get { return m_bSessionConnectSuccess; }
            set { m_bSessionConnectSuccess = value; }
        }

        private CNetServerProcessor m_pNetServerProcessor;
        private uint m_dwTcpLinkID;
        private CProtocolProcessor m_pProtocolProcessor;
        private bool m_bStreamLink; //以流传输协议连接
        private bool m_bRecvKeepLive; //是否收到过心跳协议
        
        private CCheckLinkTimer m_pCheckLinkTimer;
        private CKeepLiveTimer m_pKeepLiveTimer;
        private CSendKeepLiveTimer m_pSendKeepLiveTimer;
    }

    public abstract class CProtocol : CData
    {
        public CProtocol(uint dwProtocolID = 0)
        {
            m_dwProtocolID = dwProtocolID;
        }

        public uint GetProtocolID()
        {
            return m_dwProtocolID;
        }

        public abstract string GetName();

        public virtual void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
        {
        }

        public void SetNetServerProcessor(INetServerProcessor pNetServerProcessor)
        {
            m_pNetServerProcessor = pNetServerProcessor;
        }

        public INetServerProcessor GetNetServerProcessor()
        {
            return m_pNetServerProcessor;
        }

        public virtual ushort GetProfileLevel()
        {
            return 0;
        }

        public virtual bool IsCanCache()
        {
            return false;
        }

        protected INetServerProcessor m_pNetServerProcessor;
        protected uint m_dwProtocolID;

    }

    internal class CProtocolInfo
    {
        public CProtocolInfo()
        {
            m_eProtocolFlag = EProtocolFlag.EPF_INVALID;
            m_eRpcFlag = ERpcFlag.ERF_INVALID;
        }

        public void SetFlag(EProtocolFlag eProtocolFlag)
        {
            m_eProtocolFlag |= eProtocolFlag;
        }

        public void SetRpcFlag(ERpcFlag eRpcFlag)
        {
            m_eRpcFlag |= eRpcFlag;
        }

        public bool IsRpcClient()
        {
            return (m_eRpcFlag & ERpcFlag.ERF_CLIENT) != 0;
        }

        public bool IsRpcServer()
        {
            return (m_eRpcFlag & ERpcFlag.ERF_SERVER) != 0;
        }

        EProtocolFlag m_eProtocolFlag;
        ERpcFlag m_eRpcFlag;
    }

    public class CProtocolInfoMgr
    {
        public CProtocolInfoMgr()
        {
            m_pNetServerProcessor = null;
        }

        public bool IsSystemProtocol(uint dwProtocolID)
        {
            return dwProtocolID < 20;
        }

        public bool Init(IProtocolCfgMgr pProtocolCfgMgr, CNetServerProcessor pNetServerProcessor)
        {
            UnInit();
            m_oDicProtocolInfo = new Dictionary<uint, CProtocolInfo>();
            m_oMapProtocolTemplate = new Dictionary<uint, CProtocol>();
            m_oMapRpcTemplate = new Dictionary<uint, CRpc>();
            m_pNetServerProcessor = pNetServerProcessor;
            if (!_InitData(pProtocolCfgMgr))
            {
                UnInit();
                return false;
            }

            if (!_CheckProtocolCfg(pProtocolCfgMgr.GetSendProtocolInfo(), pProtocolCfgMgr.GetRecvProtocolInfo()))
            {
                UnInit();
                return false;
            }
            if (!_InitSystemProtocol())
            {
                UnInit();
                return false;
            }

            _InitSendProtocolInfo(pProtocolCfgMgr.GetSendProtocolInfo());
            _InitRecvProtocolInfo(pProtocolCfgMgr.GetRecvProtocolInfo());
            return true;
        }

        public void UnInit()
        {
            m_pNetServerProcessor = null;
            m_oDicProtocolInfo = null;
            m_oMapProtocolTemplate = null;
            m_oMapRpcTemplate = null;
        }

        //是否已注册为发送的RPC协议
        public bool IsRpcClient(uint dwProtocolID)
        {
            CProtocolInfo roProtocolInfo = _GetProtocolInfo(dwProtocolID);
            if (roProtocolInfo == null)
                return false;

            return roProtocolInfo.IsRpcClient();
        }

        //是否已注册为接收的RPC协议
        public bool IsRpcServer(uint dwProtocolID)
        {
            CProtocolInfo roProtocolInfo = _GetProtocolInfo(dwProtocolID);
            if (roProtocolInfo == null)
                return false;

            return roProtocolInfo.IsRpcServer();
        }

        private bool _CheckProtocolCfg(SortedSet<uint> oSetSendProtocolInfo, SortedSet<uint> oSetRecvProtocolInfo)
        {
            SortedSet<uint> oSetAllProtocolID = new SortedSet<uint>();
            foreach (KeyValuePair<uint, CProtocol> pair in m_oMapProtocolTemplate)
            {
                if (pair.Value == null)
                    return false;
                if (pair.Key != pair.Value.GetProtocolID())
                    return false;

                oSetAllProtocolID.Add(pair.Key);
            }
            foreach (KeyValuePair<uint, CRpc> pair in m_oMapRpcTemplate)
            {
                if (pair.Value == null)
                    return false;
                if (pair.Key != pair.Value.GetProtocolID())
                    return false;

                oSetAllProtocolID.Add(pair.Key);
            }

            if (oSetAllProtocolID.Count != m_oMapRpcTemplate.Count + m_oMapProtocolTemplate.Count)
                return false;

            foreach (uint dwProtocolID in oSetSendProtocolInfo)
            {
                if (!oSetAllProtocolID.Contains(dwProtocolID))
                    return false;
            }

            foreach (uint dwProtocolID in oSetRecvProtocolInfo)
            {
                if (!oSetAllProtocolID.Contains(dwProtocolID))
                    return false;
            }

            return true;
        }

        private bool _InitData(IProtocolCfgMgr pProtocolCfgMgr)
        {
            if (pProtocolCfgMgr == null)
                return false;
            if (pProtocolCfgMgr.GetRecvProtocolInfo() == null)
                return false;
            if (pProtocolCfgMgr.GetSendProtocolInfo() == null)
                return false;
            if (pProtocolCfgMgr.GetAllProtocolTemplate() == null)
                return false;
            if (pProtocolCfgMgr.GetAllRpcTemplate() == null)
                return false;

            foreach (KeyValuePair<uint, CProtocol> pair in pProtocolCfgMgr.GetAllProtocolTemplate())
            {
                CProtocol roProtocol = (CProtocol)pair.Value.CreateData();
                if (roProtocol == null)
                    return false;
                if (m_oMapProtocolTemplate.ContainsKey(roProtocol.GetProtocolID()))
                    return false;

                m_oMapProtocolTemplate.Add(roProtocol.GetProtocolID(), roProtocol);
            }

            foreach (KeyValuePair<uint, CRpc> pair in pProtocolCfgMgr.GetAllRpcTemplate())
            {
                CRpc roRpc = pair.Value.Create();
                if (roRpc == null)
                    return false;

                roRpc.SetNetServerProcessor(m_pNetServerProcessor);

                if (m_oMapRpcTemplate.ContainsKey(pair.Value.GetProtocolID()))
                    return false;

                m_oMapRpcTemplate.Add(pair.Value.GetProtocolID(), roRpc);
            }

            return true;
        }

        private bool _InitSystemProtocol()
        {
            CProtocol roProtocol = new CPtcKeepLive();
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcKeepLiveAck();
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcSendSessionID(0, 0);
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcNewSessionSuccess(0);
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcCloseSession();
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcSessionClosedNotify();
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcReconnectSessionSuccess(0, 0);
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcAckRecvSeq(0);
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            roProtocol = new CPtcReqRecvSeq();
            if (!_RegisterSystemProtocol(roProtocol))
                return false;

            return true;
        }

        private bool _RegisterSystemProtocol(CProtocol pProtocol)
        {
            if (pProtocol == null)
                return false;

            if (pProtocol.GetProtocolID() > 20)
                return false;

            if (m_oMapRpcTemplate.ContainsKey(pProtocol.GetProtocolID()))
                return false;

            if (m_oMapProtocolTemplate.ContainsKey(pProtocol.GetProtocolID()))
                return false;

            if (m_oDicProtocolInfo.ContainsKey(pProtocol.GetProtocolID()))
                return false;

            m_oMapProtocolTemplate.Add(pProtocol.GetProtocolID(), pProtocol);

            CProtocolInfo roProtocolInfo = new CProtocolInfo();
            roProtocolInfo.SetFlag(EProtocolFlag.EPF_CAN_RECV);
            roProtocolInfo.SetFlag(EProtocolFlag.EPF_CAN_SEND);
            m_oDicProtocolInfo.Add(pProtocol.GetProtocolID(), roProtocolInfo);

            return true;
        }

        private void _InitSendProtocolInfo(SortedSet<uint> oSetSendProtocolInfo)
        {
            foreach (uint dwProtocolID in oSetSendProtocolInfo)
            {
                CProtocolInfo roProtocolInfo = _GetProtocolInfo(dwProtocolID);
                if (roProtocolInfo == null)
                {
                    roProtocolInfo = new CProtocolInfo();
                    m_oDicProtocolInfo.Add(dwProtocolID, roProtocolInfo);
                }
                roProtocolInfo.SetFlag(EProtocolFlag.EPF_CAN_SEND);
                if (m_oMapRpcTemplate.ContainsKey(dwProtocolID))
                {
                    roProtocolInfo.SetRpcFlag(ERpcFlag.ERF_CLIENT);
                    roProtocolInfo.SetFlag(EProtocolFlag.EPF_CAN_RECV);
                }
            }
        }

        private void _InitRecvProtocolInfo(SortedSet<uint> oSetRecvProtocolInfo)
        {
            foreach (uint dwProtocolID in oSetRecvProtocolInfo)
            {
                CProtocolInfo roProtocolInfo = _GetProtocolInfo(dwProtocolID);
                if (roProtocolInfo == null)
                {
                    roProtocolInfo = new CProtocolInfo();
                    m_oDicProtocolInfo.Add(dwProtocolID, roProtocolInfo);
                }
                roProtocolInfo.SetFlag(EProtocolFlag.EPF_CAN_RECV);
                if (m_oMapRpcTemplate.ContainsKey(dwProtocolID))
                {
                    roProtocolInfo.SetRpcFlag(ERpcFlag.ERF_SERVER);
                    roProtocolInfo.SetFlag(EProtocolFlag.EPF_CAN_SEND);
                }
            }
        }

        public CProtocol GetProtocolTemplate(uint dwProtocolID)
        {
            if (m_oMapProtocolTemplate == null)
                return null;
            CProtocol pProtocol;
            if (!m_oMapProtocolTemplate.TryGetValue(dwProtocolID, out pProtocol))
                return null;
            return pProtocol;
        }

        public CRpc GetRpcTemplate(uint dwRpcID)
        {
            if (m_oMapRpcTemplate == null)
                return null;
            CRpc pProtocol;
            if (!m_oMapRpcTemplate.TryGetValue(dwRpcID, out pProtocol))
                return null;
            return pProtocol;
        }

        //编码发送协议接口（reused）
        public CData GetSendProtocolTemplate(uint dwProtocolID)
        {
            CData roData = null;
            if (!m_oMapSendArgTemplate.TryGetValue(dwProtocolID, out roData))
            {
                CProtocol roProtocol = null;
                CRpc roRpc = null;

                roProtocol = GetProtocolTemplate(dwProtocolID);
                roRpc = GetRpcTemplate(dwProtocolID);

                if (roProtocol == null && roRpc == null)
                    return null;    // 协议配置不正确

                if (roProtocol != null)
                    roData = roProtocol.CreateData();
                else
                    roData = roRpc.GetArg().CreateData();

                m_oMapSendArgTemplate.Add(dwProtocolID, roData);
            }
            roData.Clear();
            return roData;
        }

        public CData GetSendProtocolCatche(uint dwProtocolID)
        {
            CCacheDataMgr roCacheDataMgr = null;
            if (!m_oMapSendArgCatche.TryGetValue(dwProtocolID, out roCacheDataMgr))
            {
                CProtocol roProtocol = null;
                CRpc roRpc = null;
                CData roData = null;

                roProtocol = GetProtocolTemplate(dwProtocolID);
                roRpc = GetRpcTemplate(dwProtocolID);

                if (roProtocol == null && roRpc == null)
                    return null;    // 协议配置不正确

                if (roProtocol != null)
                    roData = roProtocol.CreateData();
                else
                    roData = roRpc.GetArg().CreateData();

                roCacheDataMgr = new CCacheDataMgr();
                roCacheDataMgr.Init(roData);
                m_oMapSendArgCatche.Add(dwProtocolID, roCacheDataMgr);
            }
            CData pObj = roCacheDataMgr.GetObj();
            pObj.Clear();
            return pObj;
        }

        public void ReleaseSendProtocolCatche(uint dwProtocolID, CData pData)
        {
            CCacheDataMgr roCacheDataMgr = null;
            if (!m_oMapSendArgCatche.TryGetValue(dwProtocolID, out roCacheDataMgr))
                return;
            roCacheDataMgr.Release(pData);
        }

        private CProtocolInfo _GetProtocolInfo(uint dwProtocolID)
        {
            if (m_oDicProtocolInfo == null)
                return null;
            CProtocolInfo pProtocolInfo;
            if (!m_oDicProtocolInfo.TryGetValue(dwProtocolID, out pProtocolInfo))
                return null;
            return pProtocolInfo;
        }

        private CNetServerProcessor m_pNetServerProcessor;

        private Dictionary<uint, CProtocol> m_oMapProtocolTemplate;
        private Dictionary<uint, CRpc> m_oMapRpcTemplate;
        private Dictionary<uint, CProtocolInfo> m_oDicProtocolInfo;
        private Dictionary<uint, CData> m_oMapSendArgTemplate = new Dictionary<uint, CData>();
        private Dictionary<uint, CCacheDataMgr> m_oMapSendArgCatche = new Dictionary<uint, CCacheDataMgr>();

    }

    public class CCacheDataMgr
    {
        public CCacheDataMgr()
        {
            m_bInit = false;
        }
        public bool Init(CData pDataTemplate)
        {
            UnInit();

            m_pDataTemplate = pDataTemplate;

            m_bInit = true;
            return true;
        }

        public void UnInit()
        {
            m_oVecAllObj.Clear();
            m_oVecFreeObj.Clear();

            m_bInit = false;
        }

        public CData GetObj()
        {
            if (m_oVecFreeObj.Count == 0)
            {
                CData pObj = m_pDataTemplate.CreateData();
                m_oVecAllObj.Add(pObj);
                m_oVecFreeObj.Add(pObj);
            }

            CData pObj2 = m_oVecFreeObj.Last();
            m_oVecFreeObj.RemoveAt(m_oVecFreeObj.Count - 1);

            return pObj2;
        }

        public void Release(CData pObj)
        {
            if (pObj == null)
                return;
            m_oVecFreeObj.Add(pObj);
        }

        private bool m_bInit;
        private CData m_pDataTemplate;                          //数据模板
        private List<CData> m_oVecAllObj = new List<CData>();   //所有CData
        private List<CData> m_oVecFreeObj = new List<CData>();  //空闲CData
    }
}
