/*
 * Message of type 12 that carries a unit added to a scene plus two flags; Release clears the unit
 * reference.
 */
using System;

namespace OBBENOR {
    public class Message_AddUnitToScene : Message {

		static public ushort MessageType = 12;
		public CUnitBase m_pUnitBase;
		public Boolean m_bSelfAccountCurUnit;
		public bool m_bAddByView;

		public override Message _Create() {
			return new Message_AddUnitToScene();
		}

		override public void Release() {
			m_pUnitBase = null;
		}

		public Message_AddUnitToScene() : base((uint)MessageType) { }
	}
}
