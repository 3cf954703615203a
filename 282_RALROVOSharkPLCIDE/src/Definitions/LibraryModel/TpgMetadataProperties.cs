/*
 * Defines an array of PersistentStateDescription as a serializable, temporary metadata property on
 * library elements and marks it hidden in the property grid. It also wraps the property as an
 * advanced temporary property, with a default generator that finds the library element behind any
 * target. When the target is a different object, the value found on that element, or else the
 * definition default, is stored on the original target. Later reads on that target then return the
 * stored value directly.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;


namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// The property is flagged both temporary and serializable, so it is written out with the
    /// metadata.
    /// </summary>
    public static class MetadataPropertiesTpg
    {
        /// <summary>
        /// Descriptors for device TPG
        /// </summary>
        [ItemDefinition, Definition(typeof(RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata))]
        public static readonly PropertyDefinitionBase<PersistentStateDescription[]> TpgStateDescriptions = PropertyDefinitions.DefineSimple<PersistentStateDescription[]>(
            "Library.Metadata.TpgStateDescriptions",
            null, null,
            PropertyFlags.TemporaryObject | PropertyFlags.Serializable);
    }

    internal static class MetadataPropertiesTpgMetadata
    {
        /// <summary>
        /// Attaches HideInPropertyGrid with the value true to the TPG property, keeping it out of
        /// the property grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetadataRelatedMetadata = MetadataDefinition.Create(
            MetadataPropertiesTpg.TpgStateDescriptions, 
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.HideInPropertyGrid, true);
    }

    public static class TemporaryPropertiesTpg
    {
        /// <summary>
        /// GetDefaultTpgStateDescriptions supplies the value when the target has none stored.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<RALROVO.SharkPLC.IDE.Definitions.CodeModel.PersistentStateDescription[]> TpgStateDescriptions = AdvancedTemporaryProperty<RALROVO.SharkPLC.IDE.Definitions.CodeModel.PersistentStateDescription[]>.Create("Metadata", MetadataPropertiesTpg.TpgStateDescriptions, GetDefaultTpgStateDescriptions, true, false);

        private static RALROVO.SharkPLC.IDE.Definitions.CodeModel.PersistentStateDescription[] GetDefaultTpgStateDescriptions(object originalTarget)
        {
            RALROVO.SharkPLC.Compiler.STLib.LibraryElement target = GetLibraryElement(originalTarget);

            RALROVO.SharkPLC.IDE.Definitions.CodeModel.PersistentStateDescription[] defaultValue = default(RALROVO.SharkPLC.IDE.Definitions.CodeModel.PersistentStateDescription[]);
            if (target != null)
            {
                // The value is read without the default generator, so this lookup does not run
                // GetDefaultTpgStateDescriptions again.
                defaultValue = TpgStateDescriptions.GetWithoutDefaultValueGenerator(target);
                if (defaultValue == null)
                    defaultValue = MetadataPropertiesTpg.TpgStateDescriptions.DefaultValue;

                // The value is stored only on a target that differs from the element, so an
                // element's own value is never overwritten by its own lookup.
                if (!object.ReferenceEquals(target, originalTarget))
                {
                    ((PropertyDefinitionBase<RALROVO.SharkPLC.IDE.Definitions.CodeModel.PersistentStateDescription[]>)TpgStateDescriptions).Set(originalTarget, defaultValue);
                }
                return defaultValue;
            }
            // If no element can be resolved, the definition default is returned and nothing is
            // stored.
            return MetadataPropertiesTpg.TpgStateDescriptions.DefaultValue;
        }

        public static RALROVO.SharkPLC.Compiler.STLib.LibraryElement GetLibraryElement(object target)
        {
            if (target == null)
                return null;

            if (target is RALROVO.SharkPLC.Compiler.STLib.LibraryElement libraryElement)
            {
                return libraryElement;
            }
            // Any other target is resolved through the handler registered as
            // "LibraryElementSource"; if the result is not a LibraryElement, the cast gives null.
            return RALROVO.SharkPLC.IDE.Definitions.AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, "LibraryElementSource").GetGetTarget(target) as RALROVO.SharkPLC.Compiler.STLib.LibraryElement;
        }
    }
}
