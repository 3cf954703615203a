/*
 * Editor-side state for an enum type: it holds the underlying type reference and exposes it as a
 * temporary property shown as "Underlying Type". The getter yields default for targets that are
 * not an EnumContext. The setter assigns through ChangeProperty and then publishes a
 * property-changed event.
 */
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
	public sealed class EnumContext : TypeParametersContext
	{
		public static readonly TemporaryPropertyDefinition<TypeReference, object> UnderlyingTypeProperty =
			new TemporaryPropertyDefinition<TypeReference, object>(
				"Temporary.Enum.UnderlyingType",
				target => target is EnumContext enumTarget
					? enumTarget.UnderlyingType
					: default,
				(target, value) =>
				{
					if (target is EnumContext enumTagert)
					{
						enumTagert.UnderlyingType = value;
						ApplicationEvents.PropertyChangedEvent.Publish(enumTagert, UnderlyingTypeProperty);
					}
				},
				MetadataDefinition.Create(UnderlyingTypeProperty,
					 MetadataProperties.DisplayName, GT._("Underlying Type"))); 
		
		private static readonly PropertyDefinitionBase[] s_Properties = 
		{
			UnderlyingTypeProperty
		};

		TypeReference m_UnderlyingType;
		
		public TypeReference UnderlyingType
		{
			get => m_UnderlyingType;
			set => ChangeProperty(ref m_UnderlyingType, value);
		}

		/// <summary>
		/// Returns the static one-entry array, so every instance shares the same property list.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<PropertyDefinitionBase> VirtualProperties => s_Properties;
	}
}
