using System;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Editor view model of one gadget on a graphic page: the gadget's geometry and style read from
    /// and written to its properties (as the SCADA export's SchemaGadgetScadaView (156) has them),
    /// the visual parts each gadget kind builds in <see cref="InitializeView"/> and publishes as
    /// <see cref="View"/>, and the HMI data (399) the export takes from them (<see cref="GetHmiData"/>).
    /// Written from its subclasses (the class never came).
    /// </summary>
    public abstract class GadgetBaseView : ModelViewModel<GadgetBase>, IGraphicGadgetView
    {
        private IHmiElementView m_View;
        private bool m_IsSelected;
        private bool m_Moving;
        private bool m_CanBeSelected = true;
        private bool m_IsParentGroupSelected;
        private bool m_IsInPreview;

        protected GadgetBaseView(GadgetBase gadget, object parent)
            : base("editor", gadget)
        {
            ParentInfo = new ParentInfo<object> { Parent = parent };
        }

        public IParentInfo<object> ParentInfo { get; set; }

        /// <summary>The HMI data of the gadget: the element its parts wrap.</summary>
        public abstract HmiElement GetHmiData();

        /// <summary>Builds the gadget's visual parts from its current properties.</summary>
        protected virtual void InitializeView()
        {
        }

        /// <summary>The root of the gadget's visual parts.</summary>
        public IHmiElementView View
        {
            get => m_View;
            set => DoPropertyChange(ref m_View, nameof(View), value);
        }

        public string Name
        {
            get
            {
                return GadgetProperties.NameProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.NameProperty.Set(WrappedItem, value);
            }
        }

        public string Tooltip
        {
            get
            {
                return GadgetProperties.TooltipProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.TooltipProperty.Set(WrappedItem, value);
            }
        }

        public int Width
        {
            get
            {
                return GadgetProperties.WidthProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.WidthProperty.Set(WrappedItem, value);
            }
        }

        public int Height
        {
            get
            {
                return GadgetProperties.HeightProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.HeightProperty.Set(WrappedItem, value);
            }
        }

        public int MinWidth
        {
            get
            {
                return GadgetProperties.MinWidthProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.MinWidthProperty.Set(WrappedItem, value);
            }
        }

        public int MinHeight
        {
            get
            {
                return GadgetProperties.MinHeightProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.MinHeightProperty.Set(WrappedItem, value);
            }
        }

        public int Top
        {
            get
            {
                return GadgetProperties.TopProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.TopProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Bottom and Right are derived from Top/Left plus size; setting them moves the gadget and
        /// keeps its size.
        /// </summary>
        public int Bottom
        {
            get
            {
                return Top + Height;
            }
            set
            {
                Top = value - Height;
            }
        }

        public int Left
        {
            get
            {
                return GadgetProperties.LeftProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.LeftProperty.Set(WrappedItem, value);
            }
        }

        public int Right
        {
            get
            {
                return Left + Width;
            }
            set
            {
                Left = value - Width;
            }
        }

        public int ZIndex
        {
            get
            {
                return GadgetProperties.ZIndexProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ZIndexProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Border is subtracted on both sides, so a 100 wide gadget with a capped border of 3 has 94
        /// content width.
        /// </summary>
        public virtual int ContentWidth => Width - 2 * CappedBorderThickness;

        public virtual int ContentHeight => Height - 2 * CappedBorderThickness;

        public Color Background
        {
            get
            {
                return GadgetProperties.BackgroundProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.BackgroundProperty.Set(WrappedItem, value);
            }
        }

        public Color BorderColor
        {
            get
            {
                return GadgetProperties.BorderColorProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.BorderColorProperty.Set(WrappedItem, value);
            }
        }

        public int BorderThickness
        {
            get
            {
                return GadgetProperties.BorderThicknessProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.BorderThicknessProperty.Set(WrappedItem, value);
            }
        }

        public virtual int CappedBorderThickness
        {
            get
            {
                // The border never exceeds half the smaller side, so ContentWidth and ContentHeight
                // cannot go negative. Example: 40x10 with border 8 caps at 5, leaving content 30x0.
                return Math.Min(BorderThickness, Math.Min(Width, Height) / 2);
            }
        }

        public int CornerRadius
        {
            get
            {
                return GadgetProperties.CornerRadiusProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.CornerRadiusProperty.Set(WrappedItem, value);
            }
        }

        public virtual int CappedCornerRadius
        {
            get
            {
                // A radius above half the smaller side is cut down to it. Example: 60x20 with radius
                // 15 yields 10. Integer division rounds odd sizes down, so 21 also yields 10.
                int num = Math.Min(Width, Height);
                int cornerRadius = CornerRadius;
                if (cornerRadius > num / 2)
                {
                    cornerRadius = num / 2;
                }
                return cornerRadius;
            }
        }

        public string FontFamily
        {
            get
            {
                return GadgetProperties.FontFamilyProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.FontFamilyProperty.Set(WrappedItem, value);
            }
        }

        public int FontSize
        {
            get
            {
                return GadgetProperties.FontSizeProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.FontSizeProperty.Set(WrappedItem, value);
            }
        }

        public bool BoldText
        {
            get
            {
                return GadgetProperties.BoldTextProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.BoldTextProperty.Set(WrappedItem, value);
            }
        }

        public bool ItalicText
        {
            get
            {
                return GadgetProperties.ItalicTextProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ItalicTextProperty.Set(WrappedItem, value);
            }
        }

        public Color Foreground
        {
            get
            {
                return GadgetProperties.ForegroundProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ForegroundProperty.Set(WrappedItem, value);
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return GadgetProperties.VerticalAlignmentProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.VerticalAlignmentProperty.Set(WrappedItem, value);
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return GadgetProperties.HorizontalAlignmentProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.HorizontalAlignmentProperty.Set(WrappedItem, value);
            }
        }

        public VerticalAlignment ImageVerticalAlignment
        {
            get
            {
                return GadgetProperties.ImageVerticalAlignmentProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ImageVerticalAlignmentProperty.Set(WrappedItem, value);
            }
        }

        public HorizontalAlignment ImageHorizontalAlignment
        {
            get
            {
                return GadgetProperties.ImageHorizontalAlignmentProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ImageHorizontalAlignmentProperty.Set(WrappedItem, value);
            }
        }

        public GadgetImageStretch Stretch
        {
            get
            {
                return GadgetProperties.StretchProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.StretchProperty.Set(WrappedItem, value);
            }
        }

        public string Format
        {
            get
            {
                return GadgetProperties.FormatProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.FormatProperty.Set(WrappedItem, value);
            }
        }

        public string Unit
        {
            get
            {
                return GadgetProperties.UnitProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.UnitProperty.Set(WrappedItem, value);
            }
        }

        public string Text
        {
            get
            {
                return GadgetProperties.TextProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.TextProperty.Set(WrappedItem, value);
            }
        }

        public ItemReference Source
        {
            get
            {
                return GadgetProperties.SourceProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.SourceProperty.Set(WrappedItem, value);
            }
        }

        public bool AutomatedSpaces
        {
            get
            {
                return GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value);
            }
        }


        public bool Moving
        {
            get => m_Moving;
            set => DoPropertyChange(ref m_Moving, nameof(Moving), value);
        }

        public bool CanBeSelected
        {
            get => m_CanBeSelected;
            set => DoPropertyChange(ref m_CanBeSelected, nameof(CanBeSelected), value);
        }

        public virtual bool CanBeResized => true;

        public Guid ParentGroupId
        {
            get => GadgetProperties.ParentGroupIdProperty.Get(WrappedItem);
            set => GadgetProperties.ParentGroupIdProperty.Set(WrappedItem, value);
        }

        public bool IsParentGroupSelected
        {
            get => m_IsParentGroupSelected;
            set => DoPropertyChange(ref m_IsParentGroupSelected, nameof(IsParentGroupSelected), value);
        }

        public bool IsSelected
        {
            get => m_IsSelected;
            set
            {
                if (DoPropertyChange(ref m_IsSelected, nameof(IsSelected), value))
                {
                    if (value) OnSelected();
                    else OnDeselected();
                }
            }
        }

        public virtual bool IsSelectionSource => true;

        public virtual IGraphicGadgetView SelectRedirect => null;

        public bool HasError
        {
            get => WrappedItem.HasError;
            set => WrappedItem.HasError = value;
        }

        public bool HasWarning
        {
            get => WrappedItem.HasWarning;
            set => WrappedItem.HasWarning = value;
        }

        protected virtual void OnSelected()
        {
        }

        protected virtual void OnDeselected()
        {
        }

        public virtual void OnDeleted()
        {
        }

        public virtual void ExportStarted()
        {
        }

        public virtual void ExportFinished()
        {
        }

        public virtual bool CanCopy() => true;

        public virtual bool CanDelete() => true;

        public bool IsInPreview => m_IsInPreview;

        public virtual void StartPreview()
        {
            m_IsInPreview = true;
        }

        public virtual void CommitPreview()
        {
            m_IsInPreview = false;
        }

        /// <summary>Releases what the gadget's parts hold (subscriptions, images).</summary>
        protected virtual void OnDisposing()
        {
        }

        public void Dispose()
        {
            OnDisposing();
        }

        // The drawing helpers the parts share with the live view.
        public static SolidColorBrush GetBrush(Color color) => LiveGadgetBaseView.GetBrush(color);

        public static void UpdateImageSize(ImageView imageView, int desiredWidth, int desiredHeight, HmiImageResource image, GadgetImageStretch stretch, ImageRotation rotation)
            => LiveGadgetBaseView.UpdateImageSize(imageView, desiredWidth, desiredHeight, image, stretch, rotation);

        public static int GetAbsoluteTop(GadgetBase gadget) => LiveGadgetBaseView.GetAbsoluteTop(gadget);

        public static int GetAbsoluteLeft(GadgetBase gadget) => LiveGadgetBaseView.GetAbsoluteLeft(gadget);
    }
}
