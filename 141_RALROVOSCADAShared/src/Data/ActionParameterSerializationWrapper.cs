/*
 * Abstract base for serializable wrappers around a single action parameter: subclasses expose the
 * value and its type, accept new values through SetValue, and implement reading and writing.
 */
using RALROVO.Core.Persistence.Db.Serialization;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	public abstract class ActionParameterSerializationWrapper : IRalrovoSerializable
	{
		public abstract object Value
		{
			get;
		}

		public abstract bool SetValue(object value);
		public abstract Type WrappedValueType { get; }

		public virtual string DefaultName
		{
			get
			{
				return "execParam";
			}
		}

		public Guid TypeId
		{
			get
			{
				// The id comes from the SerializationGuid attribute of the concrete subclass, so
				// each subclass needs its own attribute.
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public abstract void ReadFrom(IReader reader);
		public abstract void WriteTo(IWriter writer);
	}
}
