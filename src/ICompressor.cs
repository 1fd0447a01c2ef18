/*
 * Compress writes into output starting at dwOutPutBegin, and UnCompress writes from the start of
 * output; both read an input slice and return an int.
 */
namespace OBBENOR
{
	/// <summary>
	/// 压缩工具
	/// </summary>
	public interface ICompressor
    {
        int Compress(byte[] input, int dwBegin, int dwCount, byte[] output, int dwOutPutBegin);
        int UnCompress(byte[] input, int dwBegin, int dwCount, byte[] output);
    }
}
