/*
 * Stand-in for the game's server (the real one is not part of this project): a small TCP and UDP
 * peer that lets the library's client run on loopback, for the tests and the example. It speaks the
 * library's framing (CProtocolFormatProcessor), read here from the bytes: u32 ID (0x80000000: a u64
 * session ID follows the head, 0x20000000: a u32 sequence follows), u32 length of the rest, then the
 * body; all little-endian. It answers SendSessionID with NewSessionSuccess and a fresh session ID
 * (ReconnectSessionSuccess for a session it knows), keep-alive 1 with 8, closes the link on
 * CloseSession, sends every other game protocol back unchanged, answers an RPC call (a u32 tag
 * with the caller bit leads the body) with the argument as the result, except for the RPC IDs in
 * IgnoreRpcID, and can call an RPC of the client (CallRpc; the reply lands in Replies) or send it a
 * protocol (Send). Modes the client agrees out of band, for links accepted after they are set:
 * Compress (LZ4 on each frame's body), EncryptKey (RC4 on the byte stream, one state each way),
 * StreamEcho (raw stream links: every byte goes back as it came). Silent reads and answers nothing;
 * DropLinks closes every link and keeps the sessions. UDP links (what CPollUdpLinker expects of its
 * peer) are taken on UdpPort; see UdpClient.cs.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LZ4;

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
		// Modes agreed with the client out of band (see the head of the file).
		public bool Compress;
		public byte[] EncryptKey;
		public bool StreamEcho;
		public volatile bool Silent;

		private TcpListener m_oListener;
		private Socket m_oUdpSocket;
		private Thread m_oAcceptThread;
		private Thread m_oUdpAcceptThread;
		private volatile bool m_bDisposed;
		private List<CClient> m_oVecClient = new List<CClient>();
		// UDP links by the requester's address and its own link ID, so a repeated request gets the same link.
		private Dictionary<string, CUdpClient> m_oMapUdpClient = new Dictionary<string, CUdpClient>();
		private uint m_dwLastUdpLinkID;
		private ConcurrentDictionary<uint, int> m_oMapRecvCount = new ConcurrentDictionary<uint, int>();
		private Dictionary<ulong, uint> m_oMapSessionRecvSeq = new Dictionary<ulong, uint>();
		private ulong m_qwLastSessionID;
		private uint m_dwLastRpcHandle;
		private object m_oLock = new object();

		public int Port { get; private set; }
		public int UdpPort { get; private set; }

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
			m_oUdpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_oUdpSocket.Bind(new IPEndPoint(IPAddress.Loopback, nPort));
			UdpPort = ((IPEndPoint)m_oUdpSocket.LocalEndPoint).Port;
			m_oUdpAcceptThread = new Thread(_UdpAcceptLoop) { IsBackground = true, Name = "GameServer UDP accept" };
			m_oUdpAcceptThread.Start();
		}

		/// <summary>
		/// Sends protocol dwID with the given body to every connected client.
		/// </summary>
		public void Send(uint dwID, byte[] pBody)
		{
			foreach (CClient oClient in _Clients())
			{
				oClient.Send(dwID, pBody);
			}
		}

		/// <summary>
		/// Closes every link as a failing network would; the sessions stay known for a reconnect.
		/// </summary>
		public void DropLinks()
		{
			foreach (CClient oClient in _Clients())
			{
				oClient.Close();
			}
		}

		/// <summary>
		/// How many frames with protocol ID dwID have come in, from all clients.
		/// </summary>
		public int RecvCount(uint dwID)
		{
			int nCount;
			return m_oMapRecvCount.TryGetValue(dwID, out nCount) ? nCount : 0;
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
			m_bDisposed = true;
			m_oListener.Stop();
			m_oAcceptThread.Join();
			m_oUdpSocket.Close();
			m_oUdpAcceptThread.Join();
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
				CClient oClient = new CTcpClient(this, oSocket);
				lock (m_oLock)
				{
					m_oVecClient.Add(oClient);
				}
				oClient.m_oThread.Start();
			}
		}

		// Answers a UDP connect request (u64 request flag, u32 the client's link ID) with the
		// 14-byte connect answer from this socket: u64 connect flag, u32 link ID, u16 the link's port.
		private void _UdpAcceptLoop()
		{
			byte[] pBuf = new byte[CUdpClient.MAX_PACKET_SIZE];
			while (!m_bDisposed)
			{
				EndPoint oFrom = new IPEndPoint(IPAddress.Any, 0);
				int nLen;
				try
				{
					nLen = m_oUdpSocket.ReceiveFrom(pBuf, ref oFrom);
				}
				catch (Exception)
				{
					continue;
				}
				if (nLen != 12 || BinaryPrimitives.ReadUInt64LittleEndian(pBuf) != CUdpClient.UDP_CONNECT_REQ)
				{
					continue;
				}
				string strKey = oFrom + "/" + BinaryPrimitives.ReadUInt32LittleEndian(pBuf.AsSpan(8));
				CUdpClient oClient;
				lock (m_oLock)
				{
					if (!m_oMapUdpClient.TryGetValue(strKey, out oClient))
					{
						oClient = new CUdpClient(this, ++m_dwLastUdpLinkID);
						m_oMapUdpClient[strKey] = oClient;
						m_oVecClient.Add(oClient);
						oClient.m_oThread.Start();
					}
				}
				byte[] pRes = new byte[14];
				BinaryPrimitives.WriteUInt64LittleEndian(pRes, CUdpClient.UDP_CONNECT);
				BinaryPrimitives.WriteUInt32LittleEndian(pRes.AsSpan(8), oClient.m_dwLinkID);
				BinaryPrimitives.WriteUInt16LittleEndian(pRes.AsSpan(12), (ushort)oClient.Port);
				m_oUdpSocket.SendTo(pRes, oFrom);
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
			m_oMapRecvCount.AddOrUpdate(dwID, 1, (dwKey, nCount) => nCount + 1);
			if (Silent)
			{
				return;
			}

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
				oClient.SendFrame(pFrame);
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

	// One link of a client: frames in and out, with the link's compression and encryption modes.
	internal abstract class CClient
	{
		public Thread m_oThread;
		public ulong m_qwSessionID;
		protected CGameServer m_pServer;
		private bool m_bCompress;
		private bool m_bStreamEcho;
		private CArcFour m_oEncryptor;
		private CArcFour m_oDecryptor;
		private byte[] m_pRecv = new byte[0x10000];
		private int m_nRecv;
		private object m_oSendLock = new object();

		protected CClient(CGameServer pServer)
		{
			m_pServer = pServer;
			m_bCompress = pServer.Compress;
			m_bStreamEcho = pServer.StreamEcho;
			if (pServer.EncryptKey != null)
			{
				m_oEncryptor = new CArcFour(pServer.EncryptKey);
				m_oDecryptor = new CArcFour(pServer.EncryptKey);
			}
		}

		public abstract void Close();

		// Writes bytes to the link in order; called under the send lock.
		protected abstract void _Write(byte[] pData);

		public void Send(uint dwID, byte[] pBody)
		{
			byte[] pFrame = new byte[8 + pBody.Length];
			BinaryPrimitives.WriteUInt32LittleEndian(pFrame, dwID);
			BinaryPrimitives.WriteUInt32LittleEndian(pFrame.AsSpan(4), (uint)pBody.Length);
			pBody.CopyTo(pFrame, 8);
			SendFrame(pFrame);
		}

		// Sends one plain frame: its body LZ4-compressed when the link compresses, then the whole
		// frame through RC4 when it encrypts.
		public void SendFrame(byte[] pFrame)
		{
			if (m_bCompress && pFrame.Length > 8)
			{
				byte[] pBody = LZ4Codec.Encode(pFrame, 8, pFrame.Length - 8);
				byte[] pOut = new byte[8 + pBody.Length];
				Array.Copy(pFrame, pOut, 4);
				BinaryPrimitives.WriteUInt32LittleEndian(pOut.AsSpan(4), (uint)pBody.Length);
				pBody.CopyTo(pOut, 8);
				pFrame = pOut;
			}
			lock (m_oSendLock)
			{
				if (m_oEncryptor != null)
				{
					pFrame = (byte[])pFrame.Clone();
					m_oEncryptor.Update(pFrame, 0, pFrame.Length);
				}
				_Write(pFrame);
			}
		}

		// Bytes as they come from the link: echoed on a raw stream link; else decrypted, cut into
		// frames, each body uncompressed, and handed to the server.
		protected void _OnBytes(byte[] pData, int nOffset, int nLen)
		{
			if (m_bStreamEcho)
			{
				lock (m_oSendLock)
				{
					_Write(pData.AsSpan(nOffset, nLen).ToArray());
				}
				return;
			}
			if (m_oDecryptor != null)
			{
				m_oDecryptor.Update(pData, nOffset, nLen);
			}
			if (m_nRecv + nLen > m_pRecv.Length)
			{
				Array.Resize(ref m_pRecv, 2 * (m_nRecv + nLen));
			}
			Array.Copy(pData, nOffset, m_pRecv, m_nRecv, nLen);
			m_nRecv += nLen;
			int nPos = 0;
			while (m_nRecv - nPos >= 8)
			{
				uint dwRawID = BinaryPrimitives.ReadUInt32LittleEndian(m_pRecv.AsSpan(nPos));
				int nBody = (int)BinaryPrimitives.ReadUInt32LittleEndian(m_pRecv.AsSpan(nPos + 4));
				if (m_nRecv - nPos - 8 < nBody)
				{
					break;
				}
				byte[] pBody = m_pRecv.AsSpan(nPos + 8, nBody).ToArray();
				nPos += 8 + nBody;
				if (m_bCompress && pBody.Length > 0)
				{
					pBody = _UnCompress(pBody);
				}
				byte[] pFrame = new byte[8 + pBody.Length];
				BinaryPrimitives.WriteUInt32LittleEndian(pFrame, dwRawID);
				BinaryPrimitives.WriteUInt32LittleEndian(pFrame.AsSpan(4), (uint)pBody.Length);
				pBody.CopyTo(pFrame, 8);
				m_pServer.OnFrame(this, dwRawID, pFrame);
			}
			Array.Copy(m_pRecv, nPos, m_pRecv, 0, m_nRecv - nPos);
			m_nRecv -= nPos;
		}

		// LZ4 block of unknown plain size: tries ever larger buffers.
		private static byte[] _UnCompress(byte[] pBody)
		{
			for (int nOut = 4 * pBody.Length + 64; ; nOut *= 2)
			{
				byte[] pOut = new byte[nOut];
				try
				{
					Array.Resize(ref pOut, LZ4Codec.Decode(pBody, 0, pBody.Length, pOut, 0, nOut, false));
					return pOut;
				}
				catch (ArgumentException) when (nOut < 0x1000000)
				{
				}
			}
		}
	}

	internal class CTcpClient : CClient
	{
		private Socket m_oSocket;

		public CTcpClient(CGameServer pServer, Socket oSocket) : base(pServer)
		{
			m_oSocket = oSocket;
			m_oSocket.NoDelay = true;
			m_oThread = new Thread(_RecvLoop) { IsBackground = true, Name = "GameServer client" };
		}

		protected override void _Write(byte[] pData)
		{
			try
			{
				m_oSocket.Send(pData);
			}
			catch (Exception)
			{
				Close();
			}
		}

		public override void Close()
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
				byte[] pBuf = new byte[0x10000];
				int nRead;
				while ((nRead = m_oSocket.Receive(pBuf)) > 0)
				{
					_OnBytes(pBuf, 0, nRead);
				}
			}
			catch (Exception)
			{
			}
			Close();
			m_pServer.OnClientClosed(this);
		}
	}

	// RC4, as the client's ARCFourSecurity runs it: one keyed state per direction.
	internal class CArcFour
	{
		private byte[] m_pPerm = new byte[256];
		private int m_nI;
		private int m_nJ;

		public CArcFour(byte[] pKey)
		{
			for (int i = 0; i < 256; i++)
			{
				m_pPerm[i] = (byte)i;
			}
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + m_pPerm[i] + pKey[i % pKey.Length]) & 0xFF;
				(m_pPerm[i], m_pPerm[j]) = (m_pPerm[j], m_pPerm[i]);
			}
		}

		public void Update(byte[] pData, int nOffset, int nLen)
		{
			for (int n = nOffset; n < nOffset + nLen; n++)
			{
				m_nI = (m_nI + 1) & 0xFF;
				m_nJ = (m_nJ + m_pPerm[m_nI]) & 0xFF;
				(m_pPerm[m_nI], m_pPerm[m_nJ]) = (m_pPerm[m_nJ], m_pPerm[m_nI]);
				pData[n] ^= m_pPerm[(m_pPerm[m_nI] + m_pPerm[m_nJ]) & 0xFF];
			}
		}
	}
}
