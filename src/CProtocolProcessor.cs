/*
 * Sits between one peer link and the wire format: outgoing protocols, raw streams and RPC calls
 * are handed to CProtocolFormatProcessor, and bytes from OnRecv go to it as well.
 * _ProcessProtocol, _ProcessRpc and _ProcessLuaRpc take an already framed receive stream and run
 * C# handlers, Lua callbacks and dispatcher messages for it. Each outgoing RPC gets a pooled
 * CRpcTimer stored in m_oRpcTimerMgr under a fresh handle. The entry leaves the map when a reply
 * with that handle arrives, when it times out through OnRpcTimeOut, or when a later call names it
 * as the old handle; those paths call Destructor and return the timer to RpcTimerCacheObjMgr. The
 * reusable m_pArgRpcData and m_oRpcTag objects are shared by all calls on one instance, so their
 * contents reflect only the latest call.
 */
using System;

namespace OBBENOR
{
    public class CProtocolProcessor
    {
        /// <summary>
        /// Fixed at construction; when false, Send(byte[]) refuses raw streams and returns false.
        /// </summary>
        private bool m_bStreamLink = false; //是否流连接
        public CPeerLink m_pPeerLink = null; //连接
        public COctetsStream m_oRecvStream = null; //接受缓冲
        public static COctetsStream m_oRecvStream2 = null; //接受缓冲-监控
        public uint m_dwNextProtocolID = 0; //下一个待接受的包ID
        public uint m_dwNextProtocolLen = 0; //下一个待接受的包长度

        public bool m_bHasNetSessionID = false;   //是否拥有netsessionid
        public bool m_bhasReadHead = false;       //是否读取出了包的头部信息（id和长度）
        public bool m_bHasPtcSeq = false;
        //protocolid + idtype + len
        //CProtocol的RPC定时器管理
        private System.Collections.Generic.Dictionary<uint, CRpcTimer> m_oRpcTimerMgr;
        /// <summary>
        /// Last RPC handle issued; CallRpc and CallLuaRpc pre-increment it, so a fresh processor
        /// hands out 1, 2, 3 and so on, and 0 is left free to mean "no old call" in their
        /// dwOldRpcHandle argument.
        /// </summary>
        private uint m_dwCurMaxRpcTimerID;
        public CNetServerProcessor m_pNetServerProcessor = null;  //网络协议处理器，用于持有对象管理器
        public byte[] m_pSendBuf = null;  //发送缓冲

        //压缩开启标志
        public bool m_bCompress = false;
        //加密开启标志
        public bool m_bSecurity = false;

        public ICompressor m_pCompressor = null;   //解压对象
        public CSecurity m_pEncryptor = null;  //加密对象
        public CSecurity m_pDecryptor = null;  //解密对象
        //RPC
        private CRpcTag m_oRpcTag = null;
        /// <summary>
        /// One CRpcData reused by every CallRpc and CallLuaRpc to wrap the outgoing argument with
        /// its tag; it is reinitialised on each call.
        /// </summary>
        private CRpcData m_pArgRpcData = null;

        private IProtocolFormatProcessor m_pProtocolFormatProcessor = null;  //协议格式处理器

