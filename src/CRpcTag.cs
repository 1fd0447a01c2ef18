/*
 * Carries an RPC handle and a caller flag, packed together into one uint on the wire.
 */
namespace OBBENOR
{
    internal class CRpcTag : CData
    {
        public bool m_bIsCaller;
        public uint m_dwRpcHandle;

        public CRpcTag(bool bIsCaller = false, uint dwRpcHandle = 0)
        {
            m_bIsCaller = bIsCaller;
            m_dwRpcHandle = dwRpcHandle;
        }

        public override void Clear()
        {
            m_bIsCaller = false;
            m_dwRpcHandle = 0;
        }

        public override CData CreateData()
        {
            return new CRpcTag();
        }

        public override CData Clone()
        {
            return new CRpcTag()
            {
                m_bIsCaller = this.m_bIsCaller,
                m_dwRpcHandle = this.m_dwRpcHandle
            };
        }

        public bool GetIsCaller()
        {
            return m_bIsCaller;
        }

        public uint GetRpcHandle()
        {
            return m_dwRpcHandle;
        }

        public override COctetsStream Marshal(COctetsStream os)
        {
            if (m_bIsCaller)
            {
                // The caller flag travels in the high bit: caller handle 5 is written as
                // 0x80000005.
                os.Marshal(m_dwRpcHandle | 0x80000000);
            }
            else
            {
                os.Marshal(m_dwRpcHandle);
            }
            return os;
        }

        public override COctetsStream UnMarshal(COctetsStream os)
        {
            os.UnMarshal(ref m_dwRpcHandle);
            // Reading 0x80000005 gives caller true and handle 5; only the low 31 bits survive as
            // the handle, so handles of 0x80000000 and above do not round-trip.
            m_bIsCaller = (m_dwRpcHandle & 0x80000000) != 0;
            m_dwRpcHandle = m_dwRpcHandle & 0x7FFFFFFF;
            return os;
        }

        public override IStringBuilder MarshalString(IStringBuilder sb)
        {
            return sb;
        }
    }
}
