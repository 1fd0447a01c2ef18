/*
 * Mark a protocol's send or receive direction and an RPC's client or server side; 0 is invalid in
 * both enums.
 */
namespace OBBENOR
{
	internal enum EProtocolFlag
	{
		EPF_INVALID = 0,
		EPF_CAN_SEND,
		EPF_CAN_RECV,
	}

	internal enum ERpcFlag
	{
		ERF_INVALID = 0,
		ERF_CLIENT,
		ERF_SERVER,
	}
}
