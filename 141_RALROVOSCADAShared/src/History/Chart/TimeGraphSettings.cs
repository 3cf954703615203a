/*
 * Concrete SerieSettings for time graphs, combining a colour, a ShowPoints flag and one nested
 * settings value per chart kind. ReadFrom and WriteTo call the base first, then handle the colour
 * attribute, then the nested elements in the same order. ShowPoints is part of neither method, so
 * it is not stored in the file.
 */
using System.Windows.Media;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.History.Chart.Settings;

namespace RALROVO.SCADA.Shared.History.Chart
{
	[SerializationGuid("4221BD5D-0523-44F9-9EE1-0086FDE63467")]
	public class TimeGraphSettings : SerieSettings
	{
		public Color Color;
		public bool ShowPoints;
		public TimeBasedSettings TimeBasedSettings;
		public AnalogSettings	 AnalogSettings;
		public ModuloSettings ModuloSettings;
		public StringSettings StringSettings;
		public BarSettings	BarSettings;

		#region Serialization
		public override string DefaultName => "settings";


		public override void ReadFrom(IReader reader)	
		{
			base.ReadFrom(reader);
			// A missing colour falls back to white. Each nested settings value is read from its
			// own child element and copied into its field, since the analog, modulo and bar
			// settings are structs.
			Color = reader.ReadValueAsAttribute<Color>(ChartFile.XmlNamespace, "color", Colors.White);
			TimeBasedSettings = reader.ReadObject<TimeBasedSettings>(ChartFile.XmlNamespace, "timeBasedSettings");
			AnalogSettings = reader.ReadObject<AnalogSettings>(ChartFile.XmlNamespace, "analogSettings");
			ModuloSettings = reader.ReadObject<ModuloSettings>(ChartFile.XmlNamespace, "moduloSettings");
			StringSettings = reader.ReadObject<StringSettings>(ChartFile.XmlNamespace, "stringSettings");
			BarSettings = reader.ReadObject<BarSettings>(ChartFile.XmlNamespace, "barSettings");
		}
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute<Color>(ChartFile.XmlNamespace, "color", Color);
			writer.WriteObject(ChartFile.XmlNamespace, "timeBasedSettings", TimeBasedSettings);
			writer.WriteObject(ChartFile.XmlNamespace, "analogSettings", AnalogSettings);
			writer.WriteObject(ChartFile.XmlNamespace, "moduloSettings", ModuloSettings);
			writer.WriteObject(ChartFile.XmlNamespace, "stringSettings", StringSettings);
			writer.WriteObject(ChartFile.XmlNamespace, "barSettings", BarSettings);
		}
		#endregion
	}
}
