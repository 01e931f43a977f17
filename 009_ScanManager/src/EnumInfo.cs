/*
 * Small value holders pair an integer or Guid key with a display name (and, in one variant, an
 * icon path), so lists of choices can show the name while comparing by key. ToString returns the
 * name, which list controls display by default. Equality and hash codes use only the key, so two
 * entries with the same value but different names compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScanManager
{
    public struct EnumInfoWithIconPath
    {
        public int Value { get; private set; }

        public string Name { get; private set; }

        public string IconPath {get; private set;}

        public override string ToString()
        {
            return Name;
        }

        public EnumInfoWithIconPath(int value, string name, string iconPath)
        {
            Value = value;
            Name = name;
            IconPath = iconPath;
        }

        /// <summary>
        /// Walks items in order and returns the first match. If none matches it returns
        /// default(EnumInfoWithIconPath), whose Value is 0 and whose Name and IconPath are null, so
        /// a miss looks like an unnamed entry with value 0.
        /// </summary>
        public static EnumInfoWithIconPath Find(IEnumerable<EnumInfoWithIconPath> items, int value)
        {
            return items.FirstOrDefault(item => item.Value == value);
        }

        /// <summary>
        /// Compares Value only and ignores Name and IconPath. Any other object type, or null, falls
        /// through to the default struct comparison, which gives false for a different type.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj is EnumInfoWithIconPath)
                {
                    EnumInfoWithIconPath u = (EnumInfoWithIconPath)obj;
                    return Value == u.Value;
                }
            }
            catch { }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// Both operators route through Equals, so they also compare by Value alone.
        /// </summary>
        public static bool operator ==(EnumInfoWithIconPath a0, EnumInfoWithIconPath a1)
        {
            return a0.Equals(a1);
        }

        public static bool operator !=(EnumInfoWithIconPath a0, EnumInfoWithIconPath a1)
        {
            return !a0.Equals(a1);
        }
    }
     
    public struct EnumInfo
    {
        public int Value { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public EnumInfo(int value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Same lookup as the icon variant: first match in order, or a default entry with Value 0
        /// and a null Name.
        /// </summary>
        public static EnumInfo Find(IEnumerable<EnumInfo> items, int value)
        {
            return items.FirstOrDefault(item => item.Value == value);
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is EnumInfo)
                {
                    EnumInfo u = (EnumInfo)obj;
                    return Value == u.Value;
                }
            }
            catch { }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(EnumInfo a0, EnumInfo a1)
        {
            return a0.Equals(a1);
        }

        public static bool operator !=(EnumInfo a0, EnumInfo a1)
        {
            return !a0.Equals(a1);
        }
    }

    public class GuidInfo
    {
        public Guid Value { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public GuidInfo(Guid value, string name)
        {
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Two GuidInfo objects are equal when their Values match. A null or non-GuidInfo argument
        /// makes info?.Value null, which never equals a Guid, so the result is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            GuidInfo info = obj as GuidInfo;
            Guid valueInfo = Value;
            if (valueInfo != info?.Value)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        /// <summary>
        /// A null left operand makes == return false even when the right operand is also null. A
        /// non-null left operand with a null right operand reaches Equals, which returns false.
        /// </summary>
        public static bool operator ==(GuidInfo a0, GuidInfo a1)
        {
            if ((object)a0 == null)
            {
                return false;
            }
            return a0.Equals(a1);
        }

        /// <summary>
        /// Mirrors ==. A null left operand always gives true, even against another null.
        /// </summary>
        public static bool operator !=(GuidInfo a0, GuidInfo a1)
        {
            if ((object)a0 == null)
            {
                return true;
            }
            return !a0.Equals(a1);
        }
    }
}
