/*
 * Resolves update and template download addresses. A native library builds a request URL from a
 * product key and extra query text, an HTTP GET with a 10-second timeout follows it, and the
 * address finally reached after redirects is returned. The three public async methods differ only
 * in the key they pass and, for downloads, an added version parameter built from the assembly's
 * major and minor file version. Failures surface as the nested exception types: no URL from the
 * native call, a status that is not accepted, or a redirect that lands on a fixed root address.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Net;

namespace EPPlus.Util
{
    class GoMivolix
    {
        [Serializable]
        internal class GoMivolixUrlException : System.Exception
        {
            public GoMivolixUrlException() : base() { }
            public GoMivolixUrlException(string message) : base(message) { }
        }

        [Serializable]
        internal class GoMivolixRequestException : System.Exception
        {
            public GoMivolixRequestException() : base() { }
            public GoMivolixRequestException(string message) : base(message) { }
        }

        [Serializable]
        internal class GoMivolixRedirectUrlException : System.Exception
        {
            public GoMivolixRedirectUrlException() : base() { }
            public GoMivolixRedirectUrlException(string message) : base(message) { }
        }

        private const byte _category = 104;
        private const int _timeoutMS = 10000;  // 10 sec

        /// <summary>
        /// 最新テンプレート情報などがあるGoEpsonのURLを取得します。
        /// </summary>
        public static async Task<Uri> GetUpdateInfoBaseURLAsync()
        {
            return await GetRedirectURLAsync("Photo_Plus_Template", "");
        }

        /// <summary>
        /// テンプレートのダウンロード用URLを取得します。
        /// </summary>
        public static async Task<Uri> GetDownloadBaseURLAsync()
        {
            string additionalParam = "EPV=" + GetAppVersionForEPV();
            return await GetRedirectURLAsync("Photo_Plus_Template", additionalParam);
        }

        /// <summary>
        /// 最新アプリ情報があるURLを取得します。
        /// </summary>
        public static async Task<Uri> GetAppUpdateURLAsync()
        {
            return await GetRedirectURLAsync("Photo_Plus_Update", "");
        }

        private static async Task<Uri> GetRedirectURLAsync(string prn, string additionalParam = "")
        {
            Uri redirectURL = null;

            using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(_timeoutMS);  // タイムアウト秒数（ミリ秒単位らしい）
                string url = GetGoMivolixURL(prn, additionalParam);
                // GetGoMivolixURL returns null whenever the native call fails or throws.
                if (url == null)
                {
                    throw new GoMivolixUrlException();  // GoMIVOLIX URL取得失敗
                }
                Uri requestUri = new Uri(url);
                System.Net.Http.HttpResponseMessage response = null;
                try
                {
                    // GETリクエスト送信（WebException：名前解決失敗などが発生し得る）
                    response = await httpClient.GetAsync(requestUri);
                }
                catch  // WebException：DNS名前解決失敗
                {
                    throw;
                }
                // Only 200 and 403 count as reaching a destination; any other status throws
                // GoMivolixRequestException.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Forbidden:  // 403はAkamaiエラーページのとき
                        // HttpClient follows redirects by default, so RequestMessage.RequestUri on
                        // the response holds the address finally reached rather than requestUri,
                        // and that address is the result.
                        redirectURL = response.RequestMessage.RequestUri;
                        if (redirectURL.OriginalString == "http://www.mivolix.com")
                        {
                            // リダイレクト失敗
                            throw new GoMivolixRedirectUrlException();
                        }
                        break;
                    default:
                        // リクエスト失敗
                        throw new GoMivolixRequestException();
                }
                return redirectURL;
            }
        }

        /// <summary>
        /// 自分(アプリ)のバージョン情報でアプリ名部分を除去して長調短調部分の文字列を返す
        /// </summary>
        private static string GetAppVersionForEPV()
        {
            // Reads the file version resource of the executing assembly rather than its assembly
            // version, and keeps only the first two parts.
            FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return string.Format(CultureInfo.InvariantCulture,
                    "{0}.{1}", assemblyInfo.FileMajorPart, assemblyInfo.FileMinorPart);
        }

        /// <summary>
        /// E_DGE321.dllを使用してGoEpsonのURLを取得します。
        /// </summary>
        public static string GetGoMivolixURL(string driverName = "", string additionalParam = "")
        {
            string url = null;
            try
            {
                IntPtr dst;
                // A non-negative result means the native side allocated a UTF-16 string. It is
                // copied into a managed string and then released through the library's own free
                // function, which must come after the copy. Any exception, such as the library
                // failing to load, is swallowed and yields null.
                int result = NativeMethods.GE_GetURLW(_category, driverName, additionalParam, out dst);
                if (result >= 0)
                {
                    url = Marshal.PtrToStringUni(dst);
                    NativeMethods.GE_freeW(dst);
                }
            }
            catch
            {
            }
            return url;
        }

        private static class NativeMethods
        {
            [DllImport("E_DGE321.dll", CharSet = CharSet.Unicode)]
            public static extern int GE_GetURLW(byte bCategory, string pcDriverName, string pcAdditionalParam, out System.IntPtr pURL);

            [DllImport("E_DGE321.dll", CharSet = CharSet.Unicode)]
            public static extern int GE_freeW(System.IntPtr pURL);
        }
    }
}
