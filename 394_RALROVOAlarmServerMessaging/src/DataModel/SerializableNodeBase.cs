/*
 * Base node for serializable configuration items. Writing stores the successors as a "children"
 * list and then subclass data through WriteToCore; reading adds the children as successors and
 * then calls ReadFromCore. Document gives the owning configuration document, or null when the
 * context is something else.
 */
using System;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
	public class SerializableNodeBase : NodeDataModel, IRalrovoSerializable
	{
		public ConfigurationDocument Document
		{
			get
			{
				if(!(Context is ConfigurationDocument))
				{
					return null;
				}
				return (ConfigurationDocument)Context;
			}
		}
		/// <summary>
		/// A fresh GUID per instance; the shown WriteTo does not store it, so a reloaded node gets
		/// a new one.
		/// </summary>
		public readonly Guid InternalId = Guid.NewGuid();

		#region IRalrovoSerializable Members
		string IRalrovoSerializable.DefaultName
		{
			get { return DefaultNameCore; }
		}

		void IRalrovoSerializable.ReadFrom(IReader reader)
		{
			// Aggregate only serves to call AddSuccessor on each read child in order; entries that
			// are not SerializableNodeBase are dropped.
			reader.ReadListOfAbstractObjects("todo", "children").
				OfType<SerializableNodeBase>().
				Aggregate(this, (th, node) =>
				{
					AddSuccessor(node);					
					return this;
				});
			// Children are read before subclass data, the same order WriteTo writes them.
			ReadFromCore(reader);
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		void IRalrovoSerializable.WriteTo(IWriter writer)
		{
			writer.WriteListOfAbstractObjects<SerializableNodeBase>("todo", "children", Successors.OfType<SerializableNodeBase>());
			WriteToCore(writer);
		}

		#endregion

		protected virtual string DefaultNameCore
		{
			get { return "todo"; }
		}

		protected virtual void ReadFromCore(IReader reader)
		{
		}
		
		protected virtual void WriteToCore(IWriter writer)
		{
		}
	}
}
