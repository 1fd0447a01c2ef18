/*
 * Keeps RPC calls whose replies are sent later. DelayRpc stores the protocol, link and RPC handle
 * of a pending call under a new ID and starts a timer for it. ReplyDelayRpc later sends the result
 * back over that link. Each CDelayRpcInfo owns a CDelayRpcTimer that points back to the entry and
 * the manager. If the timeout fires first, the timer removes the entry, so a later reply for that
 * ID returns false.
 */
using System.Collections.Generic;
using System.Linq;

namespace OBBENOR
{
    class CDelayRpcTimer : CTimer
    {
        CDelayRpcInfo m_pDelayRpcInfo;
        CDelayRpcMgr m_pDelayRpcMgr;

        public CDelayRpcTimer()
        {
            m_pDelayRpcInfo = null;
            m_pDelayRpcMgr = null;
        }

        public void Bind(CDelayRpcInfo pDelayRpcInfo, CDelayRpcMgr pDelayRpcMgr)
        {
            m_pDelayRpcInfo = pDelayRpcInfo;
            m_pDelayRpcMgr = pDelayRpcMgr;
        }

        public override void OnTimer()
        {
            // A timer that was never bound does nothing when it fires.
            if(m_pDelayRpcInfo != null)
            {
                m_pDelayRpcMgr.RemoveDelayRpc(m_pDelayRpcInfo.GetDelayRpcID());
            }
        }
    }

    class CDelayRpcInfo
    {
        uint m_dwProtocolID;
        uint m_dwTcpLinkID;
        uint m_dwDelayRpcID;
        uint m_dwRpcHandle;

        CDelayRpcTimer m_oDelayRpcTimer;
        CTimerMgr m_pTimerMgr;

        public CDelayRpcInfo(uint dwProtocolID, uint dwTcpLinkID, uint dwRpcHandle, uint dwTimeOut, CDelayRpcMgr pDelayRpcMgr, CTimerMgr pTimerMgr)
        {
            m_dwProtocolID = dwProtocolID;
            m_dwTcpLinkID = dwTcpLinkID;
            // The real ID is only known after the manager picks a key, so it starts at 0 and is
            // set later by SetDelayRpcID.
            m_dwDelayRpcID = (uint)0;
            m_dwRpcHandle = dwRpcHandle;

            m_oDelayRpcTimer = new CDelayRpcTimer();
            m_oDelayRpcTimer.Bind(this, pDelayRpcMgr);
            m_pTimerMgr = pTimerMgr;
            // The timer is registered with the timer manager as soon as the info is created, using
            // dwTimeOut.
            pTimerMgr.SetTimer(m_oDelayRpcTimer, "DelayRpcTimer", dwTimeOut, 1, (uint)0);
        }

        public void Destructor()
        {
            m_dwProtocolID = (uint)0;
            m_dwTcpLinkID = (uint)0;
            m_dwDelayRpcID = (uint)0;
            m_dwRpcHandle = (uint)0;

            // The timer is killed here, so removing the entry also detaches its timer from the
            // timer manager.
            m_pTimerMgr.KillTimer(m_oDelayRpcTimer);
            m_oDelayRpcTimer = null;
        }

        public void SetDelayRpcID(uint dwDelayRpcID)
        {
            m_dwDelayRpcID = dwDelayRpcID;
        }

        public uint GetDelayRpcID()
        {
            return m_dwDelayRpcID;
        }

        public uint GetRpcHandle()
        {
            return m_dwRpcHandle;
        }

        public uint GetTcpLinkID()
        {
            return m_dwTcpLinkID;
        }

        public uint GetProtocolID()
        {
            return m_dwProtocolID;
        }
    }

    public class CDelayRpcMgr
    {
        public CDelayRpcMgr(CNetServerProcessor pNetServerProcessor)
        {
            m_pNetServerProcessor = pNetServerProcessor;
            m_oDelayRpcInfoMgr = new SortedDictionary<uint, CDelayRpcInfo>();
        }

        public void Destructor()
        {
            // Each entry's timer is killed before the map is cleared.
            foreach (KeyValuePair<uint, CDelayRpcInfo> kvp in m_oDelayRpcInfoMgr)
            {
                kvp.Value.Destructor();
            }
            m_oDelayRpcInfoMgr.Clear();
        }

        public uint DelayRpc(uint dwProtocolID, uint dwTcpLinkID, uint dwRpcHandle, uint dwTimeOut)
        {
            CDelayRpcInfo pDelayRpcInfo = new CDelayRpcInfo(dwProtocolID, dwTcpLinkID, dwRpcHandle, dwTimeOut, this, m_pNetServerProcessor.GetTimerMgr());
            // IDs start at 1, and each new one is one more than the largest key in the sorted map.
            // With keys {1, 2, 5} the next ID is 6. Because the ID comes from the current largest
            // key, removing 5 first would make the next ID 5 again.
            uint dwDelayRpcID = (uint)1;
            if(m_oDelayRpcInfoMgr.Count > 0)
            {
                dwDelayRpcID = m_oDelayRpcInfoMgr.Last().Key + 1;
            }
            m_oDelayRpcInfoMgr.Add(dwDelayRpcID, pDelayRpcInfo);
            pDelayRpcInfo.SetDelayRpcID(dwDelayRpcID);
            return dwDelayRpcID;
        }

        public bool RemoveDelayRpc(uint dwDelayRpcID)
        {
            CDelayRpcInfo pDelayRpcInfo = null;
            // An unknown ID returns false, and so does one already removed by a reply or by its
            // timeout.
            if (!m_oDelayRpcInfoMgr.TryGetValue(dwDelayRpcID, out pDelayRpcInfo))
            {
                return false;
            }

            pDelayRpcInfo.Destructor();
            m_oDelayRpcInfoMgr.Remove(dwDelayRpcID);
            return true;
        }

        public bool ReplyDelayRpc(uint dwDelayRpcID, CData roRes)
        {
            CDelayRpcInfo pDelayRpcInfo = _GetDelayRpcInfo(dwDelayRpcID);
            if (pDelayRpcInfo == null)
            {
                return false;
            }

            CPeerLink pPeerLink = m_pNetServerProcessor.GetPeerLink(pDelayRpcInfo.GetTcpLinkID());
            // If the link is gone, the entry is kept and stays until its timer removes it.
            if (pPeerLink == null)
                 return false;

            CRpcData res = new CRpcData();
            // The reply carries the stored RPC handle and the result data.
            res.Init(false, pDelayRpcInfo.GetRpcHandle(), roRes, null);

            if(!pPeerLink.GetProtocolProcessor().Send(pPeerLink.SessionID, pDelayRpcInfo.GetProtocolID(), res, 0))
            {
                // The entry is removed whether the send fails or succeeds, so each delayed RPC can
                // be replied to at most once.
                RemoveDelayRpc(dwDelayRpcID);
                return false;
            }

            RemoveDelayRpc(dwDelayRpcID);
            return true;
        }

        CDelayRpcInfo _GetDelayRpcInfo(uint dwDelayRpcID)
        {
            CDelayRpcInfo rpcInfo = null;
            if (!m_oDelayRpcInfoMgr.TryGetValue(dwDelayRpcID, out rpcInfo))
            {
                return null;
            }
            return rpcInfo;
        }

        SortedDictionary<uint, CDelayRpcInfo> m_oDelayRpcInfoMgr;
        CNetServerProcessor m_pNetServerProcessor;
    }
}
