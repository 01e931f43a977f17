/*
 * Declares the contracts for importing content. An import bridge reports whether importing is
 * possible. A content source enumerates its items and imports each one asynchronously with a
 * cancellation source, and has begin and end hooks and success and failure callbacks. A
 * naming-scheme item formats an object for a keyword and can be cloned. The copy-or-move mode and
 * the callback delegate types are declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DralaNia
{
    public interface IImportBridge
    {
        bool CanImport { get; }
    }

    public interface IImportContents
    {
        int Count { get; }

        IEnumerable<object> EmunContent();

        /// <summary>
        /// Import.
        /// </summary>
        /// <param name="obj">データオブジェクト localがfilepath</param>
        /// <param name="cancelToken"></param>
        /// <returns>成功したか</returns>
        Task<bool> ImportContent(object obj,CancellationTokenSource cancelToken);

        ImportedDelegate OnImported { get; set; }
        ImporteFailerDelegate OnImportFailed { get; set; }

        void OnBeginImport();
        void OnEndImport();
    }

    public interface INamingSchmeItem2 : ScanManager.INamingSchemeItem, ICloneable
    {
        string keyword { get; }

        string ToString(object obj);
    }

    public enum ImportType
    {
        Copy, Move,
    }

    public delegate void ImportedDelegate(object sender, object import);
    public delegate void ImporteFailerDelegate(object sender, Exception e);
}
