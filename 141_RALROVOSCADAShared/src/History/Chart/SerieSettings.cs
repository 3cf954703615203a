/*
 * Abstract base for per-series settings. Its ReadFrom and WriteTo do nothing, so subclasses add
 * their own fields, and TypeId comes from the subclass's attribute.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History.Chart
{
	public abstract class SerieSettings : IRalrovoSerializable
	{
		#region Serialization

		public abstract string DefaultName { get; }

		public virtual void ReadFrom(IReader reader)
		{
		}

		public virtual void WriteTo(IWriter writer)
		{
		}

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		#endregion
	}
}
