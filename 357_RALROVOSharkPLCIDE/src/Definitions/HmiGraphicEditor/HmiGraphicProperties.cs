using PropertyPath = RALROVO.ApplicationModel.Infrastructure.Document.PropertyPath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    #region graphic property-definitions

    /// <summary>
    /// Provides property-definitions for <see cref="GraphicFolder"/> items.
    /// </summary>
    public static class GraphicProperties
    {
        /// <summary>
        /// Gets the definition of the property that is used to store the <see cref="GraphicEditor"/>'s file-path.
        /// </summary>
        [ItemDefinition, Definition("terminal"), Definition("controller")]
        public static readonly PropertyDefinitionBase<string> DefinitionPath =
          PropertyDefinitions.DefineSimple<string>("Hmi.GraphicDefinitionPath", null, null, PropertyFlags.Required | PropertyFlags.UserAssignable);

        /// <summary>
        /// Gets the definition of the property that defines an device HMI template.
        /// </summary>
        [ItemDefinition, Definition("controller"), Definition("terminal")]
        public static readonly PropertyDefinitionBase<HmiGraphicTemplateExportInfo> DeviceTemplate =
          PropertyDefinitions.DefineAggregable<HmiGraphicTemplateExportInfo>("Hmi.GraphicDeviceTemplate", null, null, PropertyFlags.Required | PropertyFlags.UserAssignable);

        /// <summary>
        /// Gets the definition of the property that defines wether to ignore the maximum gadget limits.
        /// </summary>
        [ItemDefinition, Definition("terminal")]
        public static readonly PropertyDefinitionBase<Boolean> IgnoreGadgetLimitProperty =
          PropertyDefinitions.DefineSimple<Boolean>("Hmi.GraphicIgnoreGadgetLimit", false, null, PropertyFlags.UserAssignable | PropertyFlags.Required);

        /// <summary>
        /// Gets the definition of the property that defines wether to ignore the maximum number of pages.
        /// </summary>
        [ItemDefinition, Definition("terminal")]
        public static readonly PropertyDefinitionBase<Boolean> IgnorePageLimitProperty =
          PropertyDefinitions.DefineSimple<Boolean>("Hmi.GraphicIgnorePageLimit", false, null, PropertyFlags.UserAssignable | PropertyFlags.Required);
    }

    #endregion

    #region graphic property-metadata

    /// <summary>
    /// Provides metadata for HMI related <see cref="PropertyDefinition"/>s.
    /// </summary>
    public static class GraphicPropertiesMetadata
    {
        #region graphic menu path metadata

        /// <summary>
        /// Gets the metadata definition of the <see cref="GraphicProperties.DefinitionPath"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GraphicMenuPath = MetadataDefinition.Create
        (
          GraphicProperties.DefinitionPath,
          MetadataProperties.DisplayName, GT._("Definition Path"),
          MetadataProperties.Hint, GT._(""),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Graphic Parameters") }
        );

        #endregion

        #region device HMI template property metadata

        /// <summary>
        /// Gets the metadata definition of the <see cref="GraphicProperties.DeviceTemplate"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DeviceHmiTemplateMetadata = MetadataDefinition.Create
        (
          GraphicProperties.DeviceTemplate,
          MetadataProperties.DisplayName, GT._("Device Template"),
          MetadataProperties.Hint, GT._(""),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Graphic Parameters") }
        );

        #endregion

        #region show limit property metadata

        /// <summary>
        /// Gets the metadata definition of the <see cref="GraphicProperties.IgnoreGadgetLimitProperty"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IgnoreObjectLimitMetadata = MetadataDefinition.Create
        (
          GraphicProperties.IgnoreGadgetLimitProperty,
          MetadataProperties.DisplayName, GT._("Ignore Gadget Limit"),
          MetadataProperties.Hint, GT._("Ignore the maximum number of gadgets on a page"),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Graphic Parameters") }
        );

        /// <summary>
        /// Gets the metadata definition of the <see cref="GraphicProperties.IgnorePageLimitProperty"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IgnorePageLimitMetadata = MetadataDefinition.Create
        (
          GraphicProperties.IgnorePageLimitProperty,
          MetadataProperties.DisplayName, GT._("Ignore Page Limit"),
          MetadataProperties.Hint, GT._("Ignore the maximum number of pages"),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Graphic Parameters") }
        );

        #endregion
    }

    #endregion

    #region graphic template item property metadata

    /// <summary>
    /// Provides metadata for resolution <see cref="PropertyDefinition"/>s.
    /// </summary>
    internal static class HmiGraphicTemplateItemPropertiesResolutionMetadata
    {
        #region page resolution metadata

        /// <summary>
        /// Gets the metadata definition of the <see cref="HmiGraphicTemplateItemProperties.PageResolution"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DefaultPageResolutionMetadata = MetadataDefinition.Create
        (
          HmiGraphicTemplateItemProperties.PageResolution,
          MetadataProperties.PropertyGridOrder, 1,
          MetadataProperties.DisplayName, GT._("Page Resolution"),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Resolution") }
        );

        /// <summary>
        /// Gets the metadata definition of the <see cref="HmiGraphicTemplateItemProperties.PageWidth"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DefaultPageWidthMetadata = MetadataDefinition.Create
        (
          HmiGraphicTemplateItemProperties.PageWidth,
          MetadataProperties.PropertyGridOrder, 2,
          MetadataProperties.DisplayName, GT._("Page Width"),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Resolution") }
        );

        /// <summary>
        /// Gets the metadata definition of the <see cref="HmiGraphicTemplateItemProperties.PageHeight"/> property.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DefaultPageHeightMetadata = MetadataDefinition.Create
        (
          HmiGraphicTemplateItemProperties.PageHeight,
          MetadataProperties.PropertyGridOrder, 3,
          MetadataProperties.DisplayName, GT._("Page Height"),
          MetadataProperties.PropertyGridGroupPath, new PropertyPath { GT._("Resolution") }
        );

        #endregion
    }

    #endregion

    #region graphic state mapping classes

    /// <summary>
    /// Provides a <see cref="HmiGraphicStateMappings"/> collection for BOOL TPGs.
    /// </summary>
    [SerializationGuid("745ABBAF-64D6-4120-9B8A-90834F90B027")]
    public class HmiGraphicBoolTPGStateMappings : HmiGraphicStateMappings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HmiGraphicBoolTPGStateMappings"/> class.
        /// </summary>
        public HmiGraphicBoolTPGStateMappings()
          :
          base(StateMappingType.Value, Enumerable.Empty<HmiGraphicStateMapping>())
        {
        }

        /// <summary>
        /// Returns the <see cref="ItemReference"/> for the default item.
        /// </summary>
        /// <param name="resourcesFolder">A <see cref="Item"/> that contains the required item defined by the module key <see cref="HmiResourcesFolder.ModuleKeys.ResourcesFolder"/>.</param>
        /// <returns>The <see cref="ItemReference"/> instance for the default item.</returns>
        new public static ItemReference GetDefaultImage(Item resourcesFolder)
        {
            // BOOL and INT mappings share one default image per resources folder through the INT
            // cache.
            return HmiGraphicIntTPGStateMappings.GetDefaultImage(resourcesFolder);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HmiGraphicBoolTPGStateMappings"/> class.
        /// </summary>
        /// <param name="mappings">The other <see cref="HmiGraphicStateMappings"/>.</param>
        public HmiGraphicBoolTPGStateMappings(IEnumerable<HmiGraphicStateMapping> mappings)
          :
          base(StateMappingType.Value, mappings)
        {
            // The BOOL state values are fixed at 0 and 1, so every incoming mapping is forced to
            // non-editable, whatever the source collection said.
            foreach (HmiGraphicStateMapping mapping in m_Mappings)
            {
                if (mapping.IsValueEditable)
                {
                    mapping.IsValueEditable = false;
                }
            }
        }

        /// <summary>
        /// The states of a variable's (or a link's target's) BOOL TPG, as the property grid gives them;
        /// null when it has none or they lack the OFF (0) or ON (1) state.
        /// </summary>
        public static HmiGraphicBoolTPGStateMappings CreateFromTPG(object variable)
        {
            var states = HmiGraphicIntTPGStateMappings.CreateTPGStates(variable);
            if (states == null || !DefaultWithoutImages.All(mapping => states.Any(state => state.Value == mapping.Value)))
                return null;
            return new HmiGraphicBoolTPGStateMappings(states);
        }

        /// <summary>
        /// Reads data for this object into a serialization stream.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadFrom(IReader reader)
        {
            // The base reader fills m_Mappings first; the checks below repair the result.
            base.ReadFrom(reader);

            // Falls back to the OFF/ON defaults when fewer mappings were read than the defaults
            // hold. With the two defaults, a stream holding one mapping is replaced.
            if (m_Mappings == null || m_Mappings.Length < DefaultWithoutImages.m_Mappings.Length)
            {
                // handle cases of wrong serialization so that a value of 0 or 1 is possible
                m_Mappings = CloneContent(DefaultWithoutImages).ToArray();
            }
            else if (!DefaultWithoutImages.All(mapping => m_Mappings.Any(otherMapping => otherMapping.Value == mapping.Value)))
            {
                // handle cases of wrong serialization so that a value of 0 or 1 is possible
                m_Mappings = CloneContent(DefaultWithoutImages).ToArray();
            }

            // Read data may carry editable flags, so they are cleared again after loading,
            // matching the constructor's rule.
            foreach (HmiGraphicStateMapping mapping in m_Mappings)
            {
                if (mapping.IsValueEditable)
                {
                    mapping.IsValueEditable = false;
                }
            }
        }

        /// <summary>
        /// Gets the HMI data for this document (if any).
        /// </summary>
        /// <returns></returns>
        public TpgStateDefinition<bool>[] GetHmiData()
        {
            // on state
            HmiGraphicStateMapping onState = m_Mappings.First(mapping => mapping.Value == 1);

            // off state
            HmiGraphicStateMapping offState = m_Mappings.First(mapping => mapping.Value == 0);

            // return data
            return new[]
            {
                new TpgStateDefinition<Boolean>
                {
                    // First throws InvalidOperationException if no mapping has value 1 or 0;
                    // ReadFrom keeps both present for loaded data. The on state is always emitted
                    // first, then the off state.
                    Value = onState.Value != 0 ? true : false,
                    Name = onState.Text,
                    Color = onState.ForegroundColor
                },
                new TpgStateDefinition<Boolean>
                {
                    Value = offState.Value != 0 ? true : false,
                    Name = offState.Text,
                    Color = offState.ForegroundColor
                }
            };
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override object Clone()
        {
            // Wraps the cloned content in a new BOOL collection, so the constructor clears the
            // editable flags on the copy as well.
            return new HmiGraphicBoolTPGStateMappings(CloneContent(this));
        }

        #region default item

        /// <summary>
        /// Provides a default <see cref="HmiGraphicStateMappings"/> collection (BOOL).
        /// </summary>
        public static readonly HmiGraphicBoolTPGStateMappings DefaultWithoutImages = new HmiGraphicBoolTPGStateMappings(new[]
        {
            new HmiGraphicStateMapping { MappingType = StateMappingType.Value, Value = 0, Text = "OFF", IsValueEditable = false },
            new HmiGraphicStateMapping { MappingType = StateMappingType.Value, Value = 1, Text = "ON", IsValueEditable = false }
        });

        #endregion
    }

    /// <summary>
    /// Provides a <see cref="HmiGraphicStateMappings"/> collection for INT TPGs.
    /// </summary>
    [SerializationGuid("59A8C244-5114-4B45-B582-C195EF5590D0")]
    public class HmiGraphicIntTPGStateMappings : HmiGraphicStateMappings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HmiGraphicIntTPGStateMappings"/> class.
        /// </summary>
        public HmiGraphicIntTPGStateMappings()
          :
          base(StateMappingType.Value, Enumerable.Empty<HmiGraphicStateMapping>())
        {
        }

        #region global default images cache and locker

        /// <summary>
        /// The dictionary to keep preset default images.
        /// </summary>
        private static readonly Dictionary<ItemReference, ItemReference> m_DefaultImages = new Dictionary<ItemReference, ItemReference>();

        /// <summary>
        /// Locker object.
        /// </summary>
        private static readonly object locker = new object();

        #endregion

        /// <summary>
        /// Returns the <see cref="ItemReference"/> for the default item.
        /// </summary>
        /// <param name="resourcesFolder">A <see cref="Item"/> that contains the required item defined by the module key <see cref="HmiResourcesFolder.ModuleKeys.ResourcesFolder"/>.</param>
        /// <returns>The <see cref="ItemReference"/> instance for the default item.</returns>
        new public static ItemReference GetDefaultImage(Item resourcesFolder)
        {
            // The lookup and the creation both run under the lock, so two threads asking for the
            // same folder cannot both create a default image item.
            ItemReference item;
            lock(locker)
            {
                // The cache is keyed by the folder reference, so each resources folder gets its
                // own default image item.
                ItemReference resourcesFolderRef = resourcesFolder.GetRef();
                if(m_DefaultImages.ContainsKey(resourcesFolderRef))
                {
                    item = m_DefaultImages[resourcesFolderRef];
                }
                else
                {
                    // Runs only on the first request for a folder; later calls return the cached
                    // reference without asking the resources manager again.
                    item = HmiResourcesManager.Current.GetCreateDefaultImageItem(ImageResources.GadgetTpg, resourcesFolder);
                    m_DefaultImages[resourcesFolderRef] = item;
                }
             }
            return item;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HmiGraphicIntTPGStateMappings"/> class.
        /// </summary>
        /// <param name="mappings">The other <see cref="HmiGraphicStateMappings"/>.</param>
        public HmiGraphicIntTPGStateMappings(IEnumerable<HmiGraphicStateMapping> mappings)
          :
          base(StateMappingType.Value, mappings)
        {
        }

        /// <summary>
        /// The states of a variable's (or a link's target's) INT TPG, as the property grid gives them; null when it has none.
        /// </summary>
        public static HmiGraphicIntTPGStateMappings CreateFromTPG(object variable)
        {
            var states = CreateTPGStates(variable);
            return states == null ? null : new HmiGraphicIntTPGStateMappings(states);
        }

        internal static IList<HmiGraphicStateMapping> CreateTPGStates(object variable) =>
            Hmi.Base.StateMappingsHelpersHmi.CreateTPGStatesForPropertyGridTarget(variable is HmiLinkBase link ? link.TargetObject : variable,
                HmiGraphicStateMapping.DefaultGraphicStateDescriptionConverter, HmiGraphicStateMapping.DefaultGraphicPersistentStateDescriptionConverter);

        /// <summary>
        /// Gets the HMI data for this document (if any).
        /// </summary>
        /// <returns></returns>
        public TpgStateDefinition<ushort>[] GetHmiData()
        {
            // States are emitted highest value first. For example, values 0, 1 and 2 come out in
            // the order 2, 1, 0.
            IEnumerable<HmiGraphicStateMapping> mappings = m_Mappings.OrderByDescending(mapping => mapping.Value);
            return mappings.Select(mapping =>
            {
                // The value is cast to ushort to match the TPG state definition type.
                TpgStateDefinition<ushort> state = new TpgStateDefinition<ushort>
                {
                    Value = (ushort)mapping.Value,
                    Name = mapping.Text,
                    Color = mapping.ForegroundColor
                };
                return state;
            }).ToArray();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override object Clone()
        {
            // Copies through CloneContent, so the new collection does not share the original's
            // array.
            return new HmiGraphicIntTPGStateMappings(CloneContent(this));
        }

        #region default item

        /// <summary>
        /// Provides a default <see cref="HmiGraphicStateMappings"/> collection (INT).
        /// </summary>
        public static readonly HmiGraphicIntTPGStateMappings DefaultWithoutImages = new HmiGraphicIntTPGStateMappings(new[]
        {
            new HmiGraphicStateMapping { MappingType = StateMappingType.Value, Value = 0, Text = "OFF", IsValueEditable = false },
            new HmiGraphicStateMapping { MappingType = StateMappingType.Value, Value = 1, Text = "ON", IsValueEditable = false }
        });

        #endregion
    }

    #endregion
}
