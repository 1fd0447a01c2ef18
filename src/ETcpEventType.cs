/*
 * TCP event kinds: connect, close-link and receive; ETET_INVALID is 0.
 */
namespace OBBENOR
{
	internal enum ETcpEventType
	{
		ETET_INVALID = 0,
		ETET_CONNECT,
		ETET_CLOSE_LINK,
		ETET_RECV,
	}
}
