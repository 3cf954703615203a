/*
 * Builds the SCADA view of a value indicator gadget: a layout panel holding an optional border,
 * background and image, with a text block on top whose evaluator formats a linked variable's
 * value. The constructor creates all parts once and records the gadget's variable link and image
 * source. GetHmiData refreshes the format string and variable reference on that same evaluator and
 * returns the panel. LinkedVariables and RelatedFiles yield the variable and the image only when
 * each is present.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	using System;
	using System.Collections.Generic;
	using RALROVO.Core;
	using RALROVO.SharkPLC.IDE.HmiData;
	using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
	using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.Core.Extensions;

	public class ValueIndicatorScadaView : SchemaGadgetScadaView, ILinkedVariables
	{
		private Rectangle m_Part_BorderRectangle;

		private Rectangle m_Part_BackgroundRectangle;

		private Image m_Part_Image;

		private TextBlock m_Part_TextBlock;

		private LayoutPanel m_Part_LayoutPanel;

		private ItemReference m_SourceImageRef;

		private LinkedVariable m_ValueVariable;

		private TextValueEvaluator m_Part_TextValueEvaluator;

		/// <summary>
		/// Resolves the variable type in up to three steps: the linked variable's offset data type
		/// section, then the link's type section, then the link's variable type. Returns false when
		/// none of them resolves.
		/// </summary>
		public bool HasStringVariable
        {
            get
            {
				var variableType = m_ValueVariable?.OffsetData?.TypeSection;
				Compiler.STLib.Type variableType2 = null;
                if (variableType == null)
				{
					var hmiLink = GadgetProperties.VariableProperty.Get(WrappedItem);
                    if (!LinkHelpers.TryGetTypeSection(hmiLink, out variableType))
                        LinkHelpers.TryGetVariableType(hmiLink, out variableType2);
                }
                if (variableType != null)
                    return variableType.IsStringType();
                if(variableType2 != null)
                    return variableType2.IsStringType();
                return false;
            }
        }

		public ValueIndicatorScadaView(GadgetBase gadget)
			: base(gadget)
		{
			CreateBackground(Width, Height, ContentWidth, ContentHeight, CappedCornerRadius, CappedBorderThickness, Background, BorderColor, out m_Part_BorderRectangle, out m_Part_BackgroundRectangle);
			m_SourceImageRef = Source;
			m_Part_Image = CreateImage(m_SourceImageRef, ContentWidth, ContentHeight, Stretch, ImageHorizontalAlignment, ImageVerticalAlignment, ImageRotation.Degrees0, ImageMirror.None);
			m_Part_TextBlock = CreateTextBlock(HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily), FontSize, BoldText, ItalicText, Foreground, HorizontalAlignment, VerticalAlignment);
			m_Part_TextValueEvaluator = new TextValueEvaluator();
			m_Part_TextBlock.Evaluators.Add(m_Part_TextValueEvaluator);
			m_Part_LayoutPanel = CreateDefaultLayoutPanel();
			// Children go in the order border, background, image and text. Null parts are skipped,
			// and the text block is always added, last.
			if (m_Part_BorderRectangle != null)
			{
				m_Part_LayoutPanel.Children.Add(m_Part_BorderRectangle);
			}
			if (m_Part_BackgroundRectangle != null)
			{
				m_Part_LayoutPanel.Children.Add(m_Part_BackgroundRectangle);
			}
			if (m_Part_Image != null)
			{
				m_Part_LayoutPanel.Children.Add(m_Part_Image);
			}
			m_Part_LayoutPanel.Children.Add(m_Part_TextBlock);
			var hmiLink = GadgetProperties.VariableProperty.Get(WrappedItem);
			// m_ValueVariable is still null at this point, so HasStringVariable can only fall back
			// to looking up the type from the link itself.
			m_Part_TextValueEvaluator.StringFormat = CreateFormatString(Text, Format, Unit, AutomatedSpaces);
			m_ValueVariable = hmiLink == null
                ? null 
                : new LinkedVariable(GadgetProperties.VariableProperty, hmiLink);
		}

		public string CreateFormatString(string text, string format, string unit, bool automatedSpaces)
		{
			var formattedTextFormat = HasStringVariable ? "%s" : Hmi.Base.HmiTemplateExportHelpers.CreateCFormattingString(format);
			return HmiTemplateExportHelpers.CombineFormattingString(
				text,
				formattedTextFormat,
				unit,
				automatedSpaces
			);
        }

		public IEnumerable<LinkedVariable> LinkedVariables
		{
			get
			{
				if (m_ValueVariable != null)
				{
					yield return m_ValueVariable;
				}
			}
		}

		public IEnumerable<RelatedFileInfo> RelatedFiles
		{
			get
			{
				if (m_SourceImageRef != null)
				{
					yield return RelatedFileInfo.Create(m_SourceImageRef, GadgetProperties.SourceProperty);
				}
			}
		}

		public override HmiElement GetHmiData()
		{
			// The format is rebuilt here because m_ValueVariable is now set, so HasStringVariable
			// can use its type section. For a string variable the value part becomes %s.
			m_Part_TextValueEvaluator.StringFormat = CreateFormatString(Text, Format, Unit, AutomatedSpaces);

			if (m_ValueVariable != null)
			{
				m_Part_TextValueEvaluator.VariableReference = m_ValueVariable.Uri;
			}

			return m_Part_LayoutPanel;
		} 
	}
}
