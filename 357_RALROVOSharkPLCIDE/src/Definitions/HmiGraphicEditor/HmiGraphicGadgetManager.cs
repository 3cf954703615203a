using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Service to manager graphic gadget
    /// </summary>
    public sealed class HmiGraphicGadgetManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private HmiGraphicGadgetManager()
        {
            // Composition runs under the shared lock so that parallel composition into the global
            // container cannot interleave with this one; the instance is built once, when the
            // static field below is first initialised.
            lock (CompositionLock.Locker)
            {
                AttributedModelServices.ComposeParts(GlobalContext.Container, this);
            }
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static HmiGraphicGadgetManager Current { get { return m_Current; } }
        /// <summary>
        /// Eagerly created singleton; every caller shares this instance and its imported parts.
        /// </summary>
        private static readonly HmiGraphicGadgetManager m_Current = new HmiGraphicGadgetManager();

        /// <summary>
        /// The definition of the graphic gadgets
        /// </summary>
        public IEnumerable<HmiGraphicGadgetBaseDefinition> HmiGraphicGadgetDefinitions => HmiGadgetManager.Current.HmiGadgetDefinitions.OfType<HmiGraphicGadgetBaseDefinition>();

        /// <summary>
        /// Returns graphical gadget group names
        /// </summary>
        /// <param name="disaplyType">Display type instance</param>
        /// <returns></returns>
        public IEnumerable<String> GetGadgetGroupNames(HmiDisplayType disaplyType)
        {
            // The display type argument is not used, so every display type gets the same list.
            // Definitions with a null or empty category are skipped, and each category appears
            // once.
            return HmiGraphicGadgetDefinitions.Where(g => !string.IsNullOrEmpty(g.Category)).Select(g => g.Category).Distinct();
        }

        /// <summary>
        /// Get a gadgets definitions by type id
        /// </summary>
        /// <param name="typeId">Type id value</param>
        /// <returns>A gadget definition or null value</returns>
        public IEnumerable<HmiGraphicGadgetBaseDefinition> GetByTypeId(string typeId)
        {
            // Matching is case sensitive and exact, so "dateTimeIndicator" and "datetimeindicator"
            // are different ids. More than one definition may share an id, and no match yields an
            // empty sequence, not null.
            return HmiGraphicGadgetDefinitions.Where(g => g.TypeId.Equals(typeId));
        }

        /// <summary>
        /// Initializes a control definition with the default values according to the definitions
        /// </summary>
        /// <param name="targetGadget">Graphic gadget to initializes</param>
        /// <param name="excludedProperties">Excluded definitions</param>
        /// <param name="includedProperties">Included definitions</param>
        public void InitHmiGraphicGadget(GadgetBase targetGadget, IEnumerable<PropertyDefinitionBase> excludedProperties = null,
                                         IEnumerable<PropertyDefinitionBase> includedProperties = null)
        {
            if (excludedProperties == null)
            {
                excludedProperties = Enumerable.Empty<PropertyDefinitionBase>();
            }
            if (includedProperties == null)
            {
                includedProperties = Enumerable.Empty<PropertyDefinitionBase>();
            }

            // Only styleable properties flagged true in the first tuple item are kept here, unlike
            // the copy method below, which takes every styleable property.
            var explicitlyStyleable = new HashSet<PropertyDefinitionBase>(
                GadgetStyleManager.Current.GetStyleablePropertiesForGadgetType(targetGadget.TypeId).Where(p => p.Item1).Select(p => p.Item2));

            // A property is initialised when it is explicitly styleable, or when it is copyable,
            // writable, exported and defined for this gadget type. Included properties are added
            // unconditionally, then exclusions win over both.
            var propertiesWithSpecified = new HashSet<PropertyDefinitionBase>(
                HmiGadgetManager.Current.GetPropertiesWithDefaultValueGenerators()
                                       .Where(x => explicitlyStyleable.Contains(x) || (x.IsCopyable && !x.IsReadonly && 
                                                                                       !MetadataBaseProperties.DontExportProperty.Get(x) && x.IsDefinedFor(targetGadget))).Concat(includedProperties));
            
            propertiesWithSpecified.RemoveRange(excludedProperties);

            // The variable link is set before any other default, so defaults that depend on the
            // bound variable can see it.
            if (propertiesWithSpecified.Contains(GadgetProperties.VariableProperty))
            {
                propertiesWithSpecified.Remove(GadgetProperties.VariableProperty);
                if (HmiGadgetManager.Current.TryGetDefaultValueForProperty(GadgetProperties.VariableProperty, targetGadget, out object value, true))
                {
                    GadgetProperties.VariableProperty.Set(targetGadget, value);
                }
            }
            
            // Styles are applied second, after the variable and before ordinary properties, so
            // later defaults are set on a gadget that already carries its style.
            if (propertiesWithSpecified.Contains(GadgetProperties.GadgetStylesProperty))
            {
                propertiesWithSpecified.Remove(GadgetProperties.GadgetStylesProperty);
                if (HmiGadgetManager.Current.TryGetDefaultValueForProperty(GadgetProperties.GadgetStylesProperty, targetGadget, out object value, true))
                {
                    GadgetProperties.GadgetStylesProperty.Set(targetGadget, value);
                }
            }

            //Add default values on Gadget creation
            foreach (PropertyDefinitionBase prop in propertiesWithSpecified)
            {
                // A property whose default generator declines leaves its current value untouched.
                if (HmiGadgetManager.Current.TryGetDefaultValueForProperty(prop, targetGadget, out object value, true))
                {
                    prop.Set(targetGadget, value);
                }
            }
        }

        /// <summary>
        /// Initialises an existing gadget with the rest of the source properties
        /// </summary>
        /// <param name="targetGadget">The html element to initialises</param>
        /// <param name="sourceGadget">Gadget to copy properties from.</param>
        /// <param name="asDirectValues">The properties will be translated to values. Meaning link values will be stored as encoded strings</param>
        public void InitHmiGraphicGadgetFromOtherGadget(GadgetBase targetGadget, GadgetBase sourceGadget, bool asDirectValues = false)
        {
            // Every styleable property for the target type is taken here, whatever its flag, so
            // styleable values are copied even when they fail the other filters.
            var explicitlyStyleable = new HashSet<PropertyDefinitionBase>(
                GadgetStyleManager.Current.GetStyleablePropertiesForGadgetType(targetGadget.TypeId).Select(p => p.Item2));

            // The source must hold a non-default value, and both gadgets must agree to the
            // transfer. Properties left out here are later filled with defaults, not values from
            // the source.
            var properties = DefinitionManager.Current.Properties.Where(x =>
                    explicitlyStyleable.Contains(x) ||
                    x.IsCopyable &&
                    !x.IsReadonly &&
                    x.IsDefinedFor(sourceGadget) &&
                    x.IsDefinedFor(targetGadget) &&
                    !MetadataBaseProperties.DontExportProperty.Get(x) &&
                    !x.HasDefaultValue(sourceGadget) &&
                    sourceGadget.ShouldCopyPropertyToAnotherGadget(x, targetGadget, asDirectValues) &&
                    targetGadget.CanPastePropertyFromAnotherGadget(x, sourceGadget)
            ).ToList();

            // The variable is moved to the front so that it is set on the target before the
            // properties that may depend on it.
            var variableProp = properties.FirstOrDefault(p => p == GadgetProperties.VariableProperty);
            if (variableProp != null)
            {
                properties.Remove(variableProp);
                properties.Insert(0, variableProp);
            }
            
            foreach (PropertyDefinitionBase prop in properties)
            {
                var propValue = prop.Get(sourceGadget);

                // if the value is cloneable, ensure to clone it!
                // failing to do so, will result in linked properties
                // using a same property object to refer to the
                // same object from different source gadgets...
                if (propValue is ICloneable cloneable)
                    propValue = cloneable.Clone();

                prop.Set(targetGadget, propValue);
            }
            
            // The copied properties are passed as exclusions, so the defaults pass fills only what
            // the copy did not set and never overwrites copied values.
            InitHmiGraphicGadget(targetGadget, properties);
        }

        /// <summary>
        /// Extracts links from graphical gadgets
        /// </summary>
        /// <param name="gadgets">Gadgets to extract from</param>
        /// <param name="ignoreNull">Whether to ignore null links</param>
        /// <param name="ignoreInherited">Whether te ignore inherited links</param>
        /// <returns>List of links with their gadget and property</returns>
        public IEnumerable<System.Tuple<GadgetBase, HmiLinkBase, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<HmiLinkBase>>> ExtractLinksFromGraphicalGadgets(IEnumerable<GadgetBase> gadgets, bool ignoreNull=true, bool ignoreInherited=true)
        {
            foreach (var result in HmiGadgetManager.Current.ExtractLinksFromGadgets(gadgets, ignoreNull))
            {
                var actualGadget = result.Item1 as GadgetBase;
                
                // With ignoreInherited set, only links overridden on the gadget itself are
                // returned. The cast assumes every gadget handed in is a GadgetBase.
                if (!ignoreInherited || actualGadget.InheritanceInfo.GetInheritanceInfoForProperty(result.Item3) == HmiInheritance.DirectValue)
                {
                    yield return new Tuple<GadgetBase, HmiLinkBase, PropertyDefinitionBase<HmiLinkBase>>(actualGadget, result.Item2, result.Item3);
                }
            }
        }
    }
}
