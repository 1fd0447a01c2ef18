/*
 * Factory that returns a new LZ4 compressor for any non-null name, ignoring the name's value.
 */
namespace OBBENOR
{
    public class CCompressor
    {
        public static ICompressor CreateCompressor(string strName)
        {
            if (strName == null)
            {
                return null;
            }
            return new Lz4Compress();
        }
    }
}
