using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public sealed class HmiTextDisplayType : HmiDisplayType
	{
		/// <summary>
		/// Exported through MEF as the single shared instance; the private constructor blocks any
		/// other instance.
		/// </summary>
		[Export(typeof(HmiDisplayType))]
		public static readonly HmiTextDisplayType Type = new HmiTextDisplayType();

		public override string Name => GT._("Text");
		public override string Tooltip => GT._("Type of template: text tree for LCD displays, HT... terminals, and Caldelio Visual");


		/// <summary>
		/// The template types a text template links its entries for (as its links are adapted: a function block's,
		/// a program's, a controller's and a terminal's); the text kinds of the displays (LCD, HT main, panel,
		/// dialog, Visual) are the template's export, not its type.
		/// </summary>
		static readonly IEnumerable<HmiTemplateType> m_AllowedTemplateTypes = new[]
		{
			HmiTemplateType.FunctionBlock,
			HmiTemplateType.Program,
			HmiTemplateType.PLC,
			HmiTemplateType.Terminal,
		};

		/// <summary>
		/// Simple mode offers only the terminal's (the HT main) template.
		/// </summary>
		static readonly IEnumerable<HmiTemplateType> m_AllowedTemplateTypesSimpleMode = new[]
		{
			HmiTemplateType.Terminal,
		};

		public override IEnumerable<HmiTemplateType> AllowedTypes => m_AllowedTemplateTypes;
		public override IEnumerable<HmiTemplateType> AllowedTypesSimpleMode => m_AllowedTemplateTypesSimpleMode;

		/// <summary>
		/// The predicate returns whether the name is unique among hmi_text_template items in the
		/// given scope, along with the message to show when it is not.
		/// </summary>
		public override Func<string, Tuple<bool, string>> CreateTemplateNamePredicate(Item parentScope)
		{
			return name => Tuple.Create(SolutionRules.IsUnique(name, ItemProperties.NameProperty, "hmi_text_template", parentScope, null), GT._("There already exists template with the given name."));
		}

		public override HmiDisplayTypeParameters CreateDisplayTypeParameters()
		{
			return new HmiTextDisplayTypeParameters();
		}

		private HmiTextDisplayType()
		{
		}
	}

	public class HmiTextDisplayTypeParameters : HmiDisplayTypeParameters
	{
		public bool ImportHmiVariables;
		/// <summary>
		/// Copies every field, so any field added later must be copied here too or clones will lose
		/// it.
		/// </summary>
		public override object Clone()
		{
			return new HmiTextDisplayTypeParameters { ImportHmiVariables = ImportHmiVariables };
		}
	}
}
