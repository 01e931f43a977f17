/*
 * Tracks one device session's push-scan wait state: whether waiting is enabled, how long a wait
 * may last, when it began, and the latest request posted by another thread. Fields are volatile so
 * these values can be read across threads.
 */
using System;
using System.Linq;

namespace DocumentCaptureCore
{
    public class DeviceConnection
    {
        private volatile bool _isWaitMode;
        private volatile int _timeOutSec = 300;
        /// <summary>
        /// DateTime.MinValue means no wait has started, so IsTimedOut stays false until
        /// SetWaitTimeout or BeginWaiting is called.
        /// </summary>
        private DateTime _timeStarted = DateTime.MinValue;
        public const int MaxTimeOut = 600;
        private const int TimeOutMargin = 5;

        private volatile PushScanRequestType request;

        public PushScanRequestType PushScanRequestType
        {
            get
            {
                return this.request;
            }
            set
            {
                this.request = value;
            }
        }

        private volatile bool hasRequest;

        public bool HasRequest
        {
            get
            {
                return this.hasRequest;
            }
            private set
            {
                this.hasRequest = value;
            }
        }

        public bool IsTimedOut
        {
            get
            {
                if (this._timeStarted == DateTime.MinValue)
                {
                    return false;
                }
                // With the default 300 s, a wait started at t0 reports timed out from t0 + 305 s,
                // because TimeOutMargin adds 5 s.
                return (DateTime.Now - this._timeStarted).TotalSeconds >= this._timeOutSec + TimeOutMargin;
            }
        }

        public bool CanOperationWaitable
        {
            get
            {
                return this._isWaitMode;
            }
        }

        public DeviceConnection(bool isPushScanPanelOperationMode)
        {
            this._isWaitMode = isPushScanPanelOperationMode;
        }

        public void SetWaitTimeout(int timeOutSec)
        {
            this._timeStarted = DateTime.Now;
            // Zero selects the longest wait, MaxTimeOut; other values are clamped to 1..600, so -5
            // gives 1 and 900 gives 600.
            if (timeOutSec != 0)
            {
                this._timeOutSec = Math.Min(MaxTimeOut, Math.Max(1, timeOutSec));
            }
            else
            {
                this._timeOutSec = MaxTimeOut;
            }
        }

        internal void BeginWaiting()
        {
            this._timeStarted = DateTime.Now;
        }

        public void SendRequest(PushScanRequestType pushScanRequestType)
        {
            // The type is written before the flag, so with volatile fields a thread that reads
            // HasRequest as true then reads this type.
            this.PushScanRequestType = pushScanRequestType;
            this.HasRequest = true;
        }

        internal void ResetRequest()
        {
            this.HasRequest = false;
        }
    }
}
