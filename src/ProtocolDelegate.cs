/*
 * Handler signatures for received protocols and for RPC results, each given the ID plus untyped
 * payload objects.
 */
namespace OBBENOR
{
	public delegate void ProtocolHandlerDelegate(uint dwProtocolID, object oProtocol, object oExtendProtocol);
	public delegate void RpcHandlerDelegate(uint dwProtocolID, object oArg, object oRes, object oExtendRes);
	public delegate void SendProtocolHandlerDelegate(uint dwProtocolID, object oProtocol);
}
