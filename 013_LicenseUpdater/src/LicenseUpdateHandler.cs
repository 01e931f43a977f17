/*
 * Holds one static callback shared by every instance; SetHandler replaces it, RemoveHandler clears
 * it, and DoHandler invokes it with null arguments, or does nothing if none is set.
 */
using System;

namespace LicenseUpdater 
{
    public class LicenseUpdateHandler: MarshalByRefObject
    {
        static EventHandler _handler;

        /// <summary>
        /// Returning null gives the remoted object an infinite lifetime lease, so it is not
        /// disconnected after idle time.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public static void SetHandler(EventHandler handler)
        {
            _handler = handler;
        }

        public static void RemoveHandler()
        {
            _handler = null;
        }

        public void DoHandler()
        {
            if (_handler != null)
            {
                _handler(null, null);
            }
        }
    }
}
