/*
 * Exports the variable link of TPG scheduler gadgets into an LCD-menu node. The main link is
 * resolved and registered first. Then the value, output and exception sub-links are derived from
 * it, and each is resolved and registered under its own role property. TPGExportHelpers then
 * computes the inner offsets. The type's full name is mapped to a stType string, and attributes
 * plus offset child elements are written. Each step after the main registration can return early,
 * which leaves the node unchanged. TryGetTPGStType is also usable on its own as a static name
 * lookup.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Abstrakter Parent für alle KParts, die Variablenlinks für TPG's exportieren.
	/// </summary>
	public abstract class TpgLcdMenuExportPartBase : LinkedGadgetExporterPartBase
	{

		/// <summary>
		/// Exportiert einen Variablenlink nach einem Standardmuster für TPGs.
		/// </summary>
		/// <param name="target">Das Gadget, welches den zu exportierenden Link in linkProp hat.</param>
		/// <param name="node">Der XML-Knoten des Gadgets im LCD-Menu</param>
		/// <param name="parent">Der TextTemplateExporter.</param>
		/// <param name="linkProp">Die Property, die den Link enthält.</param>
		/// <param name="typeSection">Der TypeSection des verlinkten Links.</param>
		protected override void Write_Link(IHmiTextGadget target, XElement node, HmiTextTemplateLcdMenuExporter parent, PropertyDefinitionBase<HmiLinkBase> linkProp, out RALROVO.SharkPLC.ImageParser.DataTypeSection typeSection)
		{
			// The out parameter must be assigned on every path. Callers get null when the main
			// link does not resolve correctly.
			typeSection = null;

			HmiLinkBase link = target.Get(linkProp);
			HmiOffsetData offsetData = parent.GetOffsetData(link);

			// Registration happens before the correctness check, so an unresolved or incorrect
			// offset result is still handed to the exporter.
			parent.RegisterVariable(target, linkProp, offsetData);

			if (offsetData == null || !offsetData.IsCorrect) { return; }

			// typeSection is set before the later early returns. A caller can therefore receive a
			// non-null typeSection while the node still has no attributes.
			typeSection = offsetData.TypeSection;

			HmiLinkBase[] valueLinks = HmiExportConstants.CreateTpgValueVariableLinks(link).ToArray();
			HmiLinkBase[] outLinks = HmiExportConstants.CreateTpgOutVariableLinks(link).ToArray();
			HmiLinkBase ebnormalLink = HmiExportConstants.CreateTpgExceptionsVariablePath(link);

			// Each offset array is filled by index in step with its link array, so position i
			// always belongs to link i.
			HmiOffsetData[] valueOffsetData = new HmiOffsetData[valueLinks.Length];
			HmiOffsetData[] outOffsetData = new HmiOffsetData[outLinks.Length];
			HmiOffsetData exceptionOffsetData = null;

			for (int i = 0; i < valueLinks.Length; i++)
			{
				valueOffsetData[i] = parent.GetOffsetData(valueLinks[i]);
				parent.RegisterVariable(target, HmiTextGadgetProperties.TpgValueLinkProperty, valueOffsetData[i]);
			}
			for (int i = 0; i < outLinks.Length; i++)
			{
				outOffsetData[i] = parent.GetOffsetData(outLinks[i]);
				parent.RegisterVariable(target, HmiTextGadgetProperties.TpgOutputLinkProperty, outOffsetData[i]);
			}
			// The exception link is optional. When it is null, exceptionOffsetData stays null and
			// is passed on as null to the offset calculation.
			if (ebnormalLink != null)
			{
				exceptionOffsetData = parent.GetOffsetData(ebnormalLink);
				parent.RegisterVariable(target, HmiTextGadgetProperties.TpgExceptionsLinkProperty, exceptionOffsetData);
			}

			uint weekSize; uint weekOffset; uint excSize; uint excOffset; uint outOffset; uint varOffset;

			// If the inner offsets cannot be computed, nothing is written to the node.
			if (!TPGExportHelpers.CalculateTPGInnerOffsets(offsetData, valueOffsetData, outOffsetData, exceptionOffsetData, out weekSize, out weekOffset, out excSize, out excOffset, out outOffset, out varOffset)) { return; }

			string stType;

			// Unlike GetVariableTypeIdFromTypeSection, which yields a numeric ID, TPGs use a type
			// name. An unknown name writes nothing.
			if (!TryGetTPGStType(typeSection, out stType)) { return; }

			// The offsets go through XmlConvert.ToString, so they are culture-invariant.
			// sharkVarId is written as an empty string when the variable has no ID.
			node.Add(new XAttribute(RalrovoHmiSpace + "stType", stType),
					new XAttribute(RalrovoHmiSpace + "size", offsetData.Size),
					new XAttribute(RalrovoHmiSpace + "offset", offsetData.Offset),

					new XElement(RalrovoHmiSpace + "weekOff", new XText(XmlConvert.ToString(weekOffset))),
					new XElement(RalrovoHmiSpace + "weekSize", new XText(XmlConvert.ToString(weekSize))),
					new XElement(RalrovoHmiSpace + "excOff", new XText(XmlConvert.ToString(excOffset))),
					new XElement(RalrovoHmiSpace + "excSize", new XText(XmlConvert.ToString(excSize))),
					new XElement(RalrovoHmiSpace + "outOff", new XText(XmlConvert.ToString(varOffset))),
			
					new XAttribute(RalrovoHmiSpace + "sharkVarId", offsetData.SharkVarId != null ? offsetData.SharkVarId.EscapedValue : string.Empty));
		}

		/// <summary>
		/// Hilfsmethode, um den stType im Zielformat für ein TPG anhand eines TypeSection zu bestimmen.
		/// </summary>
		/// <param name="typeSection">Der TypeSection.</param>
		/// <param name="stType">Hier wird der so bestimmte stType hineingeschrieben.</param>
		/// <returns>Gibt false zurück, wenn der Typ nicht bestimmt werden konnte (bspw. wegen unbekanntem Typ.</returns>
		public static bool TryGetTPGStType(RALROVO.SharkPLC.ImageParser.DataTypeSection typeSection, out string stType)
		{
			// A null typeSection falls through to the false result.
			if (typeSection != null)
			{
				// Matching is an exact, case-sensitive comparison on the dot-joined canonical
				// name. The unqualified name and the listed library-qualified names map to the
				// same stType. For example, "lib.hvac.v1_1.t17_boolean_scheduler" yields
				// "t17_bool_scheduler".
				switch (string.Join(".", typeSection.GetFullNameIdentifier().CanonicalForm.Value))
				{
					case "lib.hvac.v1_0.t17_boolean_scheduler":
					case "lib.hvac.v1_1.t17_boolean_scheduler":
					case "t17_boolean_scheduler":
						stType = "t17_bool_scheduler";
						return true;

					case "lib.hvac.v1_0.t17_boolean_scheduler_base":
					case "lib.hvac.v1_1.t17_boolean_scheduler_base":
					case "t17_boolean_scheduler_base":
						stType = "t17_bool_scheduler_base";
						return true;

					case "t18_real_scheduler":
					case "lib.hvac.v1_0.t18_real_scheduler":
					case "lib.hvac.v1_1.t18_real_scheduler":
						stType = "t18_real_scheduler";
						return true;

					case "t18_real_scheduler_base":
					case "lib.hvac.v1_0.t18_real_scheduler_base":
					case "lib.hvac.v1_1.t18_real_scheduler_base":
						stType = "t18_real_scheduler_base";
						return true;

					// The non-base t19 scheduler accepts library versions v1_0 through v1_3, while
					// the base type below accepts only v1_0 through v1_2.
					case "t19_int_scheduler":
					case "lib.hvac.v1_0.t19_int_scheduler":
					case "lib.hvac.v1_1.t19_int_scheduler":
					case "lib.hvac.v1_2.t19_int_scheduler":
					case "lib.hvac.v1_3.t19_int_scheduler":
						stType = "t19_int_scheduler";
						return true;

					case "t19_int_scheduler_base":
					case "lib.hvac.v1_0.t19_int_scheduler_base":
					case "lib.hvac.v1_1.t19_int_scheduler_base":
					case "lib.hvac.v1_2.t19_int_scheduler_base":
						stType = "t19_int_scheduler_base";
						return true;

				}
			}
			// Any name not listed leaves stType null and reports failure.
			stType = null;
			return false;
		}
	}
}
