/*
 * Abstract base for button-like gadgets that draw text, a stretched icon, or a user image on top
 * of a rounded background. InitializeView builds four parts, then UpdateGadget fills the layout
 * panel according to ButtonType, and the panel becomes View. Model changes are routed to the
 * matching UpdateGadget_* method. The text and icon variants recompute the gadget's Width and
 * Height from their content, while the image variant keeps the current size and clips to it. The
 * image variant holds a subscription to the resource's Image changes, which is released when a new
 * image is chosen and when the view is disposed.
 */
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using System.Windows;
using System.Windows.Media;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.MK;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using Rectangle = RALROVO.SharkPLC.IDE.HmiData.Rectangle;
using Image = RALROVO.SharkPLC.IDE.HmiData.Image;
using TextBlock = RALROVO.SharkPLC.IDE.HmiData.TextBlock;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using LayoutPanel = RALROVO.SharkPLC.IDE.HmiData.LayoutPanel;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    /// <summary>
    /// Представляет определенный функциональный объект графической среды проектирования.
    /// </summary>
    public abstract class ButtonGadgetBaseView : GadgetBaseView
    {
        #region Свойства

        /// <summary>
        /// Тип структуры управляющие элементы (кнопка). 
        /// </summary>
        public virtual ButtonType ButtonType =>
           EwMkGadgetProperties.ButtonTypeProperty.Get(WrappedItem);
        
        /// <summary>
        /// Идентификатор иконки, если тип структуры Icon.
        /// </summary>
        public virtual uint IconId =>
            EwMkGadgetProperties.IconIdProperty.Get(WrappedItem);

        /// <summary>
        /// Ссылка на источник изображения, если тип структуры Image.
        /// </summary>
        public virtual ItemReference ImageSourceReference =>
            EwMkGadgetProperties.ImageSourceProperty.Get(WrappedItem);

        /// <summary>
        /// Текст кнопки
        /// </summary>
        public virtual string Text =>
            EwMkGadgetProperties.TextProperty.Get(WrappedItem);

        #endregion

        #region Частные константы

        /// <summary>
        /// One radius is shared by the background rectangle and the image clip geometry, so their
        /// corners line up.
        /// </summary>
        private const int CORNER_RADIUS = 5;

        #endregion

        #region Поля

        protected RectangleViewEx m_Part_BackgroundRectangle;
        protected ImageView m_Part_Image;
        protected TextBlockView m_Part_TextBlock;
        protected LayoutPanelView m_Part_LayoutPanel;
        /// <summary>
        /// Handle returned by AddPropertyChangedHandler. DisposeImageResourceSubscription runs
        /// before each new one is stored, so at most one is kept.
        /// </summary>
        protected System.IDisposable m_ImageResourceSubscription;

        #endregion

        #region Конструкторы

        protected ButtonGadgetBaseView(GadgetBase wrappedItem, object parent)
            : base(wrappedItem, parent)
        {
            // The border flag is set before InitializeView builds the parts.
            GadgetProperties.ShowGadgetBorderProperty.Set(WrappedItem, true);
            InitializeView();
        }

        #endregion

        #region Частные методы - инициализация контейнера Base

        protected override void InitializeView()
        {
            base.InitializeView();
            InitializeView_Part_BackgroundRectangle();
            InitializeView_Part_Image();
            InitializeView_Part_TextBlock();
            InitializeView_Part_LayoutPanel();
            // Must run after all four parts exist, because UpdateGadget writes to them and adds
            // them to the panel.
            UpdateGadget();
            View = m_Part_LayoutPanel;
            // Auto sizing is off here because UpdateGadget_Text and UpdateGadget_Icon set Width
            // and Height themselves.
            GadgetProperties.AutoUpdateSizeProperty.Set(WrappedItem, false);
        }

        protected virtual void InitializeView_Part_BackgroundRectangle()
        {
            // The background colour is stored on the gadget first, then turned into the
            // rectangle's brush.
            Background = ColorsMK.GadgetBackground;
            m_Part_BackgroundRectangle = new RectangleViewEx(new Rectangle());
            m_Part_BackgroundRectangle.Fill = GetBrush(Background);
            m_Part_BackgroundRectangle.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Part_BackgroundRectangle.VerticalAlignment = VerticalAlignment.Stretch;
            m_Part_BackgroundRectangle.CornerRadius = CORNER_RADIUS;
        }
        protected virtual void InitializeView_Part_Image()
        {
            m_Part_Image = new ImageView(new Image());
            m_Part_Image.HorizontalAlignment = HorizontalAlignment.Center;
            m_Part_Image.VerticalAlignment = VerticalAlignment.Center;
        }
        protected virtual void InitializeView_Part_TextBlock()
        {
            m_Part_TextBlock = new TextBlockView(new TextBlock());
            m_Part_TextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            m_Part_TextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_Part_TextBlock.FontFamily = FontFamiliesMK.GothamBook;
            m_Part_TextBlock.FontWeight = FontWeightsMK.Book;
            m_Part_TextBlock.Color = BrushesMK.Blue;
            // Fixed font settings. UpdateGadget_Text measures the text block with them to size the
            // gadget.
            m_Part_TextBlock.FontSize = 21;
        }
        protected virtual void InitializeView_Part_LayoutPanel()
        {
            m_Part_LayoutPanel = new LayoutPanelView(new LayoutPanel());
            m_Part_LayoutPanel.Top = Top;
            m_Part_LayoutPanel.Left = Left;
            m_Part_LayoutPanel.Width = Width;
            m_Part_LayoutPanel.Height = Height;
            // As in the other views, GadgetName gets the type id and MetadataName gets the
            // user-visible name.
            m_Part_LayoutPanel.GadgetName = WrappedItem.TypeId;
            m_Part_LayoutPanel.MetadataName = Name;
            m_Part_LayoutPanel.MetadataTooltip = Tooltip;
        }

        #endregion

        #region Частные методы - изменения модели 

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            if (View == null)
                return;

            // если имя модели

            if (propertyName.Equals(ItemProperties.NameProperty.Name))
            {
                m_Part_LayoutPanel.MetadataName = Name;
                return;
            }

            // если имя тултипа

            if (propertyName.Equals(GadgetProperties.TooltipProperty.Name))
            {
                m_Part_LayoutPanel.MetadataTooltip = Tooltip;
                return;
            }

            // если ширину

            if (propertyName.Equals(GadgetProperties.WidthProperty.Name))
            {
                m_Part_LayoutPanel.Width = Width;
                // Only the Image type resizes the clip on a width change. It keeps the current
                // ObjectHeight, or 0 if unset. For example, width 120 with ObjectHeight 80 gives a
                // 120 by 80 clip.
                if (ButtonType == ButtonType.Image)
                    SetSize_Part_Image(Width, m_Part_Image.ObjectHeight.GetValueOrDefault());
                return;
            }

            // если высоту 

            if (propertyName.Equals(GadgetProperties.HeightProperty.Name))
            {
                m_Part_LayoutPanel.Height = Height;
                // Mirror of the width branch. The stored ObjectWidth is kept and only the height
                // follows the model.
                if (ButtonType == ButtonType.Image)
                    SetSize_Part_Image(m_Part_Image.ObjectWidth.GetValueOrDefault(), Height);
                return;
            }

            // если по оси Y

            if (propertyName.Equals(GadgetProperties.TopProperty.Name))
            {
                m_Part_LayoutPanel.Top = Top;
                return;
            }

            // если по оси X

            if (propertyName.Equals(GadgetProperties.LeftProperty.Name))
            {
                m_Part_LayoutPanel.Left = Left;
                return;
            }

            // если тип структуры управляющего элемента

            if (propertyName.Equals(EwMkGadgetProperties.ButtonTypeProperty.Name))
            {
                // A type change rebuilds the panel's children, because each type uses a different
                // content part.
                UpdateGadget();
                return;
            }

            // если текст надписи

            if (propertyName.Equals(EwMkGadgetProperties.TextProperty.Name))
            {
                // Runs whatever the current ButtonType is. See UpdateGadget_Text for the size it
                // writes.
                UpdateGadget_Text();
                return;
            }

            // если идентификатор иконки

            if (propertyName.Equals(EwMkGadgetProperties.IconIdProperty.Name))
            {
                UpdateGadget_Icon();
                return;
            }

            // если ссылка на источник изображения

            if (propertyName.Equals(EwMkGadgetProperties.ImageSourceProperty.Name))
            {
                UpdateGadget_Image();
                return;
            }

            
        }

        #endregion

        #region Частные методы - обновление управляющего элемента

        /// <summary>
        /// Children are cleared first so that switching type leaves no part of the old layout
        /// behind. In every case the background is added before the content part. A ButtonType
        /// outside these three cases leaves the panel empty.
        /// </summary>
        protected virtual void UpdateGadget()
        {
            // удадяем все дочерние элементы
            m_Part_LayoutPanel.ClearChildren();
            // обновляем элемент с текстом, иконкой и изображением
            switch (ButtonType)
            {
                case ButtonType.Text:
                    UpdateGadget_Text();
                    m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
                    m_Part_LayoutPanel.AddChild(m_Part_TextBlock);
                    break;
                case ButtonType.Icon:
                    UpdateGadget_Icon();
                    //множество иконок не имеют одинакового размера
                    //чтобы размер множества был одинаковым
                    //необходимо размер иконки растягивать
                    m_Part_Image.ImageStretch = true;
                    m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
                    m_Part_LayoutPanel.AddChild(m_Part_Image);
                    break;
                case ButtonType.Image:
                    UpdateGadget_Image();
                    // User images are not stretched. Anything beyond the gadget bounds is cut off
                    // by the clip from SetSize_Part_Image.
                    m_Part_Image.ImageStretch = false;
                    m_Part_LayoutPanel.AddChild(m_Part_BackgroundRectangle);
                    m_Part_LayoutPanel.AddChild(m_Part_Image);
                    break;
            }
        }

        protected virtual void UpdateGadget_Text()
        {
            // тут же меняем подложку и размеры элемента
            m_Part_TextBlock.Text = Text;
            (int width, int height) = m_Part_TextBlock.GetWidthHeightGridSize(WrappedItem.GetGridSize());
            Width = width;
            Height = height;
        }

        protected virtual void UpdateGadget_Icon()
        {
            // устанавливаем источник изображения для контрола 
            IconInfo iconInfo = IconManager.Current.GetIconInfo(IconId);
            // An unknown IconId gives null icon info, which clears the image source.
            m_Part_Image.SetImageSource(iconInfo?.Image);
            //атуо размер грида
            if (iconInfo != null)
            {
                // The size comes from the icon's grid units. For example, GridWidth 3 and
                // GridHeight 2 on a grid size of 10 give 30 by 20.
                Width = iconInfo.GridWidth * WrappedItem.GetGridSize();
                Height = iconInfo.GridHeight * WrappedItem.GetGridSize();
            }
            else
            {
                // Without icon info, the gadget falls back to the default width and height of the
                // property definitions.
                Width = GadgetProperties.WidthProperty.DefaultValue;
                Height = GadgetProperties.HeightProperty.DefaultValue;
            }

            // The image object and its clip are matched to the size just computed.
            SetSize_Part_Image(Width, Height);
        }

        protected virtual void UpdateGadget_Image()
        {
            //получаем ресурс, указанный свойством ссылки
            HmiImageResource imageResource = null;
            // A null reference skips the lookup and is handled as a missing resource.
            if (ImageSourceReference != null)
                imageResource = HmiResourcesManager.Current.GetImageResource(ImageSourceReference);
            //если не нашли ресурс - освобождаем подписку на измения изображения
            if (imageResource == null)
                DisposeImageResourceSubscription();
            //если нашли ресурс - подписываемся на событие изменения изображения в ресурсе
            if (imageResource != null)
            {
                // The old subscription is released before the new one is added, so choosing the
                // same resource again does not stack handlers.
                DisposeImageResourceSubscription();
                //подписка с автоматической отменой подписки на событие в случае отсутствия единиц хранения
                m_ImageResourceSubscription = imageResource.AddPropertyChangedHandler(
                    obj =>
                    {
                        // The handler captures imageResource and can run after OnDisposing has set
                        // m_Part_Image to null. This check stops it from writing to a released
                        // part.
                        if (m_Part_Image != null)
                            m_Part_Image.Source = imageResource.Source;
                    }, nameof(HmiImageResource.Image));
                //устанавливаем свойство изображения для контрола
                m_Part_Image.Source = imageResource.Source;
            }
            else
                m_Part_Image.Source = null;

            // Unlike text and icon, the image variant keeps the gadget's current Width and Height.
            SetSize_Part_Image(Width, Height);
        }

        protected void SetSize_Part_Image(int width, int height)
        {
            //устанавливаем свойства размеры для контрола
            m_Part_Image.ObjectWidth = width;
            m_Part_Image.ObjectHeight = height;
            // The clip starts at (0,0) and uses CORNER_RADIUS on both axes. For example, 100 by 40
            // gives a 100 by 40 rectangle with the same rounded corners as the background.
            m_Part_Image.ClipGeometry = new RectangleGeometry(
                new System.Windows.Rect(0, 0, width, height), CORNER_RADIUS, CORNER_RADIUS);
        }

        #endregion

        #region Управление подпиской  изменения изображения от ресурса

        /// <summary>
        /// Освобождаем ресурсы, занятые подпиской на события изменения изображения в ресурсе
        /// </summary>
        private void DisposeImageResourceSubscription()
        {
            // Does nothing when there is no subscription, and clearing the field makes a repeated
            // call do nothing as well.
            m_ImageResourceSubscription?.Dispose();
            m_ImageResourceSubscription = null;
        }

        #endregion

        #region Статус представления - освобождение ресурсов

        protected override void OnDisposing()
        {
            // The image source is cleared and the part is dropped before the subscription is
            // released. The base class is cleaned up last.
            m_Part_Image?.SetImageSource(null);
            m_Part_Image = null;
            DisposeImageResourceSubscription();
            base.OnDisposing();
        }

        #endregion
    }
}
