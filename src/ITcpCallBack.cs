/*
 * Link-level TCP events: close, connect and received bytes with an explicit length.
 */
namespace OBBENOR
{
	public interface ITcpCallBack
	{
		void OnClose(uint dwTcpLinkID);
		void OnConnect(uint dwTcpLinkID);
		void OnRecv(uint dwTcpLinkID, byte[] pData, int nLen);
	}
}
