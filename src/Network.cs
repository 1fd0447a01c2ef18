/*
 * Factory for ITcpProcessor instances; DestroyTcpProcessor only clears the caller's reference and
 * calls no UnInit.
 */
namespace OBBENOR
{
    public static class Network
    {
        public static ITcpProcessor CreateTcpProcessor()
        {
            return new CTcpProcessor();
        }

        public static void DestroyTcpProcessor(ref ITcpProcessor pTcpProcessor)
        {
            pTcpProcessor = null;
        }
    }
}
