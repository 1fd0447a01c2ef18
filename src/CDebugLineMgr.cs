/*
 * Debug lines of the current scene (block outlines and the like, in metres): each named set that
 * is added or removed is handed on to the scene's caller as a Message_DebugLineChange posted on
 * the scene's dispatcher. The scene registers itself in m_pScene on Init and clears it on UnInit;
 * without a scene nothing is posted.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class CDebugLineMgr
    {
        private static CDebugLineMgr sm_pInstance = new CDebugLineMgr();

        public CSceneBase m_pScene;

        public static CDebugLineMgr Instance()
        {
            return sm_pInstance;
        }

        public void AddLine(string strName, List<line> oVecLine, int nColor, double dHeight)
        {
            _Post(strName, oVecLine, nColor, dHeight);
        }

        public void RemoveLine(string strName)
        {
            _Post(strName, null, 0, 0);
        }

        private void _Post(string strName, List<line> oVecLine, int nColor, double dHeight)
        {
            if (m_pScene == null)
            {
                return;
            }
            Message_DebugLineChange oMsg = m_pScene.SceneCallBack.MessageDispatcher().CreateMessage<Message_DebugLineChange>();
            oMsg.m_strName = strName;
            oMsg.m_oVecLine = oVecLine;
            oMsg.m_nColor = nColor;
            oMsg.m_dHeight = dHeight;
            m_pScene.SceneCallBack.MessageDispatcher().PostMessage(oMsg);
        }
    }
}
