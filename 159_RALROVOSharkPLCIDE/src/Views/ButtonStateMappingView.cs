namespace RALROVO.SharkPLC.IDE.Views
{
    using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
  using System.Collections.Generic;

  using RALROVO.Core.Extensions;
  using RALROVO.Core.Gettext;
  using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
  using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
  using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
  using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
  using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;
  using RALROVO.SharkPLC.IDE.Views.Dialog;

  using JetBrains.Annotations;

  using refc = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK.ButtonType;
  using refd = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.ButtonStateMapping;


  /// <summary>
  /// View for adding or editing <see cref="refd"/> instances.
  /// </summary>
  public class ButtonStateMappingView : StateMappingViewBase<refd>
  {
    private refc                m_ButtonType;

    private IconInfo? m_SelectedIconInfo;

    [CanBeNull]
    private ItemReference? m_ImageSource;


    /// <summary>
    ///	 Gets or sets the type of the button.
    /// </summary>
    public refc ButtonType
    {
      get { return m_ButtonType; }

      set
      {
        // The three Is*ButtonType flags derive from m_ButtonType, so each is raised here. Views
        // bound to them would otherwise keep showing the previous button type's editor.
        DoPropertyChange(ref m_ButtonType, nameof(ButtonType), value);
        RaisePropertyChanged(nameof(IsIconButtonType));
        RaisePropertyChanged(nameof(IsImageButtonType));
        RaisePropertyChanged(nameof(IsTextButtonType));
      }
    }


    public bool IsIconButtonType => m_ButtonType == refc.Icon;

    public bool IsImageButtonType => m_ButtonType == refc.Image;

    public bool IsTextButtonType => m_ButtonType == refc.Text;


    public IconInfo? SelectedIconInfo
    {
      get { return m_SelectedIconInfo; }

      set { DoPropertyChange(ref m_SelectedIconInfo, nameof(SelectedIconInfo), value); }
    }

    /// <summary>
    /// Lists every icon known to the icon manager, read afresh on each access.
    /// </summary>
    public IEnumerable<IconInfo> IconInfos => IconManager.Current.IconInfos;


    [CanBeNull]
    public ItemReference? ImageSource
    {
      get { return m_ImageSource; }

      set
      {
        // ImageName and Image are computed from ImageSource, so their notifications are raised
        // with it.
        DoPropertyChange(ref m_ImageSource, nameof(ImageSource), value);
        RaisePropertyChanged(nameof(ImageName));
        RaisePropertyChanged(nameof(Image));
      }
    }

    public string ImageName => ImageSource.GetName();

    public System.Windows.Media.ImageSource? Image
    {
      get
      {
        if (ImageSource == null)
          return null;

        // Yields null both when no resource is found and when its Image is not a WPF ImageSource.
        return HmiResourcesManager.Current.GetImageResource(ImageSource)?.Image as System.Windows.Media.ImageSource;
      }
    }


    /// <summary>
    /// Initializes the view.
    /// </summary>
    /// <param name="stateMapping">A value to initialize the control with.</param>
    /// <param name="mappingType">The type of the underlying mapping control.</param>
    /// <param name="orderIndex">The sort order of the menu item. Used for title and default value calculation.</param>
    /// <param name="isUnknownValueVisible">True to include a menu item for the unknown value at the start, false
    ///   if this menu should not be included.</param>
    public override void InitializeView(refd? stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
    {
      base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

      // With no mapping to load, the DisplayValue handlers are not added and the fields keep their
      // defaults.
      if (stateMapping == null)
        return;

      m_Subscriptions.Add(this.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(DisplayValue)), nameof(SelectedIconInfo)));
      m_Subscriptions.Add(this.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(DisplayValue)), nameof(ImageSource)));

      // Assigned through the property setters, not the fields, so change notifications fire. The
      // handlers added above then refresh DisplayValue for the loaded icon and image.
      ButtonType      = stateMapping.ButtonType;
      SelectedIconInfo = IconManager.Current.GetIconInfo(stateMapping.IconId);
      ImageSource = stateMapping.ImageSource;
    }


    /// <summary>
    /// Gets a new mapping instance from the values of this view.
    /// </summary>
    public override refd GetStateMapping()
    {
      return new refd
      {
        Value           = Value,
        ButtonType      = ButtonType,
        IconId          = SelectedIconInfo == null ? 0 : SelectedIconInfo.Id,
        ImageSource     = ImageSource,
        Text            = Text,
        IsDefaultState  = IsDefaultState
      };

    }


    /// <summary>
    /// Summary line of the form "state → 'name'", chosen by button type.
    /// </summary>
    public override string ToString()
    {
      switch (ButtonType)
      {
        case ButtonType.Icon:
          // With no icon selected the name is null, so the summary shows empty quotes.
          return SH.Format("{0} → '{1}'", GetStateId(), SelectedIconInfo?.Name);

        case ButtonType.Image:
          // An image button with no image chosen falls back to its Text in the summary.
          return SH.Format("{0} → '{1}'", GetStateId(), ImageSource != null ? ImageSource.GetName() : Text);

        default:
          return SH.Format("{0} → '{1}'", GetStateId(), Text);
      }
    }

  }


} // RALROVO.SharkPLC.IDE.Views
