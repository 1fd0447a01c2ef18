/*
 * Locks and unlocks via Monitor on this object; calls must pair on the same thread, and re-entry
 * is allowed.
 */
using System.Threading;

namespace OBBENOR
{
    public class CThreadLock
    {
        public bool Lock()
        {
            Monitor.Enter(this);
            return true;
        }

        public bool UnLock()
        {
            Monitor.Exit(this);
            return true;
        }
    };
}