        /// <summary>
        /// Takes the receive stream from the server processor's factory and clears it, and always
        /// uses CProtocolFormatProcessor for framing; oEncryptKey is only read when bEncrypt is
        /// true.
        /// </summary>
        public CProtocolProcessor(bool bStreamLink, CPeerLink pPeerLink, CNetServerProcessor pNetServerProcessor, bool bEncrypt, bool bCompress, COctets oEncryptKey)
        {
            m_bStreamLink = bStreamLink;
            m_pPeerLink = pPeerLink;
            m_oRpcTimerMgr = new System.Collections.Generic.Dictionary<uint, CRpcTimer>();
            m_pNetServerProcessor = pNetServerProcessor;
            m_oRecvStream = pNetServerProcessor.CreateOctetsStream();
            m_oRecvStream.Clear();
            m_dwNextProtocolID = 0;
            m_dwNextProtocolLen = 0;
            m_bhasReadHead = false;
            m_bHasNetSessionID = false;

            m_pProtocolFormatProcessor = new CProtocolFormatProcessor();

            //加密开启和解压开启标记
            m_bSecurity = false;
            if (bEncrypt)
            {
                // Separate encryptor and decryptor objects are built from the same key, so sending
                // and receiving each keep their own object.
                m_pEncryptor = new ARCFourSecurity();
                m_pEncryptor.SetParameter(oEncryptKey);
                m_pDecryptor = new ARCFourSecurity();
                m_pDecryptor.SetParameter(oEncryptKey);
                m_bSecurity = true;
            }

            m_bCompress = bCompress;
            if(m_bCompress)
            {
                // The algorithm comes from ConfigDefine, not from a constructor argument; with
                // bCompress false m_pCompressor stays null.
                m_pCompressor = CCompressor.CreateCompressor(ConfigDefine.NETWORK_COMPRESS_ALGRITHM);
            }
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public void UnInit()
        {
            //清空定时器
            if (m_oRpcTimerMgr != null)
            {
                // Every pending RPC timer is killed through the shared timer manager, then the
                // whole handle map is emptied.
                foreach (System.Collections.Generic.KeyValuePair<uint, CRpcTimer> rKeyValue in m_oRpcTimerMgr)
                {
                    m_pNetServerProcessor.GetTimerMgr().KillTimer(rKeyValue.Value);
                }
                m_oRpcTimerMgr.Clear();
            }
        }

        /// <summary>
        /// 发送主动协议
        /// </summary>
        public bool Send(CProtocol roProtocol, uint dwPtcSeq)
        {
            // Before-send handlers run unconditionally, the packet goes out with session ID 0, and
            // after-send handlers run only if the format processor reported success; a false from
            // it skips them and is returned.
            _OnSendHandler(m_pNetServerProcessor.ProtocolCfgMgr.GetBeforeSendProtocolHandlerDelegate(roProtocol.GetProtocolID()), roProtocol.GetProtocolID(), roProtocol);
            if (!Send(0, roProtocol.GetProtocolID(), roProtocol, dwPtcSeq)) return false;
            _OnSendHandler(m_pNetServerProcessor.ProtocolCfgMgr.GetAfterSendProtocolHandlerDelegate(roProtocol.GetProtocolID()), roProtocol.GetProtocolID(), roProtocol);
            return true;
        }
        /// <summary>
        /// 发送主动协议
        /// </summary>
        public bool Send(uint dwProtocolID, COctetsStream roOctetsStream, uint dwPtcSeq)
        {
            // Same before, send, after sequence as the CProtocol overload, but the handlers
            // receive the raw COctetsStream as their protocol object.
            _OnSendHandler(m_pNetServerProcessor.ProtocolCfgMgr.GetBeforeSendProtocolHandlerDelegate(dwProtocolID), dwProtocolID, roOctetsStream);
            if (!Send(0, dwProtocolID, roOctetsStream, dwPtcSeq)) return false;
            _OnSendHandler(m_pNetServerProcessor.ProtocolCfgMgr.GetAfterSendProtocolHandlerDelegate(dwProtocolID), dwProtocolID, roOctetsStream);
            return true;
        }
        /// <summary>
        /// 执行发送前或发送后处理器
        /// </summary>
        private void _OnSendHandler(System.Collections.Generic.List<SendProtocolHandlerDelegate> oVecHandler, uint dwProtocolID, object oProtocol)
        {
            // A null list means no handlers are registered; handlers run in list order, and an
            // exception from one stops the rest and propagates to the sender.
            if (oVecHandler == null) return;
            for (int i = 0; i < oVecHandler.Count; i++)
            {
                oVecHandler[i](dwProtocolID, oProtocol);
            }
        }
        /// <summary>
        /// 发送流协议
        /// </summary>
        /// 
        public bool Send(byte[] strStream)
        {
            if (!m_bStreamLink) return false;
            return m_pProtocolFormatProcessor.Send(this, strStream);
        }
        /// <summary>
        /// 发送主动的Lua Rpc
        /// </summary>
        public uint CallLuaRpc(uint dwRpcID, uint dwRpcTimeOut, string strRpcName, COctetsStream roOctetsStream, uint dwPtcSeq, uint dwOldRpcHandle)
        {
            //使用Cache对象池
            CRpcTimer pRpcTimer = m_pNetServerProcessor.RpcTimerCacheObjMgr.GetObj();
            // For Lua RPCs the argument is a byte stream, so roArg is null and the timer copies
            // roOctetsStream instead.
            pRpcTimer.Init(true, dwRpcID, dwRpcTimeOut, strRpcName, null, roOctetsStream, this, m_pNetServerProcessor.GetTimerMgr());
            // Handle allocation: with m_dwCurMaxRpcTimerID at 4, this call uses handle 5 both as
            // the map key and in the outgoing tag; Dictionary.Add throws if that key is still
            // present.
            m_dwCurMaxRpcTimerID++;
            uint dwThisRpcHandle = m_dwCurMaxRpcTimerID;
            m_oRpcTimerMgr.Add(dwThisRpcHandle, pRpcTimer);
            pRpcTimer.SetRpcHandle(dwThisRpcHandle);

            /*C#版rpcID路由改变*/
            if (m_pArgRpcData == null) m_pArgRpcData = new CRpcData();
            // The tag marks this side as caller, which CRpcTag encodes in the high bit of the
            // handle on the wire.
            m_pArgRpcData.Init(true, dwThisRpcHandle, null, roOctetsStream);
            // A non-zero dwOldRpcHandle retires an earlier pending call: its timer is removed from
            // the map, killed through Destructor and pooled; an unknown old handle is ignored.
            if (dwOldRpcHandle != 0)
            {
                CRpcTimer pOldRpcTimer = null;
                if (m_oRpcTimerMgr.TryGetValue(dwOldRpcHandle, out pOldRpcTimer))
                {
                    m_oRpcTimerMgr.Remove(dwOldRpcHandle);
                    pOldRpcTimer.Destructor();
                    m_pNetServerProcessor.RpcTimerCacheObjMgr.Release(pOldRpcTimer);
                }
            }
            // The handle is returned regardless of Send's result; the timer stays in the map until
            // a reply, timeout or replacement removes it.
            Send(0, dwRpcID, m_pArgRpcData, dwPtcSeq);
            return dwThisRpcHandle;
        }
        /// <summary>
        /// 发送主动的Rpc
        /// </summary>
        public uint CallRpc(uint dwRpcType, CData roArg, uint dwPtcSeq, uint dwOldRpcHandle)
        {
            //检测是否合法RPC
            if (!m_pNetServerProcessor.GetProtocolInfoMgr().IsRpcClient(dwRpcType)) return 0;
            //拷贝Rpc框架
            CRpc pRpc = m_pNetServerProcessor.GetProtocolInfoMgr().GetRpcTemplate(dwRpcType);
            // Returns 0 for an RPC type that is not client-side or has no template; callers can
            // treat 0 as failure because handle numbering starts at 1.
            if (pRpc == null) return 0;
            //使用Cache对象池
            CRpcTimer pRpcTimer = m_pNetServerProcessor.RpcTimerCacheObjMgr.GetObj();
            // The template supplies ID, timeout and name; the timer takes its own copy of roArg,
            // while the outgoing CRpcData carries roArg itself.
            pRpcTimer.Init(false, pRpc.GetProtocolID(), pRpc.GetTimeOut(), pRpc.GetName(), roArg, null, this, m_pNetServerProcessor.GetTimerMgr());
            m_dwCurMaxRpcTimerID++;
            uint dwThisRpcHandle = m_dwCurMaxRpcTimerID;
            m_oRpcTimerMgr.Add(dwThisRpcHandle, pRpcTimer);
            pRpcTimer.SetRpcHandle(dwThisRpcHandle);

            if (m_pArgRpcData == null) m_pArgRpcData = new CRpcData();
            m_pArgRpcData.Init(true, dwThisRpcHandle, roArg, null);
            // Same old-handle retirement as CallLuaRpc.
            if (dwOldRpcHandle != 0)
            {
                CRpcTimer pOldRpcTimer = null;
                if (m_oRpcTimerMgr.TryGetValue(dwOldRpcHandle, out pOldRpcTimer))
                {
                    m_oRpcTimerMgr.Remove(dwOldRpcHandle);
                    pOldRpcTimer.Destructor();
                    m_pNetServerProcessor.RpcTimerCacheObjMgr.Release(pOldRpcTimer);
                }
            }
            // The RPC type doubles as the protocol ID on the wire.
            Send(0, dwRpcType, m_pArgRpcData, dwPtcSeq);
            return dwThisRpcHandle;
        }

        /// <summary>
        /// 一次性收到数据
        /// </summary>
        public void OnRecv(byte[] pData, int nLen)
        {
            // Data from OnRecv is always passed on as needing decryption, starting at offset 0.
            _OnRecv(pData, nLen, true);
        }

        //RPC超时消息处理
        public void OnRpcTimeOut(bool bLuaRpc, uint dwRpcHandle, uint dwRpcID, CData roArg, COctetsStream oOctetsStreamArg)
        {
            // C# RPCs go through the template, peer link, dispatcher and optional Lua extension;
            // Lua RPCs only call Lua and the dispatcher. Both end with the timer cleanup below.
            if (!bLuaRpc)
            {
                //拷贝Rpc框架
                CRpc pRpc = m_pNetServerProcessor.GetProtocolInfoMgr().GetRpcTemplate(dwRpcID);
                if (pRpc == null)
                {
                    // An ID without a template returns here without reaching the timer cleanup at
                    // the end.
                    return;
                }
                //调用连接的OnRpcTimeOut
                m_pPeerLink.OnRpcTimeOut(pRpc, roArg);

                //尝试使用多Thread回调
                System.Collections.Generic.List<RpcTimeOutHandlerDelegate> OnRpcTimeOutDelegateList = m_pNetServerProcessor.ProtocolCfgMgr.GetRpcTimeOutHandlerDelegate(dwRpcID);
                if (OnRpcTimeOutDelegateList != null && OnRpcTimeOutDelegateList.Count > 0)
                {
                    // The argument is cloned because the timer's argument is released to the pool
                    // by Destructor right after this method posts the message.
                    RpcTimeOutMessage pRpcTimeOutMessage = new RpcTimeOutMessage(OnRpcTimeOutDelegateList, dwRpcID, roArg.Clone());
                    GetNetServerProcessor().Dispatcher.PostMessage(pRpcTimeOutMessage);
                }

                //扩展Rpc处理（可以在Lua中注册CS结构）
                {
                    // Lua decides whether this ID has an extended Lua part; a missing or empty
                    // result counts as false.
                    object[] oLuaRes1 = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("IsRpc", dwRpcID);
                    bool bIsRpc = false;
                    if (oLuaRes1 != null && oLuaRes1.Length >= 1)
                    {
                        bIsRpc = (bool)oLuaRes1[0];
                    }
                    if (bIsRpc)
                    {
                        try
                        {
                            m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("OnExtendRpcTimeOut", m_pNetServerProcessor.NetworkCallBack, m_pPeerLink.GetTcpLinkID(), dwRpcID, roArg);
                        }
                        catch (Exception e)
                        {
                            CLogProcessor.Instance("").LOG_CRI("OnRpcTimeOut, call OnExtendRpcTimeOut Error:{0}", e.ToString());
                        }
                    }
                }
            }
            else
            {
                // Lua's OnRpcTimeOut gets the timer's copied argument stream; an exception here
                // also skips the dispatcher message, but the timer is still cleaned up below.
                try
                {
                    //回调Lua的超时处理
                    m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("OnRpcTimeOut", m_pNetServerProcessor.NetworkCallBack, m_pPeerLink.GetTcpLinkID(), dwRpcID, oOctetsStreamArg);

                    //尝试使用多Thread回调
                    System.Collections.Generic.List<RpcTimeOutHandlerDelegate> OnRpcTimeOutDelegateList = m_pNetServerProcessor.ProtocolCfgMgr.GetRpcTimeOutHandlerDelegate(dwRpcID);
                    if (OnRpcTimeOutDelegateList != null && OnRpcTimeOutDelegateList.Count > 0)
                    {
                        RpcTimeOutMessage pRpcTimeOutMessage = new RpcTimeOutMessage(OnRpcTimeOutDelegateList, dwRpcID, oOctetsStreamArg);
                        GetNetServerProcessor().Dispatcher.PostMessage(pRpcTimeOutMessage);
                    }
                }
                catch (Exception e)
                {
                    CLogProcessor.Instance("").LOG_CRI("OnRpcTimeOut, call OnRpcTimeOut Error:{0}", e.ToString());
                }
            }

            CRpcTimer pRpcTimer = null;
            // A handle no longer in the map means the entry was already removed; then nothing is
            // released.
            if (!m_oRpcTimerMgr.TryGetValue(dwRpcHandle, out pRpcTimer)) return;
            if (pRpcTimer == null) return;
            m_oRpcTimerMgr.Remove(dwRpcHandle);
            pRpcTimer.Destructor();
            m_pNetServerProcessor.RpcTimerCacheObjMgr.Release(pRpcTimer);
        }

        /// <summary>
        /// 获取网络处理器
        /// </summary>
        public CNetServerProcessor GetNetServerProcessor()
        {
            return m_pNetServerProcessor;
        }


        public bool Send(ulong qwSessionID, uint dwProtocolID, CData roProtocolData, uint dwPtcSeq)
        {
            // Both session-ID Send overloads return false instead of throwing when no format
            // processor is set.
            if (m_pProtocolFormatProcessor == null) return false;
            return m_pProtocolFormatProcessor.Send(qwSessionID, this, dwProtocolID, roProtocolData, dwPtcSeq);
        }
        public bool Send(ulong qwSessionID, uint dwProtocolID, COctetsStream roOctetsStream, uint dwPtcSeq)
        {
            if (m_pProtocolFormatProcessor == null) return false;
            return m_pProtocolFormatProcessor.Send(qwSessionID, this, dwProtocolID, roOctetsStream, dwPtcSeq);
        }
        private void _OnRecv(byte[] pData, int nLen, bool bNeedDecrypt)
        {
            if (m_pProtocolFormatProcessor == null) return;
            m_pProtocolFormatProcessor._OnRecv(this, pData, 0, nLen, bNeedDecrypt);
        }
        /// <summary>
        /// Unmarshals the C# body, routes it to the peer link and/or Lua, and posts dispatcher
        /// messages; returns false on a decode failure or when Lua leaves unread bytes.
        /// </summary>
        public bool _ProcessProtocol(COctetsStream roRecvStream, CProtocol pProtocol)
        {
            try
            {
                // Failure to decode the C# part is logged and the whole packet is rejected before
                // any handler runs.
                roRecvStream.UnMarshal(pProtocol);
            }catch(Exception e)
            {
                CLogProcessor.Instance("").LOG_CRI(e.ToString());
                return false;
            }

            //判断是否只用Lua处理
            object[] oLuaRes1 = null;
            bool bIsOnlyLua = false;
            // Bytes left after the C# part mean a Lua extension follows; only then is Lua asked
            // whether the C# handler should be skipped. Example: a packet fully consumed by
            // UnMarshal reaches OnRecvProtocol directly and skips every Lua call.
            if (!roRecvStream.eos())
            {
                oLuaRes1 = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("IsOnlyLuaProcess", pProtocol.GetProtocolID());
                if (oLuaRes1 != null && oLuaRes1.Length >= 1)
                {
                    bIsOnlyLua = (bool)oLuaRes1[0];
                }
                if (!bIsOnlyLua)
                {
                    m_pPeerLink.OnRecvProtocol(pProtocol);
                }
            }
            else
            {
                m_pPeerLink.OnRecvProtocol(pProtocol);
            }

            // bLuaResult stays true when nothing is left for Lua, so a pure C# packet succeeds.
            bool bLuaResult = true;
            oLuaRes1 = null;
            if (!roRecvStream.eos())
            {
                bLuaResult = _ProcessLuaProtocol(pProtocol.GetProtocolID(), roRecvStream, pProtocol, out oLuaRes1);
            }

            //尝试使用多Thread回调
            System.Collections.Generic.List<ProtocolHandlerDelegate> OnProtocolDelegateList = m_pNetServerProcessor.ProtocolCfgMgr.GetProtocolHandlerDelegate(pProtocol.GetProtocolID());
            if(OnProtocolDelegateList != null && OnProtocolDelegateList.Count > 0)
            {
                // When Lua returned at least two values, the second becomes the message's extra
                // payload; otherwise null is posted.
                if (oLuaRes1 != null && oLuaRes1.Length > 1)
                {
                    ProtocolProcessMessage pProtocolProcessMessage = new ProtocolProcessMessage(OnProtocolDelegateList, pProtocol.GetProtocolID(), pProtocol, oLuaRes1[1]);
                    GetNetServerProcessor().Dispatcher.PostMessage(pProtocolProcessMessage);
                }
                else
                {
                    ProtocolProcessMessage pProtocolProcessMessage = new ProtocolProcessMessage(OnProtocolDelegateList, pProtocol.GetProtocolID(), pProtocol, null);
                    GetNetServerProcessor().Dispatcher.PostMessage(pProtocolProcessMessage);
                }
            }
            return bLuaResult;
        }
        public bool _ProcessLuaProtocol(uint dwProtocol, COctetsStream roRecvStream, CData pCSharpData, out object[] oResult)
        {
            // oResult is set before the call so callers see null when Lua throws.
            oResult = null;
            try
            {
                oResult = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("ProcessProtocol", m_pNetServerProcessor.NetworkCallBack, m_pPeerLink.GetTcpLinkID(), dwProtocol, roRecvStream, pCSharpData);
                // Lua must consume every remaining byte; leftovers make the packet count as failed
                // even though the callback ran.
                if (!roRecvStream.eos())
                {
                    return false;
                }
            }
            catch(Exception e)
            {
                CLogProcessor.Instance("").LOG_CRI("_ProcessLuaProtocol Error:{0}", e.ToString());
                return false;
            }
            return true;
        }
        public bool _ProcessLuaRpc(uint dwRpcID, COctetsStream roRecvStream, CData pCSharpRes)
        {
            // The tag object is shared with _ProcessRpc and overwritten by each unmarshal.
            if (m_oRpcTag == null) m_oRpcTag = new CRpcTag(false, 0);
            CRpcTag rpcTag = m_oRpcTag;
            try
            {
                roRecvStream.UnMarshal(rpcTag);
            }
            catch(Exception e)
            {
                return false;
            }

            // An incoming call (caller bit set) is not handled on the Lua path; only replies to
            // this side's Lua RPCs are.
            if(rpcTag.GetIsCaller())
            {
                return false;
            }
            CRpcTimer pRpcTimer = null;
            // A reply for an unknown handle, such as one that already timed out or was replaced,
            // is dropped and counted as success.
            if (!m_oRpcTimerMgr.TryGetValue(rpcTag.GetRpcHandle(), out pRpcTimer)) return true;

            m_pNetServerProcessor.NetworkCallBack.OnRecvPtc();

            object[] oOnReplyLuaResult = null;
            // Lua gets the original argument bytes kept by the timer alongside the reply stream.
            try
            {
                //回调OnReplyRpc
                oOnReplyLuaResult = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("OnReplyRpc", m_pNetServerProcessor.NetworkCallBack, m_pPeerLink.GetTcpLinkID(), dwRpcID, pRpcTimer.OctetsStreamArg, roRecvStream);

                //Lua回调后尝试使用多Thread回调
                System.Collections.Generic.List<RpcHandlerDelegate> OnRpcDelegateList = m_pNetServerProcessor.ProtocolCfgMgr.GetRpcHandlerDelegate(dwRpcID);
                // The dispatcher message needs at least three Lua results and uses the second and
                // third.
                if (OnRpcDelegateList != null && OnRpcDelegateList.Count > 0 && oOnReplyLuaResult != null && oOnReplyLuaResult.Length > 2)
                {
                    RpcReplyMessage pRpcReplyMessage = new RpcReplyMessage(OnRpcDelegateList, dwRpcID, oOnReplyLuaResult[1], oOnReplyLuaResult[2], null);
                    GetNetServerProcessor().Dispatcher.PostMessage(pRpcReplyMessage);
                }
            }
            catch(Exception e)
            {
                CLogProcessor.Instance("").LOG_CRI("_ProcessLuaRpc Error:{0}", e.ToString());
            }

            // The timer is retired even if the Lua callback threw, so a matched reply ends the
            // pending call.
            m_oRpcTimerMgr.Remove(rpcTag.GetRpcHandle());
            pRpcTimer.Destructor();
            m_pNetServerProcessor.RpcTimerCacheObjMgr.Release(pRpcTimer);

            // Leftover bytes after Lua's handling still mark the packet as failed, after cleanup
            // has run.
            if (!roRecvStream.eos())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Handles both directions of a C# RPC: the tag's caller bit picks between serving a call
        /// and consuming a reply.
        /// </summary>
        public bool _ProcessRpc(COctetsStream roRecvStream, CRpc pRpc)
        {
            if (m_oRpcTag == null) m_oRpcTag = new CRpcTag();
            CRpcTag rpcTag = m_oRpcTag;
            try
            {
                roRecvStream.UnMarshal(rpcTag);
            }catch(Exception e)
            {
                return false;
            }

            // Caller bit set: the peer is calling this side, so the RPC must be registered as
            // server-side.
            if (rpcTag.GetIsCaller())
            {
                //检测是否为服务器类型RPC
                if (!m_pNetServerProcessor.GetProtocolInfoMgr().IsRpcServer(pRpc.GetProtocolID())) return false;
                CData pArg = pRpc.GetArg();
                try
                {
                    roRecvStream.UnMarshal(pArg);
                }catch(Exception e)
                {
                    return false;
                }

                // Handle, link ID and processor are set and the delay flag cleared before
                // OnCallRpc, because DelayRpc inside the handler reads them.
                pRpc.SetRpcHandle(rpcTag.GetRpcHandle());
                pRpc.SetTcpLinkID(m_pPeerLink.GetTcpLinkID());
                pRpc.SetNetServerProcessor(m_pNetServerProcessor);
                pRpc.ResetDelayRpcFlag();

                // A fresh empty result is cloned for every call so values from an earlier call do
                // not carry into this one.
                pRpc.CreateNewRes();
                m_pPeerLink.OnCallRpc(pRpc, pArg, pRpc.GetRes());

                //处理是否延迟rpc，如果不是会立即回应
                if (!pRpc.IsDelayRpc())
                {
                    //发送回应RPC
                    CRpcData pSendRpcData = new CRpcData();
                    // The reply reuses the caller's handle with the caller bit clear, goes to the
                    // peer link's session ID with sequence 0, and uses a new CRpcData rather than
                    // the shared m_pArgRpcData.
                    pSendRpcData.Init(false, rpcTag.GetRpcHandle(), pRpc.GetRes(), null);
                    if (!Send(m_pPeerLink.SessionID, pRpc.GetProtocolID(), pSendRpcData, 0))
                    {
                        return false;
                    }
                }
            }
            else
            {
                //检测是否为客户端类型RPC
                if (!m_pNetServerProcessor.GetProtocolInfoMgr().IsRpcClient(pRpc.GetProtocolID())) return false;
                CRpcTimer pRpcTimer = null;
                // Reply path: an unknown handle means the call already ended, so the reply is
                // ignored and reported as success.
                if (!m_oRpcTimerMgr.TryGetValue(rpcTag.GetRpcHandle(), out pRpcTimer)) return true;
                
                CData pRes = pRpc.GetRes();
                try
                {
                    roRecvStream.UnMarshal(pRes);
                }catch(Exception e)
                {
                    return false;
                }

                //尝试判断是否只用Lua处理
                object[] oLuaRes1 = null;
                bool bIsOnlyLua = false;
                // Same Lua-only check as _ProcessProtocol, but guarding the peer link's reply
                // handler, which also gets the timer's stored argument.
                if (!roRecvStream.eos())
                {
                    oLuaRes1 = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("IsOnlyLuaProcess", pRpc.GetProtocolID());
                    bIsOnlyLua = false;
                    if (oLuaRes1 != null && oLuaRes1.Length >= 1)
                    {
                        bIsOnlyLua = (bool)oLuaRes1[0];
                    }
                    if (!bIsOnlyLua)
                    {
                        m_pPeerLink.OnReplyRpc(pRpc, pRpcTimer.GetArg(), pRes);
                    }
                }
                else
                {
                    m_pPeerLink.OnReplyRpc(pRpc, pRpcTimer.GetArg(), pRes);
                }

                // Remaining bytes after the C# result are treated as an extended Lua reply that
                // starts with its own RPC tag; bIsOnlyLua is reused here to hold Lua's IsRpc
                // answer.
                if (!roRecvStream.eos())
                {
                    //判断是否为RPC类型
                    oLuaRes1 = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("IsRpc", pRpc.GetProtocolID());
                    bIsOnlyLua = false;
                    if (oLuaRes1 != null && oLuaRes1.Length >= 1)
                    {
                        bIsOnlyLua = (bool)oLuaRes1[0];
                    }
                    if (bIsOnlyLua)
                    {
                        CRpcTag oLuaRpcTag = new CRpcTag();
                        try
                        {
                            roRecvStream.UnMarshal(oLuaRpcTag);
                        }
                        catch (Exception e)
                        {
                            CLogProcessor.Instance("").LOG_CRI("_ProcessRpc, UnMarshal RpcTagLua Error:{0}", e.ToString());
                            return false;
                        }
                        try
                        {
                            oLuaRes1 = m_pNetServerProcessor.NetworkCallBack.CallLuaFunction("OnReplyExtendRpc", m_pNetServerProcessor.NetworkCallBack, m_pPeerLink.GetTcpLinkID(), pRpc.GetProtocolID(), roRecvStream, pRpcTimer.GetArg(), pRes);
                        }
                        catch (Exception e)
                        {
                            CLogProcessor.Instance("").LOG_CRI("_ProcessRpc, call OnReplyExtendRpc Error:{0}", e.ToString());
                        }
                    }
                }

                //Lua回调后尝试使用多Thread回调
                System.Collections.Generic.List<RpcHandlerDelegate> OnRpcDelegateList = m_pNetServerProcessor.ProtocolCfgMgr.GetRpcHandlerDelegate(pRpc.GetProtocolID());
                if (OnRpcDelegateList != null && OnRpcDelegateList.Count > 0)
                {
                    if (oLuaRes1 != null && oLuaRes1.Length > 1)
                    {
                        // The stored argument is cloned because Destructor below releases the
                        // timer's argument; the extra payload is the second value of the latest
                        // Lua call, when there is one.
                        RpcReplyMessage pRpcReplyMessage = new RpcReplyMessage(OnRpcDelegateList, pRpc.GetProtocolID(), pRpcTimer.GetArg().Clone(), pRes, oLuaRes1[1]);
                        GetNetServerProcessor().Dispatcher.PostMessage(pRpcReplyMessage);
                    }
                    else
                    {
                        RpcReplyMessage pRpcReplyMessage = new RpcReplyMessage(OnRpcDelegateList, pRpc.GetProtocolID(), pRpcTimer.GetArg().Clone(), pRes, null);
                        GetNetServerProcessor().Dispatcher.PostMessage(pRpcReplyMessage);
                    }
                }
                
                // Cleanup runs on every path that reached this point, including when
                // OnReplyExtendRpc threw.
                m_oRpcTimerMgr.Remove(rpcTag.GetRpcHandle());
                pRpcTimer.Destructor();
                m_pNetServerProcessor.RpcTimerCacheObjMgr.Release(pRpcTimer);
            }
            return true;
        }

        public bool StreamLink
        {
            get { return m_bStreamLink; }
        }
        public CPeerLink PeerLink
        {
            get { return m_pPeerLink; }
        }
        /// <summary>
        /// Exposes the live handle map and allows replacing it; a replacement changes what UnInit
        /// and later replies look up.
        /// </summary>
        public System.Collections.Generic.Dictionary<uint, CRpcTimer> RpcTimerMgr
        {
            get { return m_oRpcTimerMgr; }
            set { m_oRpcTimerMgr = value; }
        }
        /// <summary>
        /// Setting this moves where handle numbering continues; a value that collides with a
        /// pending handle makes the next call throw on Dictionary.Add.
        /// </summary>
        public uint CurMaxRpcTimerID {
            get { return m_dwCurMaxRpcTimerID; }
            set { m_dwCurMaxRpcTimerID = value; }
        }
    }
}
