using System.Threading;

namespace EPPlus.Util
{
    /// <summary>
    /// Lets only one interactive instance run, by holding a named mutex for the life of the
    /// program.
    /// </summary>
    public static class SingleInstanceAppChecker
    {
        private static readonly string MutexName = @"EPPlus.SingleInstance.74D7C099-FDD2-4DD9-B5F5-584A6D881C1A";
        private static Mutex _mutex;

        /// <summary>
        /// True when this is the first instance, which then owns the mutex until Release; false
        /// when another instance already holds it.
        /// </summary>
        public static bool Initialize()
        {
            bool createdNew;
            var mutex = new Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            _mutex = mutex;
            return true;
        }

        /// <summary>Gives up the mutex; does nothing when Initialize did not take it.</summary>
        public static void Release()
        {
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                _mutex = null;
            }
        }
    }
}
