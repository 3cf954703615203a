/*
 * Describes one series of an HMI chart as an editable object: it stores the series' display
 * settings and the HMI link it plots, persists them through the IRalrovoSerializable reader and
 * writer, supports value equality and cloning, and converts itself into the runtime
 * HmiChartSeries. WriteTo skips each value that equals the default ReadFrom falls back to, so a
 * round trip restores the same state while keeping the output short. ToHmi is a one-way export
 * that carries the visual settings and a combined format string but leaves out Inheritance and
 * Variable.
 */
using System;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.HmiData;
using HmiChartSeries = RALROVO.SharkPLC.IDE.HmiData.ChartSeries;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	[SerializationGuid("E2DF7AC1-5B41-4B92-AA42-C61C5EE4F88C")]
	public class ChartSeriesDefinition : PropertyChangedNotifierBase, ICloneable, IRalrovoSerializable
	{
		/// <summary>
		/// Single-bit values, so they can be OR-ed together and tested independently; for example
		/// InheritedText | InheritedUnit is 0x0005.
		/// </summary>
		public const uint InheritedText          = 0x0001;
		public const uint InheritedFormatString  = 0x0002;
		public const uint InheritedUnit          = 0x0004;

		private const string Ns = "http://shark-ide.example/shark-ide-2";


		#region IRalrovoSerializable implementation

		public string DefaultName
		{
			get { return GetType().FullName; }
		}


		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}


		public ChartSeriesDefinition()
		{
		}


		/// <summary>
		/// Reads the reflected properties first, then each field as an attribute, falling back to
		/// the same defaults WriteTo leaves unwritten: 0, null, false, 0U and Colors.Transparent. A
		/// missing Variable object, or one that is not an HmiLinkBase, ends up null through the
		/// as-cast.
		/// </summary>
		public virtual void ReadFrom(IReader reader)
		{
			PropertySerializer.ReadProperties(reader, this);

			m_Variable = reader.ReadAbstractObject(Ns, "Variable") as HmiLinkBase;

			m_Thickness = reader.ReadValueAsAttribute(Ns, "Thickness", 0);
			m_Name = reader.ReadValueAsAttribute(Ns, "Name", (string)null);
			m_ShowPoints = reader.ReadValueAsAttribute(Ns, "ShowPoints", false);
			m_Inheritance = reader.ReadValueAsAttribute(Ns, "Inheritance", 0U);
			m_Text = reader.ReadValueAsAttribute(Ns, "Text", (string)null);
			m_FormatString = reader.ReadValueAsAttribute(Ns, "FormatString", (string)null);
			m_Unit = reader.ReadValueAsAttribute(Ns, "Unit", (string)null);
			m_YAxisRef = reader.ReadValueAsAttribute(Ns, "YAxisRef", (string)null);

			m_Color = reader.ReadValueAsAttribute(Ns, "Color", Colors.Transparent);
		}
		

		/// <summary>
		/// Writes only non-default values, so a series with Thickness 0, no name and a transparent
		/// color produces just the reflected properties; ReadFrom restores the omitted ones from
		/// its defaults.
		/// </summary>
		public virtual void WriteTo(IWriter writer)
		{
			PropertySerializer.WriteProperties(writer, this);

			if (m_Variable != null)
				writer.WriteAbstractObject(Ns, "Variable", m_Variable);

			if (m_Thickness != 0)
				writer.WriteValueAsAttribute(Ns, "Thickness", m_Thickness);

			if (m_Name != null)
				writer.WriteValueAsAttribute(Ns, "Name", m_Name);

			if (m_ShowPoints)
				writer.WriteValueAsAttribute(Ns, "ShowPoints", m_ShowPoints);

			if (m_Inheritance != 0)
				writer.WriteValueAsAttribute(Ns, "Inheritance", m_Inheritance);

			if (m_Text != null)
				writer.WriteValueAsAttribute(Ns, "Text", m_Text);

			if (m_FormatString != null)
				writer.WriteValueAsAttribute(Ns, "FormatString", m_FormatString);

			if (m_Unit != null)
				writer.WriteValueAsAttribute(Ns, "Unit", m_Unit);

			if (m_YAxisRef != null)
				writer.WriteValueAsAttribute(Ns, "YAxisRef", m_YAxisRef);

			if (m_Color != Colors.Transparent)
				writer.WriteValueAsAttribute(Ns, "Color", m_Color);
		}
		#endregion


		/// <summary>
		/// Copies every field into a new ChartSeriesDefinition, cloning Variable so the copy does
		/// not share the link object, then passes the source and the copy to
		/// Factory.Current.DeepInto.
		/// </summary>
		public virtual object Clone()
		{
			var series = new ChartSeriesDefinition
				{
					Name = Name,
					Color = Color,
					ShowPoints = ShowPoints,
					Text = Text,
					FormatString = FormatString,
					Unit = Unit,
					Inheritance = Inheritance,
					Thickness = Thickness,
					YAxisRef = YAxisRef,
					Variable = Variable != null ? Variable.Clone() as HmiLinkBase : null
				};

			Factory.Current.DeepInto(this, series);

			return series;
		}


		/// <summary>
		/// Two series are equal when all ten fields match; strings are compared with
		/// InvariantCulture, where two nulls count as equal, and Variable is compared through its
		/// own Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as ChartSeriesDefinition;
			if (other == null)
				return false;

			if (other.Inheritance != Inheritance)
				return false;

			if (!String.Equals(Name, other.Name, StringComparison.InvariantCulture))
				return false;

			if (!String.Equals(Text, other.Text, StringComparison.InvariantCulture))
				return false;

			if (!String.Equals(FormatString, other.FormatString, StringComparison.InvariantCulture))
				return false;

			if (!String.Equals(Unit, other.Unit, StringComparison.InvariantCulture))
				return false;

			if (!Equals(Color, other.Color))
				return false;

			if (ShowPoints != other.ShowPoints)
				return false;

			if (Thickness != other.Thickness)
				return false;

			if (!String.Equals(YAxisRef, other.YAxisRef, StringComparison.InvariantCulture))
				return false;

			if (!Equals(Variable, other.Variable))
				return false;

			return true;
		}


		/// <summary>
		/// Combines the same fields that Equals compares with XOR, using 0 for null references.
		/// </summary>
		public override int GetHashCode()
		{
			return (Name != null ? Name.GetHashCode() : 0) ^ Color.GetHashCode() ^ ShowPoints.GetHashCode() 
				^ (Text != null ? Text.GetHashCode() : 0) ^ (FormatString != null ? FormatString.GetHashCode() : 0) 
				^ (Unit != null ? Unit.GetHashCode() : 0) ^ Inheritance.GetHashCode() ^ Thickness.GetHashCode()
				^ (YAxisRef != null ? YAxisRef.GetHashCode() : 0) ^ (Variable != null ? Variable.GetHashCode() : 0);
		}


		/// <summary>
		/// Builds the runtime series: the color becomes its string form, and Text, the C-style
		/// version of FormatString and Unit are merged into one StringFormat by
		/// HmiTemplateExportHelpers. Inheritance and Variable are not carried over.
		/// </summary>
		public virtual HmiChartSeries ToHmi()
		{
			var hmiSeries = new HmiChartSeries 
				{ 
					Name = Name,
					Color = Color.ToString(),
					ShowPoints = ShowPoints,
					Thickness = Thickness,
					YAxisRef = YAxisRef,
					StringFormat = HmiTemplateExportHelpers.CombineFormattingString(Text, 
						HmiTemplateExportHelpers.CreateCFormattingString(FormatString), Unit, true)
				};

			return hmiSeries;
		}


		public string Name
		{
			get { return m_Name; }
			set { DoPropertyChange(ref m_Name, "Name", value); }
		}

		public Color Color
		{
			get { return m_Color; }
			set { DoPropertyChange(ref m_Color, "Color", value); }
		}

		public int Thickness
		{
			get { return m_Thickness; }
			set { DoPropertyChange(ref m_Thickness, "Thickness", value); }

		}

		public bool ShowPoints
		{
			get { return m_ShowPoints; }
			set { DoPropertyChange(ref m_ShowPoints, "ShowPoints", value); }
		}

		public uint Inheritance
		{
			get { return m_Inheritance; }
			set { DoPropertyChange(ref m_Inheritance, "Inheritance", value); }
		}

		public string Text
		{
			get { return m_Text; }
			set { DoPropertyChange(ref m_Text, "Text", value); }
		}

		public string FormatString
		{
			get { return m_FormatString; }
			set { DoPropertyChange(ref m_FormatString, "FormatString", value); }
		}

		public string Unit
		{
			get { return m_Unit; }
			set { DoPropertyChange(ref m_Unit, "Unit", value); }
		}

		public string YAxisRef
		{ 
			get { return m_YAxisRef; }
			set { DoPropertyChange(ref m_YAxisRef, "YAxisRef", value); }
		}

		public HmiLinkBase Variable
		{
			get { return m_Variable; }
			set { DoPropertyChange(ref m_Variable, "Variable", value); }
		}

		#region Fields

		private string m_Name;
		private Color m_Color;
		private int m_Thickness;
		private bool m_ShowPoints;
		private string m_Text;
		private string m_FormatString;
		private string m_Unit;
		private string m_YAxisRef;
		private HmiLinkBase m_Variable;
		private uint m_Inheritance;
		#endregion
	}
}
