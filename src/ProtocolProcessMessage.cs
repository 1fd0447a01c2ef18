/*
 * Carries one received protocol object and its extra data, together with the handlers to call,
 * inside a Message tagged E_CMID_PROTOCOL. The static OnProcess takes a generic Message and
 * ignores anything that is not this type or has no handler list. Otherwise it calls each handler
 * in list order with the same protocol ID and objects.
 */
using System.Collections.Generic;

namespace OBBENOR
{

    public class ProtocolProcessMessage : Message
    {
        private List<ProtocolHandlerDelegate> m_oVecProtocolHandlerDelegate;
        private uint m_dwProtocolID;
        private object m_oProtocol;
        private object m_oExtendProtocol;

        public ProtocolProcessMessage(List<ProtocolHandlerDelegate> oVecProtocolHandlerDelegate, uint dwProtocolID,
                                      object oProtocol, object oExtendProtocol)
            : base((uint) E_COMMON_MESSAGEID.E_CMID_PROTOCOL)
        {
            // The list is kept by reference, so changes made to it before processing change which
            // handlers run.
            m_oVecProtocolHandlerDelegate = oVecProtocolHandlerDelegate;
            m_dwProtocolID = dwProtocolID;
            m_oProtocol = oProtocol;
            m_oExtendProtocol = oExtendProtocol;
        }

        public static void OnProcess(Message msg)
        {
            ProtocolProcessMessage oCallerInfo = msg as ProtocolProcessMessage;
            if (oCallerInfo == null)
            {
                return;
            }

            if (oCallerInfo.m_oVecProtocolHandlerDelegate == null)
            {
                return;
            }

            // An exception from a handler ends the loop, so later handlers in the list are not
            // called.
            for (int i = 0; i < oCallerInfo.m_oVecProtocolHandlerDelegate.Count; i++)
            {
                oCallerInfo.m_oVecProtocolHandlerDelegate[i](oCallerInfo.m_dwProtocolID, oCallerInfo.m_oProtocol,
                                                             oCallerInfo.m_oExtendProtocol);
            }
        }
    }
}
