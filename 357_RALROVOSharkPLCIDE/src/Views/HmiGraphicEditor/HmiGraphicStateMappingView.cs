/*
 * Edits one state mapping of an HMI graphic. InitializeView copies a stored mapping into
 * properties whose setters raise change notifications. GetStateMapping builds a new mapping from
 * these values plus the base class's value, masks, text and flags. Colors are parsed from their
 * stored strings, with fallbacks, and written back as strings. The font size is entered as text
 * and parsed, and a failed parse sets an error message. The image is looked up through the current
 * HMI resources manager on every read.
 */
using System.Collections.Generic;
using System.Windows.Media;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
  public class HmiGraphicStateMappingView : StateMappingViewBase<HmiGraphicStateMapping>, IFocusSelectOnLoad
  {
    private bool m_IsAlarmState;
    private ItemReference m_ImageSource;
    private Color m_ForegroundColor;
    private Color m_BackgroundColor;
    private string m_FontFamily;
    /// <summary>
    /// Raw font-size text as entered; m_FontSize holds the last value that parsed.
    /// </summary>
    private string m_UnparsedFontSize;
    private int m_FontSize;
    private bool m_Bold;
    private bool m_Italic;
    private bool m_IsValueEditable;
    private bool m_IsImageAllowed;
    private bool m_FocusOnLoad;
    private bool m_SelectOnLoad;


    public bool IsAlarmState
    {
      get { return m_IsAlarmState; }
      set { DoPropertyChange(ref m_IsAlarmState, nameof(IsAlarmState), value); }
    }

    public ItemReference ImageSource
    {
      get { return m_ImageSource; }
      set
      {
        DoPropertyChange(ref m_ImageSource, nameof(ImageSource), value);
        // ImageName and Image are derived from ImageSource and have no setters, so their change
        // notifications must be raised here or bound controls would keep showing the old image.
        RaisePropertyChanged(nameof(ImageName));
        RaisePropertyChanged(nameof(Image));
      }
    }

    public string ImageName
    {
      get { return ImageSource.GetName(); }
    }

    public ImageSource Image
    {
      get
      {
        if (ImageSource == null)
          return null;

        // The lookup runs on each read. A missing resource, or an Image that is not a WPF
        // ImageSource, yields null.
        var imageSource = HmiResourcesManager.Current.GetImageResource(ImageSource);
        return imageSource?.Image as ImageSource;
      }
    }

    public Color ForegroundColor
    {
      get { return m_ForegroundColor; }
      set { DoPropertyChange(ref m_ForegroundColor, nameof(ForegroundColor), value); }
    }

    public Color BackgroundColor
    {
      get { return m_BackgroundColor; }
      set { DoPropertyChange(ref m_BackgroundColor, nameof(BackgroundColor), value); }
    }

    public IEnumerable<string> FontFamilyNames
    {
      get { return HmiGraphicTemplateManager.Current.FontFamilyNames; }
    }

    public string FontFamily
    {
      get { return m_FontFamily; }
      set { DoPropertyChange(ref m_FontFamily, nameof(FontFamily), value); }
    }

    public string UnparsedFontSize
    {
      get { return m_UnparsedFontSize; }
      set
      {
        // The text is stored even when it fails to parse. FontSize then keeps its previous value,
        // so GetStateMapping writes back the last valid size. For example, typing "12a" after 12
        // sets the error "Invalid font size 12a" and leaves FontSize at 12.
        DoPropertyChange(ref m_UnparsedFontSize, nameof(UnparsedFontSize), value);
        int parsedValue;
        if (int.TryParse(m_UnparsedFontSize, out parsedValue))
        {
          // A successful parse clears the error message.
          ErrorMessage = null;
          FontSize = parsedValue;
        }
        else
        {
          ErrorMessage = GT._("Invalid font size {0}").Format(m_UnparsedFontSize);
        }
      }
    }

    public int FontSize
    {
      get { return m_FontSize; }
      set { DoPropertyChange(ref m_FontSize, nameof(FontSize), value); }
    }

    public bool Bold
    {
      get { return m_Bold; }
      set { DoPropertyChange(ref m_Bold, nameof(Bold), value); }
    }

    public bool Italic
    {
      get { return m_Italic; }
      set { DoPropertyChange(ref m_Italic, nameof(Italic), value); }
    }

    public override bool IsValueEditable
    {
      get { return m_IsValueEditable; }
      set { DoPropertyChange(ref m_IsValueEditable, nameof(IsValueEditable), value); }
    }

    public bool IsImageAllowed
    {
      get { return m_IsImageAllowed; }
      set { DoPropertyChange(ref m_IsImageAllowed, nameof(IsImageAllowed), value); }
    }

    /// <summary>
    /// FocusOnLoad and SelectOnLoad are plain stores and raise no change notification.
    /// </summary>
    public bool FocusOnLoad
    {
      get { return m_FocusOnLoad; }
      set { m_FocusOnLoad = value; }
    }

    public bool SelectOnLoad
    {
      get { return m_SelectOnLoad; }
      set { m_SelectOnLoad = value; }
    }

    public HmiGraphicStateMappingView()
    { }

    public override void InitializeView(HmiGraphicStateMapping stateMapping, StateMappingType mappingType, int orderIndex = 0, bool isUnknownValueVisible = true)
    {
      base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

      // With a null mapping only the base initialization runs, and these fields keep their
      // defaults: all-zero colors, a font size of 0 and false flags.
      if (stateMapping == null)
        return;

      IsAlarmState = stateMapping.IsAlarmState;
      ImageSource = stateMapping.ImageSource;
      Color parsedForegroundColor = default(Color);
      // An unparseable foreground string falls back to white; an unparseable background string
      // falls back to transparent.
      ForegroundColor = ColorConverterHelper.TryConvertToColor(stateMapping.ForegroundColor, out parsedForegroundColor) ? parsedForegroundColor : Colors.White;
      Color parsedBackgroundColor = default(Color);
      BackgroundColor = ColorConverterHelper.TryConvertToColor(stateMapping.BackgroundColor, out parsedBackgroundColor) ? parsedBackgroundColor : Colors.Transparent;
      FontFamily = stateMapping.FontFamily;
      // Routing through UnparsedFontSize sets both the text and FontSize. An integer's own string
      // always parses back, so this also clears the error message.
      UnparsedFontSize = stateMapping.FontSize.ToString();
      Bold = stateMapping.Bold;
      Italic = stateMapping.Italic;
      IsValueEditable = stateMapping.IsValueEditable;
      IsImageAllowed = stateMapping.IsImageAllowed;
    }

    /// <summary>
    /// Each call returns a new mapping; colors are serialized with Color.ToString.
    /// </summary>
    public override HmiGraphicStateMapping GetStateMapping()
    {
      return new HmiGraphicStateMapping
      {
        MappingType = MappingType,
        Value = Value,
        AndMask = AndMask,
        NopMask = NopMask,
        Text = Text,
        IsUnknownValue = IsUnknownValue,
        IsDefaultState = IsDefaultState,
        IsAlarmState = IsAlarmState,
        ImageSource = ImageSource,
        ForegroundColor = ForegroundColor.ToString(),
        BackgroundColor = BackgroundColor.ToString(),
        FontFamily = FontFamily,
        FontSize = FontSize,
        Bold = Bold,
        Italic = Italic,
        IsValueEditable = IsValueEditable,
        IsImageAllowed = IsImageAllowed
      };
    }

    public override string ToString()
    {
      // Shows the state id followed by the image name when an image is set, otherwise by the text.
      return "{0} → '{1}'".Format(GetStateId(), ImageSource != null ? ImageSource.GetName() : Text);
    }
  }
}
