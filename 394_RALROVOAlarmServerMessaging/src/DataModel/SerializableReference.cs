/*
 * Serializable pointer to a node. Setting Reference also records the target's InternalId. A normal
 * write stores the target object itself under "ref", while in copy mode only the GUID is written
 * and read back, leaving the target object unset.
 */
using System;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class SerializableReference : IRalrovoSerializable
	{
		#region Reference
		NodeDataModel m_Reference;
		public NodeDataModel Reference
		{
			get
			{
				return this.m_Reference;
			}
			set
			{
				// Null or non-serializable targets record Guid.Empty.
				if(value is SerializableNodeBase)
				{
					m_ReferencedInternalId = ((SerializableNodeBase)(object)value).InternalId;
				}
				else
				{
					m_ReferencedInternalId = Guid.Empty;
				}
				m_Reference = value;
			}
		}
		#endregion

		internal Guid m_ReferencedInternalId;

		#region IRalrovoSerializable Members
		public string DefaultName
		{
			get { return "ref"; }
		}

		public void ReadFrom(IReader reader)
		{
			if (CopyHelper.IsCopying(reader))
			{
				// Only the id is restored here; Reference is not set by this path.
				m_ReferencedInternalId = reader.ReadValueAsAttribute<Guid>("todo", "ref", Guid.Empty);
				return;
			}
			Reference = (NodeDataModel)reader.ReadAbstractObjectProperty("todo", "ref");
		}
		public Guid TypeId
		{
			// Throws on every access.
			get { throw new NotSupportedException(); }
		}

		public void WriteTo(IWriter writer)
		{
			if(CopyHelper.IsCopying(writer))
			{
				writer.WriteValueAsAttribute<Guid>("todo", "ref", m_ReferencedInternalId);
				return;
			}

			// Null or non-serializable targets produce no "ref" entry.
			if (Reference is SerializableNodeBase)
			{
				writer.WriteAbstractObjectProperty("todo", "ref", (IRalrovoSerializable)Reference);
			}
		}
		#endregion

	}
}
