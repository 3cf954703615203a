/*
 * Holds an array of AlarmStringRecord for a data point and answers whether a given text is one of
 * them. Clone copies the array, so a stored value and a caller's copy don't share it. == compares
 * the arrays element by element and in order. WriteTo and ReadFrom persist the records as a list
 * under the names "a" and "ar".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Keeps a set of alarms strings in a data point
	/// </summary>
	[SerializationGuid("69B81F6D-F6DB-4DD5-B2CC-B33C19BCAC6B")]
	public struct AlarmStrings : IRalrovoSerializable
	{
		/// <summary>
		/// May be null. Null and a zero-length array are different under ==, but WriteTo writes
		/// nothing for either.
		/// </summary>
		public AlarmStringRecord[] AlarmStringRecords;

		/// <summary>
		/// Builds a new array of the same length and copies each record into it. A null array stays
		/// null.
		/// </summary>
		public AlarmStrings Clone() {
			AlarmStrings result = new AlarmStrings();

			if (AlarmStringRecords != null) {
				// Copy the array
				int valuesSize = AlarmStringRecords.Length;
				result.AlarmStringRecords = new AlarmStringRecord[valuesSize];

				for (int i = 0; i < valuesSize; ++i) {
					result.AlarmStringRecords[i] = AlarmStringRecords[i];
				}
			}
			else {
				result.AlarmStringRecords = null;
			}

			return result;
		}

		#region Equals / GetHashCode
		public static bool operator ==(AlarmStrings x, AlarmStrings y) {
			// Worked cases: both null gives true and one null gives false. [a,b] against [a,b]
			// gives true, and [a,b] against [a] fails the length test and gives false. [a,b]
			// against [b,a] gives false because order matters.
			if (x.AlarmStringRecords == null && y.AlarmStringRecords == null) {
				return true;
			}

			if ((x.AlarmStringRecords == null && y.AlarmStringRecords != null) ||
				(x.AlarmStringRecords != null && y.AlarmStringRecords == null)) {
				return false;
			}

			int valuesSize;
			if ((valuesSize = x.AlarmStringRecords.Length) == y.AlarmStringRecords.Length) {
				for (int i = 0; i < valuesSize; ++i) {
					if (x.AlarmStringRecords[i] != y.AlarmStringRecords[i]) {
						return false;
					}
				}
				return true;
			}

			return false;
		}

		public static bool operator !=(AlarmStrings x, AlarmStrings y) {
			return !(x==y);
		}

		public override bool Equals(object obj) {
			if (obj == null || obj.GetType() != typeof(AlarmStrings)) {
				return false;
			}

			return (this == (AlarmStrings)obj);
		}

		/// <summary>
		/// Hashes by length only, which stays consistent with ==: equal values always have equal
		/// lengths, and a null array and an empty one both hash to 0.
		/// </summary>
		public override int GetHashCode() {
			if (AlarmStringRecords != null) {
				return AlarmStringRecords.Length;
			}

			return 0;
		}
		#endregion


		#region Check AlarmString

		/// <summary>
		/// Linear scan using the record's exact Text comparison, so matching is case-sensitive. A
		/// null array gives false for any text, and a null text matches a record whose Text is
		/// null.
		/// </summary>
		public bool IsAlarm(string text)
		{
			if (AlarmStringRecords != null)
			{
				for (int i = 0; i < AlarmStringRecords.Length; ++i)
				{
					if (AlarmStringRecords[i].Text == text)
					{
						return true;
					} 
				}
			}

			return false;
		}

		#endregion

		#region IRalrovoSerializable Members
		public Guid TypeId {
			get {return SerializationGuidAttribute.GetTypeGuid(this.GetType());}
		}

		public string DefaultName
		{
			get {return "alrStrs";}
		}

		public void ReadFrom(IReader reader) {
			IList<AlarmStringRecord> alarmStringRecords = reader.ReadListOfObjects<AlarmStringRecord>(BasicDPPropertiesPlugin.Namespaces.Props, "a", "ar");

			if (alarmStringRecords != null) {
				AlarmStringRecords = alarmStringRecords.ToArray();
			} else {
				AlarmStringRecords = null;
			}
		}

		public void WriteTo(IWriter writer) {
			// Nothing is written for a null or empty array.
			if (this.AlarmStringRecords != null && this.AlarmStringRecords.Length > 0) {
				writer.WriteListOfObjects<AlarmStringRecord>(BasicDPPropertiesPlugin.Namespaces.Props, "a", "ar", this.AlarmStringRecords);
			}
		}
		#endregion
	}
}
