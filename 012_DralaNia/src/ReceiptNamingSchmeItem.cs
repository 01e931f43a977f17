/*
 * Defines naming-scheme items, each of which adds one receipt field to a saved file name. Each
 * item's ToString(object) returns "_" followed by the field when given a ReceiptInfo whose field
 * has a value, and an empty string otherwise, so joining the items in order builds the name. For
 * example, vendor "Acme" followed by invoice "123" gives "_Acme_123". The shared base supplies the
 * fixed keyword, a per-item property bag and empty Save and Load; each subclass supplies its own
 * fixed TypeId and Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using System.ComponentModel;
using Mivolix.OCR.Accounting;
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.View;

namespace DralaNia
{
    /// <summary>
    /// SaveFileName設定に追加するReceiptアイテム
    /// </summary>
    public abstract class ReceiptPropertySchmeItem : INamingSchmeItem2
    {
        /// <summary>
        /// Every receipt item reports this same keyword; TypeId is what tells the kinds apart.
        /// </summary>
        public const string ImagePropertyKeyword = "Receipt";

        public string keyword { get { return ImagePropertyKeyword; } }

        public abstract Guid TypeId { get;}

        /// <summary>
        /// Receipt items never add a folder level and are not image metadata.
        /// </summary>
        public bool IsDirectory
        {
            get { return false; }
        }

        public bool IsImageMetadata
        {
            get { return false; }
        }

        public abstract object Clone();

        public abstract string ToString(object obj);
        
        /// <summary>
        /// Creates the bag on first use; setting an existing keyword overwrites its value.
        /// </summary>
        public void SetProperty(string keyword, object value)
        {
            if (propertyDictionary == null)
            {
                propertyDictionary = new Dictionary<string, object>();
            }
            propertyDictionary[keyword] = value;
        }

        /// <summary>
        /// Returns null both for a missing keyword and for one stored as null, so callers cannot
        /// tell the two apart.
        /// </summary>
        public object GetProperty(string keyword)
        {
            if (propertyDictionary == null)
            {
                return null;
            }
            if (propertyDictionary.ContainsKey(keyword))
            {
                return propertyDictionary[keyword];
            }
            return null;
        }

        /// <summary>
        /// Stays null until the first SetProperty call.
        /// </summary>
        private Dictionary<string, object> propertyDictionary = null;

        /// <summary>
        /// A receipt item has no settings of its own; the naming scheme stores its TypeId.
        /// </summary>
        public void Save(ScanManager.IniDocument document, string sectionName)
        {
        }

        /// <summary>
        /// Reads nothing, matching Save.
        /// </summary>
        public void Load(ScanManager.IniDocument document, string sectionName)
        {
        }
    }

    public class ReceiptVenderNamingSchmeItem : ReceiptPropertySchmeItem
    {
        /// <summary>
        /// Fixed identifier for this item kind; stored schemes refer to the item by this TypeId.
        /// </summary>
        static readonly Guid typeId = new Guid("A09A672D-C1FB-48DD-A734-2385F11C1716");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// Returns a fresh item, and property-bag entries are not copied.
        /// </summary>
        public override object Clone()
        {
            return new ReceiptVenderNamingSchmeItem();
        }

        public override string ToString(object obj)
        {

            // Anything other than a ReceiptInfo, including null, or an empty vendor adds nothing.
            if ((obj as ReceiptInfo) is ReceiptInfo info && !string.IsNullOrEmpty(info.Vendor))
            {
                return "_" + info.Vendor;
            }
            return string.Empty;
        }

        /// <summary>
        /// The parameterless override yields empty text; only the receipt-based overload produces
        /// name parts.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class DateIssuedNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("E6D78CB2-411E-404E-9664-141C6BDD188C"); 
        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new DateIssuedNamingSchmeItem();
        }

        public override string ToString(object obj)
        {
            if ((obj as ReceiptInfo) is ReceiptInfo info && info.DateIssued.HasValue)
            {
                // The converter is called with "Save" as its parameter and the current culture, so
                // the date text is whatever that converter produces for saving. GetType on the
                // nullable boxes the value, so it reports DateTime.
                DateTimeToStringConverter converter = new DateTimeToStringConverter();
                string res = converter.Convert(info.DateIssued, info.DateIssued.GetType(), "Save", System.Globalization.CultureInfo.CurrentCulture).ToString();
                // Empty converter output adds nothing.
                if (!string.IsNullOrEmpty(res))
                {
                    return "_" + res;
                }
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class InvoiceNumberNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("BF052207-3E44-4EEB-8FAB-86D003842259");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new InvoiceNumberNamingSchmeItem();
        }

        public override string ToString(object obj)
        {
            // A null or empty invoice number adds nothing.
            if ((obj as ReceiptInfo) is ReceiptInfo info)
            {
                string res = info.InvoiceNo;
                if (!string.IsNullOrEmpty(res))
                {
                    return "_" + res;
                }
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class DueDateNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("220D6925-EEB1-4AED-9643-D94B2B10CEAB");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new DueDateNamingSchmeItem();
        }

        public override string ToString(object obj)
        {
            // Uses the same conversion as the issue date, applied to the due date; a due date
            // without a value adds nothing.
            if ((obj as ReceiptInfo) is ReceiptInfo info && info.DueDate.HasValue)
            {
                DateTimeToStringConverter converter = new DateTimeToStringConverter();
                string res = converter.Convert(info.DueDate, info.DueDate.GetType(), "Save", System.Globalization.CultureInfo.CurrentCulture).ToString();
                if (!string.IsNullOrEmpty(res))
                {
                    return "_" + res;
                }
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class ReceiptTotalNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("193553EE-BD75-4123-86FA-7FE59A801D1F");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new ReceiptTotalNamingSchmeItem();
        }

        public override string ToString(object obj)
        {

            if ((obj as ReceiptInfo) is ReceiptInfo info)
            {
                // Total is always converted with ToString, so the part is skipped only when that
                // text is empty.
                string res = info.Total.ToString();
                if (!string.IsNullOrEmpty(res))
                {
                    return "_" + res;
                }
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// カテゴリー
    /// </summary>
    public class ReceiptCategoryNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("8AE91BA0-5E95-48AD-A4B2-53648CDDB5F0");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new ReceiptCategoryNamingSchmeItem();
        }

        public override string ToString(object obj)
        {

            // Adds the category text unchanged, provided it is not empty.
            if ((obj as ReceiptInfo) is ReceiptInfo info && !string.IsNullOrEmpty(info.Category))
            {
                return "_" + info.Category;
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// サブカテゴリー
    /// </summary>
    public class ReceiptSubCategoryNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("6AAB9D00-1D38-4334-8F6C-81FEEDE0A033");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new ReceiptSubCategoryNamingSchmeItem();
        }

        public override string ToString(object obj)
        {

            // A null or empty sub-category adds nothing.
            if ((obj as ReceiptInfo) is ReceiptInfo info && !string.IsNullOrEmpty(info.SubCategory))
            {
                return "_" + info.SubCategory;
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

    public class ReceiptPaymentMethodNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("0E6B6D0E-E333-474D-A156-23652E32C629");

        public override Guid TypeId
        {
            get { return typeId; }
        }

        public override object Clone()
        {
            return new ReceiptPaymentMethodNamingSchmeItem();
        }

        public override string ToString(object obj)
        {

            // A null or empty payment method adds nothing.
            if ((obj as ReceiptInfo) is ReceiptInfo info && !string.IsNullOrEmpty(info.PaymentMethod))
            {
                return "_" + info.PaymentMethod;
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }

}
