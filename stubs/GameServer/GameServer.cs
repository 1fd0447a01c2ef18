/*
 * Stand-in for the game's server (the real one is not part of this project): a small TCP peer that
 * lets the library's client run on loopback, for the tests and the example. It speaks the library's
 * framing (CProtocolFormatProcessor), read here from the bytes: u32 ID (0x80000000: a u64 session
 * ID follows the head, 0x20000000: a u32 sequence follows), u32 length of the rest, then the body;
 * all little-endian. It answers SendSessionID with NewSessionSuccess and a fresh session ID
 * (ReconnectSessionSuccess for a session it knows), keep-alive 1 with 8, closes the link on
 * CloseSession, sends every other game protocol back unchanged, answers an RPC call (a u32 tag
 * with the caller bit leads the body) with the argument as the result, except for the RPC IDs in
 * IgnoreRpcID, and can call an RPC of the client (CallRpc; the reply lands in Replies).
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	public class CGameServer : IDisposable
	{
		// System protocol IDs as the client numbers them (EPtcID).
		public const uint PTC_KEEP_LIVE = 1;
		public const uint PTC_SEND_SESSION_ID = 2;
		public const uint PTC_NEW_SESSION_SUCCESS = 3;
		public const uint PTC_CLOSE_SESSION = 4;
		public const uint PTC_RECONNECT_SESSION_SUCCESS = 6;
		public const uint PTC_KEEP_LIVE_ACK = 8;
		public const uint MAX_SYSTEM_PTC_ID = 20;
		public const uint FLAG_SESSION_ID = 0x80000000;
		public const uint FLAG_PTC_SEQ = 0x20000000;
		public const uint RPC_CALLER_BIT = 0x80000000;

		// IDs the server treats as RPCs (the body leads with the RPC tag), and those it leaves unanswered.
		public HashSet<uint> RpcID = new HashSet<uint>();
		public HashSet<uint> IgnoreRpcID = new HashSet<uint>();
		// Results of the RPCs this server called, keyed by the handle CallRpc returned.
		public ConcurrentDictionary<uint, byte[]> Replies = new ConcurrentDictionary<uint, byte[]>();

		private TcpListener m_oListener;
		private Thread m_oAcceptThread;
		private List<CClient> m_oVecClient = new List<CClient>();
		private Dictionary<ulong, uint> m_oMapSessionRecvSeq = new Dictionary<ulong, uint>();
		private ulong m_qwLastSessionID;
		private uint m_dwLastRpcHandle;
		private object m_oLock = new object();

		public int Port { get; private set; }

		public CGameServer(int nPort, IEnumerable<uint> oRpcID = null)
		{
			if (oRpcID != null)
			{
				RpcID.UnionWith(oRpcID);
			}
			m_qwLastSessionID = (ulong)DateTime.UtcNow.Ticks;
			m_oListener = new TcpListener(IPAddress.Loopback, nPort);
			m_oListener.Start();
			Port = ((IPEndPoint)m_oListener.LocalEndpoint).Port;
			m_oAcceptThread = new Thread(_AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
			m_oAcceptThread.Start();
		}

		/// <summary>
		/// Calls RPC dwRpcID of every connected client with the marshaled argument; returns the
		/// handle of the last call (0 when no client is connected).
		/// </summary>
		public uint CallRpc(uint dwRpcID, byte[] pArg)
		{
			uint dwHandle = 0;
			foreach (CClient oClient in _Clients())
			{
				lock (m_oLock)
				{
					dwHandle = ++m_dwLastRpcHandle;
				}
				byte[] pBody = new byte[4 + pArg.Length];
				BinaryPrimitives.WriteUInt32LittleEndian(pBody, dwHandle | RPC_CALLER_BIT);
				pArg.CopyTo(pBody, 4);
				oClient.Send(dwRpcID, pBody);
			}
			return dwHandle;
		}

		public int ClientCount()
		{
			return _Clients().Count;
		}

		public void Dispose()
		{
			m_oListener.Stop();
			m_oAcceptThread.Join();
			foreach (CClient oClient in _Clients())
			{
				oClient.Close();
				oClient.m_oThread.Join();
			}
		}

		private List<CClient> _Clients()
		{
			lock (m_oLock)
			{
				return new List<CClient>(m_oVecClient);
			}
		}

		private void _AcceptLoop()
		{
			while (true)
			{
				Socket oSocket;
				try
				{
					oSocket = m_oListener.AcceptSocket();
				}
				catch (Exception)
				{
					return;
				}
				CClient oClient = new CClient(this, oSocket);
				lock (m_oLock)
				{
					m_oVecClient.Add(oClient);
				}
				oClient.m_oThread.Start();
			}
		}

		// One frame from a client: dwRawID keeps the flag bits, pFrame is the whole frame as read.
		internal void OnFrame(CClient oClient, uint dwRawID, byte[] pFrame)
		{
			uint dwID = dwRawID & ~(FLAG_SESSION_ID | FLAG_PTC_SEQ);
			int nBody = 8;
			if ((dwRawID & FLAG_SESSION_ID) != 0)
			{
				nBody += 8;
			}
			if ((dwRawID & FLAG_PTC_SEQ) != 0)
			{
				uint dwPtcSeq = BinaryPrimitives.ReadUInt32LittleEndian(pFrame.AsSpan(nBody));
				nBody += 4;
				lock (m_oLock)
				{
					m_oMapSessionRecvSeq[oClient.m_qwSessionID] = dwPtcSeq;
				}
			}
			ReadOnlySpan<byte> oBody = pFrame.AsSpan(nBody);

			if (dwID == PTC_KEEP_LIVE)
			{
				oClient.Send(PTC_KEEP_LIVE_ACK, new byte[0]);
			}
			else if (dwID == PTC_SEND_SESSION_ID)
			{
				ulong qwSessionID = BinaryPrimitives.ReadUInt64LittleEndian(oBody);
				uint dwPtcSeq;
				bool bKnown;
				lock (m_oLock)
				{
					bKnown = m_oMapSessionRecvSeq.TryGetValue(qwSessionID, out dwPtcSeq);
					if (!bKnown)
					{
						qwSessionID = ++m_qwLastSessionID;
						m_oMapSessionRecvSeq[qwSessionID] = 0;
					}
				}
				oClient.m_qwSessionID = qwSessionID;
				byte[] pRes = new byte[bKnown ? 12 : 8];
				BinaryPrimitives.WriteUInt64LittleEndian(pRes, qwSessionID);
				if (bKnown)
				{
					BinaryPrimitives.WriteUInt32LittleEndian(pRes.AsSpan(8), dwPtcSeq);
				}
				oClient.Send(bKnown ? PTC_RECONNECT_SESSION_SUCCESS : PTC_NEW_SESSION_SUCCESS, pRes);
			}
			else if (dwID == PTC_CLOSE_SESSION)
			{
				lock (m_oLock)
				{
					m_oMapSessionRecvSeq.Remove(oClient.m_qwSessionID);
				}
				oClient.Close();
			}
			else if (dwID <= MAX_SYSTEM_PTC_ID)
			{
			}
			else if (RpcID.Contains(dwID))
			{
				uint dwTag = BinaryPrimitives.ReadUInt32LittleEndian(oBody);
				if ((dwTag & RPC_CALLER_BIT) == 0)
				{
					Replies[dwTag] = oBody.Slice(4).ToArray();
				}
				else if (!IgnoreRpcID.Contains(dwID))
				{
					byte[] pRes = oBody.ToArray();
					BinaryPrimitives.WriteUInt32LittleEndian(pRes, dwTag & ~RPC_CALLER_BIT);
					oClient.Send(dwID, pRes);
				}
			}
			else
			{
				oClient.SendRaw(pFrame);
			}
		}

		internal void OnClientClosed(CClient oClient)
		{
			lock (m_oLock)
			{
				m_oVecClient.Remove(oClient);
			}
		}
	}

	internal class CClient
	{
		public Thread m_oThread;
		public ulong m_qwSessionID;
		private Socket m_oSocket;
		private CGameServer m_pServer;

		public CClient(CGameServer pServer, Socket oSocket)
		{
			m_pServer = pServer;
			m_oSocket = oSocket;
			m_oSocket.NoDelay = true;
			m_oThread = new Thread(_RecvLoop) { IsBackground = true, Name = "GameServer client" };
		}

		public void Send(uint dwID, byte[] pBody)
		{
			byte[] pFrame = new byte[8 + pBody.Length];
			BinaryPrimitives.WriteUInt32LittleEndian(pFrame, dwID);
			BinaryPrimitives.WriteUInt32LittleEndian(pFrame.AsSpan(4), (uint)pBody.Length);
			pBody.CopyTo(pFrame, 8);
			SendRaw(pFrame);
		}

		public void SendRaw(byte[] pFrame)
		{
			try
			{
				lock (this)
				{
					m_oSocket.Send(pFrame);
				}
			}
			catch (Exception)
			{
				Close();
			}
		}

		public void Close()
		{
			try
			{
				m_oSocket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			m_oSocket.Close();
		}

		private void _RecvLoop()
		{
			try
			{
				byte[] pHead = new byte[8];
				while (_ReadFull(pHead, 0, 8))
				{
					uint dwRawID = BinaryPrimitives.ReadUInt32LittleEndian(pHead);
					uint dwLen = BinaryPrimitives.ReadUInt32LittleEndian(pHead.AsSpan(4));
					byte[] pFrame = new byte[8 + dwLen];
					pHead.CopyTo(pFrame, 0);
					if (!_ReadFull(pFrame, 8, (int)dwLen))
					{
						break;
					}
					m_pServer.OnFrame(this, dwRawID, pFrame);
				}
			}
			catch (Exception)
			{
			}
			Close();
			m_pServer.OnClientClosed(this);
		}

		private bool _ReadFull(byte[] pBuf, int nOffset, int nLen)
		{
			while (nLen > 0)
			{
				int nRead = m_oSocket.Receive(pBuf, nOffset, nLen, SocketFlags.None);
				if (nRead <= 0)
				{
					return false;
				}
				nOffset += nRead;
				nLen -= nRead;
			}
			return true;
		}
	}
}
