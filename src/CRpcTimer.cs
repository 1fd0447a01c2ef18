/*
 * Timeout timer for a pending RPC, taken from a pool and reinitialised with Init for each call. It
 * keeps its own copy of the argument, a pooled CData for C# RPCs or a byte stream for Lua RPCs, so
 * replies and timeouts see the values that were sent. OnTimer hands them to the owning
 * CProtocolProcessor, and Destructor returns the argument and kills the timer.
 */
namespace OBBENOR
{
    public class CRpcTimer : CTimer
    {
        private bool m_bLuaRpc;
        private uint m_dwRpcID;
        private uint m_dwRpcTimeOut;
        private string m_strRpcName;
        private uint m_dwRpcHandle;
        private static COctetsStream os;
        private COctetsStream m_oOctetsStreamArg;
        private CData m_pArg;
        private CProtocolProcessor m_pProtocolProcessor;
        private CTimerMgr m_pTimerMgr;

        public CRpcTimer()
        {

        }

        public void Init(bool bLuaRpc, uint dwRpcID, uint dwRpcTimeOut, string strRpcName, CData roArg, COctetsStream roOctetsStreamArg, CProtocolProcessor pProtocolProcessor, CTimerMgr pTimerMgr)
        {
            m_bLuaRpc = bLuaRpc;
            m_dwRpcID = dwRpcID;
            m_dwRpcTimeOut = dwRpcTimeOut;
            m_strRpcName = strRpcName;
            m_pArg = null;

            if (!m_bLuaRpc)
            {
                m_pArg = pProtocolProcessor.GetNetServerProcessor().GetRpcArg(m_dwRpcID);
                // The copy is made by marshalling roArg into a static scratch stream shared by all
                // timers, then unmarshalling it into the pooled argument.
                if (os == null) os = pProtocolProcessor.m_pNetServerProcessor.CreateOctetsStream(); //对内存竞争，改成静态成员对象
                os.Clear();
                os.Marshal(roArg);
                os.UnMarshal(m_pArg);
            }
            else
            {
                if (m_oOctetsStreamArg == null) m_oOctetsStreamArg = pProtocolProcessor.m_pNetServerProcessor.CreateOctetsStream();
                m_oOctetsStreamArg.Clear();
                m_oOctetsStreamArg.PushBack(roOctetsStreamArg.Data(), roOctetsStreamArg.Size());
            }
            m_pProtocolProcessor = pProtocolProcessor;
            pTimerMgr.SetTimer(this, strRpcName, m_dwRpcTimeOut, 1, 0);
            // The handle is reset to 0 here; the owner must call SetRpcHandle after Init so the
            // timeout reports the right handle.
            m_dwRpcHandle = 0;
            m_pTimerMgr = pTimerMgr;
        }

        public void Destructor()
        {
            // For Lua RPCs m_pArg is null, and that null is what gets passed to ReleaseRpcArg.
            m_pProtocolProcessor.GetNetServerProcessor().ReleaseRpcArg(m_dwRpcID, m_pArg);
            m_pProtocolProcessor = null;
            m_pTimerMgr.KillTimer(this);
        }

        public void SetRpcHandle(uint dwRpcHandle)
        {
            m_dwRpcHandle = dwRpcHandle;
        }

        public override void OnTimer()
        {
            m_pProtocolProcessor.OnRpcTimeOut(m_bLuaRpc, m_dwRpcHandle, m_dwRpcID, m_pArg, m_oOctetsStreamArg);
        }

        public CData GetArg()
        {
            return m_pArg;
        }

        public CProtocolProcessor ProtocolProcessor
        {
            set { m_pProtocolProcessor = value; }
        }

        public COctetsStream OctetsStreamArg
        {
            get { return m_oOctetsStreamArg; }
        }
    }
}
