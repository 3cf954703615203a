/*
 * Tracks, for each unique id, the last known layout string and whether retained data must be
 * cleared, and saves that table as XML. RetainPersistenceFlags keeps a hashtable of
 * RetainPersistenceFlagsItem values keyed by id. SetFlag records a layout and marks DoClear when
 * the id is new or its layout changed, GetFlag reports the mark, and ClearFlag resets it to
 * NotRequired. Each item writes itself as two attributes, l for layout and f for flags.
 */
using System;
using System.IO;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Persistence.SerializationHelpers;


namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	#region RetainPersistenceFlags

	[SerializationGuid("22EDFF43-1E36-4CCC-BE7A-9CBA34746700")]
	public class RetainPersistenceFlagsItem : IRalrovoSerializable
	{
		string m_Layout;

		public string DefaultName => nameof(RetainPersistenceFlagsItem);

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public string Layout
		{
			get { return m_Layout; }
			set { m_Layout = value; }
		}

		RetainPersistanceAction m_Flags;
		public RetainPersistanceAction Flags
		{
			get { return m_Flags; }
			set { m_Flags = value; }
		}

		public void ReadFrom(IReader reader)
		{
			m_Layout = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "l", "");
			// A missing attribute reads as Unknown, unlike the parameterless constructor, which
			// defaults to NotRequired.
			m_Flags = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "f", RetainPersistanceAction.Unknown);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "l", m_Layout);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "f", m_Flags);
		}


		public RetainPersistenceFlagsItem() : this("", RetainPersistanceAction.NotRequired)
		{
		}

		public RetainPersistenceFlagsItem(string layout, RetainPersistanceAction flags)
		{
			m_Layout = layout;
			m_Flags = flags;
		}
	}

	public class RetainPersistenceFlags : IPersistentDocument
	{
		PersistentHashtable m_Flags = new PersistentHashtable();

		public RetainPersistenceFlags() { }

		private readonly object m_Lock = new object();

		public RetainPersistanceAction GetFlag(string uniqueId)
		{
			// An id never seen returns NotRequired, so Unknown only comes back when a stored item
			// carries it.
			var retCode = RetainPersistanceAction.Unknown;

			lock (m_Lock)
			{
				if (m_Flags.ContainsKey(uniqueId))
				{
					retCode = ((RetainPersistenceFlagsItem)m_Flags[uniqueId]).Flags;
				}
				else
				{
					retCode = RetainPersistanceAction.NotRequired;
				}
			}

			return retCode;
		}

		public void SetFlag(string uniqueId, string newLayout)
		{
			lock (m_Lock)
			{
				if (m_Flags.ContainsKey(uniqueId))
				{
					var flagItem = (RetainPersistenceFlagsItem)m_Flags[uniqueId];
					// For example, stored layout "A" with NotRequired, then SetFlag(id, "B") gives
					// DoClear, while SetFlag(id, "A") leaves the flag as it was.
					if (flagItem.Layout != newLayout)
						flagItem.Flags = RetainPersistanceAction.DoClear;
					flagItem.Layout = newLayout;
				}
				else
				{
					// A first-seen id always starts as DoClear.
					m_Flags.Add(uniqueId, new RetainPersistenceFlagsItem(newLayout, RetainPersistanceAction.DoClear));
				}
			}
		}

		public void ClearFlag(string uniqueId)
		{
			lock (m_Lock)
			{
				// Ids not in the table are ignored and no item is created.
				if (m_Flags.ContainsKey(uniqueId))
				{
					((RetainPersistenceFlagsItem)m_Flags[uniqueId]).Flags = RetainPersistanceAction.NotRequired;
				}
			}
		}

		public void LoadFrom(Stream documentData)
		{
			try
			{
				var serializer = new RalrovoXmlSerializer(documentData);

				m_Flags = serializer.ReadRoot<PersistentHashtable>("http://dev.jalmedor.eu/shark-ide-2", "RetainPersistenceFlags");
			}
			catch (Exception)
			{
			}

			// If reading throws, the previous table stays in place; only a null result is swapped
			// for an empty table, so later lookups still have a table.
			if (m_Flags == null)
			{
				m_Flags = new PersistentHashtable();
			}
		}

		public void StoreTo(Stream documentData)
		{
			var serializer = new RalrovoXmlSerializer(documentData);
			serializer.WriteRoot("http://dev.jalmedor.eu/shark-ide-2", "RetainPersistenceFlags", m_Flags);
		}
	}

	#endregion
}
