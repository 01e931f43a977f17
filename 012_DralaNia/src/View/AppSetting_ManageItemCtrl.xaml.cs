/*
 * Lists vendors, categories with their subcategories, payment accounts, payment methods and sales
 * taxes from the receipt database so the user can switch each one's visibility, and writes every
 * switch straight back. LoadInfomations detaches the old handlers, clears the five collections and
 * refills them from one open database through the Load methods, and each Load method attaches a
 * PropertyChanged handler to every item it builds. Each handler opens its own database and finds
 * the stored record by Id. A preset record is forced back to visible; any other record gets the
 * new flag saved, and then OnModified is called so the host can refresh. The import button runs
 * the import bridge the user chose, then reloads the lists and calls OnModified.
 */
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    /// <summary>
    /// AppSetting_ManageItemCtrl.xaml に対する相互作用ロジック
    /// </summary>
    public partial class AppSetting_ManageItemCtrl : AppSetting_BaseTabCtrl
    {
        public delegate void ModifyDelegate();

        /// <summary>
        /// Called after each saved visibility change and after an import, so the owner can refresh
        /// whatever depends on these lists.
        /// </summary>
        public ModifyDelegate OnModified { get; set; }

        // Classifications and Vendors and PayMethods enable/disable data for displaying in listview.
        public ObservableCollection<CheckTreeSource> Classifications { get; set; } = new ObservableCollection<CheckTreeSource>();
        /// <summary>
        /// Each item mirrors one stored record: DisplayName is the list text, Id finds the record
        /// again in the handlers, and IsVisible drives the check box.
        /// </summary>
        public ObservableCollection<DisplayItemInfo> Vendors { get; set; } = new ObservableCollection<DisplayItemInfo>();
        public ObservableCollection<DisplayItemInfo> PaymentAccounts { get; set; } = new ObservableCollection<DisplayItemInfo>();
        public ObservableCollection<DisplayItemInfo> PaymentMethods { get; set; } = new ObservableCollection<DisplayItemInfo>();
        /// <summary>
        /// Unlike the other lists, the display text here also shows the tax rate, built in
        /// LoadSalesTaxes.
        /// </summary>
        public ObservableCollection<DisplayItemInfo> SalesTaxes { get; set; } = new ObservableCollection<DisplayItemInfo>();

        public AppSetting_ManageItemCtrl()
        {
            InitializeComponent();
            // The XAML binds to this control's own collections, so they are filled here in the
            // constructor.
            DataContext = this;

            LoadInfomations();
        }

        /// <summary>
        /// Loading receiptDB informations from receipt db
        /// </summary>
        public void LoadInfomations()
        {
            // Any exception, for example from opening the database, is swallowed. The collections
            // then hold only what was added before the exception.
            try
            {
                // Handlers are detached before Clear so that the discarded items stop writing to
                // the database. The Load methods attach fresh handlers to the new items.
                foreach (var item in Vendors)
                {
                    item.PropertyChanged -= Venor_PropertyChanged;
                }

                foreach (var item in Classifications)
                {
                    item.PropertyChanged -= ClassItem_PropertyChanged;
                }

                foreach (var item in PaymentAccounts)
                {
                    item.PropertyChanged -= PayAccount_PropertyChanged;
                }

                foreach (var item in PaymentMethods)
                {
                    item.PropertyChanged -= PaymentMethod_PropertyChanged;
                }

                foreach (var item in SalesTaxes)
                {
                    item.PropertyChanged -= SalesTaxes_PropertyChanged;
                }

                // Clear collection item.
                Vendors.Clear();
                Classifications.Clear();
                PaymentMethods.Clear();
                PaymentAccounts.Clear();
                SalesTaxes.Clear();

                // One database instance serves all five loads and is disposed once they finish.
                using (var dataBase = new ReceiptDB.ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    LoadVendors(dataBase);
                    LoadClassification(dataBase);
                    LoadPaymentAccounts(dataBase);
                    LoadPaymentMethods(dataBase);
                    LoadSalesTaxes(dataBase);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows the import dialog and acts only on OK. It resets the progress cancel token, then
        /// awaits the bridge that matches the chosen type and hands it Progress.ProgressInterface.
        /// </summary>
        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new ImportItemView()
            {
                Owner = Window.GetWindow(this),
            };

            var dlgResult = dlg.ShowDialog();
            if (dlgResult == true)
            {
                // Reset cancel token.
                Progress?.ResetCancelToken();

                // A type with no case here imports nothing, but the code still goes on to the
                // reload and OnModified below.
                switch (dlg.Result_ImportType)
                {
                    case ImportItemView.IMPORT_TYPE.Import_QuickbooksDesktop:
                        {
                            QBDesktopImportBridge importBridge = new QBDesktopImportBridge();

                            // Execute importing.
                            await importBridge.Import(Progress.ProgressInterface);
                        }
                        break;
                    case ImportItemView.IMPORT_TYPE.Import_QuickbooksOnline:
                        {
                            QBOnlineImportBridge importBridge = new QBOnlineImportBridge();

                            // Execute importing.
                            await importBridge.Import(Progress.ProgressInterface);
                        }
                        break;
                    case ImportItemView.IMPORT_TYPE.Import_Quicken:
                        {
                            // The Quicken bridge is the only one that takes input from the dialog:
                            // the QifFilePath the user picked.
                            QuickenImportBridge importBridge = new QuickenImportBridge(dlg.QifFilePath);

                            // Execute importing.
                            await importBridge.Import(Progress.ProgressInterface);
                        }
                        break;
                    case ImportItemView.IMPORT_TYPE.Import_Xero:
                        {
                            XeroImportBridge importBridge = new XeroImportBridge();

                            // Execute importing.
                            await importBridge.Import(Progress.ProgressInterface);
                        }
                        break;
                    case ImportItemView.IMPORT_TYPE.Import_Myob:
                        {
                            MyobImportBridge importBridge = new MyobImportBridge();

                            // Execute importing.
                            await importBridge.Import(Progress.ProgressInterface);
                        }
                        break;
                    case ImportItemView.IMPORT_TYPE.Import_MyobDesktop:
                        {
                            var importBridge = new MyobDesktopImportBridge();

                            // Execute importing.
                            await importBridge.Import(Progress.ProgressInterface);
                        }
                        break;
                }

                // Reload items.
                LoadInfomations();

                // Ensure this page will be reloaded.
                OnModified?.Invoke();
            }

            return;
        }

        /// <summary>
        /// Set by the host. Only the import path reads it, to reset its cancel token and to pass
        /// its ProgressInterface to the bridge.
        /// </summary>
        public DralaNia.ViewModel.IResetableProgress Progress
        {
            get;
            set;
        } = null;

        /// <summary>
        /// Skips vendors with an empty Value and copies each record's visibility into a new item.
        /// The handler is attached after the initializer, so setting IsVisible while loading writes
        /// nothing back.
        /// </summary>
        private void LoadVendors(ReceiptDataBase dataBase)
        {
            if(dataBase == null)
                return;

            foreach (var vendor in dataBase.Vendors(false).ToList())
            {
                if (String.IsNullOrEmpty(vendor.Value)) continue;

                // DisplayName property is display on the screen.
                var newVendor = new DisplayItemInfo()
                {
                    DisplayName = vendor.Value,
                    Id = vendor.Id,
                    IsVisible = vendor.IsVisible,
                };

                newVendor.PropertyChanged += Venor_PropertyChanged;

                Vendors.Add(newVendor);
            }
        }

        /// <summary>
        /// Builds a two-level tree. Each non-empty category becomes an expanded parent, and its
        /// non-empty subcategories, fetched by the parent's Id, become collapsed children. Stored
        /// visibility goes into IsChecked.
        /// </summary>
        private void LoadClassification(ReceiptDataBase dataBase)
        {
            if (dataBase == null)
                return;

            List<CategoryInfo> categories = dataBase.Categories(false).ToList();
            
            if (categories.Count > 0)
            {
                foreach (var parent in categories)
                {
                    if (String.IsNullOrEmpty(parent.Value)) continue;

                    CheckTreeSource parentItem = new CheckTreeSource()
                    {
                        Text = parent.Value,
                        Id = parent.Id,
                        IsExpanded = true,
                        IsChecked = parent.IsVisible,
                    };

                    // Children are added before the parent's handler is attached, so building the
                    // tree raises no database write on the parent.
                    foreach (var child in dataBase.SubCategories(parent.Id, false).ToList())
                    {
                        if (String.IsNullOrEmpty(child.Value)) continue;

                        CheckTreeSource childItem = new CheckTreeSource()
                        {
                            Text = child.Value,
                            Id = child.Id,
                            IsExpanded = false,
                            IsChecked = child.IsVisible,
                        };

                        childItem.PropertyChanged += ClassItem_PropertyChanged;

                        parentItem.Add(childItem);
                    }

                    // The same handler serves parents and children; it tells them apart by Parent
                    // when it looks up the record.
                    parentItem.PropertyChanged += ClassItem_PropertyChanged;

                    Classifications.Add(parentItem);
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadVendors: empty names are skipped, visibility is copied, and the
        /// handler is attached last.
        /// </summary>
        private void LoadPaymentAccounts(ReceiptDataBase dataBase)
        {
            if (dataBase == null)
                return;

            foreach (var paymentAccount in dataBase.PaymentAccounts(false).ToList())
            {
                if (String.IsNullOrEmpty(paymentAccount.Value)) continue;

                var newPaymentAccount = new DisplayItemInfo()
                {
                    DisplayName = paymentAccount.Value,
                    Id = paymentAccount.Id,
                    IsVisible = paymentAccount.IsVisible,
                };

                newPaymentAccount.PropertyChanged += PayAccount_PropertyChanged;

                PaymentAccounts.Add(newPaymentAccount);
            }
        }

        /// <summary>
        /// Same pattern as LoadVendors, with a display rename applied before the handler is
        /// attached.
        /// </summary>
        private void LoadPaymentMethods(ReceiptDataBase dataBase)
        {
            if (dataBase == null)
                return;

            foreach (var paymentMethod in dataBase.PaymentMethods(false).ToList())
            {
                if (String.IsNullOrEmpty(paymentMethod.Value)) continue;

                var newPaymentMethod = new DisplayItemInfo()
                {
                    DisplayName = paymentMethod.Value,
                    Id = paymentMethod.Id,
                    IsVisible = paymentMethod.IsVisible,
                };

                // When IsAustralia is false, a stored name of exactly "Check" is shown as
                // "Cheque". Only the label changes; the Id, and so the stored record, stays the
                // same.
                if ((!IsAustralia) && (newPaymentMethod.DisplayName == "Check"))
                {
                    newPaymentMethod.DisplayName = "Cheque";
                }

                newPaymentMethod.PropertyChanged += PaymentMethod_PropertyChanged;

                PaymentMethods.Add(newPaymentMethod);
            }
        }
        /// <summary>
        /// Skips taxes with an empty Name, and adds the rate to the label so that taxes sharing a
        /// name can be told apart.
        /// </summary>
        void LoadSalesTaxes(ReceiptDataBase dataBase)
        {
            if (dataBase == null)
                return;

            foreach (var salesTax in dataBase.SaleTaxes(false).ToList())
            {
                if (String.IsNullOrEmpty(salesTax.Name)) continue;

                // A tax named "Tax" whose rate prints as 5 is shown as "Tax   (5%)", with three
                // spaces before the parenthesis.
                var newSalesTax = new DisplayItemInfo()
                {
                    DisplayName = salesTax.Name + "   (" + salesTax.Rate + "%)",
                    Id = salesTax.Id,
                    IsVisible = salesTax.IsVisible,
                };

                newSalesTax.PropertyChanged += SalesTaxes_PropertyChanged;

                SalesTaxes.Add(newSalesTax);
            }
        }


        /// <summary>
        /// Acts only on IsVisible changes. It re-reads the stored account by Id. A preset account
        /// cannot be hidden, so its flag is set back to true and nothing is saved; any other
        /// account has its new flag stored, and then OnModified is called. An Id with no stored
        /// record does nothing, and exceptions are swallowed.
        /// </summary>
        private void PayAccount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                using (var dataBase = new ReceiptDB.ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (dataBase == null)
                        return;

                    if ((sender is DisplayItemInfo accountinfo) && (e.PropertyName == "IsVisible"))
                    {
                        var saveAccountinfo = dataBase.PaymentAccounts(false).Where((x) => x.Id == accountinfo.Id).FirstOrDefault();
                        if (saveAccountinfo != null)
                        {
                            if (saveAccountinfo.IsPreset)
                            {
                                accountinfo.IsVisible = true;
                            }
                            else
                            {
                                // Update SaveDB
                                dataBase.UpdateVisible(saveAccountinfo, accountinfo.IsVisible);

                                // Ensure this page will be reloaded.
                                OnModified?.Invoke();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Same flow as PayAccount_PropertyChanged, run against the stored payment methods.
        /// </summary>
        private void PaymentMethod_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                using (var dataBase = new ReceiptDB.ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (dataBase == null)
                        return;

                    if ((sender is DisplayItemInfo methodinfo) && (e.PropertyName == "IsVisible"))
                    {
                        var saveMethodinfo = dataBase.PaymentMethods(false).Where((x) => x.Id == methodinfo.Id).FirstOrDefault();
                        if (saveMethodinfo != null)
                        {
                            if (saveMethodinfo.IsPreset)
                            {
                                methodinfo.IsVisible = true;
                            }
                            else
                            {
                                // Update SaveDB
                                dataBase.UpdateVisible(saveMethodinfo, methodinfo.IsVisible);

                                // Ensure this page will be reloaded.
                                OnModified?.Invoke();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch { return; }
        }

        /// <summary>
        /// Same flow as PayAccount_PropertyChanged, run against the stored sales taxes.
        /// </summary>
        private void SalesTaxes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                using (var dataBase = new ReceiptDB.ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (dataBase == null)
                        return;

                    if ((sender is DisplayItemInfo salestaxinfo) && (e.PropertyName == "IsVisible"))
                    {
                        SalesTaxInfo savesalestaxinfo = dataBase.SaleTaxes(false).Where((x) => x.Id == salestaxinfo.Id).FirstOrDefault();
                        if (savesalestaxinfo != null)
                        {
                            if (savesalestaxinfo.IsPreset)
                            {
                                salestaxinfo.IsVisible = true;
                            }
                            else
                            {
                                // Update SaveDB
                                dataBase.UpdateVisible(savesalestaxinfo, salestaxinfo.IsVisible);


                                // Ensure this page will be reloaded.
                                OnModified?.Invoke();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch { return; }
        }

        /// <summary>
        /// Acts only on IsChecked changes to tree items, and otherwise follows the same preset rule
        /// as the other handlers.
        /// </summary>
        void ClassItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                using (var dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (dataBase == null)
                        return;


                    if ((sender is CheckTreeSource classifiCationInfo) && (e.PropertyName == "IsChecked"))
                    {
                        CategoryInfo saveClassInfo;
                        
                        // A top-level item is looked up among the categories. An item with a
                        // Parent is looked up among that parent's subcategories, using the
                        // parent's Id.
                        if(classifiCationInfo.Parent == null)
                            saveClassInfo = dataBase.Categories(false).Where((x) => x.Id == classifiCationInfo.Id).FirstOrDefault();
                        else
                            saveClassInfo = dataBase.SubCategories(classifiCationInfo.Parent.Id,false).Where((x) => x.Id == classifiCationInfo.Id).FirstOrDefault();

                        if (saveClassInfo != null)
                        {
                            // For a preset, only an explicit uncheck (false) is undone. For other
                            // records, an indeterminate (null) IsChecked is saved as visible.
                            if (saveClassInfo.IsPreset)
                            {
                                if (classifiCationInfo.IsChecked == false)
                                {
                                    classifiCationInfo.IsChecked = true;
                                }
                            }
                            else
                            {
                                // Update SaveDB
                                dataBase.UpdateVisible(saveClassInfo, classifiCationInfo.IsChecked ?? true);

                                // Ensure this page will be reloaded.
                                OnModified();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch { return; }
        }

        /// <summary>
        /// Same flow as PayAccount_PropertyChanged, run against the stored vendors.
        /// </summary>
        void Venor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                using (var dataBase = new ReceiptDB.ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (dataBase == null)
                        return;

                    if ((sender is DisplayItemInfo vendorinfo) && (e.PropertyName == "IsVisible"))
                    {
                        VendorInfo savevendorInfo = dataBase.Vendors(false).Where((x) => x.Id == vendorinfo.Id).FirstOrDefault();
                        if (savevendorInfo != null)
                        {
                            if (savevendorInfo.IsPreset)
                            {
                                vendorinfo.IsVisible = true;
                            }
                            else
                            {
                                // Update SaveDB
                                dataBase.UpdateVisible(savevendorInfo, vendorinfo.IsVisible);

                                // Ensure this page will be reloaded.
                                OnModified();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch { return; }
        }

        /// <summary>
        /// Read by LoadPaymentMethods to choose the "Check" or "Cheque" label. It is computed from
        /// the App region flags on every read.
        /// </summary>
        public bool IsAustralia
        {
            get
            {
                return (App.IsAustraliaRegion == false) || (App.IsNewZealandRegion == false);
            }
        }
    }
}
