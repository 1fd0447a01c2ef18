/*
 * Contract for the session-level network layer. Init receives the dispatcher, callback, protocol
 * config, timer manager, stream and string builder, and UnInit releases them. Connections,
 * protocol sends and RPC calls are then addressed by tcp link ID, each send or call carrying a
 * protocol sequence number and a flag for whether the session must already be up. ProcessMessage
 * takes a count and returns how many items it handled. The handler registration members match
 * those of IProtocolCfgMgr, keyed by protocol or RPC ID.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace OBBENOR
{
	public interface INetServerProcessor
	{
		/// <summary>
		/// Returns a bool for success; every other member works with the objects passed in here, so
		/// Init comes first and UnInit pairs with it.
		/// </summary>
		bool Init(Dispatcher pDispatcher, INetworkCallBack pNetworkCallBack, IProtocolCfgMgr pProtocolCfgMgr,
			CTimerMgr pTimerMgr, COctetsStream pOctetsStream, IStringBuilder pStringBuilder, bool bNotProcessProtocol);

		void UnInit();

		// 外部主动申请连接
		/// <summary>
		/// 发起连接对端Session的接口
		/// </summary>
		uint SessionConnect(UInt64 qwSessionID, IPAddress dwIP,
							ushort wPort, uint dwMsecTimerOut,
							bool bCompress = false, bool bEncrypt = false, COctets oEncryptKey = null);

		// 外部直接关闭连接
		/// <summary>
		/// 关闭连接
		/// true: 关闭连接成功
		/// false: 关闭连接失败
		/// </summary>
		bool SessionCloseByTcpLinkID(uint dwTcpLinkID);

		/// <summary>
		/// linkid方式调关闭连接，不关SESSION
		/// true: 关闭连接成功
		/// false: 关闭连接失败
		/// </summary>
		bool Close(uint dwTcpLinkID);

		/// <summary>
		/// 发送协议
		/// true: 发送连接成功
		/// false: 发送连接失败
		/// </summary>

		bool Send(uint dwTcpLinkID, CProtocol roProtocol, uint dwPtcSeq, bool bNeedSessionSuccess);

		/// <summary>
		/// 直接RPCCALL的接口
		/// 返回值0：序列化失败
		/// 返回值非0: RPCLIST队列的ID
		/// </summary>
		uint CallRpc(uint dwTcpLinkID, uint dwRpcType, CData roArg, uint dwPtcSeq, uint dwOldRpcHandle, bool bNeedSessionSuccess);

		/// <summary>
		/// rpccall接口，走lua流
		/// 返回值0：序列化失败
		/// 返回值非0: RPCLIST队列的ID
		/// </summary>
		uint CallLuaRpc(uint dwTcpLinkID, uint dwRpcID, uint dwRpcTimeOut, string strRpcName, COctetsStream roOctetsStream, uint dwPtcSeq, uint dwOldRpcHandle, bool bNeedSessionSuccess);

		/// <summary>
		/// 延后回应对端调用的RPC（CRpc.DelayRpc），之后ReplyDelayRpc发送回应
		/// </summary>
		uint DelayRpc(uint dwRpcID, uint dwTcpLinkID, uint dwRpcHandle, uint dwTimeOut);
		bool ReplyDelayRpc(uint dwDelayRpcID, CData roRes);

		/// <summary>
		/// 返回处理的条数，用于判断进程是否处于繁忙状态。volatile的状态标量在这种场合下不能保证0延时得到通知，所以进程繁忙程度的判断往往需要查询一段时间之内的信息。
		/// </summary>
		/// <param name="dwCount"></param>
		/// <returns></returns>
		uint ProcessMessage(uint dwCount);

		/// <summary>
		/// Returns the reply wait time as a uint; the unit is not given here.
		/// </summary>
		uint GetPtcWaitReplyTime();

		/// <summary>
		/// This overload takes a protocol ID and an already serialized stream instead of a
		/// CProtocol, so the caller does the serialization.
		/// </summary>
		bool Send(uint dwTcpLinkID, uint dwPtcID, COctetsStream roOctetsStream, uint dwPtcSeq, bool bNeedSessionSuccess);

		void Print();

		/// <summary>
		/// Handlers are kept per protocol ID; Get returns a List, so several handlers can share one
		/// ID, and Remove takes the same delegate that Add was given.
		/// </summary>
		void AddProtocolHandlerDelegate(uint dwProtocolID, ProtocolHandlerDelegate oProtocolHandlerDelegate);
		void RemoveProtocolHandlerDelegate(uint dwProtocolID, ProtocolHandlerDelegate oProtocolHandlerDelegate);
		List<ProtocolHandlerDelegate> GetProtocolHandlerDelegate(uint dwProtocolID);
		/// <summary>
		/// Before-send and after-send handlers use SendProtocolHandlerDelegate and are kept apart
		/// from the receive handlers, each keyed by protocol ID.
		/// </summary>
		void AddBeforeSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		void RemoveBeforeSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		List<SendProtocolHandlerDelegate> GetBeforeSendProtocolHandlerDelegate(uint dwProtocolID);
		void AddAfterSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		void RemoveAfterSendProtocolHandlerDelegate(uint dwProtocolID, SendProtocolHandlerDelegate oProtocolHandlerDelegate);
		List<SendProtocolHandlerDelegate> GetAfterSendProtocolHandlerDelegate(uint dwProtocolID);

		/// <summary>
		/// RPC result handlers and RPC timeout handlers are registered separately, both keyed by
		/// RPC ID.
		/// </summary>
		void AddRpcHandlerDelegate(uint dwRpcID, RpcHandlerDelegate oRpcHandlerDelegate);
		void AddRpcTimeOutHandlerDelegate(uint dwRpcID, RpcTimeOutHandlerDelegate oRpcHandlerDelegate);
		void RemoveRpcHandlerDelegate(uint dwRpcID, RpcHandlerDelegate oRpcHandlerDelegate);
		void RemoveRpcTimeOutHandlerDelegate(uint dwRpcID, RpcTimeOutHandlerDelegate oRpcHandlerDelegate);
		List<RpcHandlerDelegate> GetRpcHandlerDelegate(uint dwRpcID);
		List<RpcTimeOutHandlerDelegate> GetRpcTimeOutHandlerDelegate(uint dwRpcID);

		/// <summary>
		/// Gives access to the protocol info manager this processor uses.
		/// </summary>
		CProtocolInfoMgr GetProtocolInfoMgr();
		/// <summary>
		/// Checks by protocol ID whether any handler is registered for it.
		/// </summary>
		bool HasHandlerDelegate(uint dwProtocolID);
	}
}
