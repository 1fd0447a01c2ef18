/*
 * Message of type 22 that pairs a unit with an X/Y position; Release clears the unit reference but
 * keeps the coordinates.
 */
namespace OBBENOR {
	public class Message_CorrectByBlockCentor : Message {

		static public ushort MessageType = 22;
		public CUnitBase m_pUnitBase;
		public float m_fX;
		public float m_fY;

		public override Message _Create() {
			return new Message_CorrectByBlockCentor();
		}

		override public void Release() {
			m_pUnitBase = null;
		}

		public Message_CorrectByBlockCentor() : base((uint)MessageType) { }
	}
}
