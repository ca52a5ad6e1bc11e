/*
 * Wraps Monitor on the lock object itself, so a using block around Lock, ReadLock or WriteLock
 * releases it on Dispose. All three take the same exclusive lock.
 */
using System;
using System.Threading;

namespace RENBEMEX.OMS.DeliveryAgent.Common
{
    public class CustomLock : IDisposable
    {
        public CustomLock()
        {
        }
        public virtual IDisposable Lock()
        {
            Monitor.Enter(this);
            return this;
        }

        public void Dispose()
        {
            Monitor.Exit(this);
        }

        public virtual IDisposable ReadLock()
        {
            Monitor.Enter(this);
            return this;
        }

        public virtual IDisposable WriteLock()
        {
            Monitor.Enter(this);
            return this;
        }
    }
}
