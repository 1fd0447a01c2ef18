/*
 * Network half of the example, as a game client: its INetworkCallBack, an IProtocolCfgMgr with one
 * protocol (CPtcChat, 100) and one RPC (CRpcEcho, 101), and an IStringBuilder subclass. It opens a
 * session to the stand-in game server, sends the protocol, prints what comes back, calls the RPC,
 * prints the reply and closes the session. Start the server first:
 *   dotnet run --project stubs/GameServer -- 7000 101
 *   dotnet run --project examples/Example -- net 127.0.0.1 7000
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using OBBENOR;

namespace OBBENOR.Example
{
	/// <summary>
	/// Payload of the echo RPC, used for both its argument and its result; Marshal and UnMarshal
	/// must handle the same fields in the same order for the text to survive a round trip.
	/// </summary>
	public class CChatText : CData
	{
		public string m_strText = "";
		public override CData CreateData() { return new CChatText(); }
		public override CData Clone() { return new CChatText { m_strText = m_strText }; }
		public override COctetsStream Marshal(COctetsStream os) { return os.Marshal(m_strText); }
		public override COctetsStream UnMarshal(COctetsStream os) { return os.UnMarshal(ref m_strText); }
		public override void Clear() { m_strText = ""; }
		public override IStringBuilder MarshalString(IStringBuilder sb) { return sb.Marshal(m_strText); }
	}

	/// <summary>
	/// Protocol 100; the number given to the base constructor must match the key under which
	/// CExampleProtocolCfgMgr registers its template and the IDs in its send and receive sets.
	/// </summary>
	public class CPtcChat : CProtocol
	{
		public string m_strText = "";
		public CPtcChat() : base(100) { }
		public override string GetName() { return "CPtcChat"; }
		/// <summary>
		/// Runs when protocol 100 comes back on the link. It casts the callback to
		/// CExampleNetworkCallBack, so it works only with the callback from NetworkExample.Run, and
		/// it raises m_nStep from 1 to 2, which makes the loop there call the RPC.
		/// </summary>
		public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{
			CExampleNetworkCallBack oCallBack = (CExampleNetworkCallBack)pNetworkCallBack;
			Console.WriteLine("link {0}: protocol {1} came back: \"{2}\" (profile text: {3})", dwTcpLinkID, GetName(), m_strText, oCallBack.m_oStringBuilder);
			oCallBack.m_nStep++;
		}
		public override CData CreateData() { return new CPtcChat(); }
		public override CData Clone() { return new CPtcChat { m_strText = m_strText }; }
		public override COctetsStream Marshal(COctetsStream os) { return os.Marshal(m_strText); }
		public override COctetsStream UnMarshal(COctetsStream os) { return os.UnMarshal(ref m_strText); }
		public override void Clear() { m_strText = ""; }
		public override IStringBuilder MarshalString(IStringBuilder sb) { return sb.Marshal(m_strText); }
	}

	/// <summary>
	/// RPC 101 whose argument and result templates are both CChatText; OnReply and OnTimeOut cast
	/// the callback and the data to the example types.
	/// </summary>
	public class CRpcEcho : CRpc
	{
		public CRpcEcho() : base(101, new CChatText(), new CChatText()) { }
		public override string GetName() { return "CRpcEcho"; }
		public override CRpc Create() { return new CRpcEcho(); }
		public override uint GetTimeOut() { return 3000; }
		public override void OnCall(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg, CData roRes) { }
		/// <summary>
		/// Prints argument and result and moves m_nStep from 2 to 3, which makes the loop close the
		/// session.
		/// </summary>
		public override void OnReply(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg, CData roRes)
		{
			Console.WriteLine("link {0}: RPC {1}(\"{2}\") replied \"{3}\"", dwTcpLinkID, GetName(), ((CChatText)roArg).m_strText, ((CChatText)roRes).m_strText);
			((CExampleNetworkCallBack)pNetworkCallBack).m_nStep++;
		}
		/// <summary>
		/// Setting m_nStep to -1 ends the loop in Run at once, which then prints failure and
		/// returns 1.
		/// </summary>
		public override void OnTimeOut(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg)
		{
			Console.WriteLine("link {0}: RPC {1} timed out", dwTcpLinkID, GetName());
			((CExampleNetworkCallBack)pNetworkCallBack).m_nStep = -1;
		}
	}

	/// <summary>
	/// Adds nothing to IStringBuilder; one instance is held by the callback and also handed to the
	/// processor's Init.
	/// </summary>
	public class CExampleStringBuilder : IStringBuilder
	{
	}

	/// <summary>
	/// Holds the state that drives NetworkExample.Run: m_nStep is 0 before connect, 1 once
	/// connected, 2 after the protocol returns, 3 after the RPC reply, 4 after the close, and -1 on
	/// failure.
	/// </summary>
	public class CExampleNetworkCallBack : INetworkCallBack
	{
		public int m_nStep;
		public IStringBuilder m_oStringBuilder = new CExampleStringBuilder();

		/// <summary>
		/// Raises m_nStep from 0 to 1, which lets the loop send the chat protocol.
		/// </summary>
		public void OnSessionConnect(uint dwTcpLinkID, UInt64 qwSessionID) { Console.WriteLine("link {0}: session {1} connected", dwTcpLinkID, qwSessionID); m_nStep++; }
		/// <summary>
		/// A close with session ID 0 counts as failure (-1); any other close moves the step on,
		/// from 3 to 4 after the loop's own close.
		/// </summary>
		public void OnSessionClose(uint dwTcpLinkID, UInt64 qwSessionID) { Console.WriteLine("link {0}: session {1} closed", dwTcpLinkID, qwSessionID); m_nStep = qwSessionID == 0 ? -1 : m_nStep + 1; }
		public void OnSessionReConnect(uint dwTcpLinkID, IPAddress dwIP, ushort wPort) { }
		/// <summary>
		/// Reconnecting is refused, so a dropped link stays closed.
		/// </summary>
		public void OnClose(uint dwTcpLinkID, UInt64 qwSessionID, out bool bNeedReConnect) { bNeedReConnect = false; }
		public void OnConnect(uint dwTcpLinkID, UInt64 qwSessionID, uint dwPtcSeq) { }
		public void OnRecvStream(uint dwTcpLinkID, byte[] strStream) { }
		public void OnProcessPtcReqRecvSeq(uint dwTcpLinkID) { }
		public void OnProcessPtcAckRecvSeq(uint dwTcpLinkID, uint dwPtcSeq) { }
		public uint GetPtcRecvSeq(uint dwTcpLinkID) { return 0; }
		public void OnRecvPtc() { }
		public bool CanRecvPtc(uint dwTcpLinkID, uint dwPtcSeq, out bool bHasRecv) { bHasRecv = false; return true; }
		public object[] CallLuaFunction(string strFuncName, params object[] oArgs) { return null; }
		public bool SelectReconnectAddress(out IPAddress oIPAddress, out ushort wPort) { oIPAddress = null; wPort = 0; return false; }
	}

	/// <summary>
	/// Configuration for the processor; the IDs in the send and receive sets must match the
	/// template maps and the IDs the protocol and RPC classes pass to their base constructors.
	/// </summary>
	public class CExampleProtocolCfgMgr : IProtocolCfgMgr
	{
		private SortedDictionary<uint, CProtocol> m_oMapProtocol = new SortedDictionary<uint, CProtocol> { { 100, new CPtcChat() } };
		private SortedDictionary<uint, CRpc> m_oMapRpc = new SortedDictionary<uint, CRpc> { { 101, new CRpcEcho() } };

		public SortedSet<uint> GetSendProtocolInfo() { return new SortedSet<uint> { 100, 101 }; }
		public SortedSet<uint> GetRecvProtocolInfo() { return new SortedSet<uint> { 100 }; }
		/// <summary>
		/// Returns the same dictionary object on every call, while the set getters build a new set
		/// each time.
		/// </summary>
		public SortedDictionary<uint, CProtocol> GetAllProtocolTemplate() { return m_oMapProtocol; }
		public SortedDictionary<uint, CRpc> GetAllRpcTemplate() { return m_oMapRpc; }

		// The example registers no handlers.
		public void AddProtocolHandlerDelegate(uint dwID, ProtocolHandlerDelegate o) { }
		public void RemoveProtocolHandlerDelegate(uint dwID, ProtocolHandlerDelegate o) { }
		public List<ProtocolHandlerDelegate> GetProtocolHandlerDelegate(uint dwID) { return null; }
		public void AddBeforeSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { }
		public void RemoveBeforeSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { }
		public List<SendProtocolHandlerDelegate> GetBeforeSendProtocolHandlerDelegate(uint dwID) { return null; }
		public void AddAfterSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { }
		public void RemoveAfterSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { }
		public List<SendProtocolHandlerDelegate> GetAfterSendProtocolHandlerDelegate(uint dwID) { return null; }
		public void AddRpcHandlerDelegate(uint dwID, RpcHandlerDelegate o) { }
		public void AddRpcTimeOutHandlerDelegate(uint dwID, RpcTimeOutHandlerDelegate o) { }
		public void RemoveRpcHandlerDelegate(uint dwID, RpcHandlerDelegate o) { }
		public void RemoveRpcTimeOutHandlerDelegate(uint dwID, RpcTimeOutHandlerDelegate o) { }
		public List<RpcHandlerDelegate> GetRpcHandlerDelegate(uint dwID) { return null; }
		public List<RpcTimeOutHandlerDelegate> GetRpcTimeOutHandlerDelegate(uint dwID) { return null; }
		public bool HasHandlerDelegate(uint dwID) { return false; }
	}

	public static class NetworkExample
	{
		/// <summary>
		/// Gets the whole argument array: args[0] is the mode picked by Program, args[1] an
		/// optional address, args[2] an optional port. IPAddress.Parse and ushort.Parse throw on
		/// bad input, e.g. port 70000 exceeds ushort and throws OverflowException.
		/// </summary>
		public static int Run(string[] args)
		{
			IPAddress oAddress = args.Length > 1 ? IPAddress.Parse(args[1]) : IPAddress.Loopback;
			ushort wPort = args.Length > 2 ? ushort.Parse(args[2]) : (ushort)7000;

			CExampleNetworkCallBack oCallBack = new CExampleNetworkCallBack();
			Dispatcher oDispatcher = new Dispatcher(16);
			CTimerMgr oTimerMgr = new CTimerMgr();
			// The timer manager is started and later updated from the same Environment.TickCount64
			// clock, so its times stay on one scale.
			oTimerMgr.Init((ulong)Environment.TickCount64);
			INetServerProcessor pProcessor = NetServer.CreateNetServerProcessor();
			// On failure Run returns 1 at once, without calling UnInit.
			if (!pProcessor.Init(oDispatcher, oCallBack, new CExampleProtocolCfgMgr(), oTimerMgr, new COctetsStream(), oCallBack.m_oStringBuilder, false))
			{
				Console.WriteLine("network init failed");
				return 1;
			}

			// The returned link ID is what every later Send, CallRpc and close names.
			uint dwLinkID = pProcessor.SessionConnect(0, oAddress, wPort, 3000);
			Console.WriteLine("connecting to {0}:{1}, link {2}", oAddress, wPort, dwLinkID);
			// Each tick as a game loop does it; each step waits for the callback that ends the one before.
			int nSentStep = 0;
			Stopwatch oWatch = Stopwatch.StartNew();
			// Runs while the step is 0 to 3 and under 10 seconds have passed; reaching 4 or -1
			// ends it, and running out of time leaves the step below 4, which Run reports as
			// failure.
			while (oCallBack.m_nStep >= 0 && oCallBack.m_nStep < 4 && oWatch.ElapsedMilliseconds < 10000)
			{
				// Each tick updates timers, then lets the processor handle incoming messages, then
				// runs the dispatcher, and only then checks the step.
				oTimerMgr.Update((ulong)Environment.TickCount64);
				pProcessor.ProcessMessage(0);
				oDispatcher.Update();
				// nSentStep records the last action taken, so each action runs on one tick only,
				// although m_nStep keeps its value for many ticks until the next callback.
				if (oCallBack.m_nStep == 1 && nSentStep < 1)
				{
					pProcessor.Send(dwLinkID, new CPtcChat { m_strText = "hello from the example" }, 0, true);
					nSentStep = 1;
				}
				else if (oCallBack.m_nStep == 2 && nSentStep < 2)
				{
					// Calls RPC 101, which must have a template in GetAllRpcTemplate; the reply
					// arrives through CRpcEcho.OnReply.
					pProcessor.CallRpc(dwLinkID, 101, new CChatText { m_strText = "echo this" }, 0, 0, true);
					nSentStep = 2;
				}
				else if (oCallBack.m_nStep == 3 && nSentStep < 3)
				{
					// Closing from this side leads to OnSessionClose, which moves the step to 4
					// unless the reported session ID is 0.
					pProcessor.SessionCloseByTcpLinkID(dwLinkID);
					nSentStep = 3;
				}
				Thread.Sleep(1);
			}
			pProcessor.UnInit();
			Console.WriteLine(oCallBack.m_nStep == 4 ? "done" : "failed (is the stand-in game server running?)");
			// Exit code 0 only when all four steps finished.
			return oCallBack.m_nStep == 4 ? 0 : 1;
		}
	}
}
