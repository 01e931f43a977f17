namespace ScanManager
{
    using System;

    /// <summary>
    /// A driver property.
    /// </summary>
    [Serializable]
    public class DriverProperty
    {
        /// <summary>
        /// Gets or sets the name of a driver.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the major version of a driver.
        /// </summary>
        public int MajorVersion { get; set; }

        /// <summary>
        /// Gets or sets the minor version of a driver.
        /// </summary>
        public int MinorVersion { get; set; }

        /// <summary>
        /// Gets or sets the whether a driver is Mivolix-Scan2.
        /// </summary>
        public bool IsMivolixScan2 { get; set; }

        /// <summary>
        /// Override ToString().
        /// </summary>
        public override string ToString()
        {
            // This returns Name, which may be null when the parameterless constructor was used.
            return this.Name;
        }

        /// <summary>
        /// A public parameterless constructor lets serializers create the object before setting its
        /// properties.
        /// </summary>
        public DriverProperty()
        {
        }

        /// <summary>
        /// Initializes an instance of the DriverProperty class.
        /// </summary>
        /// <param name="driverName">The name of a driver</param>
        /// <param name="majorVer">The major version of a driver</param>
        /// <param name="minorVer">The minor version of a driver</param>
        /// <param name="isMivolixScan2">A boolean value indicates Mivolix Scan2 platform</param>
        public DriverProperty(string driverName, int majorVer, int minorVer, bool isMivolixScan2)
        {
            this.Name = driverName;
            this.MajorVersion = majorVer;
            this.MinorVersion = minorVer;
            this.IsMivolixScan2 = isMivolixScan2;
        }
    }
}
