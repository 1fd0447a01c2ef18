/*
 * The stand-in game server's end of one UDP link, as CPollUdpLinker expects its peer: the link has
 * its own socket and port, given in the connect answer; the client acknowledges with the connect
 * success flag from its data socket. Every packet leads with a u64 ID and the u32 link ID. Data
 * packets are numbered from UDP_RESET_ID_COUNT + 1, carry at most 500 bytes of the byte stream and
 * are delivered in ID order; IDs at or below UDP_RESET_ID_COUNT are control packets: KEEP_LIVE and
 * REQ_RESEND carry the sender's last in-order ID (the cumulative acknowledgement), HOLE_RESEND the
 * IDs it misses, RST closes the link. A resent packet has the top ID bit set. This end sends
 * KEEP_LIVE every second, well inside the client's 5 s silence limit.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	internal class CUdpClient : CClient
	{
		public const ulong UDP_CONNECT = 1, UDP_KEEP_LIVE = 2, UDP_REQ_RESEND = 3, UDP_HOLE_RESEND = 4, UDP_RST = 5;
		public const ulong UDP_CONNECT_REQ = 6;
		public const ulong UDP_RESET_ID_COUNT = 16;
		public const ulong UDP_RESEND_BIT = 0x8000000000000000;
		public const int MAX_PACKET_SIZE = 550, MAX_PAYLOAD = 500, KEEP_LIVE_INTERVAL = 1000;

		public uint m_dwLinkID;
		public int Port;
		private Socket m_oSocket;
		private volatile EndPoint m_oPeer;
		private volatile bool m_bClosed;
		private ulong m_qwNextSendID = UDP_RESET_ID_COUNT + 1;
		// Sent data packets the client has not acknowledged yet, by ID.
		private SortedDictionary<ulong, byte[]> m_oMapWaitAck = new SortedDictionary<ulong, byte[]>();
		private ulong m_qwHasRecvID = UDP_RESET_ID_COUNT;
		// Payloads that came ahead of a missing ID.
		private Dictionary<ulong, byte[]> m_oMapEarly = new Dictionary<ulong, byte[]>();

		public CUdpClient(CGameServer pServer, uint dwLinkID) : base(pServer)
		{
			m_dwLinkID = dwLinkID;
			m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_oSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			m_oSocket.ReceiveTimeout = 100;
			Port = ((IPEndPoint)m_oSocket.LocalEndPoint).Port;
			m_oThread = new Thread(_RecvLoop) { IsBackground = true, Name = "GameServer UDP client" };
		}

		// Cuts the bytes into numbered packets; each waits for the client's acknowledgement.
		protected override void _Write(byte[] pData)
		{
			for (int nPos = 0; nPos < pData.Length; nPos += MAX_PAYLOAD)
			{
				int nLen = Math.Min(MAX_PAYLOAD, pData.Length - nPos);
				byte[] pPacket = _Packet(m_qwNextSendID, nLen);
				Array.Copy(pData, nPos, pPacket, 12, nLen);
				lock (m_oMapWaitAck)
				{
					m_oMapWaitAck[m_qwNextSendID++] = pPacket;
				}
				_SendTo(pPacket);
			}
		}

		public override void Close()
		{
			if (!m_bClosed)
			{
				m_bClosed = true;
				_SendTo(_Packet(UDP_RST, 0));
			}
		}

		private byte[] _Packet(ulong qwID, int nPayload)
		{
			byte[] pPacket = new byte[12 + nPayload];
			BinaryPrimitives.WriteUInt64LittleEndian(pPacket, qwID);
			BinaryPrimitives.WriteUInt32LittleEndian(pPacket.AsSpan(8), m_dwLinkID);
			return pPacket;
		}

		private void _SendTo(byte[] pPacket)
		{
			EndPoint oPeer = m_oPeer;
			if (oPeer == null)
			{
				return;
			}
			try
			{
				m_oSocket.SendTo(pPacket, oPeer);
			}
			catch (Exception)
			{
			}
		}

		private void _RecvLoop()
		{
			byte[] pBuf = new byte[MAX_PACKET_SIZE];
			long nLastKeepLive = Environment.TickCount64;
			while (!m_bClosed)
			{
				EndPoint oFrom = new IPEndPoint(IPAddress.Any, 0);
				int nLen = 0;
				try
				{
					nLen = m_oSocket.ReceiveFrom(pBuf, ref oFrom);
				}
				catch (SocketException)
				{
				}
				if (nLen >= 12)
				{
					_OnPacket(pBuf, nLen, oFrom);
				}
				if (Environment.TickCount64 - nLastKeepLive >= KEEP_LIVE_INTERVAL)
				{
					byte[] pKeepLive = _Packet(UDP_KEEP_LIVE, 8);
					BinaryPrimitives.WriteUInt64LittleEndian(pKeepLive.AsSpan(12), m_qwHasRecvID);
					_SendTo(pKeepLive);
					nLastKeepLive = Environment.TickCount64;
				}
			}
			m_oSocket.Close();
			m_pServer.OnClientClosed(this);
		}

		private void _OnPacket(byte[] pBuf, int nLen, EndPoint oFrom)
		{
			ulong qwID = BinaryPrimitives.ReadUInt64LittleEndian(pBuf) & ~UDP_RESEND_BIT;
			m_oPeer = oFrom;
			// The connect success carries the client's own link ID and is only taken for its address.
			if (BinaryPrimitives.ReadUInt32LittleEndian(pBuf.AsSpan(8)) != m_dwLinkID)
			{
				return;
			}
			if (qwID == UDP_KEEP_LIVE || qwID == UDP_REQ_RESEND)
			{
				ulong qwAck = BinaryPrimitives.ReadUInt64LittleEndian(pBuf.AsSpan(12));
				lock (m_oMapWaitAck)
				{
					foreach (ulong qwWaitID in new List<ulong>(m_oMapWaitAck.Keys))
					{
						if (qwWaitID <= qwAck)
						{
							m_oMapWaitAck.Remove(qwWaitID);
						}
						else if (qwID == UDP_KEEP_LIVE)
						{
							_Resend(qwWaitID);
						}
					}
				}
			}
			else if (qwID == UDP_HOLE_RESEND)
			{
				lock (m_oMapWaitAck)
				{
					for (int nPos = 12; nPos + 8 <= nLen; nPos += 8)
					{
						_Resend(BinaryPrimitives.ReadUInt64LittleEndian(pBuf.AsSpan(nPos)));
					}
				}
			}
			else if (qwID == UDP_RST)
			{
				m_bClosed = true;
			}
			else if (qwID > UDP_RESET_ID_COUNT && qwID > m_qwHasRecvID)
			{
				m_oMapEarly[qwID] = pBuf.AsSpan(12, nLen - 12).ToArray();
				byte[] pPayload;
				while (m_oMapEarly.Remove(m_qwHasRecvID + 1, out pPayload))
				{
					m_qwHasRecvID++;
					_OnBytes(pPayload, 0, pPayload.Length);
				}
			}
		}

		// Called under the wait lock.
		private void _Resend(ulong qwID)
		{
			byte[] pPacket;
			if (m_oMapWaitAck.TryGetValue(qwID, out pPacket))
			{
				pPacket = (byte[])pPacket.Clone();
				BinaryPrimitives.WriteUInt64LittleEndian(pPacket, qwID | UDP_RESEND_BIT);
				_SendTo(pPacket);
			}
		}
	}
}
