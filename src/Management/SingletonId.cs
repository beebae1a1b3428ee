/*
 * Holds the machine-wide and per-session mutexes that mark this process as the running instance,
 * requiring both to be non-null. Disposing releases and closes them, after which another launch
 * can acquire them.
 */
using System;
using System.Threading;

namespace DirectConnect.Management
{
    public sealed class SingletonId : IDisposable
    {
        public SingletonId(Mutex globalAppId, Mutex currentAppId)
        {
            if (globalAppId == null)
            {
                throw new ArgumentNullException("globalAppId");
            }
            if (currentAppId == null)
            {
                throw new ArgumentNullException("currentAppId");
            }
            _globalAppId = globalAppId;
            _currentAppId = currentAppId;
        }

        Mutex _globalAppId;
        Mutex _currentAppId;

        /// <summary>
        /// ReleaseMutex throws unless called on the thread that owns the mutex, so dispose on the
        /// thread that acquired them. Each field is nulled after release, making a second Dispose a
        /// no-op.
        /// </summary>
        public void Dispose()
        {
            if (_globalAppId != null)
            {
                _globalAppId.ReleaseMutex();
                _globalAppId.Close();
                _globalAppId = null;
            }
            if (_currentAppId != null)
            {
                _currentAppId.ReleaseMutex();
                _currentAppId.Close();
                _currentAppId = null;
            }
        }
    }
}
