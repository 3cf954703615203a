/*
 * Holds a list of per-module limits, each a module name with a version date and a validity date.
 * The list is read from and written to an XML file whose root element is "limitFixtures", using
 * RalrovoXmlSerializer in the license namespace. ModuleLimitFixtures serializes the list as
 * "limits" with "l" items, and each ModuleLimits writes its own three attributes.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.Core.License.Feature
{

	[SerializationGuid("C4271D09-D005-4BF3-B4F0-6B0EFBE8AB4C")]
	public class ModuleLimitFixtures : IRalrovoSerializable
	{
		private List<ModuleLimits> m_Limits;

		public ModuleLimitFixtures()
		{
			m_Limits = new List<ModuleLimits>();
		}

		/// <summary>
		/// Because ModuleLimits is a struct, the returned array holds copies, so callers cannot
		/// change the stored limits through it.
		/// </summary>
		public ModuleLimits[] GetLimits()
		{
			List<ModuleLimits> result = new List<ModuleLimits>();
			result.AddRange(m_Limits);
			return result.ToArray();
		}

		/// <summary>
		/// Writes two sample entries to path; File.Create replaces any existing file there.
		/// </summary>
		public static void SaveExample(string path)
		{
			ModuleLimitFixtures fixs = new ModuleLimitFixtures();
			fixs.m_Limits.Add(new ModuleLimits { ModuleName = "RALROVO.XXX", ModuleValidityLimit = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), ModuleVersionLimit = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc) });
			fixs.m_Limits.Add(new ModuleLimits { ModuleName = "RALROVO.YYY", ModuleValidityLimit = new DateTime(2022, 1, 1, 0, 0, 0, DateTimeKind.Utc), ModuleVersionLimit = new DateTime(2023, 1, 1, 0, 0, 0, DateTimeKind.Utc) });

			using (System.IO.FileStream stream = System.IO.File.Create(path))
			{
				var xmlWriter = new Persistence.Xml.RalrovoXmlSerializer(stream, null);
				xmlWriter.WriteRoot(Licenses.LicenseNamespace, "limitFixtures", fixs);
			}
		}

		/// <summary>
		/// The file must exist. The fixtures come back exactly as ReadRoot builds them from the
		/// "limitFixtures" root.
		/// </summary>
		public static ModuleLimitFixtures LoadFromFile(string path)
		{
			using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
			{
				var xmlReader = new Persistence.Xml.RalrovoXmlSerializer(stream, null);
				return xmlReader.ReadRoot<ModuleLimitFixtures>(Licenses.LicenseNamespace, "limitFixtures");
			}
		}

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "limitFixtures"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Starting from a fresh list means a second ReadFrom replaces the earlier entries
			// instead of appending to them. A missing "limits" element leaves the list empty.
			m_Limits = new List<ModuleLimits>();
			var limits = reader.ReadListOfObjects<ModuleLimits>(Licenses.LicenseNamespace, "limits", "l");

			if (limits != null)
			{
				m_Limits.AddRange(limits);
			}
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects(Licenses.LicenseNamespace, "limits", "l", m_Limits);
		}

#endregion
	}
	
	/// <summary>
	/// A value type with public fields; the struct is copied wherever it is passed or returned.
	/// </summary>
	[SerializationGuid("225754C4-0378-471F-8E72-92E92CD4678C")]
	public struct ModuleLimits : IRalrovoSerializable
	{
		public string ModuleName;
		public DateTime ModuleVersionLimit;
		public DateTime ModuleValidityLimit;

#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "moduleLimits"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			ModuleName = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "name", String.Empty);
			// A missing date attribute reads as DateTime.MinValue and a missing name reads as an
			// empty string.
			ModuleVersionLimit = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "versionLimit", DateTime.MinValue);
			ModuleValidityLimit = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "validityLimit", DateTime.MinValue);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "name", ModuleName);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "versionLimit", ModuleVersionLimit);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "validityLimit", ModuleValidityLimit);
		}

#endregion

		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object)")]
		public override string ToString()
		{
			// Uses the invariant culture so the text of the dates does not depend on the machine's
			// locale.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}, {2}", ModuleName, ModuleVersionLimit, ModuleValidityLimit);
		}

	}
}
