using RALROVO.SCADA.Shared;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Globalization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("B847C14E-F030-4096-BF3B-220452E20057")]
	public class ResourceReference : IRalrovoSerializable
	{
		private Uri m_Uri;
		private string m_SupportedRefType;

		/// <summary>
		/// Lower-case type names that a property must offer for both get and set before
		/// GetFirstSupportedType will pick it; the comparison is done after ToLowerInvariant.
		/// </summary>
		public static readonly System.Collections.Generic.List<string> SupportedScriptEvalTypes = new System.Collections.Generic.List<string>()
		{
			"bool",
			"int64",
			"long",
			"ulong",
			"int",
			"uint",
			"double",
			"string",
			"activestatemappings"
		};
		
		public static ResourceReference CreateFromDp(RALROVO.SCADA.Shared.Data.DataPoint dp)
		{
			if (dp == null)
			{
				throw new ArgumentNullException("dp");
			}
			if (dp.ParentProject == null)
			{
				throw new ArgumentNullException("dp.ParentProject");
			}
			return new ResourceReference(String.Format(CultureInfo.InvariantCulture, "scada://dp/{0}/{1}", dp.ParentProject.Id, dp.Id));
		}

		public static ResourceReference CreateFromDpProperty(RALROVO.SCADA.Shared.Data.DPProperty prop)
		{
			if (prop == null)
			{
				throw new ArgumentNullException("prop");
			}
			if (prop.ParentDataPoint == null)
			{
				throw new ArgumentNullException("prop.ParentDataPoint");
			}
			if (prop.ParentDataPoint.ParentProject == null)
			{
				throw new ArgumentNullException("prop.ParentDataPoint.ParentProject");
			}
			return new ResourceReference(String.Format(CultureInfo.InvariantCulture, "scada://prop/{0}/{1}/{2}", prop.ParentDataPoint.ParentProject.Id, prop.ParentDataPoint.Id, prop.Name));
		}

		/// <summary>
		/// Returns the first get type, in SupportedGetTypes order, whose lower-cased name is in
		/// SupportedScriptEvalTypes and also matches some set type case-insensitively. It returns
		/// an empty string for null input, for a property that is not a DPValueProperty, or when
		/// nothing matches. Example: if the get types are Double and String and the only set type
		/// is String, Double fails the set check and the result is "string".
		/// </summary>
		public static string GetFirstSupportedType(RALROVO.SCADA.Shared.Data.DPProperty prop)
		{
			string supportedType = string.Empty;
			if (prop != null && prop is RALROVO.SCADA.Shared.Data.DPValueProperty)
			{
				RALROVO.SCADA.Shared.Data.DPValueProperty dpValue = prop as RALROVO.SCADA.Shared.Data.DPValueProperty;

				foreach (var getType in dpValue.SupportedGetTypes)
				{
					if (SupportedScriptEvalTypes.Contains(getType.Name.ToLowerInvariant()))
					{
						foreach (var setType in dpValue.SupportedSetTypes)
						{
							if (setType.Name.ToLowerInvariant() == getType.Name.ToLowerInvariant())
							{
								supportedType = getType.Name.ToLowerInvariant();
								break;
							}
						}
						// Stops the outer loop at the first type that matches; without this break
						// a later match would overwrite it.
						if (!string.IsNullOrEmpty(supportedType))
						{
							break;
						}
					}
				}
			}
			return supportedType;
		}

		public Uri Uri
		{
			get { return m_Uri; }
		}

		public string SupportedRefType
		{
			get { return m_SupportedRefType; }
			set { m_SupportedRefType = value; }
		}

		public ResourceReference()
		{

		}

		public ResourceReference(string uri)
			:this( uri, string.Empty )
		{

		}

		/// <summary>
		/// A null or empty string leaves the URI null, which every Get… method treats as "no
		/// reference". Any other string goes to new Uri, which throws if the string is not a valid
		/// absolute URI.
		/// </summary>
		public ResourceReference(string uri, string supportedRefTypes )
		{
			if (uri != null && uri != string.Empty && uri.Length > 0)
			{
				m_Uri = new Uri(uri);
			}
			m_SupportedRefType = supportedRefTypes;
		}

		/// <summary>
		/// Returns null rather than an empty list when the reference is not a property URI of the
		/// given project. The project segment is compared as the exact text projectId.ToString()
		/// plus "/".
		/// </summary>
		public virtual System.Collections.Generic.List<Tuple<Guid,string[]>> GetDpPropertyReferencesForProject(Guid projectId)
		{
			if (m_Uri != null && m_Uri.Scheme == "scada" && m_Uri.Host == "prop" && m_Uri.Segments.Length > 3 && m_Uri.Segments[1] == projectId.ToString()+"/" )
			{
				var results = new System.Collections.Generic.List<Tuple<Guid, string[]>>();
				results.Add(Tuple.Create(new Guid(m_Uri.Segments[2].TrimEnd('/')), new string[] { m_Uri.Segments[3] }));
				return results;
			}
			return null;
		}

		public virtual string GetReferencedPropertyName()
		{
			if (m_Uri != null && m_Uri.Scheme == "scada" && m_Uri.Host == "prop" && m_Uri.Segments.Length > 3)
			{
				return m_Uri.Segments[3];
			}
			return string.Empty;
		}

		public virtual Guid GetReferencedDpId()
		{
			if (m_Uri != null && m_Uri.Scheme == "scada")
			{
				if (m_Uri.Host == "prop" || m_Uri.Host == "dp")
				{
					// Both URI forms keep the data point id in segment 2. The dp form has no
					// trailing slash there, and TrimEnd copes with either form. new Guid throws if
					// the segment is not a GUID.
					if (m_Uri.Segments.Length > 2)
					{
						return new Guid(m_Uri.Segments[2].TrimEnd('/'));
					}
				}
			}
			return Guid.Empty;
		}

		public virtual Guid GetReferencedProjectId()
		{
			if (m_Uri != null && m_Uri.Scheme == "scada")
			{
				if (m_Uri.Host == "prop" || m_Uri.Host == "dp")
				{
					// The project id is segment 1 for both hosts, for example "P/" before
					// trimming.
					if (m_Uri.Segments.Length > 1)
					{
						return new Guid(m_Uri.Segments[1].TrimEnd('/'));
					}
				}
			}
			return Guid.Empty;
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "resRef"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		/// <summary>
		/// metoda pro precteni dat z pameti
		/// </summary>
		/// <param name="reader"></param>
		public void ReadFrom(IReader reader)
		{
			// An absent or empty "uri" attribute gives a null URI, matching what the string
			// constructor does.
			string uri = reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "uri", string.Empty);
			m_Uri = string.IsNullOrEmpty(uri) ? null : new Uri(uri);
			m_SupportedRefType = reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "rt", string.Empty);
		}

		/// <summary>
		/// metoda pro ulozeni dat do pameti
		/// </summary>
		/// <param name="writer"></param>
		public void WriteTo(IWriter writer)
		{
			if (m_Uri != null)
			{
				// Writes AbsoluteUri, so the stored text is the normalized form that new Uri
				// produced, not necessarily the original string.
				writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "uri", m_Uri.AbsoluteUri, string.Empty);
			}
			writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "rt", m_SupportedRefType, string.Empty);
		}

		#endregion

		public override string ToString()
		{
			return m_Uri != null ? m_Uri.ToString() : string.Empty;
		}
}

	/// <summary>
	/// Pairs a script state id with a numeric state. It is stored as element "m" with attributes
	/// "sid" and "s", and the state defaults to 0 when missing.
	/// </summary>
	[SerializationGuid("F148BA66-2676-4213-9F21-7E3F22F83A13")]
	public struct ScriptStateToStateMapping : IRalrovoSerializable
	{
		public string StateId;
		public int State;

		public ScriptStateToStateMapping(string stateId, int state)
		{
			StateId = stateId;
			State = state;
		}

		#region IRalrovoSerializableMembers

		public string DefaultName
		{
			get { return "m"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Read strings go through InternSafe, which is applied to every string field read in
			// this file.
			StateId = RALROVO.Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "sid", string.Empty));
			State = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "s", 0);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "sid", StateId);
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "s", State);
		}
		#endregion
	}

	/// <summary>
	/// Describes one state of a script reference, with id "id", text "t" and property name "p". It
	/// is serialized under element "state", which matches the item name ScriptResourceReference
	/// uses for its "states" list.
	/// </summary>
	[SerializationGuid("8DA00FC6-CE13-4A4C-A8AF-284D82F1AA8E")]
	public struct ScriptResourceReferenceState : IRalrovoSerializable
	{
		public int Id;
		public string Text;
		public string PropertyName;

		public ScriptResourceReferenceState(int id, string text, string propertyName)
		{
			Id = id;
			this.Text = text;
			PropertyName = propertyName;
		}

		#region IRalrovoSerializableMembers

		public string DefaultName
		{
			get { return "state"; }
		}

		public void ReadFrom(IReader reader)
		{
			Id = reader.ReadValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "id", 0);
			this.Text = RALROVO.Core.Utility.StringHelper.InternSafe( reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "t", string.Empty) );
			PropertyName = RALROVO.Core.Utility.StringHelper.InternSafe( reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "p", string.Empty));
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>(ScadaConstants.CurrentNamespaceUri, "id", Id);
			writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "t", this.Text);
			writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "p", PropertyName);
		}

		#endregion

		public override string ToString()
		{
			return string.Format( "Id: {0} Text: {1} PropName: {2}", Id, Text, PropertyName );
		}
	}

	/// <summary>
	/// Binds a ResourceReference to a script-side id, a splitter string, an optional reference type
	/// and a list of states. The four-argument constructor sets the reference type to an empty
	/// string.
	/// </summary>
	[SerializationGuid("7696C511-B23E-4D08-8218-6723FD95459B")]
	public struct ScriptResourceReference : IRalrovoSerializable
	{
		public ResourceReference Reference;
		public string Id;
		public System.Collections.Generic.List<ScriptResourceReferenceState> States;
		public string Splitter;
		public string RefType;
		public ScriptResourceReference(ResourceReference reference, string id, System.Collections.Generic.List<ScriptResourceReferenceState> states, string splitter)
			: this(reference, id, states, splitter, string.Empty)
		{ 
		}

		public ScriptResourceReference(ResourceReference reference, string id, System.Collections.Generic.List<ScriptResourceReferenceState> states, string splitter, string refType)
		{
			Reference = reference;
			Id = id;
			States = states;
			Splitter = splitter;
			RefType = refType;
		}

		#region IRalrovoSerializableMembers

		public string DefaultName
		{
			get { return "r"; }
		}

		public void ReadFrom(IReader reader)
		{
			Reference = reader.ReadObject<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "resRef");
			Id = RALROVO.Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "id", string.Empty));
			Splitter = RALROVO.Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "spltr", string.Empty));
			RefType = RALROVO.Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "refType", string.Empty));
			// The reference type and the state list may be absent because WriteTo leaves them out
			// when they are empty.
			States = (System.Collections.Generic.List<ScriptResourceReferenceState>)reader.ReadListOfObjects<ScriptResourceReferenceState>(ScadaConstants.CurrentNamespaceUri, "states", "state");
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			// The resource reference, id and splitter are always written, even when they are null
			// or empty. Only refType and States are conditional.
			writer.WriteObject(ScadaConstants.CurrentNamespaceUri, "resRef", Reference);
			writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "id", Id);
			writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "spltr", Splitter);
		    if (!string.IsNullOrEmpty(RefType))
		    {
		        writer.WriteValueAsAttribute<string>(ScadaConstants.CurrentNamespaceUri, "refType", RefType);
		    }
			if( States != null && States.Count > 0 )
			{
				writer.WriteListOfObjects(ScadaConstants.CurrentNamespaceUri, "states", "state", States);
			}
		}
		#endregion
	}
}
