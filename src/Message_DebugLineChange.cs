using System.Collections.Generic;

namespace OBBENOR {
    public class Message_DebugLineChange : Message {
        static public ushort MessageType = 20;
        public string m_strName;
        public List<line> m_oVecLine;    // null when the set of lines named m_strName is removed
        public int m_nColor;
        public double m_dHeight;

        override public void Release() {
            m_oVecLine = null;
        }

        public Message_DebugLineChange() : base((uint)MessageType) { }
    }
}
