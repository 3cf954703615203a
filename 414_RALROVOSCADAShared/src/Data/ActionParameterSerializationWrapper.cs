/*
 * Abstract base for action parameters. Subclasses expose a wrapped value and its type, accept new
 * values through SetValue with a bool result, and read and write themselves. The type id is looked
 * up from the runtime subclass.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	public abstract class ActionParameterSerializationWrapper :  IRalrovoSerializable
	{
		public abstract object Value { get;}
		public abstract bool SetValue(object value);
		public abstract Type WrappedValueType { get; }

		public ActionParameterSerializationWrapper()
		{
		}

		#region IRalrovoSerializable Members
		public virtual string DefaultName { get { return "execParam"; } }

		/// <summary>
		/// GetType() returns the concrete subclass, so each subclass needs its own
		/// SerializationGuid attribute for this to resolve.
		/// </summary>
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		/// <summary>
		/// Null unless a subclass overrides it.
		/// </summary>
		public virtual DateTime? Timestamp { get { return null; } }

		public abstract void ReadFrom(IReader reader);

		public abstract void WriteTo(IWriter writer);

		#endregion
	}
}
