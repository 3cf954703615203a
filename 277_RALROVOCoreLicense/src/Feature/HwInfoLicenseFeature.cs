/*
 * Describes one hardware check inside a license: a WMI class name, a property name, the list of
 * allowed values and a rule for comparing them with the current machine. The feature is saved and
 * loaded through IRalrovoSerializable under the name "hwFeature". CheckAgainst asks an
 * HwInformation for every value of that property, matching the property name without regard to
 * case. It then applies the chosen rule and throws UnauthorizedAccessException when the machine
 * does not match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RALROVO.Core.License;
using RALROVO.Core.License.HwInfo;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.License.Feature
{
	/// <summary>
	/// IntersectionCount passes when at least IntersectionCount of the machine's values are in
	/// ValueSet. ExactSpecification passes only when every machine value is in ValueSet and the
	/// machine reports exactly ValueSet.Count values.
	/// </summary>
	public enum ValueSetOperationKind { IntersectionCount, ExactSpecification}

	[SerializationGuid("2F92B5C4-0EC8-4229-84A7-9A24875CA811")]
	public class HwInfoLicenseFeature : IRalrovoSerializable
	{
		private string m_Category;
		private string m_HwIdentification;
		/// <summary>
		/// The parameterless constructor leaves this null until the setter or ReadFrom assigns it;
		/// ReadFrom always assigns a list.
		/// </summary>
		private List<string> m_ValueSet;
		private int m_IntersectionCount;
		private ValueSetOperationKind m_SetOperation;

		public string Category
		{
			get { return m_Category; }
			set { m_Category = value; }
		}

		public string HwIdentification
		{
			get { return m_HwIdentification; }
			set { m_HwIdentification = value; }
		}

		public List<string> ValueSet
		{
			get { return m_ValueSet; }
			set { m_ValueSet = value; }
		}

		public int IntersectionCount
		{
			get { return m_IntersectionCount; }
			set { m_IntersectionCount = value; }
		}

		public ValueSetOperationKind SetOperation
		{
			get { return m_SetOperation; }
			set { m_SetOperation = value; }
		}

		public HwInfoLicenseFeature()
		{
		}

		public HwInfoLicenseFeature(string category, string hwIdentification)
		{
			m_Category = category;
			m_HwIdentification = hwIdentification;
			m_ValueSet = new List<string>();
		}

		public override string ToString()
		{
			return String.Format("{0} - {1}", m_Category, m_HwIdentification);
		}

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "hwFeature"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "category", m_Category);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "hwIdentification", m_HwIdentification);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "intersectionCount", m_IntersectionCount);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "setOperation", m_SetOperation);
			writer.WriteListOfValues<string>(Licenses.LicenseNamespace, "values", "v", m_ValueSet);
		}

		public void ReadFrom(IReader reader)
		{
			m_Category = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "category", String.Empty);
			m_HwIdentification = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "hwIdentification", String.Empty);
			// A missing attribute reads as int.MaxValue, so an IntersectionCount check then needs
			// an unreachable number of matches and fails.
			m_IntersectionCount = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "intersectionCount", int.MaxValue);
			m_SetOperation = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "setOperation", ValueSetOperationKind.ExactSpecification);

			// A missing value list becomes an empty set, not null.
			IList<string> values = reader.ReadListOfValues<string>(Licenses.LicenseNamespace, "values", "v");
			if (values != null)
			{
				m_ValueSet = new List<string>(values);
			}
			else
			{
				m_ValueSet = new List<string>();
			}
		}

#endregion

		internal void CheckAgainst(HwInformation hwInfo)
		{
			// The category must be a key that HwInformation.Fill stored, such as
			// "Win32_Processor". The shown FindAll returns a list, which is empty when nothing
			// matches.
			var hwInfoValue = hwInfo.FindAll(m_Category, m_HwIdentification, true);

			bool isSame = false;

			if (hwInfoValue != null)
			{
				switch (m_SetOperation)
				{
					case ValueSetOperationKind.IntersectionCount:
						isSame = CheckIntersection(hwInfoValue);
						break;

					case ValueSetOperationKind.ExactSpecification:
						isSame = CheckExactSpecification(hwInfoValue);
						break;
				}
			}

			// isSame stays false for an empty match under IntersectionCount with a positive count,
			// and for any SetOperation value the switch does not handle.
			if (!isSame)
			{
				throw new UnauthorizedAccessException(String.Format("Incorrect HW {0}-{1}", m_Category, m_HwIdentification));
			}
		}

		/// <summary>
		/// Each machine value found in ValueSet counts once per occurrence, so duplicates add up.
		/// With set {A,B}, machine values {A,A,C} and IntersectionCount 2, the count is 2 and the
		/// check passes.
		/// </summary>
		private bool CheckIntersection(IEnumerable<HwInfoValue> currentHwInfoVals)
		{
			int intersectionCount = 0;

			foreach (var info in currentHwInfoVals)
			{
				if (m_ValueSet.Contains(info.Value))
				{
					++intersectionCount;
				}
			}

			return intersectionCount >= m_IntersectionCount;
		}

		/// <summary>
		/// With set {A,B}, machine {A,B} passes and {A} fails because 1 != 2. {A,C} fails at C, and
		/// {A,A} passes because the tally of 2 equals the set size.
		/// </summary>
		private bool CheckExactSpecification(IEnumerable<HwInfoValue> currentHwInfoVals)
		{
			int currentHwInfoAmout = 0;

			foreach (var info in currentHwInfoVals)
			{
				++currentHwInfoAmout;
				if (!m_ValueSet.Contains(info.Value))
				{
					// The value given by the system is not within the value set we have.
					return false;
				}
			}

			// All the given hardware infomation is identical
			// => everything is fine, if we have as many values as we should have
			return currentHwInfoAmout == m_ValueSet.Count;
		}
	}
}
