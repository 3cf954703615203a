/*
 * Overrides standard item properties for saved-variable items. A "savedvarsgroup" cannot be
 * removed. A "savedvarscollection" gets a new SavedVariablesDocument as its document and a fixed
 * string as its document stream path.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Properties definitions for savedvarscollection.
	/// </summary>
	public static class SavedVariablesProperties
    {
        [ItemDefinition, Definition("savedvarsgroup")]
        static PropertyDefinitionBase groupNotRemovableProperty = PropertyDefinitions.Override<bool>(ItemProperties.NotRemovableProperty, true);

		[ItemDefinition, Definition("savedvarscollection")]
        public readonly static PropertyDefinitionBase<IDocument> DocumentProperty =
            PropertyDefinitions.OverrideSimple<IDocument>(ItemProperties.DocumentProperty, null,
                x => new SavedVariablesDocument());

		/// <summary>
		/// The lambda returns the same constant for every collection.
		/// </summary>
		[ItemDefinition, Definition("savedvarscollection")]
		public readonly static SimplePropertyDefinition<string> DocumentStreamPathProperty = PropertyDefinitions.OverrideSimple<string>(ItemProperties.DocumentStreamPathProperty, null,
			x => "pokus");
	}
}
