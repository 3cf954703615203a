/*
 * Builds a live progress bar: a border rectangle, an inner panel with a background, an indicator
 * rectangle whose size follows the linked value, and optionally a text showing that value. The two
 * evaluators created during InitializeView bind the view to Segment. Dispose releases them after
 * the base cleanup. Min and Max fall back to 0 and 100 when the definition leaves them unset.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Windows;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Transforms;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using LinearTransform = RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Transforms.LinearTransform;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	public sealed class LiveProgressBarGadgetView : LinkedLiveGadgetBaseView
	{
		/// <summary>
		/// Set in CreateIndicator. The text evaluator is created only when ValueVisible is true,
		/// and otherwise stays null.
		/// </summary>
		private IDisposable m_ProgressEvaluator;
		private IDisposable m_TextEvaluator;

		public LiveProgressBarGadgetView(GadgetBase definition, object parent, HmiCommissioningContext context)
			: base(definition, parent, context)
		{
			InitializeView();
		}

		public Flow Flow => GadgetProperties.FlowProperty.Get(Definition);

		public System.Windows.Media.Color IndicatorColor => GadgetProperties.IndicatorColorProperty.Get(Definition);

		public double Min => GadgetProperties.MinValueProperty.Get(Definition) ?? 0;

		public double Max => GadgetProperties.MaxValueProperty.Get(Definition) ?? 100;

		public bool ValueVisible => GadgetProperties.ValueVisibleProperty.Get(Definition);

		public bool AutomatedSpaces => GadgetProperties.AutomatedSpacesProperty.Get(Definition);

		public string Text => GadgetProperties.TextProperty.Get(Definition);

		/// <summary>
		/// Turns Format into a C-style formatting string, then combines it with Text, Unit and
		/// AutomatedSpaces.
		/// </summary>
		public string StringFormat
		{
			get
			{
				var formatting = HmiTemplateExportHelpers.CreateCFormattingString(Format);
				return HmiTemplateExportHelpers.CombineFormattingString(Text, formatting, Unit, AutomatedSpaces);
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			DisposeHelpers.Cleanup(ref m_ProgressEvaluator, ref m_TextEvaluator);
		}

		protected override void InitializeView()
		{
			// The border and the background share this reduced radius, clamped at 0 when the
			// border is thicker than the corner radius.
			var cornerRadius = Math.Max(0, CappedCornerRadius - CappedBorderThickness);

			var rootView = new LayoutPanelView()
			{
				Width = Width,
				Height = Height,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center,
			};

			var border = new RectangleView
			{
				Fill = GetBrush(BorderColor),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				CornerRadius = cornerRadius,
			};

			var panel = new LayoutPanelView()
			{
				Width = ContentWidth,
				Height = ContentHeight,
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
			};

			var background = new RectangleView
			{
				Fill = GetBrush(Background),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				CornerRadius = cornerRadius,
			};

			panel.AddChild(background);

			var indicator = CreateIndicator(cornerRadius);

			panel.AddChild(indicator);

			if (ValueVisible)
			{
				var textView = new TextBlockView()
				{
					FontSize = FontSize,
					FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
					FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
					FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
					Color = GetBrush(Foreground),
					HorizontalAlignment = HorizontalAlignment,
					VerticalAlignment = VerticalAlignment
				};

				// The evaluator writes the formatted segment value into the text block, using
				// Text, Format, Unit and AutomatedSpaces.
				m_TextEvaluator = new TextEvaluator<TextBlockView>(Segment, textView,
					(target, value) => target.Text = value, Text, Format, Unit, AutomatedSpaces);

				panel.AddChild(textView);
			}

			rootView.AddChildren(border, panel);

			View = rootView;
		}

		private RectangleView CreateIndicator(int cornerRadius)
		{
			// The horizontal flows drive Width and the vertical flows drive Height. The bar is
			// anchored on the side the flow starts from. Any flow other than the horizontal ones falls into the
			// vertical branch, and everything except top-to-bottom anchors at the bottom.
			if (Flow == Flow.RightToLeft || Flow == Flow.LeftToRight)
			{
				var indicator = new RectangleView
				{
					Fill = GetBrush(IndicatorColor),
					CornerRadius = cornerRadius,
					Height = ContentHeight,
					VerticalAlignment = VerticalAlignment.Bottom,
					HorizontalAlignment = Flow == Flow.LeftToRight ? HorizontalAlignment.Left : HorizontalAlignment.Right,
				};

				// The horizontal flows map the value to Width, over the range of ContentWidth.
				m_ProgressEvaluator = new ProgressEvaluator<RectangleView>(Segment, indicator,
					(rectangle, value) => rectangle.Width = value, CreateTransform(ContentWidth));

				return indicator;
			}
			else
			{
				var indicator = new RectangleView
				{
					Fill = GetBrush(IndicatorColor),
					CornerRadius = cornerRadius,
					Width = ContentWidth,
					VerticalAlignment = Flow == Flow.TopToBottom ? VerticalAlignment.Top : VerticalAlignment.Bottom,
					HorizontalAlignment = HorizontalAlignment.Center,
				};

				// The vertical flows map the value to Height, over the range of ContentHeight.
				m_ProgressEvaluator = new ProgressEvaluator<RectangleView>(Segment, indicator,
					(rectangle, value) => rectangle.Height = value, CreateTransform(ContentHeight));

				return indicator;
			}
		}

		/// <summary>
		/// K and Q are chosen so that K*Min+Q is 0 and K*Max+Q equals maximumSize. For example, Min
		/// 20, Max 120 and a size of 200 give a range of 100, K 2 and Q -40; a value of 70 then
		/// maps to 100, half the bar.
		/// </summary>
		private LinearTransform CreateTransform(double maximumSize)
		{
			var range = Max - Min;
			var k = maximumSize / range;
			var q = ((Min * k) * -1);

			return new LinearTransform { Min = Min, Max = Max, K = maximumSize / range, Q = q };
		}
	}
}
