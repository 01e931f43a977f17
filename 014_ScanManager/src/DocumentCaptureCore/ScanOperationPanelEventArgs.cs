/*
 * Event data holding one ScanOperationPanelEventType, set in the constructor and read-only to
 * handlers.
 */
using System;

namespace DocumentCaptureCore
{
    public class ScanOperationPanelEventArgs : EventArgs
    {
        public ScanOperationPanelEventType EventType { get; private set; }
        public ScanOperationPanelEventArgs(ScanOperationPanelEventType eventType)
        {
            this.EventType = eventType;
        }
    }
}
