/*
 * Defines a text element with its text, font, size, bold and italic flags and a color string.
 * These are stored as attributes in the shark-hmi namespace after the data handled by the base
 * element.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("689CD840-A4F4-4080-AC2B-E7E912693B6B")]
	public class TextBlock : HmiElement
	{
		#region [Persistency]

		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/shark-hmi";
		public const string XML_ELEMENT_textBlock = "textBlock";
		public const string XML_ATTRIBUTE_text = "text";
		public const string XML_ATTRIBUTE_font = "font";
		public const string XML_ATTRIBUTE_bold = "bold";
		public const string XML_ATTRIBUTE_italic = "italic";
		public const string XML_ATTRIBUTE_fontSize = "fontSize";
		public const string XML_ATTRIBUTE_color = "color";
		#endregion

		#region [Properties]
		/// <summary>
		/// These are public fields with no initializers. A new instance therefore has null strings,
		/// FontSize 0 and both flags false until ReadFrom runs, and those values differ from the
		/// read fallbacks.
		/// </summary>
		public string Text;
		public string Font;
		public int FontSize;
		public bool Bold;
		public bool Italic;
		public string Color;


		public override string DefaultName
		{
			get
			{
				return XML_ELEMENT_textBlock;
			}
		}

		#endregion [Properties]

		#region [Methods]

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// text has no fallback argument. font falls back to Arial, fontSize to 10, bold and
			// italic to false, and color to #FF000000.
			this.Text = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_text);
			this.Font = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_font, "Arial");
			this.FontSize = reader.ReadValueAsAttribute<int>(XML_SCHEMA_namespace, XML_ATTRIBUTE_fontSize, 10);
			this.Bold = reader.ReadValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_bold, false);
			this.Italic = reader.ReadValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_italic, false);
			this.Color = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_color, "#FF000000");

		}
		/// <summary>
		/// Every attribute is written unconditionally. A fresh instance saved without being read
		/// writes fontSize 0 rather than 10.
		/// </summary>
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_text, this.Text);
			writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_font, this.Font);
			writer.WriteValueAsAttribute<int>(XML_SCHEMA_namespace, XML_ATTRIBUTE_fontSize, this.FontSize);
			writer.WriteValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_bold, this.Bold);
			writer.WriteValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_italic, this.Italic);
			writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_color, this.Color);
		}
		#endregion
	}
}
