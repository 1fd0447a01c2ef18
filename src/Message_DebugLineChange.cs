namespace OBBENOR {
    public class Message_DebugLineChange : Message {
        static public ushort MessageType = 20;
        public Message_DebugLineChange() : base((uint)MessageType) { }
    }
}
