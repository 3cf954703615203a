/*
 * Validates graphic state mappings by running the base checks and then two text-format checks,
 * returning the first error found or null when every check passes. A single shared instance is
 * created lazily on first access to Current.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	/// <summary>
	/// StateMappingsValidatorBase implementation that examines HmiGraphicStateMappings.
	/// </summary>
	public class GraphicStatesMappingValidator : StateMappingsValidatorBase<HmiGraphicStateMapping, HmiGraphicStateMappings>
	{
		/// <summary>
		/// The accepted font size range is inclusive at both ends: 1 and 35791 pass, while 0 and
		/// 35792 fail.
		/// </summary>
		private const int MaxFontSize = 35791;
		private const int MinFontSize = 1;


		/// <summary>
		/// Gets static shared instance.
		/// </summary>
		public static GraphicStatesMappingValidator Current
		{
			get { return m_Current.Value; }
		}


		/// <summary>
		/// Protected parameterless constructor.
		/// </summary>
		protected GraphicStatesMappingValidator()
		{
		}
		

		/// <inheritdoc />
		public override StateMappingsErrorInfo Validate(HmiGraphicStateMappings stateMappings, IEnumerable<TypeNumberRangeInfo> typeRanges)
		{
			StateMappingsErrorInfo validationError = base.Validate(stateMappings, typeRanges);
			if (validationError != null)
				return validationError;

			validationError = FindInvalidTextFormatting(stateMappings);
			if (validationError != null)
				return validationError;
			
			return null;
		}


		protected virtual StateMappingsErrorInfo FindInvalidTextFormatting(HmiGraphicStateMappings stateMappings)
		{
			// Only the first mapping outside the range is reported, so a second bad mapping
			// surfaces after the first is corrected. The comma check in Text runs only once every
			// font size is valid.
			var textFormattingError = stateMappings.FirstOrDefault(mapping => mapping.FontSize < MinFontSize || mapping.FontSize > MaxFontSize);
			if (textFormattingError != null)
			{
				return StateMappingsErrorInfo.CreateOtherError(SH.Format(GT._("Invalid FontSize {0} for mapping {1}"), textFormattingError.FontSize, textFormattingError.ToString()));
			}
			var textMappingError = stateMappings.FirstOrDefault(mapping => mapping.Text.Contains(","));
			if (textMappingError != null)
			{
				return StateMappingsErrorInfo.CreateOtherError(SH.Format(GT._("Invalid character '{0}' in text of mapping {1}"), ",", textMappingError.ToString()));
			}
			return null;
		}


		private static readonly System.Lazy<GraphicStatesMappingValidator> m_Current = 
			new System.Lazy<GraphicStatesMappingValidator>(() => new GraphicStatesMappingValidator());
	}
}
