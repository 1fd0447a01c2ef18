/*
 * Dispatcher message types of the network layer: a received protocol, an RPC reply and an RPC
 * time-out, each handed to the caller's handlers on Dispatcher.Update. They stay below 10, where the
 * scene messages begin.
 */
namespace OBBENOR
{
	public enum E_COMMON_MESSAGEID
	{
		E_CMID_PROTOCOL = 1,
		E_CMID_RPCREPLY = 2,
		E_CMID_RPCTIMEOUT = 3,
	}
}
