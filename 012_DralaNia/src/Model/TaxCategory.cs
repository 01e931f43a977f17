/*
 * Holds a tax category's id, schedule, category name and tax number; Id defaults to -1, strings
 * default to empty, and IsSeparator flags a separator entry.
 */
using System.Windows.Controls;
using DralaNia.View;
using DralaNia.ViewModel;

namespace DralaNia.Model
{
    public class TaxCategory
    {
        public int Id { get; set; } = -1;
        public string Schedule { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public int TaxNumber { get; set; }

        public bool IsSeparator { get; set; } = false;
    }
}
