/*
 * Message of type 11 that carries a unit whose addition to a scene is starting, plus one flag;
 * Release clears the unit reference.
 */
using System;

namespace OBBENOR {
	public class Message_StartAddUnitToScene : Message {

		static public ushort MessageType = 11;
		public CUnitBase m_pUnitBase;
		public Boolean m_bSelfAccountCurUnit;

		public override Message _Create() {
			return new Message_StartAddUnitToScene();
		}

		public override void Release() {
			m_pUnitBase = null;
		}

		public Message_StartAddUnitToScene() : base((uint)MessageType) { }
	}
}
