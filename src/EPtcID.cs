/*
 * IDs of the system protocols every session speaks (Ptc.cs, CPtcKeepLive*.cs); all lie at or below
 * 20, the range CProtocolInfoMgr keeps for them. Keep-alive is 1 and its ack 8, as the keep-alive
 * classes set them.
 */
namespace OBBENOR
{
	public enum EPtcID
	{
		PtcKeepLive = 1,
		PtcSendSessionID = 2,
		PtcNewSessionSuccess = 3,
		PtcCloseSession = 4,
		PtcSessionClosedNotify = 5,
		PtcReconnectSessionSuccess = 6,
		PtcReqRecvSeq = 7,
		PtcKeepLiveAck = 8,
		PtcAckRecvSeq = 9,
	}
}
