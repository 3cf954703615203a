/*
 * Registers the HMI text template's two exporters and their per-gadget export parts as MEF
 * exports, so a container can gather them by contract type. Each exporter is published under one
 * of two string keys, and each part carries metadata pairing one of those keys with a gadget type.
 * A consumer can then pick an exporter by key and find that exporter's parts by matching the same
 * key and the gadget's type. Every instance is built once, when the static class initializes, and
 * the same object is handed to every import.
 */
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// The text template's exporters under the keys <see cref="HmiTextTemplateExportKeys"/> names, and one export
	/// part a gadget type for each (the HMI gadget manager hands each exporter its parts; the LCD platform's
	/// deploy exporters wrap these two).
	/// </summary>
	public static class HmiTextTemplateExporterDefinitions
	{
		/// <summary>
		/// Registered under the LCD menu key; consumers find it by that key, not by the field name.
		/// </summary>
		[Export(typeof(IHmiTemplateExporter))]
		[HmiTemplateExporterMetadata(HmiTextTemplateExportKeys.HmiText_LcdMenuExportKey)]
		public static readonly IHmiTemplateExporter HmiTextXmlExporter = new HmiTextTemplateLcdMenuExporter();

		/// <summary>
		/// Registered under the terminal key, so parts tagged with Terminal below belong to this
		/// exporter.
		/// </summary>
		[Export(typeof(IHmiTemplateExporter))]
		[HmiTemplateExporterMetadata(HmiTextTemplateExportKeys.HmiText_TerminalExportKey)]
		public static readonly IHmiTemplateExporter HmiTextTerminalExporter = new TerminalTextTemplateExporter();

		/// <summary>
		/// Attribute arguments must be compile-time constants, so these aliases are const rather
		/// than static readonly; they only shorten the metadata lines below.
		/// </summary>
		private const string Lcd = HmiTextTemplateExportKeys.HmiText_LcdMenuExportKey;
		private const string Terminal = HmiTextTemplateExportKeys.HmiText_TerminalExportKey;

		/// <summary>
		/// Each LCD part is keyed by the same string as the LCD exporter above; if a part used any
		/// other key, that exporter would not find it when matching on key and gadget type.
		/// </summary>
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(AlarmStatusGadget))]
		private static readonly IHmiTemplateExportPart LcdAlarmStatus = new AlarmStatusLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(AlarmPointGadget))]
		private static readonly IHmiTemplateExportPart LcdAlarmPoint = new AlarmPointLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(AnalogIndicatorGadget))]
		private static readonly IHmiTemplateExportPart LcdAnalogIndicator = new AnalogIndicatorLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(AnalogSetterGadget))]
		private static readonly IHmiTemplateExportPart LcdAnalogSetter = new AnalogSetterLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(DigitalIndicatorGadget))]
		private static readonly IHmiTemplateExportPart LcdDigitalIndicator = new DigitalIndicatorLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(DigitalSetterGadget))]
		private static readonly IHmiTemplateExportPart LcdDigitalSetter = new DigitalSetterLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(HmiTemplateGadget))]
		private static readonly IHmiTemplateExportPart LcdHmiTemplate = new HmiTemplateLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(LoginGadget))]
		private static readonly IHmiTemplateExportPart LcdLogin = new LoginGadgetLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(StaticTextGadget))]
		private static readonly IHmiTemplateExportPart LcdStaticText = new StaticTextLcdMenuExportPart();
		/// <summary>
		/// The two metadata attributes make one part instance serve both the date-time indicator
		/// and setter gadgets, so this part has to handle either gadget type.
		/// </summary>
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(SystemDateTimeIndicatorGadget)), HmiTemplateExporterPartMetadata(Lcd, typeof(SystemDateTimeSetterGadget))]
		private static readonly IHmiTemplateExportPart LcdSystemDateTime = new SystemDateTimeLcdMenuExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(BoolTPGGadget))]
		private static readonly IHmiTemplateExportPart LcdBoolTpg = new BoolTPGLcdMenuExportPart();
		/// <summary>
		/// The LCD set ends here, with no integer TPG part; an integer TPG gadget has a part only
		/// under the terminal key.
		/// </summary>
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Lcd, typeof(RealTPGGadget))]
		private static readonly IHmiTemplateExportPart LcdRealTpg = new RealTpgLcdMenuExportPart();

		/// <summary>
		/// The terminal parts cover the same gadget types as the LCD set above, plus the integer
		/// TPG at the end, each paired with its own terminal implementation.
		/// </summary>
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(AlarmStatusGadget))]
		private static readonly IHmiTemplateExportPart TerminalAlarmStatus = new AlarmStatusGadgetTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(AlarmPointGadget))]
		private static readonly IHmiTemplateExportPart TerminalAlarmPoint = new AlarmPointGadgetTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(AnalogIndicatorGadget))]
		private static readonly IHmiTemplateExportPart TerminalAnalogIndicator = new AnalogIndicatorTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(AnalogSetterGadget))]
		private static readonly IHmiTemplateExportPart TerminalAnalogSetter = new AnalogSetterTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(DigitalIndicatorGadget))]
		private static readonly IHmiTemplateExportPart TerminalDigitalIndicator = new DigitalIndicatorTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(DigitalSetterGadget))]
		private static readonly IHmiTemplateExportPart TerminalDigitalSetter = new DigitalSetterTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(HmiTemplateGadget))]
		private static readonly IHmiTemplateExportPart TerminalHmiTemplate = new HmiTemplateGadgetTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(LoginGadget))]
		private static readonly IHmiTemplateExportPart TerminalLogin = new LoginGadgetTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(StaticTextGadget))]
		private static readonly IHmiTemplateExportPart TerminalStaticText = new StaticTextGadgetTerminalTextTemplateExportPart();
		/// <summary>
		/// Like the LCD date-time part, this single instance is tagged for both the indicator and
		/// setter gadget types.
		/// </summary>
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(SystemDateTimeIndicatorGadget)), HmiTemplateExporterPartMetadata(Terminal, typeof(SystemDateTimeSetterGadget))]
		private static readonly IHmiTemplateExportPart TerminalSystemDateTime = new SystemDateTimeGadgetTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(BoolTPGGadget))]
		private static readonly IHmiTemplateExportPart TerminalBoolTpg = new BoolTPGTerminalTextTemplateExportPart();
		/// <summary>
		/// Only the terminal key has a part for the integer TPG gadget.
		/// </summary>
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(IntTPGGadget))]
		private static readonly IHmiTemplateExportPart TerminalIntTpg = new IntTPGTerminalTextTemplateExportPart();
		[Export(typeof(IHmiTemplateExportPart)), HmiTemplateExporterPartMetadata(Terminal, typeof(RealTPGGadget))]
		private static readonly IHmiTemplateExportPart TerminalRealTpg = new RealTPGTerminalTextTemplateExportPart();
	}
}
