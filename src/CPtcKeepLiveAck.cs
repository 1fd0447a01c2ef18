/*
 * Payload-free protocol shaped like CPtcKeepLive except for protocol ID 8, set after the base
 * constructor; Marshal, UnMarshal and MarshalString pass their argument back untouched and Process
 * does nothing.
 */
namespace OBBENOR
{
    public class CPtcKeepLiveAck : CProtocol
    {
        public CPtcKeepLiveAck() : base(0)
        {
            m_dwProtocolID = 8;
        }

        public override ushort GetProfileLevel()
        {
            return 3;
        }

        public override string GetName()
        {
            return "CPtcKeepLiveAck";
        }

        public override void Clear()
        {
        }

        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
        {
        }

        /// <summary>
        /// Clone and CreateData return new instances because there is no state to copy.
        /// </summary>
        public override CData Clone()
        {
            return new CPtcKeepLiveAck();
        }

        public override CData CreateData()
        {
            return new CPtcKeepLiveAck();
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
