/*
 * Declares two abstract bases with the same shape. IAddInfo is for transactions sent through
 * DoAddTransaction, and IAddItemInfo is for list entries sent through doItemAdd. Both expose
 * ItemName, RequestString and the same date formatter.
 */
using System;

namespace DralaNia.QuickBooksDesktop
{
    public abstract class IAddInfo
    {
        public abstract string ItemName { get; }

        public abstract string RequestString { get; }

        protected string getDateString(DateTime? dt)
        {
            // A null date yields today's local date; either way the result is a four-digit year,
            // then month, then day.
            var d = dt?.ToString("yyyy-MM-dd");
            if (d == null)
            {
                return DateTime.Today.ToString("yyyy-MM-dd");
            }
            return d;
        }
    }
    public abstract class IAddItemInfo
    {
        public abstract string ItemName { get; }

        public abstract string RequestString { get; }

        protected string getDateString(DateTime? dt)
        {
            var d = dt?.ToString("yyyy-MM-dd");
            if (d == null)
            {
                return DateTime.Today.ToString("yyyy-MM-dd");
            }
            return d;
        }
    }
}
