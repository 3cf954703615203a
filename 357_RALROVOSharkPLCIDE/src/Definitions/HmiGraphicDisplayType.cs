/*
 * Describes the graphic kind of HMI display as one shared instance that composition exports as an
 * HmiDisplayType. It supplies its display name and tooltip, the template types it allows in full
 * and simple mode, and a check that a template name is unique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public sealed class HmiGraphicDisplayType : HmiDisplayType
	{
		/// <summary>
		/// The eleven template types allowed in full mode; AllowedTypes returns this same array
		/// instance on each read.
		/// </summary>
		private static readonly IEnumerable<HmiTemplateType> m_AllowedTemplateTypes = new HmiTemplateType[] {
			HmiTemplateType.Window,
			HmiTemplateType.Popup,
			HmiTemplateType.ModalWindow,
			HmiTemplateType.Custom,
			HmiTemplateType.Widget,
			HmiTemplateType.Menu,
			HmiTemplateType.Alarms,
			HmiTemplateType.Event,
			HmiTemplateType.Banner,
			HmiTemplateType.AlarmWindow,
			HmiTemplateType.Report
		};

		/// <summary>
		/// Simple mode allows five of the full-mode types and drops modal window, custom, widget,
		/// alarms, event and alarm window.
		/// </summary>
		private static readonly IEnumerable<HmiTemplateType> m_AllowedTemplateTypesSimpleMode = new HmiTemplateType[] {
			HmiTemplateType.Window,
			HmiTemplateType.Popup,
			HmiTemplateType.Banner,
			HmiTemplateType.Report,
			HmiTemplateType.Menu
		};

		/// <summary>
		/// The constructor is private, so the exported Type field is the only instance.
		/// </summary>
		private HmiGraphicDisplayType()
		{
		}

		[Export(typeof(HmiDisplayType))]
		public static readonly HmiGraphicDisplayType Type = new HmiGraphicDisplayType();

		public override string Name => GT._("Graphic");

		public override string Tooltip => GT._("Type of template: Graphic panels for web and Caldelio Visual");

		public override IEnumerable<HmiTemplateType> AllowedTypes => m_AllowedTemplateTypes;

		public override IEnumerable<HmiTemplateType> AllowedTypesSimpleMode => m_AllowedTemplateTypesSimpleMode;

		public override Func<string, Tuple<bool, string>> CreateTemplateNamePredicate(Item parentScope)
		{
			// The bool is true when no item of kind hmi_graphic_template in parentScope already
			// has this value as its Name property. The message is returned even when the name is
			// unique, so callers must test the bool before showing it.
			return name => Tuple.Create(SolutionRules.IsUnique(name, ItemProperties.NameProperty, "hmi_graphic_template", parentScope), GT._("There already exists template with the given name."));
		}

		public override HmiDisplayTypeParameters CreateDisplayTypeParameters()
		{
			return null;
		}
	}
}
