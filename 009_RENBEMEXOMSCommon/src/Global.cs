/*
 * Provides two lock helpers: CustomLock, an exclusive monitor on itself handed out as an
 * IDisposable so a using block releases it, and CustomRWLock, a serializable wrapper over
 * ReaderWriterLock whose parameterless acquire calls wait without limit.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace RENBEMEX.OMS.Common
{
    public class CustomLock : IDisposable
    {
        public CustomLock()
        {

        }
        /// <summary>
        /// Returns this object, whose Dispose calls Monitor.Exit, so every Lock, ReadLock or
        /// WriteLock must be matched by exactly one Dispose on the same thread.
        /// </summary>
        public virtual IDisposable Lock()
        {
            Monitor.Enter(this);
            return this;
        }

        public void Dispose()
        {
            Monitor.Exit(this);
        }

        /// <summary>
        /// Takes the same exclusive monitor as Lock, so two readers still block each other.
        /// </summary>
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

    /// <summary>
    /// Custom Lock object which acquires both ReaderLock and WrtierLock
    /// and is mainly used for lazy initialization of data.
    /// </summary>
    [Serializable]
    public class CustomRWLock : IDeserializationCallback
    {
        /// <summary>
        /// Skipped by serialization, so it would be null after deserialization; OnDeserialization
        /// creates a fresh lock, and no lock held before serialization carries over.
        /// </summary>
        [NonSerialized]
        ReaderWriterLock rwl;

        public CustomRWLock()
        {
            rwl = new ReaderWriterLock();
        }

        public void AcquireReaderLock()
        {
            rwl.AcquireReaderLock(Timeout.Infinite);
        }

        /// <summary>
        /// Timeout overloads throw ApplicationException when the lock is not granted in time, as
        /// ReaderWriterLock does, and then nothing is held to release.
        /// </summary>
        public void AcquireReaderLock(
            TimeSpan timeout)
        {
            rwl.AcquireReaderLock(timeout);
        }

        public void AcquireReaderLock(
            int millisecondsTimeout)
        {
            rwl.AcquireReaderLock(millisecondsTimeout);
        }

        public void ReleaseReaderLock()
        {
            rwl.ReleaseReaderLock();
        }

        public void AcquireWriterLock()
        {
            rwl.AcquireWriterLock(Timeout.Infinite);
        }

        public void AcquireWriterLock(TimeSpan timeout)
        {
            rwl.AcquireWriterLock(timeout);
        }

        public void AcquireWriterLock(int millisecondsTimeout)
        {
            rwl.AcquireWriterLock(millisecondsTimeout);
        }

        public void ReleaseWriterLock()
        {
            rwl.ReleaseWriterLock();
        }

        public bool IsWriterLockHeld
        {
            get
            {
                return rwl.IsWriterLockHeld;
            }
        }

        public bool IsReaderLockHeld
        {
            get
            {
                return rwl.IsReaderLockHeld;
            }
        }

        /// <summary>
        /// Releases every reader or writer lock the current thread holds, however many times it
        /// acquired them.
        /// </summary>
        public void ReleaseLock()
        {
            rwl.ReleaseLock();
        }

        void IDeserializationCallback.OnDeserialization(Object sender)
        {
            // Create an instance of ReaderWriterLock. 
            rwl = new ReaderWriterLock();
        }
    }
}
