using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManager;
using DralaNia.Model;
using TfxUtility;

namespace DralaNia.ViewModel
{
    /// <summary>
    /// The edit pane: a working copy of the main list's current receipt, its fields for the
    /// edit view's bindings, the choice lists of its combo boxes and an undo history. CommitData
    /// writes the changed fields back to the list's receipt and the database.
    /// </summary>
    public class ReceiptEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised when the receipt is marked confirmed; the main view then moves to the next
        /// receipt that is not.
        /// </summary>
        public event PropertyChangedEventHandler ConfirmedReceived;

        /// <summary>
        /// Raised when the focused field changes; PropertyName is the field whose area on the
        /// image is highlighted (null or empty for none).
        /// </summary>
        public event PropertyChangedEventHandler AreaHighlightReceived;

        /// <summary>
        /// The currencies offered besides those the receipts already use.
        /// </summary>
        static readonly string[] DefaultCurrencies = { "USD", "CAD", "AUD", "NZD" };

        private ReceiptDataBase _dataBase;
        private ReceiptInfo _source;
        private ReceiptInfo _current;
        private ReceiptInfo _lastRecorded;
        private readonly Stack<ReceiptInfo> _undo = new Stack<ReceiptInfo>();
        private string _areaHighlight;

        public ReceiptEditViewModel()
        {
            UndoCommand = new DelegateCommand(_ => Undo(), () => _undo.Count > 0);
        }

        /// <summary>
        /// The working copy; the list's receipt changes only through CommitData.
        /// </summary>
        public ReceiptInfo CurrentReceipt => _current;

        public bool CanNextReceipt { get; private set; }

        public ICommand UndoCommand { get; }

        public string AreaHighlight
        {
            get { return _areaHighlight; }
            set
            {
                _areaHighlight = value;
                RaisePropertyChanged();
                AreaHighlightReceived?.Invoke(this, new PropertyChangedEventArgs(value));
            }
        }

        #region Fields

        public AccountingDocumentType DocumentType { get => Get(r => r.DocumentType); set => Set(r => r.DocumentType = value); }
        public DateTime? DateIssued { get => Get(r => r.DateIssued); set => Set(r => r.DateIssued = value); }
        public string Vendor { get => Get(r => r.Vendor); set => Set(r => r.Vendor = value); }
        public string InvoiceNo { get => Get(r => r.InvoiceNo); set => Set(r => r.InvoiceNo = value); }
        public int Terms { get => Get(r => r.Terms); set => Set(r => r.Terms = value); }
        public DateTime? DueDate { get => Get(r => r.DueDate); set => Set(r => r.DueDate = value); }
        public string Currency { get => Get(r => r.Currency); set => Set(r => r.Currency = value); }
        public decimal Total { get => Get(r => r.Total); set => Set(r => r.Total = value); }
        public decimal Tax { get => Get(r => r.Tax); set => Set(r => r.Tax = value); }
        public decimal Tax_GST { get => Get(r => r.Tax_GST); set => Set(r => r.Tax_GST = value); }
        public decimal Tax_HST { get => Get(r => r.Tax_HST); set => Set(r => r.Tax_HST = value); }
        public decimal Tax_PST { get => Get(r => r.Tax_PST); set => Set(r => r.Tax_PST = value); }
        public decimal Tax_QST { get => Get(r => r.Tax_QST); set => Set(r => r.Tax_QST = value); }
        public decimal Tax_Other { get => Get(r => r.Tax_Other); set => Set(r => r.Tax_Other = value); }
        public string SalesTax { get => Get(r => r.SalesTax); set => Set(r => r.SalesTax = value); }
        public decimal Tip { get => Get(r => r.Tip); set => Set(r => r.Tip = value); }
        public ExpenseType ExpenseType { get => Get(r => r.ExpenseType); set => Set(r => r.ExpenseType = value); }
        public int TaxCategory
        {
            get => Get(r => r.TaxCategory);
            set
            {
                Set(r => r.TaxCategory = value);
                RaisePropertyChanged(nameof(TaxType));
            }
        }

