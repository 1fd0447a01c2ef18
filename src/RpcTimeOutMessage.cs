/*
 * Packages a timed-out RPC's protocol ID and argument with its handlers in a Message tagged
 * E_CMID_RPCTIMEOUT. OnProcess returns on a wrong type or null list, and otherwise calls each
 * handler in order with those two values.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class RpcTimeOutMessage : Message
    {
        private List<RpcTimeOutHandlerDelegate> m_oVecRpcHandlerDelegate;
        private uint m_dwProtocolID;
        private object m_oArg;

        public RpcTimeOutMessage(List<RpcTimeOutHandlerDelegate> oVecRpcHandlerDelegate, uint dwProtocolID, object oArg)
            : base((uint)E_COMMON_MESSAGEID.E_CMID_RPCTIMEOUT)
        {
            this.m_oVecRpcHandlerDelegate = oVecRpcHandlerDelegate;
            m_dwProtocolID = dwProtocolID;
            m_oArg = oArg;
        }

        public static void OnProcess(Message msg)
        {
            RpcTimeOutMessage oCallerInfo = msg as RpcTimeOutMessage;
            if (oCallerInfo == null)
            {
                return;
            }

            if (oCallerInfo.m_oVecRpcHandlerDelegate == null)
            {
                return;
            }

            for (int i = 0; i < oCallerInfo.m_oVecRpcHandlerDelegate.Count; i++)
            {
                // No result is passed, only the ID and the original argument.
                oCallerInfo.m_oVecRpcHandlerDelegate[i](oCallerInfo.m_dwProtocolID, oCallerInfo.m_oArg);
            }
        }
    }
}
