namespace ScanManager
{
    /// <summary>
    /// Device  Status
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>device is not available</summary>
        NotAvailable = 0,

        /// <summary>device is online</summary>
        Online = 1,

        /// <summary>device is not online</summary>
        NotOnline = 2,
    }
}
