/*
 * Turns a stored DateTime into an underscore, then a date in one of several fixed patterns, then,
 * unless the time format is None, a hyphen and the time. The formats come from a constructor or
 * from Load. Save writes them back to an INI section as integers, together with the folder flag.
 * When UseCurrentTime is set, ToString overwrites the stored time with the clock. UpdateTime does
 * the same on demand.
 */
using System;
using System.Globalization;

namespace ScanManager
{
    /// <summary>
    /// 日時の文字化クラス
    /// </summary>
    public class DateTimeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        private static readonly Guid typeId = new Guid("9BE18BDD-6A20-4D8F-AB58-54C3E136ED21");
        private DateTime dateTime;
        private bool isDirectory;

        public DateFormat DateFormat { get { return dateFormat; } }
        public TimeFormat TimeFormat { get { return timeFormat; } }

        /// <summary>
        /// Every constructor sets this to false. Only code inside the assembly can turn it on.
        /// </summary>
        internal bool UseCurrentTime { get; set; }

        private DateFormat dateFormat;
        private TimeFormat timeFormat;

        public DateTimeCharacterNamingItem(DateTime dateTime)
        {
            this.dateTime = dateTime;
            dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }
        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = TimeFormat.None;
            UseCurrentTime = false;
        }
        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = timeFormat;
            UseCurrentTime = false;
        }
        public DateTimeCharacterNamingItem()
        {
            // The parameterless form captures the clock once, at construction. It keeps that time
            // until UpdateTime runs or UseCurrentTime is set.
            this.dateTime = DateTime.Now;
            dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }
        public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory)
        {
            this.dateTime = dateTime;
            dateFormat = GetDefaultDateFormat();
            this.isDirectory = isDirectory;
            UseCurrentTime = false;
        }

        public static DateFormat GetDefaultDateFormat()
        {
            return DateFormat.YYYYMMDD;
        }

        public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory, DateFormat dateFormat, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.isDirectory = isDirectory;
            this.dateFormat = dateFormat;
            this.timeFormat = timeFormat;
            UseCurrentTime = false;
        }

        public override string ToString()
        {
            // For example, YYYY_MM_DD with HH_MM_SS yields "_" + yyyy_MM_dd + "-" + HH-mm-ss,
            // filled from the stored value.
            string result = "_";
            result += GetDateString();
            // When enabled, each call replaces the stored time with the clock. The stored value
            // therefore keeps changing from one call to the next.
            if (UseCurrentTime)
            {
                dateTime = DateTime.Now;
            }
            if (TimeFormat == TimeFormat.None)
            {
                return result;
            }
            return (result + "-" + GetTimeString());
        }

        private string GetTimeString()
        {
            // Any value not listed, including HHMMSS, falls to the compact six-digit form. These
            // time patterns pass no culture, unlike the date patterns below.
            switch (TimeFormat)
            {
                case TimeFormat.HH_MM_SS:
                    return this.dateTime.ToString("HH-mm-ss");
                case TimeFormat.HHdotMMdotSS:
                    return this.dateTime.ToString("HH.mm.ss");
                case TimeFormat.HHMMSS:
                default:
                    return this.dateTime.ToString("HHmmss");
            }
        }

        private string GetDateString()
        {
            // Every date pattern uses the invariant culture, so the digits and calendar do not
            // vary with the user's locale. An unknown enum value gets the same pattern as
            // YYYYMMDD.
            switch (dateFormat)
            {
                case DateFormat.YYYYMMDD:
                    return this.dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                case DateFormat.YYYY_MM_DD:
                    return this.dateTime.ToString("yyyy_MM_dd", CultureInfo.InvariantCulture);
                case DateFormat.DDMMYYYY:
                    return this.dateTime.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
                case DateFormat.DD_MM_YYYY:
                    return this.dateTime.ToString("dd_MM_yyyy", CultureInfo.InvariantCulture);
                case DateFormat.MMDDYYYY:
                    return this.dateTime.ToString("MMddyyyy", CultureInfo.InvariantCulture);
                case DateFormat.MM_DD_YYYY:
                    return this.dateTime.ToString("MM_dd_yyyy", CultureInfo.InvariantCulture);
                default:
                    return this.dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
        }

        public bool IsImageMetadata => false;

        public bool IsDirectory => isDirectory;

        public Guid TypeId => typeId;

        public void SetProperty(string key, object value)
        {
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            document.SetValueAsInt(sectionName, "DateFormat", (int)dateFormat);
            document.SetValueAsInt(sectionName, "TimeFormat", (int)TimeFormat);
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;

            // A missing key reads as 0. A number that is not a defined enum member leaves the
            // current format unchanged, so a hand-edited file cannot store an undefined format.
            int i = document.GetValueAsInt(sectionName, "DateFormat", 0);
            if (Enum.IsDefined(typeof(DateFormat), i))
            {
                dateFormat = (DateFormat)i;
            }

            i = document.GetValueAsInt(sectionName, "TimeFormat", 0);

            if (Enum.IsDefined(typeof(TimeFormat), i))
            {
                timeFormat = (TimeFormat)i;
            }
        }

        public object Clone()
        {
            // The clone keeps the stored time, the folder flag and both formats. UseCurrentTime is
            // not copied, so it starts false in the clone.
            return new DateTimeCharacterNamingItem(dateTime, isDirectory, dateFormat, timeFormat);
        }

        internal void UpdateTime()
        {
            // This only refreshes the stored value. The next ToString formats it.
            dateTime = DateTime.Now;
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
