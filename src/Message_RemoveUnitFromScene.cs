/*
 * Message of type 13 that carries a unit removed from a scene, an animation ID and two flags;
 * Release clears only the unit reference.
 */
using System;

namespace OBBENOR {
	public class Message_RemoveUnitFromScene : Message {

		static public ushort MessageType = 13;
		public CUnitBase m_pUnitBase;
		public Boolean m_bSelfAccountCurUnit;
		public Int32 m_nAniID;
		public bool m_bRemoveByView;

		public override Message _Create() {
			return new Message_RemoveUnitFromScene();
		}

		public override void Release() {
			m_pUnitBase = null;
		}

		public Message_RemoveUnitFromScene() : base((uint)MessageType) { }
	}
}
