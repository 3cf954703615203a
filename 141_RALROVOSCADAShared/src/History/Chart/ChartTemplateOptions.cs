/*
 * Display options of a chart template: background colour, font, shown time span, series show mode
 * and tooltip style, each stored as one attribute in the chart file namespace. Only Duration has a
 * setter, so the other values change only through ReadFrom. Every attribute has a fallback in
 * ReadFrom, so files that lack some of them still load.
 */
using System;
using System.Windows.Media;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("4D511274-9A3B-4428-BEE3-11C5673C1F91")]
	public class ChartTemplateOptions : IRalrovoSerializable
	{
		private Color m_BackgroundColor;
		private FontFamily m_FontFamily;
		private TimeSpan m_Duration;
		private ChartShowMode m_ShowMode;
		private ChartTooltipType m_TooltipType;

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "options"; }
		}

		public Color BackgroundColor
		{
			get { return m_BackgroundColor; }
		}

		public FontFamily FontFamily
		{
			get { return m_FontFamily; }
		}

		public TimeSpan Duration
		{
			get { return m_Duration; }
			// This is the one option that can be changed after ReadFrom has run.
			set { m_Duration = value; }
		}

		public ChartShowMode ShowMode
		{
			get { return m_ShowMode; }
		}

		public ChartTooltipType TooltipType
		{
			get { return m_TooltipType; }
		}

		public enum ChartShowMode
		{
			Mixed,
			Separate
		}

		public enum ChartTooltipType
		{
			OneLine,
			AllLines
		}

		/// <summary>
		/// Missing attributes fall back to white, a new FontFamily, seven days, Mixed and AllLines.
		/// An instance that never read anything keeps the CLR defaults instead, such as a zero
		/// Duration and a null FontFamily.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			m_BackgroundColor = reader.ReadValueAsAttribute<Color>(ChartFile.XmlNamespace, "backgroundColor", Colors.White);
			m_FontFamily = reader.ReadValueAsAttribute<FontFamily>(ChartFile.XmlNamespace, "fontFamily", new FontFamily());
			m_Duration = reader.ReadValueAsAttribute<TimeSpan>(ChartFile.XmlNamespace, "duration", TimeSpan.FromDays(7));
			m_ShowMode = reader.ReadValueAsAttribute<ChartShowMode>(ChartFile.XmlNamespace, "showMode", ChartShowMode.Mixed);
			m_TooltipType = reader.ReadValueAsAttribute<ChartTooltipType>(ChartFile.XmlNamespace, "tooltipType", ChartTooltipType.AllLines);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "backgroundColor", m_BackgroundColor);
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "fontFamily", m_FontFamily);
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "duration", m_Duration);
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "showMode", m_ShowMode);
			writer.WriteValueAsAttribute(ChartFile.XmlNamespace, "tooltipType", m_TooltipType);
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		#endregion
	}
}
