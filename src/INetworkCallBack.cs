/*
 * Callbacks the network layer raises into game code: session connect, reconnect and close results,
 * link-level connect and close, raw received bytes, sequence counters that decide whether a
 * received protocol runs, and Lua function calls. OnClose returns through an out flag whether the
 * link should be reconnected.
 */
using System;
using System.Net;

namespace OBBENOR
{
	public interface INetworkCallBack
	{
		/// <summary>
		/// 发起连接结果回调
		/// </summary>
		void OnSessionConnect(uint dwTcpLinkID, UInt64 qwSessionID);

		/// <summary>
		/// 重线回调（某一个session除了自己都收到连接重新建立的回调）
		/// </summary>
		void OnSessionReConnect(uint dwTcpLinkID, IPAddress dwIP, ushort wPort);

		/// <summary>
		/// 关闭session结果回调
		/// </summary>
		void OnSessionClose(uint dwTcpLinkID, UInt64 qwSessionID);

		/// <summary>
		/// 底层连接断开回调
		/// </summary>
		void OnClose(uint dwTcpLinkID, UInt64 qwSessionID, out bool bNeedReConnect);

		/// <summary>
		/// 底层连接结果返回
		/// </summary>
		void OnConnect(uint dwTcpLinkID, UInt64 qwSessionID, uint dwPtcSeq);

		/// <summary>
		/// 收到用户数据返回
		/// </summary>
		void OnRecvStream(uint dwTcpLinkID, byte[] strStream);

		/// <summary>
		/// 接收处理请求协议的序列化ID计数器界面
		/// </summary>
		void OnProcessPtcReqRecvSeq(uint dwTcpLinkID);

		/// <summary>
		/// 接收处理回复协议的序列化ID计数器界面
		/// </summary>
		void OnProcessPtcAckRecvSeq(uint dwTcpLinkID, uint dwPtcSeq);

		/// <summary>
		/// 获取下一个接收协议号界面
		/// </summary>
		uint GetPtcRecvSeq(uint dwTcpLinkID);

		/// <summary>
		/// 执行接收到的协议
		/// </summary>
		void OnRecvPtc();

		/// <summary>
		/// 是否执行接收到的协议
		/// </summary>
		bool CanRecvPtc(uint dwTcpLinkID, uint dwPtcSeq, out bool bHasRecv);
		/// <summary>
		/// 执行Lua回调执行的方法
		/// </summary>
		object[] CallLuaFunction(string strFuncName, params object[] oArgs);

		/// <summary>
		/// Returns the reconnect IP and port through out parameters, with the bool result saying
		/// whether an address was chosen.
		/// </summary>
		bool SelectReconnectAddress(out IPAddress oIPAddress, out ushort wPort);
	}
}
