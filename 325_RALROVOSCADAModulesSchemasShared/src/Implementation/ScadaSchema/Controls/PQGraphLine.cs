/*
 * Describes one line of a PQ graph as a serializable struct holding a referenced resource, a
 * colour, an optional fixed Y range, a type string and a data point index. ReadFrom and WriteTo
 * mirror each other. Each handles the colour element and the resource object first, then five
 * attributes under the same names and fallbacks.
 */
using System;
using System.Drawing;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("953935C6-FC23-42C6-BFC8-BE1BD83741B6")]
	public struct PQGraphLine : IRalrovoSerializable
	{
		public ResourceReference Resource;
		public String Color;
		/// <summary>
		/// FixedYAxisMin and FixedYAxisMax sit beside this flag; on read and write, all three use
		/// false and 0.0 as their defaults.
		/// </summary>
		public bool FixedYAxis;
		public double FixedYAxisMin;
		public double FixedYAxisMax;

		public String Type;

		/// <summary>
		/// -1 is the unset value: ReadFrom passes it as the fallback, and WriteTo omits the
		/// attribute when it holds it.
		/// </summary>
		public int DpIndex;

		public PQGraphLine(ResourceReference resource, String color,
			bool fixedYAxis, double fixedYAxisMin, double fixedYAxisMax, 
			String type, int dpIndex)
		{
			Resource = resource;
			Color = color;
			FixedYAxis = fixedYAxis;
			FixedYAxisMin = fixedYAxisMin;
			FixedYAxisMax = fixedYAxisMax;
			Type = type;
			DpIndex = dpIndex;
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "PQGraphLine"; }
		}

		#endregion

		#region IRalrovoSerializable Members


		public void ReadFrom(IReader reader)
		{
			// The colour fallback is ColorHelper.BlackColor, the same value WriteTo passes as its
			// default.
			Color = reader.ReadValueAsElement<String>("http://dev.scada.example/scada/schemas", "c", ColorHelper.BlackColor);

			Resource = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "r");

			FixedYAxis = reader.ReadValueAsAttribute<bool>("http://dev.scada.example/scada/schemas", "fy", false);
			FixedYAxisMin = reader.ReadValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymin", 0.0);
			FixedYAxisMax = reader.ReadValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymax", 0.0);

			Type = reader.ReadValueAsAttribute<String>("http://dev.scada.example/scada/schemas", "type", string.Empty);
			DpIndex = reader.ReadValueAsAttribute<int>("http://dev.scada.example/scada/schemas", "dpIndex", -1);
		}

		public System.Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement<String>("http://dev.scada.example/scada/schemas", "c", Color, ColorHelper.BlackColor);
			writer.WriteObject("http://dev.scada.example/scada/schemas", "r", Resource);

			writer.WriteValueAsAttribute<bool>("http://dev.scada.example/scada/schemas", "fy", FixedYAxis, false);
			writer.WriteValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymin", FixedYAxisMin, 0.0);
			writer.WriteValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymax", FixedYAxisMax, 0.0);
			writer.WriteValueAsAttribute<String>("http://dev.scada.example/scada/schemas", "type", Type, string.Empty);
			// With DpIndex at -1 nothing is written, and reading that back yields -1 through the
			// fallback in ReadFrom.
			if (DpIndex != -1)
			{
				writer.WriteValueAsAttribute<int>("http://dev.scada.example/scada/schemas", "dpIndex", DpIndex, -1);
			}
		}

		#endregion
	}
}
