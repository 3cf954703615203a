/*
 * Value type stored in the TorsaRix settings property: an array of profile associations with value
 * equality, deep copy and persistence. ReadFrom turns both a missing list and an empty list into
 * null, and WriteTo writes nothing for null.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	[SerializationGuidAttribute("721197A6-1CB5-4CE4-8658-124CEFFDF52D")]
	public struct TorsaRixSettingsValue : IRalrovoSerializable
	{
		/// <summary>
		/// Its associations are null, so == treats it as equal to any value whose associations are
		/// null.
		/// </summary>
		public static readonly TorsaRixSettingsValue Empty = new TorsaRixSettingsValue();
		private ProfileAssociation[] m_Associations;

		public ProfileAssociation[] Associations { get => m_Associations; set => m_Associations = value; }

		/// <summary>
		/// Each association is copied through its own Clone, so the copy shares no association
		/// objects; a null array stays null.
		/// </summary>
		public TorsaRixSettingsValue Clone()
		{
			TorsaRixSettingsValue setVal = new TorsaRixSettingsValue();

			if (m_Associations != null)
			{
				setVal.m_Associations = new ProfileAssociation[m_Associations.Length];

				for (int i = 0; i < m_Associations.Length; i++)
					setVal.m_Associations[i] = m_Associations[i].Clone();
			}

			return setVal;
		}

		/// <summary>
		/// Equal when both arrays are null, or when they have the same length and each pair at the
		/// same index compares equal through ProfileAssociation's operators; order matters.
		/// </summary>
		public static bool operator ==(TorsaRixSettingsValue x, TorsaRixSettingsValue y)
		{
			if (x.m_Associations == null && y.m_Associations == null)
				return true;

			if (x.m_Associations == null || y.m_Associations == null)
				return false;

			if (x.m_Associations != null || y.m_Associations != null)
			{
				if (x.m_Associations.Length != y.m_Associations.Length)
					return false;

				for (int i = 0; i < x.m_Associations.Length; i++)
					if (x.m_Associations[i] != y.m_Associations[i])
						return false;
			}

			return true;
		}

		public static bool operator !=(TorsaRixSettingsValue x, TorsaRixSettingsValue y)
		{
			return (x == y) == false;
		}

		public override bool Equals(object obj)
		{
			if ((obj is TorsaRixSettingsValue) == false)
				return false;

			return (this == ((TorsaRixSettingsValue)obj));
		}

		/// <summary>
		/// Null gives 0; otherwise the element hash codes are added, so the result does not depend
		/// on their order.
		/// </summary>
		public override int GetHashCode()
		{
			if (m_Associations == null)
				return 0;

			int ret = 0;
			for (int i = 0; i < m_Associations.Length; i++)
				ret += m_Associations[i].GetHashCode();

			return ret;
		}

		public string DefaultName => "torsaRixSettingsValue";

		public void ReadFrom(IReader reader)
		{
			IList<IRalrovoSerializable> assocs = reader.ReadListOfAbstractObjects("http://dev.vendor.example/scada/hist-props", "assocs", "a", Array.Empty<object>());

			if (assocs == null || assocs.Count == 0)
			{
				m_Associations = null;
			}
			else
			{
				// Entries that are not ProfileAssociation are dropped.
				m_Associations = assocs.OfType<ProfileAssociation>().ToArray();
			}
		}

		/// <summary>
		/// The GUID taken from the SerializationGuidAttribute on this struct.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void WriteTo(IWriter writer)
		{
			if (m_Associations != null)
			{
				writer.WriteListOfAbstractObjects("http://dev.vendor.example/scada/hist-props", "assocs", "a", m_Associations);
			}
		}
	}
}
