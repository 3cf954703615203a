/*
 * Presents a diagram note model to the FBD editor as an editable, selectable and copyable object.
 * Apart from the lock flag and the minimum sizes, every property reads from and writes to the
 * wrapped note. OnWrappedItemPropertyChanged turns model property names back into view
 * notifications. Selection attaches a lazily built lookup to the parent's lookup, and deselection
 * detaches it and locks the note again.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Extensions;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Modules.Core.Services;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  public class NoteView : ModelViewModel<FbdNote>, IObjectView, ICopyPaste
  {
    #region Fields

    private Lazy<LookupBase> m_Lookup;
    /// <summary>
    /// This lock flag belongs to the view and is not stored in the note. It starts true and is set
    /// back to true on every deselection. While it is true, the image Open command is disabled.
    /// </summary>
    private bool m_Locked;

    #endregion

    #region Properties

    public string Title
    {
      get { return WrappedItem.GetTitle(); }
      set { WrappedItem.SetTitle(value); }
    }

    public string Text
    {
      get { return WrappedItem.GetText(); }
      set { WrappedItem.SetText(value); }
    }

    public BitmapSource Image
    {
      get { return WrappedItem.Image; }
    }

    public System.Windows.Media.Color Color
    {
      get { return WrappedItem.GetColor(); }
      set { WrappedItem.SetColor(value); }
    }

    public bool Collapsed
    {
      get { return WrappedItem.GetCollapsed(); }
      set
      {
        // The flag is stored in the model first, so UpdateHeight reads the new value back through
        // the getter.
        WrappedItem.SetCollapsed(value);
        UpdateHeight();
      }
    }

    public bool Locked
    {
      get { return m_Locked; }
      set { this.DoPropertyChange(ref m_Locked, "Locked", value); }
    }

    public FbdNoteType NoteType
    {
      get { return WrappedItem.GetNoteType(); }
    }

    public NoteView(FbdNote note)
      : base("property_provider", note)
    {
      // Setup our behaviour params.
      MinWidth = 60;
      MinHeight = 20;
      Locked = true;

      // Setup our commands.
      CommandList.AddRange(new[]
      {
        new RoutedCommandModel<object>(
          BaseCommands.Open,
          async (x) =>
          {
            var openFileDlg = new Microsoft.Win32.OpenFileDialog
            {
              Filter = GT._("Image files|*.jpg;*.png;*.gif;*.bmp|All Files|*.*"),
              Title = GT._("Select Image")
            };

            // The dialog result is awaited before its file name is handed to the note. If
            // WrappedItem is null, nothing is stored.
            var fileDialog = await openFileDlg.ShowAsync().OnResult();

            WrappedItem?.SetAndStoreImage(fileDialog.FileName);
          },
          (x) => !Locked)
      });

      // Setup our contextual lookup.
      SetupLookup();

      // Refreshes the image once here; after this, it is refreshed whenever the image name
      // property changes.
      WrappedItem?.UpdateImage();
    }

    #endregion

    #region Methods
    readonly ParentInfo m_ParentInfo = new ParentInfo();

    #region Lookup

    void SetupLookup()
    {
      // The factory runs only on the first read of m_Lookup.Value, so the note is added to the
      // contexts only once. It publishes this view and its note under the ISelectable key.
      m_Lookup = new Lazy<LookupBase>(
        () =>
        {
          ContextsList.Add(WrappedItem);

          var lkp = GlobalContext.LookupManager.GetLookup(this, true);

          lkp.SetValue(
            "ISelectable",
            new object[] { this, WrappedItem });

          return lkp;
        });
    }

    #endregion


    /// <summary>
    /// Example: collapsing a note that is 150 high stores 150 in ExpandedHeight and shrinks the
    /// note to 20; expanding it restores 150. If ExpandedHeight is 0, the editor's default height
    /// is used instead.
    /// </summary>
    private void UpdateHeight()
    {
      if (Collapsed)
      {
        ExpandedHeight = Height;
        Height = 20;
      }
      else
      {
        if (ExpandedHeight == 0)
        {
          ExpandedHeight = FbdEditorProperties.Height.DefaultValue;
        }

        Height = ExpandedHeight;
      }
    }

    protected override void OnSelected()
    {
      // Attaches this note's lookup under the parent's lookup. OnDeselected removes the same
      // instance again.
      GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true).AddChild(m_Lookup.Value);
    }

    protected override void OnDeselected()
    {
      GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true).RemoveChild(m_Lookup.Value);
      Locked = true;
    }

    #region IObjectView implementation

    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      // An image name change reloads the image through the note instead of raising a notification
      // directly.
      if (propertyName == FbdModelProperties.ImageName.Name)
      {
        WrappedItem?.UpdateImage();
      }
      if (propertyName == FbdModelProperties.Title.Name)
      {
        RaisePropertyChanged(nameof(Title));
      }
      if (propertyName == FbdModelProperties.Collapsed.Name)
      {
        RaisePropertyChanged(nameof(Collapsed));
      }
      if (propertyName == FbdModelProperties.Text.Name)
      {
        RaisePropertyChanged(nameof(Text));
      }
      if (propertyName == nameof(Image))
      {
        RaisePropertyChanged(nameof(Image));
      }
      if (propertyName == FbdModelProperties.Color.Name)
      {
        RaisePropertyChanged(nameof(Color));
      }
      if (propertyName == FbdEditorProperties.Translation.Name)
      {
        RaisePropertyChanged(nameof(Translation));
      }
      if (propertyName == FbdEditorProperties.Width.Name)
      {
        RaisePropertyChanged(nameof(Width));
      }
      if (propertyName == FbdEditorProperties.Height.Name)
      {
        RaisePropertyChanged(nameof(Height));
      }
      if (propertyName == FbdModelProperties.NoteType.Name)
      {
        RaisePropertyChanged(nameof(NoteType));
      }
    }

    #region IObject

    public Vector Translation
    {
      get { return WrappedItem.Get(FbdEditorProperties.Translation); }
      set { WrappedItem.Set(FbdEditorProperties.Translation, value); }
    }

    public double Width
    {
      get { return WrappedItem.Get(FbdEditorProperties.Width); }
      set { WrappedItem.Set(FbdEditorProperties.Width, value); }
    }

    public double Height
    {
      get { return WrappedItem.Get(FbdEditorProperties.Height); }
      set { WrappedItem.Set(FbdEditorProperties.Height, value); }
    }

    public double ExpandedHeight
    {
      get { return WrappedItem.Get(FbdEditorProperties.ExpandedHeight); }
      set { WrappedItem.Set(FbdEditorProperties.ExpandedHeight, value); }
    }

    public double MinWidth { get; set; }
    public double MinHeight { get; set; }

    #endregion

    #endregion

    public IParentInfo<object> ParentInfo => m_ParentInfo;

    #region ICopyPaste implementation

    public bool CanCopy()
    {
      // Copying is offered only in the default editing mode. CanPaste always refuses and Paste
      // throws.
      return EditingModes.Default.IsCurrent();
    }

    public bool CanPaste(IRalrovoSerializable o)
    {
      return false;
    }

    public IRalrovoSerializable Copy()
    {
      // Each copied item lowers the shared copy_top_left corner to the smallest X and Y seen so
      // far. Example: a note at (100, 50) finds no entry and stores (100, 50); a second note at
      // (80, 120) then stores (80, 50). The note model itself is returned as the copied object.
      var wd = CommandContext.Current.Workspace;

      wd.TryGetValue("copy_top_left", out object tl);

      var pos = Translation;

      var tlp = (PersistentVector)tl;
      if (tlp == null)
      {
        tlp = new PersistentVector();
        tlp.X = pos.X;
        tlp.Y = pos.Y;
      }

      wd["copy_top_left"] = new PersistentVector()
      {
        X = Math.Min(pos.X, tlp.X),
        Y = Math.Min(pos.Y, tlp.Y)
      };

      return WrappedItem;
    }

    public void Paste(IRalrovoSerializable o)
    {
      throw new NotSupportedException();
    }

    #endregion

    #endregion
  }
}
