/*
 * Gathers the property definitions that the IDE attaches to items as static fields. Most fields
 * alias shared BaseProperties definitions; the rest are defined here or override a base definition
 * for particular item types. The ItemDefinition and Definition attributes tag each field, and
 * Definition names either a CLR type or a type id string such as "project" or "deploy". Several
 * getters derive their value by walking from an item through its parents to the first item that
 * defines a definition stream path. Static fields initialize in textual order, so any field that
 * directly references another definition must stay below that field.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ApiLib;
using RALROVO.ApplicationModel.Definitions;
using System.Windows.Media.Imaging;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class ItemProperties
    {
        #region Base properties
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> IsReadonlyProperty = BaseProperties.IsReadonlyProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> IsInternalProperty = BaseProperties.IsInternalProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> NotRemovableProperty = BaseProperties.NotRemovableProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> SupportsPasteProperty = BaseProperties.SupportsPasteProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> SupportsCopyProperty = BaseProperties.SupportsCopyProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<bool> SupportsEditProperty = BaseProperties.SupportsEditProperty;

        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IDocumentContext> DocumentContext = BaseProperties.DocumentContext;

        /// <summary>
        /// The explicit cast needs BaseProperties.SelfProperty to be a
        /// GetPropertyDefinition&lt;object&gt; at runtime; otherwise it throws during static
        /// initialization, and the whole ItemProperties class becomes unusable.
        /// </summary>
        [ItemDefinition]
        [Definition]
        public static readonly GetPropertyDefinition<object> SelfProperty = (GetPropertyDefinition<object>)BaseProperties.SelfProperty;

        /// <summary>
        /// Registered for SolutionDocument. The third argument builds a new PersistentVersion(1, 0)
        /// each time it runs, rather than sharing one instance.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SolutionDocument))]
        public static readonly SimplePropertyDefinition<PersistentVersion> VersionProperty =
            new SimplePropertyDefinition<PersistentVersion>("Version", null, x => new PersistentVersion(1, 0), false, false,
                PropertyFlags.Default);
        #endregion

        #region Resource agents
        /// <summary>
        /// The MEF Export publishes this name definition under the contract name
        /// "DataPointAutogenPropertyTriggerKey", so importers of that contract receive the item
        /// name property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        [Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly SimplePropertyDefinition<string> NameProperty = BaseProperties.NameProperty;

        [ItemDefinition]
        [Definition(typeof(Item))]
        public static readonly SimplePropertyDefinition<Guid> IdProperty = BaseProperties.IdProperty;

        /// <summary>
        /// Attached to device and channel items, including their hw.server variants.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        [Definition("channel")]
        [Definition("hw.server.device")]
        [Definition("hw.server.channel")]
        public static readonly AggregablePropertyDefinition<bool> EnabledProperty = BaseProperties.EnabledProperty;
        #endregion

        #region Documents
        [ItemDefinition]
        [Definition("solution")]
        [Definition("project")]
        public static readonly SimplePropertyDefinition<string> DefinitionStreamPathProperty = BaseProperties.DefinitionStreamPathProperty;

        [ItemDefinition]
        [Definition("solution")]
        [Definition("project")]
        public static readonly GetPropertyDefinition<string> DefinitionStreamDirectoryProperty = BaseProperties.DefinitionStreamDirectoryProperty;

        /// <summary>
        /// Searches the item and its ancestors in ParentsAndSelf order and takes the first one for
        /// which DefinitionStreamPathProperty is defined. It then returns that item's
        /// DefinitionStreamDirectoryProperty. For example, if only the enclosing project qualifies,
        /// the result is the project's directory.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        public static readonly GetPropertyDefinition<string> NearestDefinitionStreamDirectoryProperty =
            PropertyDefinitions.DefineGet
                <string>("NearestDefinitionStreamDirectoryProperty"
                    , x =>
                    {
                        // Stays null when no item in the chain qualifies, which is what callers
                        // receive in that case.
                        string result = null;
                        // The cast requires the queried object to be an Item; any other object
                        // throws InvalidCastException.
                        var declaringConfigItem = ((Item)x).ParentsAndSelf().FirstOrDefault(y =>
                            DefinitionStreamPathProperty.IsDefinedFor(y));

                        if (declaringConfigItem != null)
                        {
                            result = declaringConfigItem.Get(DefinitionStreamDirectoryProperty);
                        }
                        return result;
                    });

        /// <summary>
        /// Delegates to NearestDefinitionStreamDirectoryProperty, so a project's document path
        /// equals the directory of the nearest item that defines a definition stream path. The
        /// lambda reads that field when it runs, not at initialization.
        /// </summary>
        [ItemDefinition]
        [Definition("project")]
        public static GetPropertyDefinition<string> DocumentPathProperty =
            PropertyDefinitions.DefineGet
                <string>("DocumentPath"
                    , x => NearestDefinitionStreamDirectoryProperty.Get(x)
                    );

        /// <summary>
        /// Uses the same ancestor search as NearestDefinitionStreamDirectoryProperty but returns
        /// the matching item itself, or null when none matches.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        public static readonly GetPropertyDefinition<Item> NearestDefinitionProperty =
            PropertyDefinitions.DefineGet
                <Item>("NearestDefinitionProperty"
                    , x =>
                    {
                        var declaringConfigItem = ((Item)x).ParentsAndSelf().FirstOrDefault(y =>
                            DefinitionStreamPathProperty.IsDefinedFor(y));

                        return (Item)declaringConfigItem;
                    });

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> DocumentStreamPathProperty = BaseProperties.DocumentStreamPathProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<DateTime> PersistenceStampProperty = BaseProperties.PersistenceStampProperty;

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<DateTime> StateStampProperty = BaseProperties.StateStampProperty;

        /// <summary>
        /// The default is a single empty array created once at class initialization. It is not
        /// null, so callers can enumerate it without a check.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<System.Collections.Generic.IEnumerable<string>> SubItemsPathsProperty =
            PropertyDefinitions.DefineSimple
                <System.Collections.Generic.IEnumerable<string>>("SubItemsPathsProperty", new string[] { }, null);

        /// <summary>
        /// The default is null, so a solution without a stored IDE version yields null.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<IdeVersion> IdeVersionProperty =
            PropertyDefinitions.DefineSimple
                <IdeVersion>("IdeVersionProperty", null, null);

        [ItemDefinition]
        public static readonly SimplePropertyDefinition<Lazy<IDocument>> DocumentLazyProperty =
            BaseProperties.DocumentLazyProperty;

        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IDocument> DocumentProperty = BaseProperties.DocumentProperty;

        [ItemDefinition]
        [Definition(typeof(object))]
        public static readonly SimplePropertyDefinition<Exception> LoadExceptionProperty = BaseProperties.LoadExceptionProperty;

        /// <summary>
        /// Exposes the base note definition without the ItemDefinition tag. The tagged
        /// m_NoteProperty below carries the aggregable override for Item and Parameters.
        /// </summary>
        public static readonly PropertyDefinitionBase<string> NoteProperty = BaseProperties.NoteProperty;

        [ItemDefinition]
        [Definition(typeof(Item))]
        [Definition(typeof(Parameters))]
        public static readonly PropertyDefinitionBase<string> m_NoteProperty =
            PropertyDefinitions.OverrideAggregable(BaseProperties.NoteProperty, null);
        #endregion

        #region Configurations

        [ItemDefinition]
        [Definition("configuration")]
        public static readonly PropertyDefinitionBase<bool> IsActiveConfigurationProperty = BaseProperties.IsActiveConfigurationProperty;

        [ItemDefinition]
        [Definition("configuration")]
        public static readonly PropertyDefinitionBase<bool> IsActiveConfigurationRootProperty = BaseProperties.IsActiveConfigurationRootProperty;

        [ItemDefinition]
        [Definition("configuration")]
        public static readonly SimplePropertyDefinition<PropertyDictionary> ConfigurationBackstore =
            BaseProperties.ConfigurationBackstore;

        /// <summary>
        /// Overrides SupportsCopyProperty for configuration items; the getter lambda returns false
        /// for any item it is asked about. It must remain below SupportsCopyProperty, or it would
        /// receive null.
        /// </summary>
        [ItemDefinition]
        [Definition("configuration")]
        private static readonly PropertyDefinitionBase<bool> m_SupportsCopyProperty =
            PropertyDefinitions.OverrideGet
                <bool>(SupportsCopyProperty, x => false);

        /// <summary>
        /// Marks "deploy" items as not removable by overriding NotRemovableProperty with true.
        /// </summary>
        [ItemDefinition]
        [Definition("deploy")]
        private static PropertyDefinitionBase meta10 =
            PropertyDefinitions.Override<bool>(ItemProperties.NotRemovableProperty, true);

        /// <summary>
        /// For configurations the override value is false. The condition casts the configuration's
        /// parent to Item and tests whether its TypeId is "deploy", the type that meta10 marks as
        /// not removable.
        /// </summary>
        [ItemDefinition]
        [Definition("configuration")]
        private static PropertyDefinitionBase meta11 =
            PropertyDefinitions.Override<bool>(ItemProperties.NotRemovableProperty, false, x => ((Item)((Item)x).Parent).TypeId == "deploy");

        /// <summary>
        /// Solutions override SupportsPasteProperty with false.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        private static readonly SimplePropertyDefinition<bool> m_SupportsPasteProperty =
            PropertyDefinitions.Override<bool>(SupportsPasteProperty, false);

        /// <summary>
        /// Switches SupportsEditProperty to true for code units, devices, controllers, channels,
        /// data points and terminals.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        [Definition("device")]
        [Definition("controller")]
        [Definition("channel")]
        [Definition("datapoint")]
        [Definition("terminal")]
        private static readonly SimplePropertyDefinition<bool> m_SupportsEditProperty2 =
            PropertyDefinitions.Override<bool>(SupportsEditProperty, true);
        #endregion

        /// <summary>
        /// The third argument formats the current Windows account as "domain - user". For example,
        /// UserDomainName WORK and UserName op1 give "WORK - op1".
        /// </summary>
        [ItemDefinition]
        [Definition("configuration")]
        public static readonly SimplePropertyDefinition<string> Author
            = PropertyDefinitions.DefineSimple<string>(
                "ConfigurationAuthor",
                null,
                el => $"{Environment.UserDomainName} - {Environment.UserName}");

        #region ViewModel helper properties
        /// <summary>
        /// NoSerialization keeps the overlay icon out of saved documents, so a BitmapSource is
        /// never written out.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        public static readonly SimplePropertyDefinition<BitmapSource> OverlayIconProperty =
            new SimplePropertyDefinition<BitmapSource>("OverlayIcon", null, null, false, false, PropertyFlags.NoSerialization);

        /// <summary>
        /// The interpolated name has no placeholders, so it equals the literal
        /// "CopyPasteContentProperty". The flags mark the content as semi-transient and
        /// unserialized.
        /// </summary>
        [ItemDefinition]
        public static readonly SimplePropertyDefinition<string> CopyPasteDocumentContentProperty =
            new SimplePropertyDefinition<string>($"CopyPasteContentProperty", null, null, false, false,
                PropertyFlags.SemiTransient | PropertyFlags.NoSerialization);

        /// <summary>
        /// Defaults to true for every Item and is excluded from serialization.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        public static readonly SimplePropertyDefinition<bool> SupportsAutoDocumentContentCopyProperty =
            new SimplePropertyDefinition<bool>("SupportsAutoDocumentContentCopy", true, null, false, false, PropertyFlags.NoSerialization);

        /// <summary>
        /// Defaults to true for every Item. Because of NoSerialization, a changed value is not
        /// saved with the document.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        public static readonly SimplePropertyDefinition<bool> SupportsSaveProperty =
            new SimplePropertyDefinition<bool>("SupportsSave", true, null, false, false, PropertyFlags.NoSerialization);

        /// <summary>
        /// A nullable bool whose default is null, which keeps "never set" distinct from an explicit
        /// false. It is semi-transient and is not serialized.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        [Definition("channel")]
        [Definition("hw.server.channel")]
        [Definition("terminal")]
        [Definition("terminalChannel")]
        [Definition("directory")]
        [Definition("project")]
        [Definition("configuration")]
        public static readonly SimplePropertyDefinition<bool?> IsExpandedProperty =
            PropertyDefinitions.DefineSimple<bool?>("IsExpanded", null, null,
                PropertyFlags.SemiTransient | PropertyFlags.NoSerialization);        
        #endregion
    }
}
