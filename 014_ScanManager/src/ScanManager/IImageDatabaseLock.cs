/*
 * Disposable lock with explicit Lock and Unlock calls on an image database cache.
 */
using System;

namespace ScanManager
{
    public interface IImageDatabaseLock : IDisposable 
    {
        void Lock();
        void Unlock();
    }
}
