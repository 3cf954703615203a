/*
 * Adorner that shows a drag preview model through a single ContentPresenter laid over the adorned
 * element and shifted by Left and Top. The constructor puts the model into the presenter and makes
 * it the only visual child. Changes to ContentTemplate go straight into the presenter. Setting
 * Left or Top asks the adorner layer to update the adorned element's adorners, so the offset added
 * in GetDesiredTransform takes effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.HmiDragAndDrop
{
	public class DataTemplatedAdorner : Adorner
	{
		/// <summary>
		/// The change callback copies the new template into m_Presenter, so the property only
		/// forwards to the presenter.
		/// </summary>
		public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(DataTemplatedAdorner), new PropertyMetadata(default(DataTemplate),(d,e)=>(d as DataTemplatedAdorner).m_Presenter.ContentTemplate=e.NewValue as DataTemplate));
		static DataTemplatedAdorner()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DataTemplatedAdorner), new FrameworkPropertyMetadata(typeof(DataTemplatedAdorner)));
		}

		private double m_Left;
		public double Left
		{
			get { return m_Left; }
			set { m_Left = value; UpdatePosition(); }
		}
		private double m_Top;
		public double Top
		{
			get { return m_Top; }
			set { m_Top = value; UpdatePosition(); }
		}
		public DataTemplate ContentTemplate
		{
			get
			{
				return (DataTemplate) GetValue(ContentTemplateProperty);
			}
			set
			{
				SetValue(ContentTemplateProperty,value);
			}
		}




		ContentPresenter m_Presenter;

		public DataTemplatedAdorner(object previewModel, UIElement target)
			: base(target)
		{
			m_Presenter = new ContentPresenter();
			// With hit testing off, the preview under the cursor does not catch mouse input meant
			// for the elements beneath it.
			m_Presenter.IsHitTestVisible = false;
			m_Presenter.Content = GetContent(previewModel);
			
			// This matches VisualChildrenCount returning 1 and GetVisualChild returning the
			// presenter for any index.
			AddVisualChild(m_Presenter);
		}

		private object GetContent(object model)
		{
			return model;
		}


		private void UpdatePosition()
		{
			// Parent is null until the adorner is placed in a layer, so until then a new position
			// is only stored.
			var layer = Parent as AdornerLayer;
			if (layer != null)
			{
				layer.Update(AdornedElement);
			}
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return m_Presenter;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			m_Presenter.Measure(constraint);
			return m_Presenter.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			m_Presenter.Arrange(new Rect(finalSize));
			return finalSize;
		}

		public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
		{
			// The translation follows the base transform, so Left and Top are applied on top of
			// the normal adorner placement.
			return new GeneralTransformGroup
			{
				Children =
				{
					base.GetDesiredTransform(transform),
					new TranslateTransform(Left, Top)
				}
			};
		}
	}
}
