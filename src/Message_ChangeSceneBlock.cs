/*
 * Message of type 21 that carries a scene block change as a single string.
 */
namespace OBBENOR {
	public class Message_ChangeSceneBlock : Message {

		static public ushort MessageType = 21;
		public string m_strMsg;

		public override Message _Create() {
			return new Message_ChangeSceneBlock();
		}

		public Message_ChangeSceneBlock() : base((uint)MessageType) { }
	}
}
