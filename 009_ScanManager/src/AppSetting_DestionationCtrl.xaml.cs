/*
 * Builds the list of one-time actions the user may show and reorder, and writes their order and
 * visibility back to the global settings. The constructor loads the action definitions, filters
 * them by license and OCR support, and hands them to SetActions, which binds them and hooks each
 * item's change events. Selection changes refresh CanMoveUp and CanMoveDown, while visibility
 * changes and moves set isSettingsChanged. SaveActionOptions writes to AppGlobalSettings only when
 * that flag is set, then clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using DocumentCaptureCore; 

namespace ScanManager
{
  /// <summary>
  /// Appsetting_DestionationCtrl.xaml
  /// </summary>
  public partial class Appsetting_DestionationCtrl : UserControl, INotifyPropertyChanged
  {
    #region properties

    /// <summary>
    /// SetActions replaces this collection as a whole and announces the change itself, because the
    /// auto-property raises no notification; the move handlers reorder it in place.
    /// </summary>
    public ObservableCollection<DcpActionToolBarItem> ToolbarItems { get; set; } = new ObservableCollection<DcpActionToolBarItem>();
    /// <summary>
    /// Set by visibility changes and successful moves, and cleared only by SaveActionOptions, so a
    /// save with no edits writes nothing.
    /// </summary>
    private Boolean isSettingsChanged = false;
    #endregion

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #region Constructor
    /// <summary>
    ///  constructor
    /// </summary>
    public Appsetting_DestionationCtrl()
    {
      InitializeComponent();

      this.DataContext = this;

      // Reads every .adi file in the action extensions folder, then keeps only entries with a
      // non-empty TypeId that support one-time use, ordered by their DisplayOrder.
      var provider = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
      var sorted = provider.Item.Where(am => am.TypeId != Guid.Empty && am.IsOnetimeActionSupported).OrderBy(am => am.DisplayOrder);
      bool nuanceOcrSupport = OcrEngineConfiguration.Instance.IsNuanceOcrSupported;
      List<DcpActionToolBarItem> actionList = new List<DcpActionToolBarItem>();

      foreach (var am in sorted)
      {
        // The receipt action is kept only when the license enables the receipt function; every
        // other type passes this check.
        if (LicenseManager.Instance.IsReceiptFunctionAvailable || am.TypeId != TransferReceiptAction.ReceiptID)
        {
          // The Excel, Word and PowerPoint action types need Nuance OCR support; other types are
          // always kept.
          if (nuanceOcrSupport || (OCRView.ExcelTypeId != am.TypeId && OCRView.WordTypeId != am.TypeId && OCRView.PowerPointTypeId != am.TypeId))
          {
            actionList.Add(new DcpActionToolBarItem(am));
          }
        }
      }
      SetActions(actionList);
    }
    #endregion

    #region Interface members

    /// <summary>
    /// Set actions
    /// </summary>
    /// <param name="actionItems">List of Action</param>
    internal void SetActions(List<DcpActionToolBarItem> actionItems)
    {
      this.DataContext = this;
      ToolbarItems = new ObservableCollection<DcpActionToolBarItem>(actionItems);
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ToolbarItems)));
      foreach(DcpActionToolBarItem item in actionItems)
      {
        // Each item is hooked here so its selection and visibility changes reach
        // Item_PropertyChanged.
        item.PropertyChanged += Item_PropertyChanged;
      }
    }

    private void actionItem_Uncheck(object sender, System.Windows.RoutedEventArgs e)
    {
      // Runs after a checkbox is cleared; if that leaves no visible action, the box is checked
      // again so at least one action stays visible.
      var selectedItems = ToolbarItems.Where(a => a.IsVisible);
      if (selectedItems == null || selectedItems.Count() == 0)
      {
        (sender as CheckBox).IsChecked = true;
      }
    }

    private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(DcpActionToolBarItem.IsSelected))
      {
        // Selection affects whether the selected block touches either end of the list, so both
        // move buttons must be re-evaluated.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveUp)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveDown)));
      }
      else if (e.PropertyName == nameof(DcpActionToolBarItem.IsVisible))
      {
        isSettingsChanged = true;
      }
    }

    /// <summary>
    /// Get CanMoveUp
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can move up; otherwise, <c>false</c>.
    /// </value>
    public bool CanMoveUp
    {
      get
      {
        var selectedItems = ToolbarItems.Where(a => a.IsSelected);
        if (selectedItems == null || selectedItems.Count() == 0)
        {
          return false;
        }
        // Only the topmost selected item decides; with items selected at indices 0 and 2 the
        // result is false, because the selection moves as a block.
        return ToolbarItems.IndexOf(selectedItems.First()) > 0;
      }
    }

    /// <summary>
    /// Get CanMoveDown
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can move down; otherwise, <c>false</c>.
    /// </value>
    public bool CanMoveDown
    {
      get
      {
        var selectedItems = ToolbarItems.Where(a => a.IsSelected);
        if (selectedItems == null || selectedItems.Count() == 0)
        {
          return false;
        }
        // Likewise only the lowest selected item decides; if it is already last, nothing can move
        // down.
        return ToolbarItems.IndexOf(selectedItems.Last()) < ToolbarItems.Count - 1;
      }
    }

    /// <summary>
    /// Get selected items
    /// </summary>
    /// <returns>List of DcpActionToolBarItem</returns>
    private List<DcpActionToolBarItem> GetSelected()
    {
      var selectedItems = ToolbarItems.Where(a => a.IsSelected);
      // Where never yields null, so this returns an empty list rather than null when nothing is
      // selected.
      return selectedItems == null ? null : selectedItems.ToList();
    }

    /// <summary>
    /// Move the action up in the existing list
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event args</param>
    private void moveUpButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        var selected = GetSelected();
        if (selected != null)
        {
          // Goes top-down so adjacent selected items move together. For [A,B,C] with B selected,
          // Insert gives [B,A,B,C], RemoveAt(2) drops the old B to leave [B,A,C], and the two
          // swapped items get DisplayOrder 0 and 1.
          foreach (DcpActionToolBarItem index in selected)
          {
            var currentIndex = ToolbarItems.IndexOf(index);
            if (currentIndex > 0)
            {
              ToolbarItems.Insert(currentIndex - 1, index);
              ToolbarItems[currentIndex - 1].IsSelected = true;
              ToolbarItems.RemoveAt(currentIndex + 1);
              ToolbarItems[currentIndex].DisplayOrder = currentIndex;
              ToolbarItems[currentIndex - 1].DisplayOrder = currentIndex - 1;
              isSettingsChanged = true;
            }
          }
        }
      }
      catch
      {
      }
      // Positions have changed, so the move buttons' enabled state is refreshed whether or not
      // anything moved.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveUp)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveDown)));
    }
    /// <summary>
    /// Move the action down in the existing list
    /// </summary>
    /// <param name="sender">source object</param>
    /// <param name="e">event args</param>
    private void moveDownButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        var selected = GetSelected();
        if (selected != null)
        {
          // Goes bottom-up so a lower selected item makes room before the one above it moves.
          selected.Reverse();
          foreach (DcpActionToolBarItem index in selected)
          {
            var currentIndex = ToolbarItems.IndexOf(index);
            if (currentIndex >= 0 && currentIndex < ToolbarItems.Count - 1)
            {
              // For [A,B,C] with B at index 1, inserting at 3 gives [A,B,C,B], RemoveAt(1) leaves
              // [A,C,B], and B now sits at index 2 with DisplayOrder 2.
              ToolbarItems.Insert(currentIndex + 2, ToolbarItems[currentIndex]);
              ToolbarItems.RemoveAt(currentIndex);
              ToolbarItems[currentIndex + 1].IsSelected = true;
              ToolbarItems[currentIndex + 1].DisplayOrder = currentIndex + 1;
              ToolbarItems[currentIndex].DisplayOrder = currentIndex;
              isSettingsChanged = true;
            }
          }
        }
      }
      catch
      {
      }
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveUp)));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanMoveDown)));
    }

    /// <summary>
    /// Save user action settings
    /// </summary>
    public void SaveActionOptions()
    {
      if (isSettingsChanged)
      {
        var actionOptions = new SerializableDictionary<string, ActionOption>();
        foreach (var ta in ToolbarItems)
        {
          var opt = new ActionOption();
          // An existing option for this type is reused so its other fields keep their stored
          // values; only visibility, order and frequency are overwritten.
          if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(ta.TypeId.ToString()))
          {
            opt = (AppGlobalSettings.Instance.ActionOptions)[ta.TypeId.ToString()];
          }
          opt.Visible = ta.IsVisible;
          opt.OrderHint = ta.DisplayOrder;
          opt.UsageFrequency = ta.UsageFrequency;
          actionOptions.Add(ta.TypeId.ToString(), opt);
        }
        // The new dictionary replaces the whole collection, so only the types currently in
        // ToolbarItems remain in the settings.
        AppGlobalSettings.Instance.ActionOptions = actionOptions;
        isSettingsChanged = false;
      }
    }
    #endregion
  }
}
