using System.Globalization;

namespace ScanManager
{
    /// <summary>
    /// Web pages about the receipt manager: learn more and purchase, for the user's country and
    /// language.
    /// </summary>
    public static class GoMivolixURLBuilder
    {
        private const string BaseUrl = "https://go.scanvendor.example/scansmart/receipt/";

        public static string GetURLForLearnMore()
        {
            return BaseUrl + "learnmore" + Query();
        }

        public static string GetURLForPurchase()
        {
            return BaseUrl + "purchase" + Query();
        }

        private static string Query()
        {
            var country = string.Empty;
            try
            {
                country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            catch
            {
            }
            return "?country=" + country + "&lang=" + CultureInfo.CurrentUICulture.Name;
        }
    }
}
