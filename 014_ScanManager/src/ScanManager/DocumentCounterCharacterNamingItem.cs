/*
 * Turns a document counter into an underscore plus the value zero-padded to numberOfDigit digits,
 * and saves or loads that state in an INI section. SetMaxNumber derives Max from the digit count
 * and must run after any change to it. Assigning through Counter keeps the value within 1..Max,
 * wrapping oversized values back to 1. Load resets StartNumber to whatever counter it reads.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ScanManager
{
    /// <summary>
    /// ドキュメントカウンターアイテムの値を文字列化します
    /// </summary>
    public class DocumentCounterCharacterNamingItem : INamingSchemeItem, ICloneable
    {

        private static readonly Guid typeId = new Guid("DCA6EEEC-6941-4821-B175-A53578B80B7A");

        public int counter;
        public int numberOfDigit = 3;
		private int startNumber;

        private bool isDirectory;

        private int maxNumber;

        public int NumberOfDigit
        {
            get { return numberOfDigit; }
        }
        public int Counter
        {
            get { return counter; }
			set
			{
                // Values over Max restart at 1; other values are clamped from below to 1. With the
                // default 3 digits, 1500 becomes 1, 0 becomes 1 and 7 stays 7.
                if (value > this.Max)
                {
                    counter = 1;
                }
                else
                {
                    counter = Math.Max(1, Math.Min(value, this.Max));
                }
            }
        }
        public int StartNumber
        {
            get { return this.startNumber; }
        }

        public int Max
        {
            get { return this.maxNumber; }
        }

        public DocumentCounterCharacterNamingItem()
        {
            SetMaxNumber();
            this.startNumber = 1;
            this.counter = 1;
        }

        private void SetMaxNumber()
        {
            // Max is 10^digits - 1. The default 3 digits give 999, and 0 digits give 0.
            this.maxNumber = (int)Math.Pow(10, this.NumberOfDigit) - 1;
        }

        public DocumentCounterCharacterNamingItem(int numberOfDigit, int counter)
        {
            // With zero digits, Max is 0 and the setter call below always stores 1. StartNumber is
            // taken after that correction.
            this.numberOfDigit = Math.Max(0, numberOfDigit);
            SetMaxNumber();
            this.Counter = counter;
            this.startNumber = this.Counter;
        }

        public DocumentCounterCharacterNamingItem(int numberOfDigit, int counter, bool isDirectory)
        {
            // Clone calls this overload. The digit count is forced to at least 1 and counter is
            // stored as passed, without the setter's wrap or clamp.
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.counter = counter;
            this.startNumber = counter;
            this.isDirectory = isDirectory;
            SetMaxNumber();
        }

        public override string ToString()
        {
            StringBuilder format = new StringBuilder();

            // A zero digit count yields an empty string with no underscore.
            if (this.NumberOfDigit == 0)
            {
                return "";
            }
            for (int i = 0; i < this.numberOfDigit; i++)
            {
                format.Append("0");
            }

            // The format string is one "0" per digit: 3 digits and counter 7 produce "_007".
            // Values longer than the digit count are not truncated.
            return "_" + this.counter.ToString(format.ToString(), CultureInfo.InvariantCulture);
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
            document.SetValueAsInt(sectionName, "Counter", counter);
            document.SetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            // Absent keys keep the current values. The counter read here bypasses the Counter
            // setter.
            counter = document.GetValueAsInt(sectionName, "Counter", counter);
            numberOfDigit = document.GetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
            startNumber = counter;
            SetMaxNumber();
        }

        public object Clone()
        {
            return new DocumentCounterCharacterNamingItem(numberOfDigit, counter, isDirectory);
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
