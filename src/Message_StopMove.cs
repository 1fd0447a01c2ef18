/*
 * Message of type 16 that carries a unit with its position, face direction and previous move type;
 * Release clears the unit reference.
 */
using System;

namespace OBBENOR {
	public class Message_StopMove : Message {

		static public ushort MessageType = 16;
		public CUnitBase m_pUnitBase;
		public CFloatVector2 m_oCurPos;
		public Single m_fFaceDirection;
		public EMoveType m_oldMoveType;

		public override Message _Create() {
			return new Message_StopMove();
		}

		override public void Release() {
			m_pUnitBase = null;
		}

		public Message_StopMove() : base((uint)MessageType) { }
	}
}
