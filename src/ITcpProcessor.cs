/*
 * Raw TCP links: Init takes a callback and a timer manager, Connect returns a uint link ID that
 * Send, Close and HasLink take, and ProcessMessage takes a count.
 */
using System.Net;

namespace OBBENOR
{
	public interface ITcpProcessor
	{
		bool Init(ITcpCallBack pTcpCallBack, CTimerMgr pTimerMgr);
		void UnInit();

		bool HasLink(uint dwTcpLinkID);

		uint Connect(IPAddress dwRemoteIP, ushort wRemotePort, uint dwMsecTimerOut);

		bool Send(uint dwTcpLinkID, byte[] pData, int nLen);
		bool Close(uint dwTcpLinkID, bool bForce = false);

		uint ProcessMessage(uint dwCount);
	}
}
