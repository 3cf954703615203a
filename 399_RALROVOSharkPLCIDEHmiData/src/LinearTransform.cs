/*
 * Holds four double parameters of a transform, Min, Max, K and Q, and moves them to and from
 * attributes in the shark-hmi namespace. Reading and writing both call the base first and then
 * handle the four attributes in the same order.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("055FBC5C-EAB6-4CF4-A1F3-A7F436D0E6CE")]
	public class LinearTransform : TransformBase
	{
		#region [Persistency]

		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/shark-hmi";
		private const string XML_ELEMENT_linearTransform = "linearTransform";
		private const string XML_ATTRIBUTE_min = "min";
		private const string XML_ATTRIBUTE_max = "max";
		private const string XML_ATTRIBUTE_k = "k";
		private const string XML_ATTRIBUTE_q = "q";
		#endregion [Persistency]

		#region [Properties]
		/// <summary>
		/// When an attribute is missing on read, Min and Q fall back to 0, Max to 100 and K to 1. A
		/// new instance holds 0 in all four until ReadFrom runs.
		/// </summary>
		public double Min { get; set; }
		public double Max { get; set; }
		public double K { get; set; }
		public double Q { get; set; }

		public override string DefaultName
		{
			get
			{
				return XML_ELEMENT_linearTransform;
			}
		}

		#endregion [Properties]

		#region [Methods]

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			this.Min = reader.ReadValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_min, 0);
			this.Max = reader.ReadValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_max, 100);
			this.K = reader.ReadValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_k, 1);
			this.Q = reader.ReadValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_q, 0);
		}

		/// <summary>
		/// All four attributes are always written. A file that omitted max is read as Max = 100 and
		/// saved back with max written out explicitly.
		/// </summary>
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_min, this.Min);
			writer.WriteValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_max, this.Max);
			writer.WriteValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_k, this.K);
			writer.WriteValueAsAttribute<double>(XML_SCHEMA_namespace, XML_ATTRIBUTE_q, this.Q);
		}

		#endregion [Methods]
	}
}
