/*
 * Network limits and settings: the compressor name handed to CCompressor, the largest protocol body
 * a frame may carry, the send buffer's initial and largest size (room for one whole frame with its
 * 8-byte head) and the size of one socket read.
 */
namespace OBBENOR
{
	public static class ConfigDefine
	{
		public const string NETWORK_COMPRESS_ALGRITHM = "lz4";
		public const uint MAX_PROTOCOL_LEN = 0x100000;
		public const uint MIN_SEND_BUF_SIZE = 0x10000;
		public const uint MAX_SEND_BUF_SIZE = 4 * MAX_PROTOCOL_LEN;
		public const uint RECV_BUF_SIZE = 0x10000;
	}
}
