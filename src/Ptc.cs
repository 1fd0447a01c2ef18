/*
 * Defines session-control protocol messages. Each is a CProtocol subclass that sets its protocol
 * ID from EPtcID in the constructor and holds at most a session ID and a sequence number. Marshal
 * writes the fields to a COctetsStream and UnMarshal reads them back in the same order, so the two
 * must change together or a received message decodes into the wrong fields. CreateData gives a
 * zeroed instance of the same type, Clone copies the current field values, and Clear resets them
 * to zero.
 */
using System;
using System.Diagnostics;

namespace OBBENOR
{
	/// <summary>
	/// Carries a 64-bit session ID and a 32-bit sequence number. Unlike the two success messages
	/// below, its fields are private, so they can be set only through the constructor or UnMarshal.
	/// </summary>
	public class CPtcSendSessionID : CProtocol
	{
		private UInt64 m_qwSessionID;
		private uint m_dwPtcSeq;
		/// <summary>
		/// Both parameters default to 0, so a parameterless construction gives the same state that
		/// Clear leaves.
		/// </summary>
		public CPtcSendSessionID(UInt64 qwSessionID = 0, uint dwPtcSeq = 0) : base(0)
		{
			m_qwSessionID = qwSessionID;
			m_dwPtcSeq = dwPtcSeq;
			// The base is built with 0 and the real ID is assigned afterwards, so the EPtcID
			// value, not the base argument, identifies this message.
			m_dwProtocolID = (uint)EPtcID.PtcSendSessionID;
		}

        /// <summary>
        /// Every class in this file returns 3 here.
        /// </summary>
        public override ushort GetProfileLevel()
        {
            return 3;
        }

        public override string GetName()
        {
            return "CPtcSendSessionID";
        }

        public override void Clear()
		{
			m_qwSessionID = 0;
			m_dwPtcSeq = 0;
		}

		public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{

		}

		/// <summary>
		/// Clone keeps both field values, while CreateData below returns a new instance with both
		/// set to 0.
		/// </summary>
		public override CData Clone()
		{
			return new CPtcSendSessionID( m_qwSessionID, m_dwPtcSeq);
		}

		public override CData CreateData()
		{
			return new CPtcSendSessionID(0, 0);
		}

		/// <summary>
		/// The session ID goes on the stream first, then the sequence number, and UnMarshal must
		/// read them in this same order.
		/// </summary>
		public override COctetsStream Marshal(COctetsStream os)
		{
			os.Marshal(m_qwSessionID);
			os.Marshal(m_dwPtcSeq);
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			os.UnMarshal(ref m_qwSessionID);
			os.UnMarshal(ref m_dwPtcSeq);
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};

	/// <summary>
	/// Has the same stream layout as CPtcSendSessionID, session ID then sequence number, but with
	/// public fields that callers can read after UnMarshal.
	/// </summary>
	public class CPtcReconnectSessionSuccess : CProtocol
	{
		public UInt64 m_qwSessionID;
		public uint m_dwPtcSeq;
		public CPtcReconnectSessionSuccess(UInt64 qwSessionID = 0, uint dwPtcSeq = 0) : base(0)
		{
			m_qwSessionID = qwSessionID;
			m_dwPtcSeq = dwPtcSeq;
			m_dwProtocolID = (uint)EPtcID.PtcReconnectSessionSuccess;
		}

        public override ushort GetProfileLevel()
        {
            return 3;
        }
		public override string GetName()
		{
			return "CPtcReconnectSessionSuccess";
		}

		public override void Clear()
		{
			m_qwSessionID = 0;
			m_dwPtcSeq = 0;
		}
        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{
		
		}

		public override CData Clone()
		{
			return new CPtcReconnectSessionSuccess(m_qwSessionID, m_dwPtcSeq);
		}

		public override CData CreateData()
		{
			return new CPtcReconnectSessionSuccess(0, 0);
		}

		public override COctetsStream Marshal(COctetsStream os)
		{
			os.Marshal(m_qwSessionID);
			os.Marshal(m_dwPtcSeq);
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			os.UnMarshal(ref m_qwSessionID);
			os.UnMarshal(ref m_dwPtcSeq);
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};

	/// <summary>
	/// Its payload is the session ID alone, so Marshal and UnMarshal each touch a single value.
	/// </summary>
	public class CPtcNewSessionSuccess : CProtocol
	{
		public UInt64 m_qwSessionID;
		public CPtcNewSessionSuccess(UInt64 qwSessionID = 0) : base(0)
		{
			m_qwSessionID = qwSessionID;
			m_dwProtocolID = (uint)EPtcID.PtcNewSessionSuccess;
		}

