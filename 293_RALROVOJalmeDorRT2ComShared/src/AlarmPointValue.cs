/*
 * Holds one alarm point's state code, priority and four timestamps (raise, cancel, acknowledge,
 * reset), and persists them as attributes through the IRalrovoSerializable reader and writer.
 * Equality, hashing, cloning and serialization all cover the same six fields. CommandParams and
 * AlarmCommandUser therefore never affect comparisons, and neither Clone nor ReadFrom/WriteTo
 * carries them.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Shared {
	[SerializationGuid("D735A8B9-3FC1-4314-899D-4D0EA3CFC5B5")]
	public struct AlarmPointValue :RALROVO.Core.Persistence.Serialization.IRalrovoSerializable {
		/// <summary>
		/// Default struct: State 0, Priority 0 and every time equal to DateTime.MinValue. ReadFrom
		/// yields the same values for missing attributes, so a value read from an empty element
		/// equals Empty.
		/// </summary>
		public static readonly AlarmPointValue Empty;


		public uint State;
		public byte Priority;

		public DateTime RaiseTime;
		public DateTime CancelTime;
		public DateTime AckedTime;
		public DateTime ResetTime;

		public AlarmCommandParams CommandParams;


		public String AlarmCommandUser;


		/// <summary>
		/// Sums the hashes of the six fields that Equals compares, so equal values always give
		/// equal hashes.
		/// </summary>
		public override int GetHashCode() {
			return this.State.GetHashCode() +
				this.Priority.GetHashCode() +
				this.RaiseTime.GetHashCode() +
				this.CancelTime.GetHashCode() +
				this.AckedTime.GetHashCode() +
				this.ResetTime.GetHashCode();
		}

		public override bool Equals(Object obj) {
			if (obj is AlarmPointValue) {
				AlarmPointValue other = (AlarmPointValue)obj;
				// DateTime == compares ticks only, so two times that differ only in Kind count as
				// equal here.
				return other.State == this.State &&
					other.Priority == this.Priority &&
					other.RaiseTime == this.RaiseTime &&
					other.CancelTime == this.CancelTime &&
					other.AckedTime == this.AckedTime &&
					other.ResetTime == this.ResetTime;
			}
			return false;
		}









		#region IRalrovoSerializable members
		public string DefaultName {
			get {
				return "AlarmPointValue";
			}
		}

		public Guid TypeId {
			get {
				// The Guid comes from the SerializationGuid attribute on this struct.
				return RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) {
			// Each attribute falls back to 0 or DateTime.MinValue when absent. The attribute names
			// must stay in step with WriteTo.
			this.State = reader.ReadValueAsAttribute<UInt32>("http://dev.vendor.example/rt2com", "state", 0U);
			this.Priority = reader.ReadValueAsAttribute<Byte>("http://dev.vendor.example/rt2com", "prior", 0);
			this.RaiseTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "raise", DateTime.MinValue);
			this.CancelTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "cancel", DateTime.MinValue);
			this.AckedTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "acked", DateTime.MinValue);
			this.ResetTime = reader.ReadValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "reset", DateTime.MinValue);

		}

		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) {
			writer.WriteValueAsAttribute<UInt32>("http://dev.vendor.example/rt2com", "state", this.State);
			writer.WriteValueAsAttribute<Byte>("http://dev.vendor.example/rt2com", "prior", this.Priority);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "raise", this.RaiseTime);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "cancel", this.CancelTime);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "acked", this.AckedTime);
			writer.WriteValueAsAttribute<DateTime>("http://dev.vendor.example/rt2com", "reset", this.ResetTime);
		}
		#endregion IRalrovoSerializable members

		/// <summary>
		/// Copies only the compared fields, so the copy equals this instance under Equals while its
		/// CommandParams and AlarmCommandUser keep their defaults.
		/// </summary>
		public AlarmPointValue Clone() {
			return new AlarmPointValue() {
				State = this.State,
				Priority = this.Priority,
				RaiseTime = this.RaiseTime,
				CancelTime = this.CancelTime,
				AckedTime = this.AckedTime,
				ResetTime = this.ResetTime
			};
		}
	}
}
