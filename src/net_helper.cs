/*
 * Holds the parameters of a connection request, and a timer that passes the stored session ID,
 * request, RPC timer map and highest RPC timer ID to the server processor's
 * OnSessionReconnectTimer when it fires.
 */
using System.Collections.Generic;
using System.Net;

namespace OBBENOR
{
    public class CConnectReqInfo
    {
        public IPAddress m_dwIP;
        public ushort m_wPort;
        public uint m_dwMsecTimerOut;
        public bool m_bCompress;
        public bool m_bEncrypt;
        public COctets m_oEncryptKey;
    }

    class CSessionReconnectTimer : CTimer
    {
        public ulong m_qwSessionID;
        public CConnectReqInfo m_oConnectReqInfo;
        public Dictionary<uint, CRpcTimer> m_oRpcTimerMgr;
        public uint m_dwCurMaxRpcTimerID;
        public CNetServerProcessor m_oNetServerProcessor;

        public override void OnTimer()
        {
            m_oNetServerProcessor.OnSessionReconnectTimer(m_qwSessionID, m_oConnectReqInfo, m_oRpcTimerMgr, m_dwCurMaxRpcTimerID);
        }
    }
}
