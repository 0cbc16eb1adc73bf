/*
 * Releases and then closes a mutex; the calling thread must own it.
 */
using System.Threading;

namespace Zero.Plugins.Utils
{
    public static class MutexHandle
    {
        public static void MuteRelease(Mutex mutex)
        {
            mutex.ReleaseMutex();
            mutex.Close();
        }
    }
}
