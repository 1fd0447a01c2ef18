/*
 * Factory that returns a new CNetServerProcessor as an INetServerProcessor.
 */
namespace OBBENOR
{
    public class NetServer
    {
        public static INetServerProcessor CreateNetServerProcessor()
        {
            return new CNetServerProcessor();
        }
    }
}
