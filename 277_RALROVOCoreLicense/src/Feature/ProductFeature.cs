/*
 * A named key/value pair used as a product feature in a license. It can be serialized through
 * DataContract or through IRalrovoSerializable under the name "prodFeature".
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace RALROVO.Core.License.Feature
{
	/// <summary>
	/// DataContract covers only Key and Value. The IRalrovoSerializable path writes the same pair
	/// as the short attributes "k" and "v".
	/// </summary>
	[DataContract]
	[SerializationGuid("3E0A8724-FA3C-44BA-889A-C9F616A5DA14")]
	public class ProductFeature : IRalrovoSerializable
	{
		private string m_Key;
		private string m_Value;

		[DataMember]
		public string Key
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		[DataMember]
		public string Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		/// <summary>
		/// Key and Value stay null here until they are set or ReadFrom runs.
		/// </summary>
		public ProductFeature()
		{
		}

		public ProductFeature(string key, string value)
		{
			m_Key = key;
			m_Value = value;
		}

		public override string ToString()
		{
			// Formats as "key: value", for example "Edition: Pro".
			return String.Format("{0}: {1}", m_Key, m_Value);
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "prodFeature"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "k", m_Key);
			writer.WriteValueAsAttribute(Licenses.LicenseNamespace, "v", m_Value);
		}

		public void ReadFrom(IReader reader)
		{
			// Missing attributes read as empty strings, so a loaded feature never has a null key
			// or value.
			m_Key = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "k", String.Empty);
			m_Value = reader.ReadValueAsAttribute(Licenses.LicenseNamespace, "v", String.Empty);
		}

		#endregion
	}
}
