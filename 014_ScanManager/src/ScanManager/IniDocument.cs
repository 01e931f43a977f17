using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace ScanManager
{
    /// <summary>
    /// Provides access to the contents of an ini file
    /// </summary>
    public class IniDocument
    {
        /// <summary>
        /// A data structure containing all values of the Ini file as two-dimensional
        /// dictionary objects, where 'value' is the section name and 'Key' is the
        /// entry name.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> iniData = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// A string representing an empty section name.
        /// </summary>
        /// <remarks>
        /// Values that appear before the first section are stored under this name.
        /// Accordingly, in the Ini file, "-" is a reserved string.
        /// </remarks>
        public const string RootSectionKey = "-";

        /// <summary>
        /// Load the contents of an Ini file
        /// </summary>
        /// <param name="fileName">File name of Ini file</param>
        public void Load(string fileName)
        {
            // Even if it is an unloadable path, 
            // there is no need for an exception.
            if (File.Exists(fileName) == false)
            {
                // A missing file leaves the current contents untouched rather than clearing them,
                // so a fresh document simply stays empty.
                return;
            }

            // Reads with the system ANSI code page unless a byte order mark is found; Save writes
            // UTF-16 with a BOM, so files written by Save are read back through the BOM.
            using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.Default, true))
            {
                Load(sr);
            }
        }

        /// <summary>
        /// Set the contents of the Ini file based on a specified string
        /// </summary>
        /// <param name="data">Ini Contents data to be loaded</param>
        public void CreateFromString(string data)
        {
            using (TextReader tr = new StringReader(data))
            {
                Load(tr);
            }
        }

        /// <summary>
        /// Replaces the contents of the Ini file with the lines read from the reader
        /// </summary>
        /// <param name="sr">Reader supplying the Ini contents</param>
        private void Load(TextReader sr)
        {
            // Loading replaces all contents, so calling Load twice does not merge two files.
            iniData.Clear();

            // Entries before the first section header are stored under RootSectionKey, so a real
            // section named "-" shares the same dictionary.
            string sectionName = RootSectionKey;

            string s = sr.ReadLine();
            for (; s != null; s = sr.ReadLine())
            {
                // In the case of the length 0 are un-operating.
                if (0 < s.Length)
                {
                    // The section name carries over from line to line, so every value line belongs
                    // to the most recent header above it.
                    sectionName = ParseString(sectionName, s);
                }
            }
        }

        /// <summary>
        /// Parses the specified string and updates the section name if necessary
        /// If a value pair is specified, call AddSectionValue to update the Ini file content
        /// </summary>
        /// <param name="sectionName">Section name currently being analyzed</param>
        /// <param name="line">String to analyze</param>
        /// <returns>Current section after analysis</returns>
        string ParseString(string sectionName, string line)
        {
            int rightpos;

            // Comment lines are ignored.
            switch (line[0])
            {
                // Only lines starting with ';' are comments; a ';' later in a value line stays
                // part of the value.
                case ';': // Comment
                    break;
                case '[': // Section name
                    rightpos = line.IndexOf(']');
                    // A line like "[" with no closing bracket, or "]" at position 0, keeps the
                    // previous section, so its values land in that section.
                    if (0 < rightpos)
                    {
                        // For "[ Scan ]" the substring is " Scan ", trimmed to "Scan"; text after
                        // ']' is ignored.
                        sectionName = line.Substring(1, rightpos - 1);
                        sectionName = sectionName.Trim();	// space removal
                    }
                    break;
                default:
                    // Any other line is treated as a possible key=value pair, including lines with
                    // leading spaces before ';' or '['.
                    AddSectionValue(sectionName, line);
                    break;
            }
            return sectionName;
        }

        /// <summary>
        /// Parses the supplied string, if it contains a name-value pair add it to the
        /// section content of the Ini file
        /// </summary>
        /// <param name="sectionName">Name of the target area for retaining name value values</param>
        /// <param name="line">String to analyze</param>
        void AddSectionValue(string sectionName, string line)
        {
            int center;
            // Lines with no '=' or with '=' at position 0 are dropped without error.
            string sectionValue = string.Empty;
            string key = string.Empty;

            // If it is a blank Section, you will ignore 
            // it if there is nothing to save in anyway.
            if (string.IsNullOrEmpty(sectionName) == false)
            {
                center = line.IndexOf('=');
                // Only the first '=' splits the line, so "a=b=c" gives key "a" and value "b=c".
                if (0 < center)
                {
                    key = line.Substring(0, center);
                    sectionValue = line.Substring(center + 1, line.Length - center - 1);
                    key = key.Trim();
                    sectionValue = sectionValue.Trim();
                    // An entry with an empty value such as "Key=" is not stored, so reading it
                    // back returns the caller's default, not an empty string.
                    if ((string.IsNullOrEmpty(key) == false) &&
                        (string.IsNullOrEmpty(sectionValue) == false))
                    {
                        if (iniData.ContainsKey(sectionName) == false)
                        {
                            // Initialize when there is no Section.
                            iniData[sectionName] = new Dictionary<string, string>();
                        }

                        // A duplicate key in the same section overwrites the earlier one; the last
                        // occurrence wins.
                        iniData[sectionName][key] = sectionValue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the specified section in uint type by specifying the key
        /// 
        /// Check if the specified section, the specified key, and the value associated with the key exist.
        /// - If a value is set for the specified section and the specified key, the string is
        /// to convert to uint type and returns a value.
        /// - Returns defaultValue if the conditions for the ownership or conversion described above are not met
        /// <seealso cref="uint.Parse"/>
        /// </summary>
        /// <param name="sectionName">section name to get</param>
        /// <param name="valueKey">value key to get</param>
        /// <param name="defaultValue">Value to return when the specified value key is not found</param>
        /// <returns>
        /// A value that is specified by the section and key of the ini file
        /// Return defaultValue if relevant value is not found
        /// </returns>
        [CLSCompliant(false)]
        public uint GetValueAsUint(string sectionName, string valueKey, uint defaultValue)
        {
            uint defaultResult;

            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    // Parsing uses the invariant culture so "1.5" and "10" read the same on any
                    // system locale; a negative value such as "-1" overflows or fails and yields
                    // defaultValue.
                    defaultResult = uint.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    defaultResult = defaultValue;
                }
                catch (OverflowException)
                {
                    defaultResult = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return defaultResult;
        }

        /// <summary>
        /// Returns the value of the specified section in int type by specifying the key
        /// 
        /// Check if the specified section, the specified key, and the value associated with the key exist.
        /// - If a value is set for the specified section and the specified key, the string is
        /// to convert to int type and returns a value.
        /// - Returns defaultValue if the conditions for the ownership or conversion described above are not met
        /// <seealso cref="int.Parse"/>
        /// </summary>
        /// <param name="sectionName">section name to get</param>
        /// <param name="valueKey">value key to get</param>
        /// <param name="defaultValue">Value to return when the specified value key is not found</param>
        /// <returns>
        /// A value that is specified by the section and key of the ini file
        /// Return defaultValue if relevant value is not found
        /// </returns>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue = 0)
        {
            int defaultResult;
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    defaultResult = int.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    defaultResult = defaultValue;
                }
                catch (OverflowException)
                {
                    defaultResult = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
            return defaultResult;
        }

        /// <summary>
        /// Returns the value of the specified section by the specified key as a double type
        /// 
        /// Check if the specified section, the specified key, and the value associated with the key exist.
        /// - If a value is set for the specified section and the specified key, the string is
        /// Returns a value that has been converted to a double type
        /// - Returns defaultValue if the conditions for the ownership or conversion described above are not met
        /// <seealso cref="double.Parse"/>
        /// </summary>
        /// <param name="sectionName">section name to get</param>
        /// <param name="valueKey">value key to get</param>
        /// <param name="defaultValue">Value to return when the specified value key is not found</param>
        /// <returns>
        /// A value that is specified by the section and key of the ini file.
        /// Return defaultValue if relevant value is not found
        /// </returns>
        public double GetValueAsDouble(string sectionName, string valueKey, double defaultValue)
        {
            double defaultResult;

            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    // Invariant culture means a comma decimal like "1,5" is not read as one and a
                    // half.
                    defaultResult = double.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    defaultResult = defaultValue;
                }
                catch (OverflowException)
                {
                    defaultResult = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return defaultResult;
        }

        /// <summary>
        /// Return the value of the specified section, specified key and string type
        /// 
        /// Check if the specified section, specified key, and value associated with the key exist.
        /// - If a value is set for the specified section and specified key, return that value
        /// - Returns defaultValue If the conditions for the ownership or conversion described above are not met
        /// </summary>
        /// <param name="sectionName">section name to get</param>
        /// <param name="valueKey">value key to get</param>
        /// <param name="defaultValue">Value to return when the specified value key is not found</param>
        /// <returns>
        /// Specified by the specified section and key in the ini file
        /// Return defaultValue if relevant value is not found
        /// </returns>
        public string GetValueAsString(string sectionName, string valueKey, string defaultValue)
        {
            // Unlike the numeric getters, a stored value is returned as is without any conversion
            // check.
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                return iniData[sectionName][valueKey];
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets the specified int type value for the specified section and the specified key
        /// 
        /// If the specified section does not exist in the Ini file, you will add the entry of the specified section
        /// Sets the specified value to the key in the specified section
        /// </summary>
        /// <param name="sectionName">section name to set</param>
        /// <param name="valueKey">value key to set</param>
        /// <param name="value">value to set</param>
        public void SetValueAsInt(string sectionName, string valueKey, int value)
        {
            if (iniData.ContainsKey(sectionName) == false)
            {
                // Create a new entry of the section if the section does not exist
                iniData[sectionName] = new Dictionary<string, string>();
            }

            // Written with the invariant culture so the numeric getters can parse it back
            // regardless of locale.
            iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
		/// Sets the value specified for the section and key specified in the Ini file
		/// 
		/// If the specified section does not exist, 
		/// you will add the entry of the specified section
        /// The process is to set the specified value to the key in the specified section
        /// </summary>
        /// <param name="sectionName">section name to set</param>
        /// <param name="valueKey">value key to set</param>
        /// <param name="value">value to set</param>
        public void SetValueAsDouble(string sectionName, string valueKey, double value)
        {
            if (iniData.ContainsKey(sectionName) == false)
            {
                // Create a new entry of the section if the section does not exist
                iniData[sectionName] = new Dictionary<string, string>();
            }

            iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the specified string type value for the specified section and the specified key
        /// 
        /// If the specified section does not exist in the Ini file, you will add the entry of the specified section
        /// Sets the specified value to the key in the specified section
        /// </summary>
        /// <param name="sectionName">section name to set</param>
        /// <param name="valueKey">value key to set</param>
        /// <param name="value">value to set</param>
        public void SetValueAsString(string sectionName, string valueKey, string value)
        {
            if (iniData.ContainsKey(sectionName) == false)
            {
                // Create a new entry of the section if the section does not exist
                iniData[sectionName] = new Dictionary<string, string>();
            }

            // A null or empty value is stored here but is not written back as a readable entry,
            // because Load skips empty values.
            iniData[sectionName][valueKey] = value;
        }

        /// <summary>
        /// Save the contents to the ini file
        /// </summary>
        /// <param name="fileName">File name of Ini file</param>
        public void Save(string fileName)
        {
            try
            {

                // The directory is created only when the file is missing; a relative name with no
                // directory part skips this step.
                if (File.Exists(fileName) == false)
                {
                    string directoryName = Path.GetDirectoryName(fileName);
                    if (string.IsNullOrEmpty(directoryName) == false)
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                }
                // The file is fully rewritten in UTF-16, and comments and blank lines from the
                // loaded file are not kept.
                using (StreamWriter sw = new StreamWriter(fileName, false,
                    System.Text.Encoding.Unicode))
                {
                    // The root section is written as a "[-]" header, so on reload its values stay
                    // under RootSectionKey because that header sets the same name.
                    foreach (string sectionName in iniData.Keys)
                    {
                        sw.WriteLine('[' + sectionName + ']');
                        foreach (string key in iniData[sectionName].Keys)
                        {
                            sw.WriteLine(key + '=' + iniData[sectionName][key]);
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Returns the string which becomes the content of the ini file
        /// </summary>
        /// <returns>String to be the content of the Ini file</returns>
        public override string ToString()
        {
            // Produces the same text layout as Save, so CreateFromString on the result rebuilds
            // the same contents.
            StringBuilder sb = new StringBuilder();

            foreach (string sectionName in iniData.Keys)
            {
                sb.Append('[' + sectionName + ']' + Environment.NewLine);
                foreach (string key in iniData[sectionName].Keys)
                {
                    sb.Append(key + '=' + iniData[sectionName][key] + Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns whether the argument section exists in the INI file
        /// </summary>
        /// <param name="sectionName">Section name you want to check</param>
        /// <returns>
        /// true - The specified section exists in the Ini file, 
        /// false - Does not exist
        /// </returns>
        public bool HasSection(string sectionName)
        {
            return iniData.ContainsKey(sectionName);
        }

        /// <summary>
        /// Delete the specified section from the Ini file
        /// </summary>
        /// <param name="sectionName">Section name you want to delete</param>
        public void DeleteSection(string sectionName)
        {
            if (HasSection(sectionName))
            {
                iniData.Remove(sectionName);
            }
        }

        /// <summary>
        /// Return key list
        /// </summary>
        /// <param name="sectionName">Section name potentially containing the key</param>
        /// <returns>Key list</returns>
        public IEnumerable<string> GetSectionKeys(string sectionName)
        {
            // An unknown section yields an empty sequence rather than null.
            if (iniData.ContainsKey(sectionName) == false)
            {
                yield break;
            }

            // The keys are enumerated lazily from the live dictionary, so changing that section
            // while iterating throws.
            Dictionary<string, string>.KeyCollection keys = iniData[sectionName].Keys;
            foreach (string key in keys)
            {
                yield return key;
            }
        }
    }
}
