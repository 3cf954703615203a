/*
 * Holds a map from identifier keys to 32-bit ids and saves or loads it as an XML document.
 * LoadFrom replaces the whole content with the entries read, rebuilding each key from its escaped
 * string form with ParseNameFast. StoreTo writes each key's escaped value together with its id.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	/// <summary>
	/// Maps identifier keys to UIds and persists the map as an XML document.
	/// </summary>
	public class IdMap : Dictionary<IdMapKey, UInt32>, IPersistentDocument
	{
		#region IPersistentDocument implementation

		public void LoadFrom(Stream documentData)
		{
			try
			{
				var dz = new RalrovoXmlSerializer(documentData);
				var phd = dz.ReadRoot<PersistentHashtable<String, UInt32>>("http://dev.vendor.example/shark-ide-2", "idMap");
				// When no root is found under the first namespace, the stream is rewound and read
				// again under the second one, so documents written under either namespace can be
				// loaded.
				if (phd == null)
				{
					documentData.Position = 0;
					dz = new RalrovoXmlSerializer(documentData);
					phd = dz.ReadRoot<PersistentHashtable<String, UInt32>>("todo_namespace", "idMap");
				}
				// Any exception is only traced and never reaches the caller, including a missing
				// root under both namespaces, which makes the foreach below throw.
				Clear();
				foreach (var stringCidTuple in phd)
				{
					this.Add(new IdMapKey(ParseNameFast(stringCidTuple.Key)), stringCidTuple.Value);
				}
			}
			catch (Exception e)
			{
				CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load the id map document for the project {0}"), e.Message);
			}
		}

		private static string[] m_DefaultSeparator = new string[] { "$.$" };
		/// <summary>
		/// A leading '$' means the whole name is a '$'-wrapped list of parts joined by "$.$":
		/// "$a$.$b$" is trimmed to "a$.$b" and split into a and b. Otherwise the text before the
		/// first '$' and the text after the last '$' become separate identifiers around the middle
		/// list, so "p$x$.$y$s" gives p, [x, y] and s.
		/// </summary>
		private static CanonicalCompoundIdentifier ParseNameFast(string fullnameEscaped)
		{
			if (fullnameEscaped[0] == '$')
			{
				return CanonicalCompoundIdentifier.Create(
					fullnameEscaped.Substring(1, fullnameEscaped.Length - 2).Split(m_DefaultSeparator, StringSplitOptions.RemoveEmptyEntries), false);
			}
			else
			{
				int firstEscapePos = fullnameEscaped.IndexOf('$');
				int lastEscapePos = fullnameEscaped.LastIndexOf('$');

				return CanonicalCompoundIdentifier.Create(
					CanonicalIdentifier.Create(fullnameEscaped.Substring(0, firstEscapePos)),
					CanonicalCompoundIdentifier.Create(fullnameEscaped.Substring(firstEscapePos + 1, lastEscapePos - firstEscapePos - 1).Split(m_DefaultSeparator, StringSplitOptions.RemoveEmptyEntries), false),
					CanonicalIdentifier.Create(fullnameEscaped.Substring(lastEscapePos + 1, fullnameEscaped.Length - lastEscapePos - 1)), false);
			}
		}

		public void StoreTo(Stream documentData)
		{
			var ser = new RalrovoXmlSerializer(documentData);
			// Ids are written widened to UInt64, while LoadFrom reads them back as UInt32 values.
			var phd = new PersistentHashtable<String, UInt64>();
			foreach (var v in this)
			{
				phd.Add(v.Key.Item1.EscapedValue, v.Value);
			}
			ser.WriteRoot("http://dev.vendor.example/shark-ide-2", "idMap", phd);
		}
		#endregion
	}

}
