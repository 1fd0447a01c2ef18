/*
 * Message of type 14 that carries a unit with its current position, face direction, move type and
 * subtype; Release clears only the unit reference.
 */
using System;

namespace OBBENOR {
	public class Message_StartMove : Message {

		static public ushort MessageType = 14;
		public CUnitBase m_pUnitBase;
		public CFloatVector2 m_oCurPos;
		public UInt32 m_dwMoveSubType;
		public Single m_fFaceDirection;
		public EMoveType m_eMoveType;

		public override Message _Create() {
			return new Message_StartMove();
		}

		public override void Release() {
			m_pUnitBase = null;
		}

		public Message_StartMove() : base((uint)MessageType) { }
	}
}
