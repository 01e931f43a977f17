/*
 * Supplies the type ids of the barcode, OCR and form naming items, which FileEncodeManager uses to
 * build per-item page property keys.
 */
using System;
using System.Collections.Generic;
using Mivolix.Imaging;
using System.Windows;

namespace ScanManager
{
    class NamingSchemeManager
    {
        static IReadOnlyCollection<Guid> namingSchemeGuid = new List<Guid>();

        static NamingSchemeManager()
        {
            namingSchemeGuid = new List<Guid> { BarcodeCharacterNamingItem.GetTypeId(),
                OcrCharacterNamingItem.GetTypeId(), FormCharacterNamingItem.GetTypeId() };
        }

        /// <summary>
        /// Yields the ids one by one, in that fixed order, without exposing the list.
        /// </summary>
        public static IEnumerable<Guid> ItemIDs
        {
            get
            {
                foreach(var guid in namingSchemeGuid)
                {
                    yield return guid;
                }
                    
            }
        }
    }
}
