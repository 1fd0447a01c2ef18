/*
 * Keep-alive protocol with no payload: it sets protocol ID 1 after the base constructor, marshals
 * nothing in either direction and does nothing in Process, so only the packet itself is sent and
 * received.
 */
namespace OBBENOR
{
    public class CPtcKeepLive : CProtocol
    {
        public CPtcKeepLive() : base(0)
        {
            m_dwProtocolID = 1;
        }

        public override void Clear()
        {
        }

        public override ushort GetProfileLevel()
        {
            return 3;
        }

        public override string GetName()
        {
            return "CPtcKeepLive";
        }

        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
        {
        }

        /// <summary>
        /// With no fields, Clone and CreateData both return a new empty instance.
        /// </summary>
        public override CData Clone()
        {
            return new CPtcKeepLive();
        }

        public override CData CreateData()
        {
            return new CPtcKeepLive();
        }

        public override COctetsStream Marshal(COctetsStream os)
        {
            return os;
        }

        public override COctetsStream UnMarshal(COctetsStream os)
        {
            return os;
        }

        public override IStringBuilder MarshalString(IStringBuilder sb)
        {
            return sb;
        }
    }
}
