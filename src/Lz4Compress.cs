/*
 * Adapts LZ4Codec to the ICompressor convention: 0 for empty input, -1 on failure, otherwise the
 * number of bytes written. The output space passed to the codec is whatever remains in output
 * after the start offset.
 */
using LZ4;
using System;

namespace OBBENOR
{
    public class Lz4Compress : ICompressor
    {
        public Lz4Compress()
        {

        }
        public int Compress(byte[] input, int dwBegin, int dwCount, byte[] output, int dwOutPutBegin)
        {
            if (dwCount == 0)
            {             
                return 0;
            }

            int ret = LZ4.LZ4Codec.Encode(input, dwBegin, dwCount, output, dwOutPutBegin, output.Length - dwOutPutBegin);

            // A zero result from Encode is reported as -1, keeping 0 reserved for empty input.
            if (ret == 0)
            {
                return -1;
            }

            return ret;
        }

        public int UnCompress(byte[] input, int dwBegin, int dwCount, byte[] output)
        {
            // Writes the decoded bytes from index 0 of output.
            return UnCompress(input, dwBegin, dwCount, output, 0);
        }

        public int UnCompress(byte[] input, int dwBegin, int dwCount, byte[] output, int dwOutputBegin)
        {
            if (dwCount == 0)
            {
                return 0;
            }
            int ret = 0;
            // Any exception from Decode becomes -1, as does a non-positive result, so callers see
            // a single failure code.
            try
            {
                ret = LZ4.LZ4Codec.Decode(input, dwBegin, dwCount, output, dwOutputBegin, output.Length - dwOutputBegin, false);
            }
            catch (System.Exception)
            {
                return -1;
            }

            if (0 >= ret)
            {
                return -1;
            }

            return ret;
        }
    }
}
