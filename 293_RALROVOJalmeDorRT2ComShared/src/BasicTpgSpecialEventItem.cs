/*
 * Holds one entry bounded by a start and an end TimeSpan, carrying a bool, a 16-bit integer and a
 * float value, and persists it through IRalrovoSerializable under short attribute names. Equality
 * compares all five fields and hashing uses the start time only. ToString renders the fields
 * culture-independently.
 */
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;

namespace RALROVO.JalmeDor.RT2Com.Shared {
	[SerializationGuid("1E990342-EB6C-44CB-8FBD-2AB967C41204")]
	public struct BasicTpgSpecialEventItem : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable {
		private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
		/// <summary>
		/// Every field holds its type default, so Zero equals new BasicTpgSpecialEventItem().
		/// </summary>
		public static readonly BasicTpgSpecialEventItem Zero = new BasicTpgSpecialEventItem() {
			StartTime = TimeSpan.Zero,
			EndTime = TimeSpan.Zero,
			BoolValue = false,
			Int16Value = 0,
			Float32Value = 0.0f
		};


		public TimeSpan StartTime;
		public TimeSpan EndTime;
		public bool BoolValue;
		public short Int16Value;
		public float Float32Value;


		#region Operators

		/// <summary>
		/// Delegates to == after the type test, so a boxed value of any other type is never equal.
		/// </summary>
		public override bool Equals(Object obj) {
			return obj is BasicTpgSpecialEventItem && this == (BasicTpgSpecialEventItem)obj;
		}


		/// <summary>
		/// Uses only StartTime, which == also compares, so equal items always hash alike, while
		/// items sharing a start time collide.
		/// </summary>
		public override int GetHashCode() {
			return this.StartTime.GetHashCode();
		}

		public static bool operator ==(BasicTpgSpecialEventItem x, BasicTpgSpecialEventItem y) {
			// The float is compared with ==, so a NaN Float32Value makes an item unequal even to
			// itself, and 0.0f equals -0.0f.
			return x.StartTime == y.StartTime && x.EndTime==y.EndTime && x.BoolValue == y.BoolValue && x.Int16Value == y.Int16Value && x.Float32Value == y.Float32Value;
		}

		public static bool operator !=(BasicTpgSpecialEventItem x, BasicTpgSpecialEventItem y) {
			return !(x == y);
		}
		#endregion Operators


		#region IRalrovoSerializable members
		public string DefaultName {
			get {
				return "btsvi";
			}
		}

		public Guid TypeId {
			get {
				return RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) {
			// Missing attributes fall back to TimeSpan.Zero, false and 0, so an empty element
			// reads back as Zero.
			this.StartTime = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "s", TimeSpan.Zero);
			this.EndTime = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "e", TimeSpan.Zero);
			this.BoolValue = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "bv", false);
			this.Int16Value = reader.ReadValueAsAttribute<short>("http://dev.vendor.example/rt2com", "iv", 0);
			this.Float32Value = reader.ReadValueAsAttribute<float>("http://dev.vendor.example/rt2com", "fv", 0.0f);
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) {
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "s", this.StartTime);
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "e", this.EndTime);
			// The bool, short and float writes pass the same default that ReadFrom falls back to;
			// the two TimeSpans are written without one.
			writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "bv", this.BoolValue, false);
			writer.WriteValueAsAttribute<short>("http://dev.vendor.example/rt2com", "iv", this.Int16Value, 0);
			writer.WriteValueAsAttribute<float>("http://dev.vendor.example/rt2com", "fv", this.Float32Value, 0.0f);
		}
		#endregion IRalrovoSerializable members


		public override string ToString() {
			// Invariant culture keeps '.' as the decimal point, e.g. start 01:30:00, end 02:00:00
			// and 1.5f give "01:30:00 - 02:00:00: b:False i:0 f:1.5".
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - {1}: b:{2} i:{3} f:{4}", this.StartTime, this.EndTime, this.BoolValue, this.Int16Value, this.Float32Value);
		}
	}
}
