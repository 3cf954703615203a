using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions {
	/// <summary>
	/// Contains all debug related metadata definitions.
	/// </summary>
	public static class MetadataPropertiesDebug {
		/// <summary>
		/// Compares the <paramref name="target" /> property definition with the <paramref name="typeId" />, which is supposed to be a property name.
		/// The function returns true if the name of the target property begins with the name typed into <paramref name="typeId" />.
		/// </summary>
		private static bool IsSimilarProperty(object target, object typeId) {
			// This is a prefix match, so a setting declared under a name also applies to every
			// property definition whose name extends it. Example: "Foo" matches "Foo.Bar" and
			// "FooBar".
			return target is PropertyDefinitionBase definition && typeId is string name &&
				definition.Name.StartsWith(name);
		}

		/// <summary>
		/// When this metadata property is declared for a property definition the item will not be reset when the user clicks on the reset buttons
		/// of the <see cref="PropertyViewControl" />.
		/// This enables the exclusion of individual properties of a single item.
		/// If this is decalared for a <see cref="PropertyDefinitionBase" /> the reset buttons are also not shown for child
		/// property definitions and records.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		public static readonly PropertyDefinitionBase<bool> HidePropertyViewResetWrapper = PropertyDefinitions
			.DefineSimple("Metadata.Debug.HidePropertyViewResetWrapper", false,
				x => x.GetValue(HidePropertyViewResetWrapper) || x.GetValue(HidePropertyViewResetWrapper, IsSimilarProperty),
				PropertyFlags.NoEditorNoEvents);
	}
}