        /// <summary>
        /// The tax type box. The receipt's tax category holds a TaxType (Non when it has none) or
        /// the id of a category of the category file; this is empty while it holds a category.
        /// </summary>
        public TaxType? TaxType
        {
            get => Enum.IsDefined(typeof(TaxType), TaxCategory) ? (TaxType)TaxCategory : (TaxType?)null;
            set
            {
                if (value.HasValue)
                    TaxCategory = (int)value.Value;
            }
        }
        public string Description { get => Get(r => r.Description); set => Set(r => r.Description = value); }
        public string Comment { get => Get(r => r.Comments); set => Set(r => r.Comments = value); }
        public string PaymentMethod { get => Get(r => r.PaymentMethod); set => Set(r => r.PaymentMethod = value); }
        public string PaymentAccount { get => Get(r => r.PaymentAccount); set => Set(r => r.PaymentAccount = value); }
        public string CardType { get => Get(r => r.CardType); set => Set(r => r.CardType = value); }
        public string CardNumber { get => Get(r => r.CardNumber); set => Set(r => r.CardNumber = value); }

        public string Category
        {
            get => Get(r => r.Category);
            set
            {
                Set(r => r.Category = value);
                UpdateSubCategoryList();
            }
        }

        public string SubCategory { get => Get(r => r.SubCategory); set => Set(r => r.SubCategory = value); }

        /// <summary>
        /// Checking it confirms the receipt, saves it and raises ConfirmedReceived; unchecking
        /// puts it back to pending.
        /// </summary>
        public bool IsConfirmed
        {
            get => Get(r => r.Status >= DocumentStatus.Confirmed);
            set
            {
                if (_current == null || value == IsConfirmed)
                    return;
                Set(r => r.Status = value ? DocumentStatus.Confirmed : DocumentStatus.Pending);
                AddUndo("Status");
                if (value)
                {
                    CommitData();
                    ConfirmedReceived?.Invoke(this, new PropertyChangedEventArgs("Status"));
                }
            }
        }

        public IEnumerable<ExpenseType> ExpenseTypes => Enum.GetValues(typeof(ExpenseType)).Cast<ExpenseType>();

        public IEnumerable<TaxType> TaxTypes => Enum.GetValues(typeof(TaxType)).Cast<TaxType>();

        /// <summary>
        /// The tax category box: the categories of the category file that ships with the program,
        /// each schedule's under a separator that names it.
        /// </summary>
        public List<TaxCategory> TaxCategories { get; } = LoadTaxCategories();

        private static List<TaxCategory> LoadTaxCategories()
        {
            var list = new List<TaxCategory>();
            if (File.Exists(SpecialPath.CategoryInformationFilePath))
            {
                foreach (var schedule in new TaxCategoryUtility(SpecialPath.CategoryInformationFilePath).Categories.GroupBy(x => x.Schedule))
                {
                    list.Add(new TaxCategory { Schedule = schedule.Key, IsSeparator = true });
                    list.AddRange(schedule);
                }
            }
            return list;
        }

        private T Get<T>(Func<ReceiptInfo, T> get)
        {
            return _current == null ? default(T) : get(_current);
        }

        private void Set(Action<ReceiptInfo> set, [CallerMemberName] string propertyName = null)
        {
            if (_current == null)
                return;
            set(_current);
            RaisePropertyChanged(propertyName);
        }

        #endregion

        #region Lists

        private List<VendorInfo> _vendors;
        private List<CategoryInfo> _categories;
        private List<CategoryInfo> _subCategories;
        private List<PaymentMethodInfo> _paymentMethods;
        private List<PaymentAccountInfo> _paymentAccounts;
        private List<SalesTaxInfo> _salesTaxes;
        private List<CurrencyInfo> _currencies;
        private List<CardTypeInfo> _cardTypes;
        private List<CardNumberInfo> _cardNumbers;

