/*
 * Holds protocol configuration: the protocol IDs that may be sent or received, the protocol and
 * RPC templates keyed by ID, and per-ID handler lists for receiving, before send, after send, RPC
 * results and RPC timeouts.
 */
using System.Collections.Generic;

namespace OBBENOR
{
	public interface IProtocolCfgMgr
	{
		/// <summary>
		/// The IDs come back in a SortedSet, so duplicates collapse into one entry and iteration
		/// runs in ascending ID order.
		/// </summary>
		SortedSet<uint> GetSendProtocolInfo();

		SortedSet<uint> GetRecvProtocolInfo();

		/// <summary>
		/// Templates are keyed by uint ID in a SortedDictionary, so iteration runs in ascending ID
		/// order.
		/// </summary>
		SortedDictionary<uint, CProtocol> GetAllProtocolTemplate();

		SortedDictionary<uint, CRpc> GetAllRpcTemplate();

		/// <summary>
		/// Add, Remove and Get work on a per-ID List, so one ID can hold several handlers.
		/// </summary>
		void AddProtocolHandlerDelegate(uint dwProtocolID, ProtocolHandlerDelegate oProtocolHandlerDelegate);
		void RemoveProtocolHandlerDelegate(uint dwProtocolID, ProtocolHandlerDelegate oProtocolHandlerDelegate);
		List<ProtocolHandlerDelegate> GetProtocolHandlerDelegate(uint dwProtocolID);
		void AddBeforeSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		void RemoveBeforeSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		List<SendProtocolHandlerDelegate> GetBeforeSendProtocolHandlerDelegate(uint dwProtocolID);
		void AddAfterSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		void RemoveAfterSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		List<SendProtocolHandlerDelegate> GetAfterSendProtocolHandlerDelegate(uint dwProtocolID);

		void AddRpcHandlerDelegate(uint dwRpcID, RpcHandlerDelegate oRpcHandlerDelegate);
		void AddRpcTimeOutHandlerDelegate(uint dwRpcID, RpcTimeOutHandlerDelegate oRpcHandlerDelegate);
		void RemoveRpcHandlerDelegate(uint dwRpcID, RpcHandlerDelegate oRpcHandlerDelegate);
		void RemoveRpcTimeOutHandlerDelegate(uint dwRpcID, RpcTimeOutHandlerDelegate oRpcHandlerDelegate);
		List<RpcHandlerDelegate> GetRpcHandlerDelegate(uint dwRpcID);
		List<RpcTimeOutHandlerDelegate> GetRpcTimeOutHandlerDelegate(uint dwRpcID);

		bool HasHandlerDelegate(uint dwProtocolID);
	}
}
