/*
 * Wire wrapper for an RPC message: a CRpcTag followed by a CData body, raw stream bytes, or both
 * if both are set. Marshal writes the tag, then the body, then the raw bytes; UnMarshal reads the
 * tag and fills the body only when one was assigned beforehand, and does not read raw bytes.
 */
namespace OBBENOR
{
    internal class CRpcData : CData
    {
        public CRpcTag m_oRpcTag;
        public CData m_pData;
        private COctetsStream m_oOctetsStream;

        public CRpcData()
        {
            m_oRpcTag = new CRpcTag();
            m_pData = null;
            m_oOctetsStream = null;
        }

        public override void Clear()
        {
            m_oRpcTag.Clear();
            m_pData = null;
            m_oOctetsStream = null;
        }

        public void Init(bool bIsCaller, uint dwRpcHandle, CData pData, COctetsStream roOctetsStream)
        {
            m_oRpcTag.m_bIsCaller = bIsCaller;
            m_oRpcTag.m_dwRpcHandle = dwRpcHandle;
            m_pData = pData;
            m_oOctetsStream = roOctetsStream;
        }

        public override CData CreateData()
        {
            CRpcData pTemp = new CRpcData();
            pTemp.Init(false, 0, null, null);
            return pTemp;
        }

        public override CData Clone()
        {
            // Clone copies the tag and body through their own Clone methods and copies the raw
            // bytes into a new stream, so the copy shares none of these objects with the original.
            CRpcData pTemp = new CRpcData();
            pTemp.Init(false, 0, null, null);
            if (m_oRpcTag != null) pTemp.m_oRpcTag = (CRpcTag)m_oRpcTag.Clone();
            if (m_pData != null) pTemp.m_pData = m_pData.Clone();
            if (m_oOctetsStream != null)
            {
                pTemp.m_oOctetsStream = new COctetsStream();
                pTemp.m_oOctetsStream.PushBack(m_oOctetsStream.Data(), m_oOctetsStream.Size());
            }
            return pTemp;
        }

        public override COctetsStream Marshal(COctetsStream os)
        {
            os.Marshal(m_oRpcTag);
            if (m_pData != null) os.Marshal(m_pData);
            if (m_oOctetsStream != null) os.PushBack(m_oOctetsStream.Data(), m_oOctetsStream.Size());
            return os;
        }

        public override COctetsStream UnMarshal(COctetsStream os)
        {
            os.UnMarshal(m_oRpcTag);
            // With m_pData null only the tag is read and the rest stays in the stream.
            if (m_pData != null) os.UnMarshal(m_pData);
            return os;
        }

        public override IStringBuilder MarshalString(IStringBuilder sb)
        {
            return sb;
        }
    }
}
