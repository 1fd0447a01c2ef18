/*
 * Plain data holder for a UDP packet: an ID, a byte-stream buffer, and send and receive tick
 * counts.
 */
namespace OBBENOR
{
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    internal class CUdpDataPacket
    {
        public int m_nRecvTickCount;
        public int m_nSendTickCount;
        public COctetsStream m_oDataBuffer = new COctetsStream();
        public ulong m_qwUdpDataPacketID;
    }
}
