namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	public abstract partial class PropertyDefinitionBase
	{
		/// <summary>Whether any of the given flags is set on this property.</summary>
		public bool HasAnyFlag(PropertyFlags flags)
		{
			return (Flags & flags) != 0;
		}

		/// <summary>Whether the property takes part in serialization (<see cref="PropertyFlags.Serializable"/>).</summary>
		public bool IsSerializable()
		{
			return HasAnyFlag(PropertyFlags.Serializable);
		}
	}
}
