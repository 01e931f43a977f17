/*
 * View model behind the sender editor. It builds a new TemplateSender from the given one and edits
 * that object, exposing its name, address, joint names, phone, e-mail, font and visibility as
 * bindable properties; most setters raise PropertyChanged. Setters create missing sub-objects
 * (address, name, family list, phone and e-mail lists) only when given a non-blank value, so
 * clearing an already empty field leaves the structure untouched, and getters return null for
 * absent parts. Font size is scaled by ScaleX for display, so ScaleX must be set before the size
 * is shown. Result returns the edited TemplateSender.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace EPPlus.Dialog
{
  public class SenderInfo : INotifyPropertyChanged
  {
    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    protected void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    readonly TemplateSender _orgBase = null;
    TemplateSender _newSender = null;

    /// <summary>
    /// 項目を上書きしたTemplateSender
    /// </summary>
    public TemplateSender Result { get { return _newSender; } }
    

    /// <summary>
    /// _senderInfo and _fontInfo point into _newSender and are what the bound properties read and
    /// write.
    /// </summary>
    protected TemplateSenderInfo _senderInfo = null;
    protected TemplateSender _templateSender = null;
    TemplateFontInfo _fontInfo = null;

    /// <summary>
    /// Missing senderInfo and fontInfo sub-objects are replaced with empty ones, so the accessors
    /// below can dereference them without further null checks.
    /// </summary>
    public SenderInfo(TemplateSender templateSender)
    {
      _orgBase = templateSender;

      _newSender = new TemplateSender(templateSender);
      if (_newSender == null)
      {
        _newSender = new TemplateSender();
      }
      _templateSender = _newSender;

      if (_newSender.fontInfo == null) { _newSender.fontInfo = new TemplateFontInfo(); }
      _fontInfo = _newSender.fontInfo;

      _orgBase = templateSender;

      _newSender = new TemplateSender(templateSender);
      if (_newSender.senderInfo == null)
      {
        _newSender.senderInfo = new TemplateSenderInfo();
      }

      _senderInfo = _newSender.senderInfo;

      if (_newSender.fontInfo == null) { _newSender.fontInfo = new TemplateFontInfo(); }
      _fontInfo = _newSender.fontInfo;
    }

    bool _isHorizontal;
    public bool IsHorizontal
    {
      get
      {
        return _isHorizontal;
      }
      set
      {
        _isHorizontal = value;
        NotifyPropertyChanged(nameof(IsHorizontal));
      }

    }

    public string FontName
    {
      get
      {
        // A blank or missing font name falls back to the editor's default family.
        if (string.IsNullOrWhiteSpace(_senderInfo?.fontInfo?.fontName))
        {
          return FontUtil.DefaultFontFamilyNameForEditItem;
        }
        return _senderInfo.fontInfo.fontName;
      }
      set
      {
        // The name goes both to the sender through SetFont and to the font record. If the sender
        // info has no font record yet, it is made to share _fontInfo, so later font edits reach it
        // too.
        _templateSender.SetFont(value);

        _fontInfo.fontName = value;

        if (_senderInfo.fontInfo != null) { _senderInfo.fontInfo.fontName = _fontInfo.fontName; }
        else { _senderInfo.fontInfo = _fontInfo; }
        NotifyPropertyChanged(nameof(FontName));
      }
    }

    public double FontSize
    {
      get
      {
        // A size of zero or less counts as unset and is shown as 20, then multiplied by ScaleX:
        // size 0 with ScaleX 1.5 gives 30. ScaleX starts at 0, so this reads 0 until ScaleX is
        // set.
        return (_fontInfo.size > 0 ? _fontInfo.size : 20) * ScaleX;
      }
      set
      {
        // Stores the given value truncated to an int, without dividing by ScaleX: 12.7 is stored
        // as 12.
        _fontInfo.size = (int)value;
        NotifyPropertyChanged(nameof(FontSize));
      }
    }
    public Color FontColor
    {
      get
      {
        // Color is a struct, so the null test only catches a missing senderInfo or font record,
        // which yields black.
        return _senderInfo?.fontInfo?.Color != null ? _senderInfo.fontInfo.Color : Colors.Black;
      }
      set
      {
        _templateSender.SetFontColor(value);
          
        _fontInfo.Color = value;
    
        if (_senderInfo.fontInfo != null) { _senderInfo.fontInfo.Color = _fontInfo.Color; }
        else { _senderInfo.fontInfo = _fontInfo; }
        NotifyPropertyChanged(nameof(FontColor));
      }
    }

    public string Postcode
    {
      get
      {
        if (_senderInfo.addressInfo == null) { return null; }
        return _senderInfo.addressInfo.post;
      }
      set
      {
        // An address record is created only for a non-blank value. A blank value clears the field
        // on an existing record but never creates one. The address, name and contact setters below
        // follow the same rule.
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.addressInfo == null)
        {
          _senderInfo.addressInfo = new TemplateAddressInfo();
        }
        if (_senderInfo.addressInfo != null)
        {
          _senderInfo.addressInfo.post = value;

        }

        NotifyPropertyChanged(nameof(Postcode));
      }
    }

    public string Address1
    {
      get
      {
        if (_senderInfo.addressInfo == null) { return null; }
        return _senderInfo.addressInfo.address1;
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.addressInfo == null)
        {
          _senderInfo.addressInfo = new TemplateAddressInfo();
        }
        if (_senderInfo.addressInfo != null)
        {
          _senderInfo.addressInfo.address1 = value;
        }

          NotifyPropertyChanged(nameof(Address1));
      }
    }

    public string Address2
    {
      get
      {
        if (_senderInfo.addressInfo == null) { return null; }
        return _senderInfo.addressInfo.address2;
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.addressInfo == null)
        {
          _senderInfo.addressInfo = new TemplateAddressInfo();
        }
        if (_senderInfo.addressInfo != null)
        {
          _senderInfo.addressInfo.address2 = value;

        }

          NotifyPropertyChanged(nameof(Address2));
      }
    }

    public string FamilyName
    {
      get
      {
        if (_senderInfo.nameInfo == null) { return null; }
        return _senderInfo.nameInfo.familyName;
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.nameInfo == null)
        {
          _senderInfo.nameInfo = new TemplateNameInfo();
        }
        if (_senderInfo.nameInfo != null)
        {
          _senderInfo.nameInfo.familyName = value;
        }

        NotifyPropertyChanged(nameof(FamilyName));
      }
    }

    public string FirstName
    {
      get
      {
        if (_senderInfo.nameInfo == null) { return null; }
        return _senderInfo.nameInfo.firstName;
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.nameInfo == null)
        {
          _senderInfo.nameInfo = new TemplateNameInfo();
        }
        if (_senderInfo.nameInfo != null)
        {
          _senderInfo.nameInfo.firstName = value;
        }
         
        NotifyPropertyChanged(nameof(FirstName));
      }
    }

    /// <summary>
    /// Returns null when the family list is absent or too short for the index.
    /// </summary>
    string GetJointName(int index)
    {
      if (_senderInfo.familyInfo == null || _senderInfo.familyInfo.Count <= index) { return null; }
      return _senderInfo.familyInfo[index].name;
    }
    /// <summary>
    /// Pads the list with empty entries up to the index: writing index 3 into a list of one entry
    /// adds three entries. A blank name with no list does nothing; if the list exists, a blank name
    /// still pads it and is stored.
    /// </summary>
    void SetJointName(int index, string name)
    {
      if (!string.IsNullOrWhiteSpace(name) && _senderInfo.familyInfo == null)
      {
        _senderInfo.familyInfo = new List<TemplateFamilyInfo>();
      }
      if (_senderInfo.familyInfo != null && _senderInfo.familyInfo.Count < index + 1)
      {
        int count = index + 1 - _senderInfo.familyInfo.Count;
        for (int i = 0; i < count; i++)
        {
          _senderInfo.familyInfo.Add(
              new TemplateFamilyInfo()
            );

        }
      }
      if (_senderInfo.familyInfo != null)
      {
        _senderInfo.familyInfo[index].name = name;
      }
    }

    /// <summary>
    /// Gives the position of the last filled slot among the first five, not how many are filled:
    /// names at 0 and 2 with 1 empty give 3.
    /// </summary>
    public int JointNameNum
    {
      get
      {
        int num = 0;
        for (int index = 0; index < 5; index++)
        {
          if (!string.IsNullOrEmpty(GetJointName(index)))
          {
            num = index + 1;
          }
        }
        return num;
      }
    }

    public string JointName1
    {
      get
      {
        return GetJointName(0);
      }
      set
      {
        SetJointName(0, value);
        NotifyPropertyChanged(nameof(JointName1));
      }
    }
    public string JointName2
    {
      get
      {
        return GetJointName(1);
      }
      set
      {
        SetJointName(1, value);
        
        NotifyPropertyChanged(nameof(JointName2));
      }
    }
    public string JointName3
    {
      get
      {
        return GetJointName(2);
      }
      set
      {
        SetJointName(2, value);
        
        NotifyPropertyChanged(nameof(JointName3));
      }
    }
    public string JointName4
    {
      get
      {
        return GetJointName(3);
      }
      set
      {
        SetJointName(3, value);
        
        NotifyPropertyChanged(nameof(JointName4));
      }
    }
    public string JointName5
    {
      get
      {
        return GetJointName(4);
      }
      set
      {
        SetJointName(4, value);
        NotifyPropertyChanged(nameof(JointName5));
      }
    }


    public string Phone
    {
      get
      {
        if (_senderInfo.phone == null || _senderInfo.phone.Count <= 0) { return null; }
        return _senderInfo.phone[0];
      }
      set
      {
        // Only the first phone entry is edited. An existing but empty list gets a placeholder
        // entry first so that slot 0 can be written.
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.phone == null)
        {
          _senderInfo.phone = new List<string>();
        }

        if (_senderInfo.phone != null
            && _senderInfo.phone.Count <= 0)
        {
          _senderInfo.phone.Add(null);
        }

        if (_senderInfo.phone != null)
        {
          _senderInfo.phone[0] = value;
        }

        NotifyPropertyChanged(nameof(Phone));
      }
    }

    public string EMail
    {
      get
      {
        if (_senderInfo.email == null || _senderInfo.email.Count <= 0) { return null; }
        return _senderInfo.email[0];
      }
      set
      {
        // Same single-slot handling as Phone: only the first address is read or written.
        if (!string.IsNullOrWhiteSpace(value)
            && _senderInfo.email == null)
        {
          _senderInfo.email = new List<string>();
        }

        if (_senderInfo.email != null
            && _senderInfo.email.Count <= 0)
        {
          _senderInfo.email.Add(null);
        }

        if (_senderInfo.email != null)
        {
          _senderInfo.email[0] = value;
        }

        NotifyPropertyChanged(nameof(EMail));
      }
    }

    /// <summary>
    /// Width and height come straight from the edited TemplateSender, without scaling.
    /// </summary>
    public double SenderWidth
    {
      get { return _newSender.Width; }
    }

    public double SenderHeight
    {
      get { return _newSender.Height; }
    }

    double _scaleX = 0;
    /// <summary>
    /// ScaleX and ScaleY raise no PropertyChanged, so changing them alone sends no notification for
    /// FontSize, even though FontSize depends on ScaleX.
    /// </summary>
    public double ScaleX
    {
      get
      {
        return _scaleX;
      }
      set
      {
        _scaleX = value;
      }
    }

    double _scaleY = 0;
    public double ScaleY
    {
      get
      {
        return _scaleY;
      }
      set
      {
        _scaleY = value;
      }
    }
    /// <summary>
    /// Reads and writes the show flag on _templateSender. SenderEditDialog seeds its toggle from
    /// this value and later writes the toggle state onto Result.
    /// </summary>
    public bool Show
    {
      get
      {
        return _templateSender.show;
      }
      set
      {
        _templateSender.show = value;
        NotifyPropertyChanged(nameof(Show));
      }
    }
  }
}