        public override ushort GetProfileLevel()
        {
            return 3;
        }

		public override string GetName()
		{
			return "CPtcNewSessionSuccess";
		}

		public override void Clear()
		{
			m_qwSessionID = 0;
		}

        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{

		}

		public override CData Clone()
		{
			return new CPtcNewSessionSuccess(m_qwSessionID);
		}

		public override CData CreateData()
		{
			return new CPtcNewSessionSuccess(0);
		}

		public override COctetsStream Marshal(COctetsStream os)
		{
			os.Marshal(m_qwSessionID);
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			os.UnMarshal(ref m_qwSessionID);
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};

	/// <summary>
	/// Has no fields, so Marshal and UnMarshal hand the stream back untouched, and Clone and
	/// CreateData both just build a new instance.
	/// </summary>
	public class CPtcCloseSession : CProtocol
	{
		public CPtcCloseSession() : base(0)
		{
			m_dwProtocolID = (uint)EPtcID.PtcCloseSession;
		}

        public override ushort GetProfileLevel()
        {
            return 3;
        }

		public override void Clear()
		{

		}
		public override string GetName()
		{
			return "CPtcCloseSession";
		}
        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{

		}

		public override CData Clone()
		{
			return new CPtcCloseSession();
		}

		public override CData CreateData()
		{
			return new CPtcCloseSession();
		}

		public override COctetsStream Marshal(COctetsStream os)
		{
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};

	/// <summary>
	/// Like CPtcCloseSession, it carries no payload, and only its protocol ID tells it apart.
	/// </summary>
	public class CPtcSessionClosedNotify : CProtocol
	{
		public CPtcSessionClosedNotify() : base(0)
		{
			m_dwProtocolID = (uint)EPtcID.PtcSessionClosedNotify;
		}

        public override ushort GetProfileLevel()
        {
            return 3;
        }

		public override string GetName()
		{
			return "CPtcSessionClosedNotify";
		}
		public override void Clear()
		{

		}
		public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{

		}

		public override CData Clone()
		{
			return new CPtcSessionClosedNotify();
		}

		public override CData CreateData()
		{
			return new CPtcSessionClosedNotify();
		}

		public override COctetsStream Marshal(COctetsStream os)
		{
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};

	/// <summary>
	/// A fieldless message that follows the same empty Marshal, UnMarshal and Clear pattern as the
	/// close messages.
	/// </summary>
	public class CPtcReqRecvSeq : CProtocol
	{
		public CPtcReqRecvSeq() : base(0)
		{
			m_dwProtocolID = (uint)EPtcID.PtcReqRecvSeq;
		}

        public override ushort GetProfileLevel()
        {
            return 3;
        }

		public override string GetName()
		{
			return "CPtcReqRecvSeq";
		}

		public override void Clear()
		{

		}
        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{

		}

		public override CData Clone()
		{
			return new CPtcReqRecvSeq();
		}

		public override CData CreateData()
		{
			return new CPtcReqRecvSeq();
		}

		public override COctetsStream Marshal(COctetsStream os)
		{
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};

	/// <summary>
	/// Carries a single sequence number, which Clear and CreateData both leave at 0.
	/// </summary>
	public class CPtcAckRecvSeq : CProtocol
	{
		public uint m_dwPtcSeq;
		public CPtcAckRecvSeq( uint dwPtcSeq = 0 ) : base(0)
		{
			m_dwPtcSeq = dwPtcSeq;
			m_dwProtocolID = (uint)EPtcID.PtcAckRecvSeq;
		}

        public override ushort GetProfileLevel()
        {
            return 3;
        }

        public override void Clear()
		{
			m_dwPtcSeq = 0;
		}

		public override string GetName()
		{
			return "CPtcAckRecvSeq";
		}

        public override void Process(INetworkCallBack pNetworkCallBack, uint dwTcpLinkID)
		{

		}

		public override CData Clone()
		{
			return new CPtcAckRecvSeq(m_dwPtcSeq);
		}

		public override CData CreateData()
		{
			return new CPtcAckRecvSeq(0);
		}

		public override COctetsStream Marshal(COctetsStream os)
		{
			// The sequence number is the only value on the stream, matching the single read in
			// UnMarshal.
			os.Marshal(m_dwPtcSeq);
			return os;
		}

		public override COctetsStream UnMarshal(COctetsStream os)
		{
			os.UnMarshal(ref m_dwPtcSeq);
			return os;
		}

		public override IStringBuilder MarshalString(IStringBuilder sb)
		{
			return sb;
		}
	};
}
