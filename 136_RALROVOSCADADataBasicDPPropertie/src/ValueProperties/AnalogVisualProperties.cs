using System;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Standard analog value visual properties.
	/// </summary>
	[SerializationGuid("033DD98A-337F-4908-9866-55961696F646")]
	public struct AnalogVisualProperties
		: IRalrovoSerializable, IStandardVisualProperties
	{
		/// <summary>
		/// Ctor. Initializes the number of decimal places.
		/// </summary>
		public AnalogVisualProperties(int decimalPlaces)
			: this()
		{
			// The chained this() call is required so that every field of the struct is assigned
			// before the constructor body runs.
			this.DecimalPlaces = decimalPlaces;
		}

		#region IStandardVisualProperties Members

		/// <summary>
		/// Explicit implementation, so PropertyType is visible only through the
		/// IStandardVisualProperties interface.
		/// </summary>
		StandardVisualPropertyType IStandardVisualProperties.PropertyType
		{ get { return StandardVisualPropertyType.Analog; } }

		#endregion

		#region IRalrovoSerializable Members

		public string DefaultName { get { return "anaProps"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		#endregion

		#region property

		/// <summary>
		/// The number of decimal places to display. (Justified to the point.)
		/// </summary>
		public int DecimalPlaces;

		#endregion

		#region IRalrovoSerializable Members

		public void ReadFrom(IReader reader)
		{
			// A missing "dec" element reads as 1 decimal place, whereas a default-constructed
			// struct holds 0.
			this.DecimalPlaces = reader.ReadValueAsElement<int>("http://dev.example/scada/basic-props", "dec", 1);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement<int>("http://dev.example/scada/basic-props", "dec", this.DecimalPlaces);
		}

		#endregion
	}
}
