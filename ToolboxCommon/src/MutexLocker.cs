using System;
using System.Threading;

namespace ToolboxCommon
{
    /// <summary>Holds a named system mutex for the lifetime of a using block.</summary>
    public sealed class MutexLocker : IDisposable
    {
        readonly Mutex _mutex;

        public MutexLocker(string name)
        {
            _mutex = new Mutex(false, name);
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing it; the mutex is ours now.
            }
        }

        public void Dispose()
        {
            _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
