/*
 * Provides the serialization contract shared by transforms. TypeId is looked up from the
 * SerializationGuid attribute on the concrete type, and ReadFrom and WriteTo do nothing until a
 * subclass overrides them.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Base class for all transform classes
	/// </summary>
	public abstract class TransformBase : IRalrovoSerializable
	{

		#region [IRalrovoSerializable]

		public abstract string DefaultName
		{
			get;
		}
		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		public virtual void ReadFrom(IReader reader)
		{

		}

		public virtual void WriteTo(IWriter writer)
		{

		}
		#endregion [IRalrovoSerializable]
	}
}
