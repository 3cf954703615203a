/*
 * Defines the user dataset item kind in the solution and the tree of instances stored in its
 * document. Static definition fields register the item type, its hidden deploy settings, its
 * document factory and its context menu entry with the composition framework. InstanceModel is one
 * node of the tree: the root holds per-protocol parameters keyed by protocol name, while every
 * node holds a type reference, a parent link and children. On load, each node reads itself and its
 * children recursively, queues its type name with the current serialization context and links each
 * child back to itself.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

internal static class HmiUserDataset_Item_Menu
{
    /// <summary>
    /// Shows the open-editor entry in the context menu whenever any selected context is an item of
    /// this type.
    /// </summary>
    [Menu(MenuType = MenuType.Context)] internal static readonly MenuPartDefinition
        s_Context_OpenEditorMenuItem = MenuPart.ModifyShow(SolutionMenuPaths.CM_OpenEditor,
            PredicateSources.Contexts.Any(IsItem.OfType("hmi_resources_user_dataset")));
}

/// <summary>
/// Registers metadata for the dataset item kind and for its two deploy settings.
/// </summary>
internal static class HmiUserDatasetItemMetadata
{
    [ItemDefinition]
    [Definition(typeof(Item))]
    internal static readonly MetadataDefinition s_HmiUserDataset_Item_Metadata = MetadataDefinition.Create(
        "hmi_resources_user_dataset",
        //doc type display
        MetadataProperties.PropertyGridGroupName, GT._("HMI User Dataset Properties"),
        MetadataProperties.DocumentFileExtension, "dataset",
        //icons
        MetadataProperties.Icon0,
        "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/dataPointTable_16_enabled.png",
        MetadataProperties.Icon1,
        "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/dataPointTable_32_enabled.png"
        );
    
    /// <summary>
    /// Hides a deploy setting from the property grid; this definition and the next one together
    /// cover the two deploy properties declared below.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_LastDeployPlatformKey_Metadata =
        MetadataDefinition.Create(
            HmiUserDatasetItemProperties.LastDeployTarget,
            MetadataProperties.HideInPropertyGrid, true);

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_LastDeployTarget_Metadata =
        MetadataDefinition.Create(
            HmiUserDatasetItemProperties.LastDeployPlatformKey,
            MetadataProperties.HideInPropertyGrid, true);
}

#region Item properties

/// <summary>
/// User dataset item properties
/// </summary>
public static class HmiUserDatasetItemProperties
    {
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        public static readonly PropertyDefinitionBase<ItemReference> LastDeployTarget =
        PropertyDefinitions.DefineSimple<ItemReference>(
            "HmiUserDatasetModel.LastDeployTarget", null, null,
            PropertyFlags.LocalSetting | PropertyFlags.NeverModifies);

        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        public static readonly PropertyDefinitionBase<string> LastDeployPlatformKey =
            PropertyDefinitions.DefineSimple<string>(
                "HmiUserDatasetModel.LastDeployPlatformKey", null, null, PropertyFlags.LocalSetting|PropertyFlags.ViewState|PropertyFlags.NeverModifies );

        // core item properties
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        public static readonly SimplePropertyDefinition<string> NameProperty = ItemProperties.NameProperty;

        /// <summary>
        /// Gives each item a lazily created HmiUserDataset document, built from the item on first
        /// access of the Lazy value; the following definitions reuse the shared stream path and
        /// copy-paste properties and switch on editing and automatic content copy for this item
        /// kind.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        private static readonly PropertyDefinitionBase s_DocumentLazyProperty =
            PropertyDefinitions.Override(ItemProperties.DocumentLazyProperty,
                                         (Lazy<IDocument>)null,
                                         item => new Lazy<IDocument>(() => new HmiUserDataset((Item)item)));
        //string path
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        private static readonly PropertyDefinitionBase s_DocumentStreamPathProperty =
            ItemProperties.DocumentStreamPathProperty;
        //editable
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        private static readonly PropertyDefinitionBase
            s_SupportsEditProperty = PropertyDefinitions.Override(
                ItemProperties.SupportsEditProperty, true, null);
        //copy paste document content
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        private static readonly PropertyDefinitionBase<string> s_CopyPasteDocumentContentProperty = ItemProperties.CopyPasteDocumentContentProperty;
        //auto document content copy
        [ItemDefinition]
        [Definition("hmi_resources_user_dataset")]
        private static readonly SimplePropertyDefinition<bool> s_SupportsAutoDocumentContentCopyProperty = PropertyDefinitions.Override(ItemProperties.SupportsAutoDocumentContentCopyProperty,
                                         true, null);
    }
#endregion

[SerializationGuid("CF73AEDC-0081-4E42-B2F1-210103297E0D")]
[DebuggerDisplay("Name: {Name}, Type: {TypeReference.Name}")]
public class InstanceModel : PropertyChangedNotifierBase, IRalrovoSerializable
    {
        #region Construction
        /// <summary>
        /// A new node starts as a root with the localized default name, an unresolved type, no
        /// parameters and no children.
        /// </summary>
        public InstanceModel()
        {
            Name = GT._("Instance");
            // Unresolved is neither a struct nor an instance of any kind -
            // it means "we haven't been assigned a real type yet".
            TypeReference = new TypeReference(TypeNode.UnresolvedInstance);
            IsRootNode = true;
            m_Parameters = new Dictionary<string, InstanceParameters>();
            Children = new List<InstanceModel>();
        }
        #endregion

        #region Const
        /// <summary>
        /// The map is keyed by protocol name, so a root holds at most one parameter object per
        /// protocol.
        /// </summary>
        private Dictionary<string, InstanceParameters> m_Parameters;
        private CasePreservingIdentifier m_NameIdentifier;
        private CasePreservingCompoundIdentifier m_FullNameIdentifier;
        private const string XML_InstanceParametersListKey = "parametersList";
        private const string XML_InstanceParametersKey = "parameters";
        #endregion
        public string Name { get; set; }

        public TypeReference TypeReference { get; set; }
        
        public ITypeDefinition ResolvedType { get; set; }
        public bool IsRootNode { get; set; }
        public InstanceModel Parent { get; set; }
        public List<InstanceModel> Children { get; set; }
        /// <summary>
        /// Follows Parent links up to the topmost node; a node without a parent is its own root.
        /// </summary>
        public InstanceModel RootNode => Parent?.RootNode ?? this;

        public bool IsComposed { get; set; }

        /// <summary>
        /// Depth is never assigned in this class, yet GetParentChainAndSelf relies on it equalling
        /// the number of ancestors.
        /// </summary>
        public int Depth { get; set; }

        public int Offset { get; set; }
        public int ValueIndex { get; set; }

        /// <summary>
        /// The identifier is created once from Name and then cached, so renaming the node later
        /// does not change it.
        /// </summary>
        public CasePreservingIdentifier NameIdentifier => m_NameIdentifier ??= CasePreservingIdentifier.Create(Name);

        public CasePreservingCompoundIdentifier FullNameIdentifier
        {
            get
            {
                // The full name is built by prefixing the parent's full name, so a node B under
                // root A gets A then B. The result is cached, so Parent must be set before the
                // first access.
                if (m_FullNameIdentifier is null)
                {
                    if (Parent is null)
                    {
                        m_FullNameIdentifier = CasePreservingCompoundIdentifier.Create(new[] { NameIdentifier });
                    }
                    else
                    {
                        m_FullNameIdentifier = CasePreservingCompoundIdentifier.Create(new IIdentifier[] { Parent.FullNameIdentifier, NameIdentifier });
                    }
                }

                return m_FullNameIdentifier;
            }
        }

        // --------------
        // Parameter API
        // --------------

        /// <summary>Returns the parameters for a specific protocol, or null.</summary>
        public InstanceParameters GetParameters(Protocol protocol)
        {
            // Only root nodes own parameters; the lookup uses the protocol name and returns null
            // when nothing is stored for it.
            if (!IsRootNode)
            {
                throw new InvalidOperationException("Only the root node carries parameters.");
            }

            if (protocol is null)
            {
                throw new ArgumentNullException(nameof(protocol));
            }

            return m_Parameters.TryGetValue(protocol.Name, out InstanceParameters p) ? p : null;
        }

        /// <summary>
        /// Convenience typed accessor: returns the first stored parameter
        /// object of type TParameters, otherwise null.
        /// </summary>
        public TParameters GetSpecificParameters<TParameters>() where TParameters : InstanceParameters
        {
            // Picks the first value of the requested type in dictionary enumeration order, or null
            // if there is none.
            return m_Parameters.Values.OfType<TParameters>().FirstOrDefault();
        }

        /// <summary>Stores parameters for the protocol the object reports via DefiningProtocol.</summary>
        public void SetParameters<TParameters>(TParameters parameters) where TParameters : InstanceParameters
        {
            if (!IsRootNode)
            {
                throw new InvalidOperationException("Only the root node carries parameters.");
            }
            // Replaces any existing entry that has the same protocol name.
            m_Parameters[parameters.DefiningProtocol.Name] = parameters;
        }

        public IEnumerable<InstanceParameters> DefinedParameters => m_Parameters.Values;

        // Serialization
        public string DefaultName => "instanceNode";
        /// <summary>
        /// The serialization type id comes from the SerializationGuid attribute of the runtime
        /// type.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());
        public void ReadFrom(IReader reader)
        {
            // A missing Name attribute yields null, and a missing IsRootNode attribute yields
            // false.
            Name = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "Name", default(string));
            IsRootNode = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsRootNode", false);
            // TypeReference is read as a nested object before its name is resolved.
            TypeReference = reader.ReadObject<TypeReference>("http://dev.vendor.example/shark-ide-2", "TypeReference");

            // Loaded XML may carry a canonical name OR a friendly alias.
            // Resolution is deferred to the serialization context; for
            // unknown names the TypeReference becomes Unresolved.
            DatasetSerializationContext.Current?.DeferResolve(TypeReference.Name, node =>
            {
                TypeReference = TypeReference.WithTarget(node);
            });

            if (IsRootNode)
            {
                IEnumerable<InstanceParameters> parameters = reader
                    .ReadListOfAbstractObjects(
                        "http://dev.vendor.example/shark-ide-2",
                        XML_InstanceParametersListKey,
                        XML_InstanceParametersKey)
                    .Cast<InstanceParameters>();

                // Parameters are read only for roots, and two stored entries with the same
                // protocol name make ToDictionary throw.
                m_Parameters =
                    parameters
                        .ToDictionary(p => p.DefiningProtocol.Name);
            }

            Children = (List<InstanceModel>)reader.ReadListOfObjects<InstanceModel>("http://dev.vendor.example/shark-ide-2", "Children", "child");
            // Children are read recursively and each one gets its Parent set here, while Depth is
            // left unchanged.
            foreach (InstanceModel child in Children)
            {
                child.Parent = this;
            }
        }
        public void WriteTo(IWriter writer)
        {
            // Attributes are written before nested objects, in the same order that ReadFrom reads
            // them.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "Name", Name);

            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsRootNode", IsRootNode);

            writer.WriteObject("http://dev.vendor.example/shark-ide-2", "TypeReference", TypeReference);

            // Writing mirrors reading: parameters are written only for roots, then all children
            // follow.
            if (IsRootNode)
            {
                writer.WriteListOfAbstractObjects(
                    "http://dev.vendor.example/shark-ide-2", XML_InstanceParametersListKey, XML_InstanceParametersKey,
                    m_Parameters.Values);
            }

            writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", "Children", "child", Children);
        }

        public InstanceModel Clone()
        {
            // Each parameter object is deep copied through its own Clone and keyed again by its
            // protocol name.
            Dictionary<string, InstanceParameters> cloneParameters = m_Parameters.Values
                .Select(p => p.Clone()).ToDictionary(p => p.DefiningProtocol.Name);

            // The copy gets the same TypeReference value and, through the constructor, starts with
            // no parent and an empty child list.
            InstanceModel cloneModel = new()
            {
                m_Parameters = cloneParameters,
                Name = Name,
                TypeReference = TypeReference,
                IsRootNode = IsRootNode
            };
            return cloneModel;
        }

        public static InstanceModel[] GetParentChainAndSelf(InstanceModel model)
        {
            if (model == null)
            {
                // A null node yields an empty array rather than null.
                return Array.Empty<InstanceModel>();
            }

            // The array is sized from Depth and filled from the end, so the root lands at index 0;
            // for a node at depth 2 the result is root, parent, node.
            InstanceModel[] result = new InstanceModel[model.Depth + 1];

            int index = model.Depth;

            InstanceModel current = model;
            
            while(current != null)
            {
                result[index] = current;

                current = current.Parent;

                index--;
            }

            return result;
        }
    }
