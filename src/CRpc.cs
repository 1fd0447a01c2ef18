/*
 * Abstract RPC template pairing a protocol ID with argument and result objects; subclasses supply
 * name, timeout and the call, reply and timeout handlers. For each incoming call the processor
 * sets handle, link ID and server processor on it, clears the delay flag and builds a fresh result
 * with CreateNewRes, so a handler can call DelayRpc to answer later instead of immediately.
 */
namespace OBBENOR
{
    public abstract class CRpc
    {
        public CRpc(uint dwProtocolID, CData pArg, CData pRes)
        {
            m_dwProtocolID = dwProtocolID;
            m_pArg = pArg;
            m_pRes = pRes;
            m_bDelay = false;
            m_pNetServerProcessor = null;
            m_dwTcpLinkID = 0;
            m_bDelay = false;
            m_pNullRes = null;
        }

        public abstract string GetName();
        public abstract CRpc Create();
        public abstract void OnTimeOut(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg);
        public abstract void OnCall(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg, CData roRes);
        public abstract void OnReply(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg, CData roRes);
        public abstract uint GetTimeOut();

        /// <summary>
        /// 用于LUA判断是否使用Profile缓冲区大小
        /// </summary>
        /// <returns></returns>
        public virtual bool IsCanCache()
        {
            return false;
        }

        /// <summary>
        /// 返回ProfileLevel，默认返回0
        /// </summary>
        /// <returns></returns>
        public virtual ushort GetProfileLevel()
        {
            return 0;
        }

        public CData GetArg()
        {
            return m_pArg;
        }

        public CData GetRes()
        {
            return m_pRes;
        }

        public CData CreateNewRes()
        {
            // The result is a clone of the cached empty result, so each call starts from a blank
            // object rather than the previous call's values.
            return m_pRes = GetNullRes().Clone();
        }

        public CData GetNullRes()
        {
            // The empty result is made once, lazily, from whatever result object the constructor
            // received; with a null result nothing is cached and null is returned.
            if (m_pNullRes == null)
            {
                if (m_pRes == null)
                {
                    return null;
                }
                else
                {
                    m_pNullRes = m_pRes.CreateData();
                }
            }
            return m_pNullRes;
        }


        public uint GetProtocolID()
        {
            return m_dwProtocolID;
        }
        public void ResetDelayRpcFlag()
        {
            m_bDelay = false;
        }
        public bool IsDelayRpc()
        {
            return m_bDelay;
        }
        /// <summary>
        /// 在OnCall中调用：不立即回应，返回延后ID，之后用INetServerProcessor.ReplyDelayRpc回应
        /// </summary>
        public uint DelayRpc(uint dwTimeOut)
        {
            // Setting the flag stops _ProcessRpc from sending its immediate reply; the handle and
            // link ID forwarded here must already be set for the current call, and the processor
            // set by SetNetServerProcessor.
            m_bDelay = true;
            return m_pNetServerProcessor.DelayRpc(m_dwProtocolID, m_dwTcpLinkID, m_dwRpcHandle, dwTimeOut);
        }
        public void SetRpcHandle(uint dwRpcHandle)
        {
            m_dwRpcHandle = dwRpcHandle;
        }
        public void SetTcpLinkID(uint dwTcpLinkID)
        {
            m_dwTcpLinkID = dwTcpLinkID;
        }
        public void SetNetServerProcessor(INetServerProcessor pNetServerProcessor)
        {
            m_pNetServerProcessor = pNetServerProcessor;
        }

        private uint m_dwProtocolID;
        private CData m_pArg;
        private CData m_pRes;
        private CData m_pNullRes;
        private uint m_dwRpcHandle;
        private uint m_dwTcpLinkID;
        private bool m_bDelay;//用户可设置延迟回应，实现真正

        //异步RPC
        private INetServerProcessor m_pNetServerProcessor;
    }
}
