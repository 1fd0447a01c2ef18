/*
 * Message of type 19 that describes a door: its position, size fields, angle, closed state,
 * dynamic block and door IDs, and two flags. It overrides only _Create.
 */
using System;

namespace OBBENOR {
	public class Message_DoorChange : Message {

		static public ushort MessageType = 19;
		public Single m_fX;
		public Single m_fY;
		public Single m_fLandScape;
		public Single m_fPortrait;
		public Single m_fAngle;
		public Boolean m_bIsClose;
		public UInt32 m_dwDynamicBlockID;
		public UInt32 m_dwDoorID;
		public bool m_bIsNeedVisual;
		public bool m_bIsTransferDoor;

		public override Message _Create() {
			return new Message_DoorChange();
		}

		public Message_DoorChange() : base((uint)MessageType) { }
	}
}
