/*
 * Manages outgoing TCP connections for a CTcpProcessor and reports connect, received bytes and
 * close back to it by link ID. CAsyncTcpLinker is driven by SocketAsyncEventArgs completions, so
 * it guards the socket and its sending flag with locks. CPollTcpLinker uses a non-blocking socket
 * that its owner must pump through ProcessMsg. Both queue outgoing bytes in a CSafeMemPipe, so a
 * Send made before the connection completes only buffers the data, and both can arm a
 * CConnectTimer in Init that calls Close on the link when it fires.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace OBBENOR
{
	internal class CTcpEvent
	{
		public ETcpEventType m_eTcpEventType;
		public UInt32 m_dwTcpLinkID;
		public byte[] m_RecvBuf;
		public UInt32 m_dwRecvSize;
		public UInt32 m_dwRecvUsed;
	};

	public class CConnectTimer : CTimer
	{
		private CTcpProcessor m_pTcpProcessor;
		private UInt32 m_dwTcpLinkID;
		public CConnectTimer(CTcpProcessor pTcpProcessor, UInt32 dwTcpLinkID) 
		{
			m_pTcpProcessor = pTcpProcessor;
			m_dwTcpLinkID = dwTcpLinkID;
		}

		/// <summary>
		/// Fires after the delay given to SetTimer in Init and asks the processor to close the link
		/// with the flag false. UnInit kills this timer.
		/// </summary>
		public override void OnTimer()
		{
			m_pTcpProcessor.Close(m_dwTcpLinkID, false);
		}
	};

	public class CCloseTcpLinkTimer : CTimer
	{
		public UInt32 m_dwTcpLinkID;
		public CTcpProcessor m_pTcpProcessor;
		public CCloseTcpLinkTimer()
		{
			m_dwTcpLinkID = 0;
			m_pTcpProcessor = null;
		}

		public override void OnTimer()
		{
			// The first two triggers call Close with false and every later one with true. For
			// example, trigger counts 1 and 2 pass false, while 3 and 4 pass true.
			if (GetTriggerCount() >= 3)
			{
				m_pTcpProcessor.Close(m_dwTcpLinkID, true);
			}
			else
			{
				m_pTcpProcessor.Close(m_dwTcpLinkID, false);
			}
		}
	};
	
	public abstract class CTcpLinker
	{
		/// <summary>
		/// While this is non-null, Send in both linkers refuses new data and returns false.
		/// </summary>
		public CCloseTcpLinkTimer m_pCloseTcpLinkTimer;
		public UInt32	m_dwTcpLinkID;
		public IPEndPoint m_oRemotePoint;

		public CConnectTimer ConnectTimer
		{
			set
			{ 
				m_pConnectTimer = value; 
			} 
			get 
			{
				return m_pConnectTimer; 
			}
		}

		public CConnectTimer m_pConnectTimer;

		public abstract bool Init(CTcpProcessor pTcpProcessor, UInt32 dwTcpLinkID, IPAddress dwRemoteIP, UInt16 wRemotePort, UInt32 dwMsecTimerOut);
		public abstract int SendBufRemain();
		public abstract void UnInit();
		public abstract bool Send(byte[] pData, int nLen);
		public virtual void ProcessMsg()
		{
		}
	}

	class CAsyncTcpLinker : CTcpLinker
	{
		/// <summary>
		/// Builds the socket, the send pipe and three SocketAsyncEventArgs that all route to
		/// IO_Completed, arms the connect timer, then starts ConnectAsync. An exception during
		/// setup makes it return false, while a connect that fails later is handled by _OnConnect.
		/// </summary>
		public override bool Init(CTcpProcessor pTcpProcessor, UInt32 dwTcpLinkID, IPAddress dwRemoteIP, UInt16 wRemotePort, UInt32 dwMsecTimerOut)
		{
			try
			{
				m_pCloseTcpLinkTimer = null;
				m_oRemotePoint = new IPEndPoint(dwRemoteIP, wRemotePort);
				m_oSocket = new Socket(m_oRemotePoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				m_oSocket.ReceiveBufferSize = CTcpProcessor.SOCKET_RECV_BUF_SIZE;
				m_oSocket.SendBufferSize = CTcpProcessor.SOCKET_SEND_BUF_SIZE;
				m_bConnected = false;
				m_oSocket.NoDelay = true;
				m_oSendBuf = new CSafeMemPipe();
				m_oSendBuf.Init((int)ConfigDefine.MIN_SEND_BUF_SIZE, (int)ConfigDefine.MAX_SEND_BUF_SIZE, true);
				
				m_pReadSendBufLock = new CThreadLock();
				m_pSocketLock = new CThreadLock();
				m_bSending = false;

				m_stRecvSocketAsyncEventArg = new SocketAsyncEventArgs();
				m_stRecvSocketAsyncEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
				m_stRecvSocketAsyncEventArg.UserToken = this;
				m_stSendSocketAsyncEventArg = new SocketAsyncEventArgs();
				m_stSendSocketAsyncEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
				m_stSendSocketAsyncEventArg.UserToken = this;
				m_stConnectSocketAsyncEventArg = new SocketAsyncEventArgs();
				m_stConnectSocketAsyncEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
				m_stConnectSocketAsyncEventArg.UserToken = this;
				m_stConnectSocketAsyncEventArg.RemoteEndPoint = new IPEndPoint(dwRemoteIP, wRemotePort);

				m_pTcpProcessor = pTcpProcessor;
				m_pRecvBuf = new byte[ConfigDefine.RECV_BUF_SIZE];
				m_dwTcpLinkID = dwTcpLinkID;
				m_pConnectTimer = null;
				// UInt32.MaxValue means no connect timeout, so no timer is created and
				// m_pConnectTimer stays null.
				if (dwMsecTimerOut != UInt32.MaxValue)
				{
					m_pConnectTimer = new CConnectTimer(m_pTcpProcessor, m_dwTcpLinkID);
					m_pTcpProcessor.GetTimerMgr().SetTimer(m_pConnectTimer, "connect timer", dwMsecTimerOut, 1, 0);
				}
				m_pSocketLock.Lock();
				// When ConnectAsync returns false it has finished synchronously and Completed will
				// not fire, so _OnConnect is called directly, after the lock is released.
				bool bRet = m_oSocket.ConnectAsync(m_stConnectSocketAsyncEventArg);
				if (bRet == false)
				{
					m_pSocketLock.UnLock();
					this._OnConnect();
				}
				else
					m_pSocketLock.UnLock();
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
        public override int SendBufRemain()
        {
            return m_oSendBuf.Size();
        }

		void IO_Completed(object sender, SocketAsyncEventArgs e)
		{
			// Each completion is handled only if it came from the args object that matches its
			// operation, and any other operation throws ArgumentException.
			switch (e.LastOperation)
			{
			case SocketAsyncOperation.Receive:
				// Invoke recv procession
				if (e == m_stRecvSocketAsyncEventArg)
				{
					_OnReceive();
				}
				break;
			case SocketAsyncOperation.Send:
				// Invoke Send procession
				if (e == m_stSendSocketAsyncEventArg)
				{
					_OnSend();
				}
				break;
			case SocketAsyncOperation.Connect:
				if (e == m_stConnectSocketAsyncEventArg)
				{
					_OnConnect();
				}
				break;
			default:
                throw new ArgumentException("The last operation completed on the socket was not a receive or send");
			}
		}
		public override void UnInit()
		{
			m_pTcpProcessor.GetTimerMgr().KillTimer(m_pCloseTcpLinkTimer);
			m_pTcpProcessor.GetTimerMgr().KillTimer(m_pConnectTimer);
			m_pConnectTimer = null;
			_Close();
		}

		/// <summary>
		/// Keeps at most one SendAsync in flight. m_bSending is checked and set under
		/// m_pReadSendBufLock and stays true until _OnSend clears it, so a second caller returns at
		/// once and its data goes out when the current send completes.
		/// </summary>
		void _PostSend()
		{
			m_pReadSendBufLock.Lock();
			if (m_bSending) 
			{
				m_pReadSendBufLock.UnLock();
				return;
			}
			// Only the first contiguous segment of the pipe is sent per call, and an empty pipe
			// leaves m_bSending false.
			ArraySegment<byte> segment = m_oSendBuf.TryFirstSerialRead();
			if ((segment.Count == 0) || (segment.Array == null))
			{
				m_pReadSendBufLock.UnLock();
				return;
			}
			m_bSending = true;
			m_pReadSendBufLock.UnLock();
			m_pSocketLock.Lock();
			if (m_oSocket != null)
			{
				m_stSendSocketAsyncEventArg.SetBuffer(segment.Array, segment.Offset, segment.Count);
				bool bRet = m_oSocket.SendAsync(m_stSendSocketAsyncEventArg);
				m_pSocketLock.UnLock();
				// A synchronous completion raises no Completed event, so _OnSend runs here to
				// discard the sent bytes and continue.
				if (bRet == false) 
				{
					_OnSend();
				}
			}
			else
				m_pSocketLock.UnLock();

		}

		void _PostRecv()
		{
			m_stRecvSocketAsyncEventArg.SetBuffer(m_pRecvBuf, 0, m_pRecvBuf.Length);
			m_pSocketLock.Lock();
			if (m_oSocket != null)
			{
				bool bRet = m_oSocket.ReceiveAsync(m_stRecvSocketAsyncEventArg);
				m_pSocketLock.UnLock();
				if (bRet == false) 
				{
					_OnReceive();
				}
			}
			else
				m_pSocketLock.UnLock();
		}

		void _Dispose()
		{
			_Close();
		}
		void _OnReceive()
		{
			// A receive of zero bytes means the peer closed the connection. That, or any error
			// other than Interrupted or WouldBlock, reports OnClose and closes the socket without
			// posting another receive.
			if ((m_stRecvSocketAsyncEventArg.BytesTransferred == 0) ||
				((m_stRecvSocketAsyncEventArg.SocketError != SocketError.Success) &&
				(m_stRecvSocketAsyncEventArg.SocketError != SocketError.Interrupted) &&
				(m_stRecvSocketAsyncEventArg.SocketError != SocketError.WouldBlock)) )
			{
				m_pTcpProcessor.OnClose(m_dwTcpLinkID);
				this._Dispose();
				return;
			}
			if ((m_stRecvSocketAsyncEventArg.SocketError == SocketError.Success) &&
				(m_stRecvSocketAsyncEventArg.BytesTransferred > 0))
			{
				// OnRecv gets the shared m_pRecvBuf, which _PostRecv below hands straight back to
				// the socket for the next receive.
				m_pTcpProcessor.OnRecv( m_dwTcpLinkID, m_pRecvBuf, m_stRecvSocketAsyncEventArg.BytesTransferred );
			}
			this._PostRecv();
			return;
		}
		public override bool Send(byte[] pData, int nLen)
		{
			// Rejects null or empty data, any data once a close timer is set, and data the pipe's
			// Write refuses. Before the connection completes it only queues, and _OnConnect
			// flushes the queue.
			if (pData == null || nLen == 0)
			{
				return false;
			}
			if (m_pCloseTcpLinkTimer != null)
			{
				return false;
			}
			if (!m_oSendBuf.Write(pData, nLen))
			{
				return false;
			}
			if (m_bConnected)
			{
				_PostSend();
			}
			return true;
		}

		/// <summary>
		/// On success it discards the bytes actually sent, clears m_bSending, and posts again if
		/// data remains. With 100 bytes queued and 60 sent, Discard(60) leaves 40, and _PostSend
		/// sends them. Errors other than Interrupted report OnClose and close the socket.
		/// </summary>
		void _OnSend()
		{

			if (m_stSendSocketAsyncEventArg == null) return;

			if ((m_stSendSocketAsyncEventArg.SocketError != SocketError.Success) &&
				(m_stSendSocketAsyncEventArg.SocketError != SocketError.Interrupted))
			{
				m_pTcpProcessor.OnClose(m_dwTcpLinkID);
				this._Dispose();
			}
			else
			{
				m_pReadSendBufLock.Lock();
				if ((m_stSendSocketAsyncEventArg.SocketError == SocketError.Success) && (m_stSendSocketAsyncEventArg.BytesTransferred > 0))
				{
					m_oSendBuf.Discard(m_stSendSocketAsyncEventArg.BytesTransferred);
				}
				m_bSending = false;
				m_pReadSendBufLock.UnLock();
				ArraySegment<byte> segment = m_oSendBuf.TryFirstSerialRead();
				if ( segment.Count > 0)
				{
					_PostSend();
				}
			}
			return;
		}

		bool _Close()
		{
			// _PostSend and _PostRecv check the socket and start their operation under this same
			// lock, so they see either a live socket or null. Exceptions from Close are ignored.
			m_pSocketLock.Lock();
			if (m_oSocket != null)
			{
				try
				{
					m_oSocket.Close();
				}
				catch(Exception)
				{
				}
				m_oSocket = null;
			}
			m_pSocketLock.UnLock();
			return true;
		}

		/// <summary>
		/// On success the processor gets OnConnect before m_bConnected is set, then receiving
		/// starts and anything Send queued earlier is flushed. On failure it reports OnClose and
		/// closes the socket.
		/// </summary>
		void _OnConnect()
		{
			if (m_stConnectSocketAsyncEventArg.SocketError == SocketError.Success)
			{
				m_pTcpProcessor.OnConnect( m_dwTcpLinkID );
				m_bConnected = true;
				_PostRecv();
				_PostSend();
			}
			else
			{ 
				m_pTcpProcessor.OnClose(m_dwTcpLinkID);
				this._Dispose();
			}
		}

		private CThreadLock m_pSocketLock;
		private Socket m_oSocket;
		private bool m_bConnected;
		private CSafeMemPipe		m_oSendBuf; 
		public bool m_bSending;
		private SocketAsyncEventArgs m_stRecvSocketAsyncEventArg;
		private SocketAsyncEventArgs m_stSendSocketAsyncEventArg;
		private SocketAsyncEventArgs m_stConnectSocketAsyncEventArg;
		private byte[] m_pRecvBuf;
		private CThreadLock m_pReadSendBufLock;
		private CTcpProcessor m_pTcpProcessor;
	}

	class CPollTcpLinker : CTcpLinker
	{
		/// <summary>
		/// Because the socket is non-blocking, Connect normally throws WouldBlock or InProgress
		/// while the handshake continues. That is treated as success, and ProcessMsg detects
		/// completion later. Other socket errors dispose the link, which reports OnClose, yet Init
		/// still returns true. Any other exception returns false.
		/// </summary>
		public override bool Init(CTcpProcessor pTcpProcessor, uint dwTcpLinkID, IPAddress dwRemoteIP, ushort wRemotePort, uint dwMsecTimerOut)
		{
			try
			{
				m_pCloseTcpLinkTimer = null;
				m_oRemotePoint = new IPEndPoint(dwRemoteIP, wRemotePort);
				m_oSocket = new Socket(m_oRemotePoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				m_oSocket.ReceiveBufferSize = CTcpProcessor.SOCKET_RECV_BUF_SIZE;
				m_oSocket.SendBufferSize = CTcpProcessor.SOCKET_SEND_BUF_SIZE;
				m_bConnected = false;
				m_oSocket.NoDelay = true;
				m_oSocket.Blocking = false;
				m_oSendBuf = new CSafeMemPipe();
				m_oSendBuf.Init((int)ConfigDefine.MIN_SEND_BUF_SIZE, (int)ConfigDefine.MAX_SEND_BUF_SIZE, false);

				m_pTcpProcessor = pTcpProcessor;
				m_pRecvBuf = new byte[ConfigDefine.RECV_BUF_SIZE];
				m_dwTcpLinkID = dwTcpLinkID;
				m_pConnectTimer = null;
				if (dwMsecTimerOut != UInt32.MaxValue)
				{
					m_pConnectTimer = new CConnectTimer(m_pTcpProcessor, m_dwTcpLinkID);
					m_pTcpProcessor.GetTimerMgr().SetTimer(m_pConnectTimer, "connect timer", dwMsecTimerOut, 1, 0);
				}
				try
				{
					m_oSocket.Connect(dwRemoteIP, wRemotePort);
				}
				catch (SocketException e)
				{
					if (e.SocketErrorCode != SocketError.WouldBlock &&
						e.SocketErrorCode != SocketError.InProgress)
					{
						_Dispose();
					}
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
        public override int SendBufRemain()
        {
            return m_oSendBuf.Size();
        }
		public override void UnInit()
		{
			m_pTcpProcessor.GetTimerMgr().KillTimer(m_pCloseTcpLinkTimer);
			m_pTcpProcessor.GetTimerMgr().KillTimer(m_pConnectTimer);
			m_pConnectTimer = null;
			_Close();
		}

		/// <summary>
		/// The owner must call this repeatedly, and each Poll(0, ...) returns without waiting.
		/// While connecting, an error state closes the link and writability marks the connect done,
		/// after which queued data is sent in the same pass. Reads are polled once connected, and
		/// any exception is swallowed.
		/// </summary>
		public override void ProcessMsg() 
		{
			if (m_oSocket == null) return;
			try
			{
				// a refused or failed connect is writable too on some platforms, with the error set
				if (m_bConnected == false && m_oSocket.Poll(0, SelectMode.SelectError))
				{
					_Dispose();
					return;
				}
				if (m_bConnected == false || m_oSendBuf.Size() > 0)
				{
					if (m_oSocket.Poll(0, SelectMode.SelectWrite))
					{
						if (m_bConnected == false)
						{
							_OnConnect();
						}
						_OnSend();
					}
				}
				if (m_bConnected == true && m_oSocket.Poll(0, SelectMode.SelectRead))
				{
					_OnRecv();
				}
			}
			catch (Exception)
			{
			}
		}

		void _OnRecv()
		{
			if (m_oSocket == null) return;

			try
			{
				SocketError eError;
				// This Receive overload reports socket errors through eError rather than by
				// throwing. Zero bytes, or an error other than Interrupted or WouldBlock, disposes
				// the link.
				int nBytesTransferred = m_oSocket.Receive(m_pRecvBuf, 0, m_pRecvBuf.Length, SocketFlags.None, out eError);
				if (nBytesTransferred <= 0)
				{
					if ((nBytesTransferred == 0) ||
						((eError != SocketError.Interrupted) &&
						(eError != SocketError.WouldBlock)))
					{
						this._Dispose();
					}
					return;
				}
				else
				{
					m_pTcpProcessor.OnRecv(m_dwTcpLinkID, m_pRecvBuf, nBytesTransferred);
				}
			}
			catch (SocketException e)
			{
				if (e.SocketErrorCode != SocketError.Interrupted &&
					e.SocketErrorCode != SocketError.WouldBlock)
				{
					this._Dispose();
				}
				return;
			}
		}

		void _Dispose()
		{
			_Close();
		}

		/// <summary>
		/// Queues the data, then tries to send at once. If the link is not yet connected, _OnSend
		/// returns and ProcessMsg sends the data after the connect.
		/// </summary>
		public override bool Send(byte[] pData, int nLen)
		{
			if (pData == null || nLen == 0)
			{
				return false;
			}
			if (m_pCloseTcpLinkTimer != null)
			{
				return false;
			}
			if (!m_oSendBuf.Write(pData, nLen))
			{
				return false;
			}
			_OnSend();
			return true;
		}

		/// <summary>
		/// Sends at most the first contiguous segment per call and discards only what the socket
		/// accepted. With 100 bytes queued and 30 accepted, 70 stay for the next write poll.
		/// WouldBlock or Interrupted leaves the data queued, and other errors dispose the link.
		/// </summary>
		void _OnSend()
		{
			if (m_bConnected == false)
			{
				return;
			}
			if (m_oSocket == null) return;
			try
			{
				if (m_oSendBuf.Size() > 0)
				{
					SocketError eError;
					ArraySegment<byte> segment = m_oSendBuf.TryFirstSerialRead();
					if ((segment.Count == 0) || (segment.Array == null))
					{
						return;
					}
					int nBytesTransferred = m_oSocket.Send(segment.Array, segment.Offset, segment.Count, SocketFlags.None, out eError);
					if (eError != SocketError.Success)
					{
						if (eError != SocketError.Interrupted &&
							eError != SocketError.WouldBlock)
						{
							this._Dispose();
						}
						return;
					}
					m_oSendBuf.Discard(nBytesTransferred);
				}
			}
			catch (SocketException e)
			{
				if (e.SocketErrorCode != SocketError.Interrupted &&
					e.SocketErrorCode != SocketError.WouldBlock)
				{
					this._Dispose();
				}
				return;
			}
		}

		/// <summary>
		/// Shuts down both directions before closing and ignores errors. m_bHasOnClose lets OnClose
		/// reach the processor at most once per linker, however many error paths or UnInit calls
		/// arrive here.
		/// </summary>
		bool _Close()
		{
			if (m_oSocket != null)
			{
				try
				{
					m_oSocket.Shutdown(SocketShutdown.Both);
					m_oSocket.Close();
				}
				catch (Exception)
				{
				}
				m_oSocket = null;
			}
			if (!m_bHasOnClose)
			{
				m_pTcpProcessor.OnClose(m_dwTcpLinkID);
				m_bHasOnClose = true;
			}
			return true;

		}
		void _OnConnect()
		{
			m_pTcpProcessor.OnConnect(m_dwTcpLinkID);
			m_bConnected = true;
		}
		private Socket m_oSocket;
		private bool m_bConnected;
		private CSafeMemPipe m_oSendBuf; 
		private byte[] m_pRecvBuf;
		private CTcpProcessor m_pTcpProcessor;
		private bool m_bHasOnClose;
	}
}
