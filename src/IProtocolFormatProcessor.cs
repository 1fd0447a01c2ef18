/*
 * Frames protocols on a session: Send overloads take either a serialized stream or a CData object
 * plus a sequence number, _OnRecv reads a begin-index and length slice of a byte array with a
 * decrypt flag, and a raw Send writes bytes directly.
 */
using System;

namespace OBBENOR
{
	internal interface IProtocolFormatProcessor
	{
		bool Send(UInt64 qwSessionID, CProtocolProcessor pProtocolProcessor, uint dwProtocolID,
					 COctetsStream roOctetsStream, uint dwPtcSeq);

		bool Send(UInt64 qwSessionID, CProtocolProcessor pProtocolProcessor, uint dwProtocolID,
					 CData roProtocolData, uint dwPtcSeq);

		void _OnRecv(CProtocolProcessor pProtocolProcessor, byte[] pData, int nBeginIndex, int nLen, bool bNeedDecrypt);

		/// <summary>
		/// 发送数据
		/// true: 成功
		/// false: 失败
		/// </summary>
		bool Send(CProtocolProcessor pProtocolProcessor, byte[] strStream);
	}
}
