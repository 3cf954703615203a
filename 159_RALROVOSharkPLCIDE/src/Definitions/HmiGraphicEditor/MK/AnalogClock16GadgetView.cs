/*
 * Displays an analog clock gadget in the HMI graphic editor as one fixed bitmap that is sized and
 * placed to match the wrapped gadget model. The constructors turn on the gadget border and build
 * the image view. After that, model property-change notifications are copied onto the image one
 * property at a time. Width and height go into both the layout size and the object size of the
 * image.
 */
using System.Windows;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = RALROVO.SharkPLC.IDE.HmiData.Image;
using LayoutPanel = RALROVO.SharkPLC.IDE.HmiData.LayoutPanel;
using TextBlock = RALROVO.SharkPLC.IDE.HmiData.TextBlock;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class AnalogClock16GadgetView : GadgetBaseView
    {
        #region Поля

        /// <summary>
        /// The only visual part. It becomes View, so each later model change handled below is
        /// forwarded to it.
        /// </summary>
        private ImageView m_Part_Image;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Creates a new model with the type id "ew_AnalogClock16" and passes it to the main
        /// constructor.
        /// </summary>
        public AnalogClock16GadgetView(object parent)
            : this(new GadgetBase("ew_AnalogClock16"), parent)
        { }

        public AnalogClock16GadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
            // The border flag is written to the model before the view is built.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        #endregion

        #region Инициализация представления

        protected override void InitializeView()
        {
            base.InitializeView();
            m_Part_Image = new ImageView(new Image());
            // The picture comes from a fixed pack URI in the HmiEditor.MK assembly. No model
            // property chooses it.
            m_Part_Image.SetImageSource(BitmapHelpers.TryGetBitmapImage($"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/analogClock16_240x240.png"));
            m_Part_Image.Top = Top;
            m_Part_Image.Left = Left;
            m_Part_Image.Width = Width;
            m_Part_Image.Height = Height;
            m_Part_Image.MetadataName = Name;
            m_Part_Image.MetadataTooltip = Tooltip;
            // GadgetName receives the model's type id. The user-visible name goes to MetadataName.
            m_Part_Image.GadgetName = WrappedItem.TypeId;
            View = m_Part_Image;
            // This gadget turns AutoUpdateSize on, while the button base view turns it off.
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, true);
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            // Notifications that arrive before InitializeView has assigned View are ignored,
            // because m_Part_Image is not built yet.
            if (View == null)
                return;

            // если имя модели

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_Image.MetadataName = Name;
                return;
            }

            // если имя тултипа

            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_Image.MetadataTooltip = Tooltip;
                return;
            }

            // если ширину

            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                m_Part_Image.Width = Width;
                // Both the layout width and ObjectWidth follow the model, so the bitmap is drawn
                // at the gadget's size. Height is handled the same way below.
                m_Part_Image.ObjectWidth = Width;
                return;
            }

            // если высоту 

            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_Image.Height = Height;
                m_Part_Image.ObjectHeight = Height;
                return;
            }

            // если по оси Y

            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_Image.Top = Top;
                return;
            }

            // если по оси X

            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_Image.Left = Left;
                return;
            }
        }

        #endregion
    }
}