        public List<VendorInfo> Vendors { get => _vendors; private set => SetProperty(ref _vendors, value); }
        public List<CategoryInfo> Categories { get => _categories; private set => SetProperty(ref _categories, value); }
        public List<CategoryInfo> SubCategories { get => _subCategories; private set => SetProperty(ref _subCategories, value); }
        public List<PaymentMethodInfo> PaymentMethods { get => _paymentMethods; private set => SetProperty(ref _paymentMethods, value); }
        public List<PaymentAccountInfo> PaymentAccounts { get => _paymentAccounts; private set => SetProperty(ref _paymentAccounts, value); }
        public List<SalesTaxInfo> SalesTaxes { get => _salesTaxes; private set => SetProperty(ref _salesTaxes, value); }
        public List<CurrencyInfo> Currencies { get => _currencies; private set => SetProperty(ref _currencies, value); }
        public List<CardTypeInfo> CardTypes { get => _cardTypes; private set => SetProperty(ref _cardTypes, value); }
        public List<CardNumberInfo> CardNumbers { get => _cardNumbers; private set => SetProperty(ref _cardNumbers, value); }

        public void UpdateVendorList()
        {
            Vendors = _dataBase?.Vendors().ToList();
        }

        public void UpdateCategoryList()
        {
            Categories = _dataBase?.Categories().ToList();
            UpdateSubCategoryList();
        }

        private void UpdateSubCategoryList()
        {
            var parent = Categories?.FirstOrDefault(x => x.Value == Category);
            SubCategories = parent == null ? new List<CategoryInfo>() : _dataBase?.SubCategories(parent.Id).ToList();
        }

        public void UpdatePaymentMethodList()
        {
            PaymentMethods = _dataBase?.PaymentMethods().ToList();
        }

        public void UpdatePaymentAccountList()
        {
            PaymentAccounts = _dataBase?.PaymentAccounts().ToList();
        }

        public void UpdateSalesTaxList()
        {
            SalesTaxes = _dataBase?.SaleTaxes().ToList();
        }

        /// <summary>
        /// Currencies, card types and card numbers have no list of their own in the database:
        /// they are the values the receipts use (and the default currencies).
        /// </summary>
        private void UpdateReceiptValueLists()
        {
            var receipts = _dataBase?.Receipts().ToList() ?? new List<ReceiptInfo>();
            Currencies = DefaultCurrencies.Concat(receipts.Select(x => x.Currency)).Where(x => !string.IsNullOrEmpty(x))
                .Distinct().Select(x => new CurrencyInfo { Value = x }).ToList();
            CardTypes = receipts.Select(x => x.CardType).Where(x => !string.IsNullOrEmpty(x))
                .Distinct().Select(x => new CardTypeInfo { Value = x }).ToList();
            CardNumbers = receipts.Select(x => x.CardNumber).Where(x => !string.IsNullOrEmpty(x))
                .Distinct().Select(x => new CardNumberInfo { Value = x }).ToList();
        }

        /// <summary>
        /// Hides a master-list entry (preset entries stay), as the settings page does.
        /// </summary>
        private bool Hide<T>(T item) where T : ValueInfo
        {
            if (_dataBase == null || item == null || item.IsPreset)
                return false;
            return _dataBase.UpdateVisible(item, false);
        }

        public void RemoveVendor(VendorInfo item)
        {
            if (Hide(item)) UpdateVendorList();
        }

        public void RemoveCategory(CategoryInfo item)
        {
            if (Hide(item)) UpdateCategoryList();
        }

        public void RemoveSubCategory(CategoryInfo item)
        {
            if (Hide(item)) UpdateSubCategoryList();
        }

        public void RemovePaymentMethod(PaymentMethodInfo item)
        {
            if (Hide(item)) UpdatePaymentMethodList();
        }

        public void RemovePaymentAccount(PaymentAccountInfo item)
        {
            if (Hide(item)) UpdatePaymentAccountList();
        }

        public void RemoveSalesTax(SalesTaxInfo item)
        {
            if (Hide(item)) UpdateSalesTaxList();
        }

        /// <summary>
        /// The receipt-value lists are offered for this edit session; a removed value comes back
        /// when a receipt is loaded again and still uses it.
        /// </summary>
        public void RemoveCurrency(CurrencyInfo item)
        {
            Currencies = Currencies?.Where(x => x != item).ToList();
        }

