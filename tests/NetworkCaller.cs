/*
 * The caller's side of the network tests, as a game hands it to the library: INetworkCallBack that
 * records what reaches it, IProtocolCfgMgr with the test templates, an IStringBuilder subclass, and
 * a client that ticks the processor the way a game loop does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OBBENOR;

namespace OBBENOR.Tests
{
	/// <summary>
	/// Carries one uint through the library's data interface. Marshal and UnMarshal move only that
	/// field through the COctetsStream. CreateData hands back a zeroed instance to be filled, and
	/// Clone copies the value. Every CRpcTest uses it as both argument and result, which is why the
	/// RPC callbacks can cast freely.
	/// </summary>
	public class CTestValue : CData
	{
		public uint m_dwValue;
		public CTestValue(uint dwValue = 0) { m_dwValue = dwValue; }
		public override CData CreateData() { return new CTestValue(); }
		public override CData Clone() { return new CTestValue(m_dwValue); }
		public override COctetsStream Marshal(COctetsStream os) { return os.Marshal(m_dwValue); }
		public override COctetsStream UnMarshal(COctetsStream os) { os.UnMarshal(ref m_dwValue); return os; }
		public override void Clear() { m_dwValue = 0; }
		public override IStringBuilder MarshalString(IStringBuilder sb) { return sb.Marshal(m_dwValue); }
	}

	// Game protocol 100, echoed by the stand-in.
	public class CPtcTest : CProtocol
	{
		public const uint ID = 100;
		public uint m_dwValue;
		public CPtcTest(uint dwValue = 0) : base(ID) { m_dwValue = dwValue; }
		public override string GetName() { return "CPtcTest"; }
		/// <summary>
		/// The cast means this protocol needs a processor set up with CTestNetworkCallBack. The
		/// tests look for the "Process n" line next to the handler's own line.
		/// </summary>
		public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID) { ((CTestNetworkCallBack)pNetworkCallBack).m_oVecLog.Add("Process " + m_dwValue); }
		public override CData CreateData() { return new CPtcTest(); }
		public override CData Clone() { return new CPtcTest(m_dwValue); }
		public override COctetsStream Marshal(COctetsStream os) { return os.Marshal(m_dwValue); }
		public override COctetsStream UnMarshal(COctetsStream os) { os.UnMarshal(ref m_dwValue); return os; }
		public override void Clear() { m_dwValue = 0; }
		public override IStringBuilder MarshalString(IStringBuilder sb) { return sb.Marshal(m_dwValue); }
	}

	// RPC the client calls (101 answered by the stand-in, 103 and 104 left unanswered) or serves (102).
	public class CRpcTest : CRpc
	{
		/// <summary>
		/// One class serves four RPC ids. The id alone picks the timeout and the name, so Create
		/// must carry it into each new instance.
		/// </summary>
		public const uint CALL_ID = 101, SERVE_ID = 102, IGNORED_ID = 103, SLOW_ID = 104;
		public CRpcTest(uint dwID) : base(dwID, new CTestValue(), new CTestValue()) { }
		public override string GetName() { return "CRpcTest" + GetProtocolID(); }
		public override CRpc Create() { return new CRpcTest(GetProtocolID()); }
		/// <summary>
		/// Example: IGNORED_ID gets 200 ms, so "OnTimeOut 6" shows up well inside WaitUntil's 5000
		/// ms limit. SLOW_ID gets 3000 ms, and every other id gets 5000 ms.
		/// </summary>
		public override uint GetTimeOut() { return GetProtocolID() == IGNORED_ID ? 200u : GetProtocolID() == SLOW_ID ? 3000u : 5000u; }
		public override void OnTimeOut(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg)
		{
			((CTestNetworkCallBack)pNetworkCallBack).m_oVecLog.Add("OnTimeOut " + ((CTestValue)roArg).m_dwValue);
		}
		/// <summary>
		/// Logs the argument, then the result. The call test expects "OnReply 5 5" for an argument
		/// of 5, so the server is expected to answer with the same value.
		/// </summary>
		public override void OnReply(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg, CData roRes)
		{
			((CTestNetworkCallBack)pNetworkCallBack).m_oVecLog.Add("OnReply " + ((CTestValue)roArg).m_dwValue + " " + ((CTestValue)roRes).m_dwValue);
		}
		// Answers arg + 1, or defers the answer while the callback asks for it.
		public override void OnCall(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID, CData roArg, CData roRes)
		{
			// Example: an argument of 21 gives a result of 22, which the server reads back.
			CTestNetworkCallBack oCallBack = (CTestNetworkCallBack)pNetworkCallBack;
			oCallBack.m_oVecLog.Add("OnCall " + ((CTestValue)roArg).m_dwValue);
			// When the test sets m_bDelayCall, the id from DelayRpc is kept for ReplyDelayRpc.
			// Returning early leaves roRes unset, and the test expects no answer to reach the
			// server until ReplyDelayRpc runs.
			if (oCallBack.m_bDelayCall)
			{
				oCallBack.m_dwDelayRpcID = DelayRpc(5000);
				return;
			}
			((CTestValue)roRes).m_dwValue = ((CTestValue)roArg).m_dwValue + 1;
		}
	}

	/// <summary>
	/// Adds nothing; it is passed to Init as the string builder.
	/// </summary>
	public class CTestStringBuilder : IStringBuilder
	{
	}

	public class CTestNetworkCallBack : INetworkCallBack
	{
		/// <summary>
		/// Every callback appends one fixed-format line here. WaitFor matches whole lines exactly,
		/// so changing a format means changing the tests' strings too.
		/// </summary>
		public List<string> m_oVecLog = new List<string>();
		/// <summary>
		/// Set by a test before the peer's call; OnCall reads it.
		/// </summary>
		public bool m_bDelayCall;
		/// <summary>
		/// Written by OnCall when it defers; the test passes it to ReplyDelayRpc.
		/// </summary>
		public uint m_dwDelayRpcID;
		/// <summary>
		/// By default it returns null for every name. The Lua test swaps in a function that answers
		/// by name.
		/// </summary>
		public Func<string, object[], object[]> m_oLua = (strName, oArgs) => null;

		/// <summary>
		/// Holds the id from the latest OnSessionConnect, overwritten on each connect.
		/// </summary>
		public ulong m_qwSessionID;
		/// <summary>
		/// Returned through OnClose as bNeedReConnect.
		/// </summary>
		public bool m_bReconnect;
		/// <summary>
		/// Paired with loopback in SelectReconnectAddress.
		/// </summary>
		public ushort m_wReconnectPort;

		public void OnSessionConnect(uint dwTcpLinkID, UInt64 qwSessionID) { m_qwSessionID = qwSessionID; m_oVecLog.Add("OnSessionConnect " + dwTcpLinkID); }
		public void OnSessionReConnect(uint dwTcpLinkID, IPAddress dwIP, ushort wPort) { m_oVecLog.Add("OnSessionReConnect " + dwTcpLinkID); }
		/// <summary>
		/// Includes the session id. A refused connect is expected to log 0 here.
		/// </summary>
		public void OnSessionClose(uint dwTcpLinkID, UInt64 qwSessionID) { m_oVecLog.Add("OnSessionClose " + dwTcpLinkID + " " + qwSessionID); }
		public void OnClose(uint dwTcpLinkID, UInt64 qwSessionID, out bool bNeedReConnect) { bNeedReConnect = m_bReconnect; m_oVecLog.Add("OnClose " + dwTcpLinkID + " " + qwSessionID); }
		public void OnConnect(uint dwTcpLinkID, UInt64 qwSessionID, uint dwPtcSeq) { m_oVecLog.Add("OnConnect " + dwTcpLinkID + " " + qwSessionID); }
		/// <summary>
		/// The received bytes are logged as hex.
		/// </summary>
		public void OnRecvStream(uint dwTcpLinkID, byte[] strStream) { m_oVecLog.Add("OnRecvStream " + dwTcpLinkID + " " + Convert.ToHexString(strStream)); }
		/// <summary>
		/// These sequence hooks track nothing. CanRecvPtc accepts every protocol with bHasRecv
		/// false, and GetPtcRecvSeq always reports 0.
		/// </summary>
		public void OnProcessPtcReqRecvSeq(uint dwTcpLinkID) { }
		public void OnProcessPtcAckRecvSeq(uint dwTcpLinkID, uint dwPtcSeq) { }
		public uint GetPtcRecvSeq(uint dwTcpLinkID) { return 0; }
		public void OnRecvPtc() { }
		public bool CanRecvPtc(uint dwTcpLinkID, uint dwPtcSeq, out bool bHasRecv) { bHasRecv = false; return true; }
		public object[] CallLuaFunction(string strFuncName, params object[] oArgs) { return m_oLua(strFuncName, oArgs); }
		/// <summary>
		/// Always succeeds, always with loopback.
		/// </summary>
		public bool SelectReconnectAddress(out IPAddress oIPAddress, out ushort wPort) { oIPAddress = IPAddress.Loopback; wPort = m_wReconnectPort; return true; }
	}

	public class CTestProtocolCfgMgr : IProtocolCfgMgr
	{
		/// <summary>
		/// Templates are keyed by protocol id; only id 100 has a protocol template.
		/// </summary>
		private SortedDictionary<uint, CProtocol> m_oMapProtocol = new SortedDictionary<uint, CProtocol> { { CPtcTest.ID, new CPtcTest() } };
		private SortedDictionary<uint, CRpc> m_oMapRpc = new SortedDictionary<uint, CRpc>
		{
			{ CRpcTest.CALL_ID, new CRpcTest(CRpcTest.CALL_ID) }, { CRpcTest.SERVE_ID, new CRpcTest(CRpcTest.SERVE_ID) }, { CRpcTest.IGNORED_ID, new CRpcTest(CRpcTest.IGNORED_ID) },
			{ CRpcTest.SLOW_ID, new CRpcTest(CRpcTest.SLOW_ID) },
		};
		/// <summary>
		/// Handler lists are keyed by kind plus id, for example "recv" and 100 make "recv100". This
		/// keeps receive, send and RPC handlers for one id apart.
		/// </summary>
		private Dictionary<string, List<Delegate>> m_oMapHandler = new Dictionary<string, List<Delegate>>();

		/// <summary>
		/// 102 appears only in the receive set, since the peer calls it and the client serves it.
		/// </summary>
		public SortedSet<uint> GetSendProtocolInfo() { return new SortedSet<uint> { CPtcTest.ID, CRpcTest.CALL_ID, CRpcTest.IGNORED_ID, CRpcTest.SLOW_ID }; }
		public SortedSet<uint> GetRecvProtocolInfo() { return new SortedSet<uint> { CPtcTest.ID, CRpcTest.SERVE_ID }; }
		/// <summary>
		/// Both getters return the stored dictionaries themselves, not copies.
		/// </summary>
		public SortedDictionary<uint, CProtocol> GetAllProtocolTemplate() { return m_oMapProtocol; }
		public SortedDictionary<uint, CRpc> GetAllRpcTemplate() { return m_oMapRpc; }

		/// <summary>
		/// The list is created on first use. Adding the same delegate twice stores it twice.
		/// </summary>
		private void _Add(string strKind, uint dwID, Delegate oHandler)
		{
			string strKey = strKind + dwID;
			if (!m_oMapHandler.ContainsKey(strKey))
			{
				m_oMapHandler[strKey] = new List<Delegate>();
			}
			m_oMapHandler[strKey].Add(oHandler);
		}
		/// <summary>
		/// Removes one matching delegate. The list stays in the map even when it becomes empty.
		/// </summary>
		private void _Remove(string strKind, uint dwID, Delegate oHandler)
		{
			List<Delegate> oVec;
			if (m_oMapHandler.TryGetValue(strKind + dwID, out oVec))
			{
				oVec.Remove(oHandler);
			}
		}
		/// <summary>
		/// Gives null when nothing was ever added under the key. Otherwise it builds a new typed
		/// list, so callers can't change the stored one.
		/// </summary>
		private List<T> _Get<T>(string strKind, uint dwID) where T : Delegate
		{
			List<Delegate> oVec;
			return m_oMapHandler.TryGetValue(strKind + dwID, out oVec) ? oVec.ConvertAll(o => (T)o) : null;
		}

		public void AddProtocolHandlerDelegate(uint dwID, ProtocolHandlerDelegate o) { _Add("recv", dwID, o); }
		public void RemoveProtocolHandlerDelegate(uint dwID, ProtocolHandlerDelegate o) { _Remove("recv", dwID, o); }
		public List<ProtocolHandlerDelegate> GetProtocolHandlerDelegate(uint dwID) { return _Get<ProtocolHandlerDelegate>("recv", dwID); }
		public void AddBeforeSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { _Add("before", dwID, o); }
		public void RemoveBeforeSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { _Remove("before", dwID, o); }
		public List<SendProtocolHandlerDelegate> GetBeforeSendProtocolHandlerDelegate(uint dwID) { return _Get<SendProtocolHandlerDelegate>("before", dwID); }
		public void AddAfterSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { _Add("after", dwID, o); }
		public void RemoveAfterSendProtocolHandlerDelegate(uint dwID, SendProtocolHandlerDelegate o) { _Remove("after", dwID, o); }
		public List<SendProtocolHandlerDelegate> GetAfterSendProtocolHandlerDelegate(uint dwID) { return _Get<SendProtocolHandlerDelegate>("after", dwID); }
		public void AddRpcHandlerDelegate(uint dwID, RpcHandlerDelegate o) { _Add("rpc", dwID, o); }
		public void AddRpcTimeOutHandlerDelegate(uint dwID, RpcTimeOutHandlerDelegate o) { _Add("timeout", dwID, o); }
		public void RemoveRpcHandlerDelegate(uint dwID, RpcHandlerDelegate o) { _Remove("rpc", dwID, o); }
		public void RemoveRpcTimeOutHandlerDelegate(uint dwID, RpcTimeOutHandlerDelegate o) { _Remove("timeout", dwID, o); }
		public List<RpcHandlerDelegate> GetRpcHandlerDelegate(uint dwID) { return _Get<RpcHandlerDelegate>("rpc", dwID); }
		public List<RpcTimeOutHandlerDelegate> GetRpcTimeOutHandlerDelegate(uint dwID) { return _Get<RpcTimeOutHandlerDelegate>("timeout", dwID); }
		/// <summary>
		/// True once a receive or RPC handler has been added for the id, even if it was removed
		/// later, because the emptied list keeps the key.
		/// </summary>
		public bool HasHandlerDelegate(uint dwID) { return GetProtocolHandlerDelegate(dwID) != null || GetRpcHandlerDelegate(dwID) != null; }
	}

	// A client as a game drives it: Init once, then each tick the timers, the network and the dispatcher.
	public class CTestClient : IDisposable
	{
		/// <summary>
		/// Net casts to the concrete processor and throws InvalidCastException if the factory
		/// returns another type.
		/// </summary>
		public INetServerProcessor m_pProcessor = NetServer.CreateNetServerProcessor();
		public CNetServerProcessor Net { get { return (CNetServerProcessor)m_pProcessor; } }
		public CTestNetworkCallBack m_oCallBack = new CTestNetworkCallBack();
		public Dispatcher m_oDispatcher = new Dispatcher(16);
		public CTimerMgr m_oTimerMgr = new CTimerMgr();
		/// <summary>
		/// Passed to ProcessMessage on each tick; the tests also use 0 and 1.
		/// </summary>
		public uint m_dwProcessCount;

		public CTestClient(uint dwProcessCount = 100)
		{
			m_dwProcessCount = dwProcessCount;
			// The timers start on the same millisecond clock that Tick later feeds them.
			m_oTimerMgr.Init((ulong)Environment.TickCount64);
			// A failed Init throws here, so a test stops at construction rather than ticking a
			// processor that isn't ready.
			if (!m_pProcessor.Init(m_oDispatcher, m_oCallBack, new CTestProtocolCfgMgr(), m_oTimerMgr, new COctetsStream(), new CTestStringBuilder(), false))
			{
				throw new InvalidOperationException("Init failed");
			}
		}

		public void Tick()
		{
			m_oTimerMgr.Update((ulong)Environment.TickCount64);
			m_pProcessor.ProcessMessage(m_dwProcessCount);
			m_oDispatcher.Update();
		}

		// Ticks until the log holds strLine, or fails after a deadline.
		public void WaitFor(string strLine)
		{
			WaitUntil(() => m_oCallBack.m_oVecLog.Contains(strLine), "\"" + strLine + "\"");
		}

		/// <summary>
		/// The condition is checked before each tick, so one that is already true returns at once.
		/// Otherwise the loop ticks and sleeps 1 ms per pass. After 5000 ms it throws, with the
		/// whole log in the message.
		/// </summary>
		public void WaitUntil(Func<bool> oDone, string strWhat)
		{
			Stopwatch oWatch = Stopwatch.StartNew();
			while (!oDone())
			{
				if (oWatch.ElapsedMilliseconds > 5000)
				{
					throw new TimeoutException("waiting for " + strWhat + "; log: " + string.Join(" | ", m_oCallBack.m_oVecLog));
				}
				Tick();
				Thread.Sleep(1);
			}
		}

		public uint Connect(int nPort, bool bCompress = false, COctets oEncryptKey = null)
		{
			// Encryption is turned on only when a key is given.
			uint dwLinkID = m_pProcessor.SessionConnect(0, IPAddress.Loopback, (ushort)nPort, 3000, bCompress, oEncryptKey != null, oEncryptKey);
			// Waiting on the returned link id means the caller gets either a connected link or a
			// TimeoutException.
			WaitFor("OnSessionConnect " + dwLinkID);
			return dwLinkID;
		}

		public void Dispose()
		{
			m_pProcessor.UnInit();
		}

		// A loopback port that was free a moment ago, where nothing listens.
		public static ushort DeadPort()
		{
			// Port 0 lets the OS choose a free port. Stopping the listener releases it, so nothing
			// listens on the returned port.
			TcpListener oFree = new TcpListener(IPAddress.Loopback, 0);
			oFree.Start();
			ushort wPort = (ushort)((IPEndPoint)oFree.LocalEndpoint).Port;
			oFree.Stop();
			return wPort;
		}
	}
}
