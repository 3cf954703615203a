/*
 * Holds the id of an alarm server settings value, with value equality on that id and persistence
 * as a single element through the serialization interfaces.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[SerializationGuid("9CE7E9D0-5200-42C5-B38B-E45C9FD10CB8")]
	public struct AlarmServerSettingsValue : IRalrovoSerializable
	{
		public static readonly AlarmServerSettingsValue Empty = new AlarmServerSettingsValue(string.Empty);

		public string Id;

		public AlarmServerSettingsValue(string alarmId)
		{
			Id = alarmId;
		}

		public override string ToString()
		{
			return $"Id: {Id}";
		}

		/// <summary>
		/// Compares ids by string value, so two values with id "a" are equal; a default instance
		/// (id null) is not equal to Empty (id empty).
		/// </summary>
		public static bool operator ==(AlarmServerSettingsValue x, AlarmServerSettingsValue y)
		{
			return x.Id == y.Id;
		}

		public static bool operator !=(AlarmServerSettingsValue x, AlarmServerSettingsValue y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is AlarmServerSettingsValue))
			{
				return false;
			}
			return this == (AlarmServerSettingsValue)obj;
		}

		public override int GetHashCode()
		{
			return Id?.GetHashCode() ?? 0;
		}

		public string DefaultName
		{
			get
			{
				return "alrServSettingsValue";
			}
		}

		public void ReadFrom(IReader reader)
		{
			Id = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/basic-props", "id", string.Empty);
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		/// <summary>
		/// A null id writes nothing, and ReadFrom then falls back to an empty string.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
			if (Id != null)
			{
				writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "id", Id);
			}
		}
	}
}
