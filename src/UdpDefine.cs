/*
 * Packet IDs of the UDP link (CPollUdpLinker): the connect handshake flags, the control packet IDs,
 * which lie at or below CPollUdpLinker.UDP_RESET_ID_COUNT, and the bit that marks a resent data
 * packet.
 */
namespace OBBENOR
{
	internal enum UDP_CONNECT_FLAG : ulong
	{
		UCF_REQ = 6,
		UCF_SUCCESS = 7,
	}

	internal enum UDP_DATA_PACKET_FLAG : ulong
	{
		UDPF_RESERVED = 0,
		UDPF_CONNECT = 1,
		UDPF_KEEP_LIVE = 2,
		UDPF_REQ_RESEND = 3,
		UDPF_HOLE_RESEND = 4,
		UDPF_RST = 5,
	}

	internal enum UDP_PACK_ID_FLAG : ulong
	{
		UPIF_RESEND_PACK = 0x8000000000000000,
	}
}
