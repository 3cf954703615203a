/*
 * Abstract base view model for live HMI gadgets. It reads each visual property from the gadget
 * definition through the GadgetProperties accessors on every get, so nothing is cached on the
 * view. Derived classes implement InitializeView and assign View. The base keeps the owning page
 * only when the parent passed in is an IHmiPageView. Static helpers compute a gadget's absolute
 * page position by walking its mirror providers, size image views for a stretch mode, and build
 * frozen brushes.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
    public abstract class LiveGadgetBaseView : ViewModelBase, ILiveGadgetView
    {
        /// <summary>
        /// Default rotation and mirror values, shared as compile-time constants so callers and
        /// optional parameters can refer to them.
        /// </summary>
        public const ImageRotation ZERO_ROTATION = ImageRotation.Degrees0;
        public const ImageMirror NONE_MIRROR = ImageMirror.None;
        /// <summary>
        /// Set only by the constructor, and only when the parent is an IHmiPageView; otherwise it
        /// stays null and PageView returns null.
        /// </summary>
        private readonly IHmiPageView m_Page;
        private IHmiElementView m_View;

        // Static helper methods.
        public static int GetAbsoluteTop(GadgetBase gadget)
        {
            // Starts from the gadget's own Top. For a mirrored gadget with a provider, it adds the
            // provider's ChildrenOffsetY and, when that provider is a template view, recurses into
            // the template's definition. Example: Top 10, offset 5, template definition Top 100
            // and not mirrored gives 115. Recursion stops at the first definition that is not
            // mirrored or has no provider.
            int top = GadgetProperties.TopProperty.Get(gadget);

            if (gadget is LiveMirroredGadget mirroredGadget)
            {
                ILiveMirrorProvider mirrorProvider = mirroredGadget.MirrorProvider;

                if (mirrorProvider != null)
                {
                    top += mirrorProvider.ChildrenOffsetY;

                    if (mirrorProvider is ILiveTemplateView templateView)
                    {
                        top += GetAbsoluteTop(templateView.Definition);
                    }
                }
            }
            return top;
        }

        public static int GetAbsoluteLeft(GadgetBase gadget)
        {
            // Same walk as GetAbsoluteTop, using Left and ChildrenOffsetX. Example: Left 4, offset
            // 6, unmirrored template Left 30 gives 40.
            int left = GadgetProperties.LeftProperty.Get(gadget);

            if (gadget is LiveMirroredGadget mirroredGadget)
            {
                ILiveMirrorProvider mirrorProvider = mirroredGadget.MirrorProvider;

                if (mirrorProvider != null)
                {
                    left += mirrorProvider.ChildrenOffsetX;

                    if (mirrorProvider is ILiveTemplateView templateView)
                    {
                        left += GetAbsoluteLeft(templateView.Definition);
                    }
                }
            }
            return left;
        }

        // Constructors.
        protected LiveGadgetBaseView(GadgetBase definition, object parent = null,
            HmiCommissioningContext context = null)
        {
            this.Definition = definition;
            this.Context = context;

            // For any other parent, ParentInfo stays null and no page is recorded.
            if (parent is IHmiPageView page)
            {
                this.m_Page = page;
                this.ParentInfo = new ParentInfo<IHmiPageView>();
                this.ParentInfo.ParentSetter = page;
            }
        }

        public GadgetBase Definition { get; }
        public HmiCommissioningContext Context { get; }
        public IParentInfo<IHmiPageView> ParentInfo { get; set; }

        public IHmiPageView PageView => this.m_Page;

        public IHmiElementView View
        {
            get => this.m_View;
            // Only derived classes can assign the view, and the assignment goes through
            // ChangeProperty.
            protected set => this.ChangeProperty(ref this.m_View, value);
        }

        protected abstract void InitializeView();

        // IHmiGadgetView implementation.
        public int Width => GadgetProperties.WidthProperty.Get(this.Definition);
        public int Height => GadgetProperties.HeightProperty.Get(this.Definition);
        public int Left => GadgetProperties.LeftProperty.Get(this.Definition);
        public int Top => GadgetProperties.TopProperty.Get(this.Definition);
        /// <summary>
        /// Right and Bottom are derived rather than stored. Example: Left 20 and Width 50 give
        /// Right 70.
        /// </summary>
        public int Right => this.Left + this.Width;
        public int Bottom => this.Top + this.Height;
        public int ZIndex => GadgetProperties.ZIndexProperty.Get(this.Definition);

        public int MinWidth => GadgetProperties.MinWidthProperty.Get(this.Definition);

        public int MinHeight => GadgetProperties.MinHeightProperty.Get(this.Definition);

        public System.Windows.Media.Color Background => GadgetProperties.BackgroundProperty.Get(this.Definition);

        public System.Windows.Media.Color BorderColor => GadgetProperties.BorderColorProperty.Get(this.Definition);

        public int BorderThickness => GadgetProperties.BorderThicknessProperty.Get(this.Definition);

        public int CornerRadius => GadgetProperties.CornerRadiusProperty.Get(this.Definition);

        public string FontFamily => GadgetProperties.FontFamilyProperty.Get(this.Definition);

        public int FontSize => GadgetProperties.FontSizeProperty.Get(this.Definition);

        public bool BoldText => GadgetProperties.BoldTextProperty.Get(this.Definition);

        public bool ItalicText => GadgetProperties.ItalicTextProperty.Get(this.Definition);

        public System.Windows.Media.Color Foreground => GadgetProperties.ForegroundProperty.Get(this.Definition);

        public System.Windows.VerticalAlignment VerticalAlignment =>
            GadgetProperties.VerticalAlignmentProperty.Get(this.Definition);

        public System.Windows.HorizontalAlignment HorizontalAlignment =>
            GadgetProperties.HorizontalAlignmentProperty.Get(this.Definition);

        public System.Windows.VerticalAlignment ImageVerticalAlignment =>
            GadgetProperties.ImageVerticalAlignmentProperty.Get(this.Definition);

        public System.Windows.HorizontalAlignment ImageHorizontalAlignment =>
            GadgetProperties.ImageHorizontalAlignmentProperty.Get(this.Definition);

        public GadgetImageStretch Stretch => GadgetProperties.StretchProperty.Get(this.Definition);

        public string Format => GadgetProperties.FormatProperty.Get(this.Definition);

        public string Unit => GadgetProperties.UnitProperty.Get(this.Definition);

        public string Name => ItemProperties.NameProperty.Get(this.Definition);

        /// <summary>
        /// Limits the border to half the smaller side so the two opposite borders cannot exceed the
        /// gadget. Example: Width 30, Height 10, thickness 8 gives min(8, 10/2) = 5. Integer
        /// division truncates, so a side of 11 caps at 5.
        /// </summary>
        public virtual int CappedBorderThickness => Math.Min(this.BorderThickness, Math.Min(this.Width, this.Height)/2);

        public virtual int CappedCornerRadius => Math.Min(this.CornerRadius, Math.Min(this.Width, this.Height)/2);

        /// <summary>
        /// Subtracts the capped border on both sides. Because of the cap, the result is not
        /// negative for non-negative sizes. Example: 30x10 with border 5 gives 20x0.
        /// </summary>
        public virtual int ContentWidth => this.Width - 2*this.CappedBorderThickness;
        public virtual int ContentHeight => this.Height - 2*this.CappedBorderThickness;

        /// <summary>
        /// The inner radius is the capped outer radius minus the border, limited to half the
        /// content's smaller side and clamped at zero. Example: 40x20, radius 12, border 3 gives
        /// capped radius 10, content 34x14, min(7, 7) = 7.
        /// </summary>
        public virtual int ContentCappedCornerRadius =>
            System.Math.Max(
                0,
                Math.Min(this.CappedCornerRadius - this.CappedBorderThickness,
                    Math.Min(this.ContentWidth, this.ContentHeight)/2));

        public virtual string Tooltip => GadgetProperties.TooltipProperty.Get(Definition);

        // Static helper methods.
        public static void UpdateImageSize(ImageView imageView, int desiredWidth, int desiredHeight,
            HmiImageResource image, GadgetImageStretch stretch, ImageRotation rotation = ImageRotation.Degrees0)
        {
            // The helper's result is read as width at index 0 and height at index 1.
            int[] actualSize =
                GadgetImageStretchHelpers.CalculateSizeForStretch(stretch, desiredWidth, desiredHeight, image,
                    rotation);

            // ObjectWidth and ObjectHeight keep the requested box, while Width and Height get the
            // size produced by the stretch calculation.
            imageView.ObjectWidth = desiredWidth;
            imageView.ObjectHeight = desiredHeight;
            imageView.Width = actualSize[0];
            imageView.Height = actualSize[1];
        }

        public static System.Windows.Media.SolidColorBrush GetBrush(System.Windows.Media.Color color)
        {
            System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(color);
            // Freezing makes the WPF brush immutable, so one instance can be shared and read from
            // other threads.
            brush.Freeze();

            return brush;
        }
    }
}
