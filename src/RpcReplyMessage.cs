/*
 * Packages an RPC reply, meaning the protocol ID, the original argument, the result and extra
 * result data, with its handler list in a Message tagged E_CMID_RPCREPLY. OnProcess casts the
 * generic Message back and returns quietly on a wrong type or null list; otherwise it calls each
 * handler in order with the same four values.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class RpcReplyMessage : Message
    {
        private List<RpcHandlerDelegate> m_oVecRpcHandlerDelegate;
        private uint m_dwProtocolID;
        private object m_oArg;
        private object m_oRes;
        private object m_oExtendRes;

        public RpcReplyMessage(List<RpcHandlerDelegate> oVecRpcHandlerDelegate, uint dwProtocolID, object oArg,
            object oRes, object oExtendRes)
            : base((uint)E_COMMON_MESSAGEID.E_CMID_RPCREPLY)
        {
            this.m_oVecRpcHandlerDelegate = oVecRpcHandlerDelegate;
            m_dwProtocolID = dwProtocolID;
            m_oArg = oArg;
            m_oRes = oRes;
            m_oExtendRes = oExtendRes;
        }

        public static void OnProcess(Message msg)
        {
            RpcReplyMessage oCallerInfo = msg as RpcReplyMessage;
            if (oCallerInfo == null)
            {
                return;
            }

            if (oCallerInfo.m_oVecRpcHandlerDelegate == null)
            {
                return;
            }

            // Count is read again on each pass, so handlers added to the list during the loop are
            // also called.
            for (int i = 0; i < oCallerInfo.m_oVecRpcHandlerDelegate.Count; i++)
            {
                oCallerInfo.m_oVecRpcHandlerDelegate[i](oCallerInfo.m_dwProtocolID, oCallerInfo.m_oArg,
                                              oCallerInfo.m_oRes, oCallerInfo.m_oExtendRes);
            }
        }
    }
}