        public void RemoveCardType(CardTypeInfo item)
        {
            CardTypes = CardTypes?.Where(x => x != item).ToList();
        }

        public void RemoveCardNumber(CardNumberInfo item)
        {
            CardNumbers = CardNumbers?.Where(x => x != item).ToList();
        }

        #endregion

        #region Load, commit and undo

        /// <summary>
        /// Loads a copy of the receipt to edit; the undo history starts anew.
        /// </summary>
        public void UpdateData(ReceiptInfo receipt, ReceiptDataBase dataBase, bool canNext)
        {
            _source = receipt;
            _dataBase = dataBase;
            CanNextReceipt = canNext;
            _current = new ReceiptInfo(receipt);
            _lastRecorded = new ReceiptInfo(receipt);
            _undo.Clear();

            UpdateVendorList();
            UpdateCategoryList();
            UpdatePaymentMethodList();
            UpdatePaymentAccountList();
            UpdateSalesTaxList();
            UpdateReceiptValueLists();
            // An empty name refreshes every binding.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// The names of the stored fields that differ between two receipts.
        /// </summary>
        private static List<string> ChangedProperties(ReceiptInfo a, ReceiptInfo b)
        {
            return typeof(ReceiptInfo).GetProperties()
                .Where(p => p.CanWrite && p.Name != nameof(ReceiptInfo.Id) && p.Name != nameof(ReceiptInfo.Images) && p.Name != nameof(ReceiptInfo.ModifiedDate))
                .Where(p => !Equals(p.GetValue(a), p.GetValue(b)))
                .Select(p => p.Name)
                .ToList();
        }

        /// <summary>
        /// Writes the edited fields to the list's receipt and the database, and adds the values
        /// typed in to the master lists.
        /// </summary>
        public void CommitData()
        {
            if (_source == null || _current == null)
                return;

            var changed = ChangedProperties(_source, _current);
            if (changed.Count == 0)
                return;

            foreach (var name in changed)
            {
                var property = typeof(ReceiptInfo).GetProperty(name);
                property.SetValue(_source, property.GetValue(_current));
            }
            _source.UpdateModify();
            _current.ModifiedDate = _source.ModifiedDate;
            changed.Add(nameof(ReceiptInfo.ModifiedDate));

            if (_dataBase != null)
            {
                _dataBase.UpdateReceiptInfo(_source, changed.ToArray(), false);
                _dataBase.VendorValuesId(_source.Vendor, true);
                _dataBase.CategoryValuesId(_source.Category, _source.SubCategory, true);
                _dataBase.PaymentMethodValuesId(_source.PaymentMethod, true);
                _dataBase.PaymentAccountValuesId(_source.PaymentAccount, true);
                _dataBase.SalesTaxNamesId(_source.SalesTax, true);
            }
        }

        /// <summary>
        /// Records the state before the last edit of a field (named by tag) when the receipt
        /// changed since the previous record.
        /// </summary>
        public void AddUndo(string tag)
        {
            if (_current == null || _lastRecorded == null)
                return;
            if (ChangedProperties(_lastRecorded, _current).Count == 0)
                return;
            _undo.Push(_lastRecorded);
            _lastRecorded = new ReceiptInfo(_current);
        }

        /// <summary>
        /// Takes the fields of info (an OCR result) as one undoable step.
        /// </summary>
        public void UpdateCurrentInfoAndAddUndo(ReceiptInfo info)
        {
            if (_current == null || info == null)
                return;
            _undo.Push(new ReceiptInfo(_current));
            Load(info);
        }

        private void Undo()
        {
            if (_undo.Count == 0)
                return;
            Load(_undo.Pop());
        }

        private void Load(ReceiptInfo info)
        {
            var id = _current.Id;
            _current = new ReceiptInfo(info) { Id = id, Images = _current.Images };
            _lastRecorded = new ReceiptInfo(_current);
            UpdateSubCategoryList();
            RaisePropertyChanged(string.Empty);
        }

        #endregion
    }
}
