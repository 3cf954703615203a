/*
 * Holds a start TimeSpan with a bool, a 16-bit integer and a float value, and compares, hashes,
 * persists and formats them the same way as the special event item, but without an end time.
 */
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;

namespace RALROVO.JalmeDor.RT2Com.Shared {
	[SerializationGuid("43A00272-75C4-4FD4-846E-D356B9B71511")]
	public struct BasicTpgValueItem : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable {
		/// <summary>
		/// Every field holds its type default, so Zero equals new BasicTpgValueItem().
		/// </summary>
		public static readonly BasicTpgValueItem Zero = new BasicTpgValueItem() {
			StartTime = TimeSpan.Zero,
			BoolValue = false,
			Int16Value = 0,
			Float32Value = 0.0f
		};

		private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();



		public TimeSpan StartTime;
		public bool BoolValue;
		public short Int16Value;
		public float Float32Value;


		#region Operators

		public override bool Equals(Object obj) {
			// Delegates to == after the type test, so a boxed value of any other type is never
			// equal.
			return obj is BasicTpgValueItem && this == (BasicTpgValueItem)obj;
		}

		/// <summary>
		/// Uses only StartTime, which == also compares, so equal items always hash alike.
		/// </summary>
		public override int GetHashCode() {
			return this.StartTime.GetHashCode();
		}

		public static bool operator ==(BasicTpgValueItem x, BasicTpgValueItem y) {
			// The float is compared with ==, so a NaN Float32Value makes an item unequal even to
			// itself.
			return x.StartTime == y.StartTime && x.BoolValue == y.BoolValue && x.Int16Value == y.Int16Value && x.Float32Value == y.Float32Value;
		}

		public static bool operator !=(BasicTpgValueItem x, BasicTpgValueItem y) {
			return !(x == y);
		}
		#endregion Operators


		#region IRalrovoSerializable members
		public string DefaultName {
			get {
				return "btvi";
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
			this.BoolValue = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "bv", false);
			this.Int16Value = reader.ReadValueAsAttribute<short>("http://dev.vendor.example/rt2com", "iv", 0);
			this.Float32Value = reader.ReadValueAsAttribute<float>("http://dev.vendor.example/rt2com", "fv", 0.0f);
		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) {
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/rt2com", "s", this.StartTime);
			// These writes pass the same default that ReadFrom falls back to; StartTime is written
			// without one.
			writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/rt2com", "bv", this.BoolValue, false);
			writer.WriteValueAsAttribute<short>("http://dev.vendor.example/rt2com", "iv", this.Int16Value, 0);
			writer.WriteValueAsAttribute<float>("http://dev.vendor.example/rt2com", "fv", this.Float32Value, 0.0f);
		}
		#endregion IRalrovoSerializable members


		public override string ToString() {
			// Invariant culture keeps '.' as the decimal point, e.g. 00:15:00 with true, 3 and
			// 2.5f gives "00:15:00: b:True i:3 f:2.5".
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: b:{1} i:{2} f:{3}", this.StartTime, this.BoolValue, this.Int16Value, this.Float32Value);
		}



	}
}
