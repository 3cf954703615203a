/*
 * Registers property-grid metadata for three kinds of temporary property definitions: debug
 * values, ST initial values and variable flags. Each gets a display name and a grid order of 100,
 * and the debug value is also marked writable during remote debug. Its display name is built on
 * demand by ValuePropertyToController, which asks converters imported from the composition
 * container for an item reference. If none of them answers, it falls back to a GUID read out of
 * the property's name.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    internal static class PropertyGridHelpersPropertiesMetadata
    {
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ValuePropertyMetadata = MetadataDefinition.Create(
            "Temporary.Value.Debug",
            Definitions.MetadataProperties.DisplayNameGenerator,
            new Func<object, string>(p => SH.Format(
                GT._("{0} value"),
                ValuePropertyToController.Convert(p as PropertyDefinitionBase))),
            Definitions.MetadataProperties.IsWritableDuringRemoteDebug, true,
            Definitions.MetadataPropertiesDebug.HidePropertyViewResetWrapper, true,
            Definitions.MetadataProperties.PropertyGridOrder, 100);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_STValuePropertyMetadata = MetadataDefinition.Create(
            "Temporary.Value.ST",
            Definitions.MetadataProperties.DisplayName, GT._("Initial Value"),
            Definitions.MetadataProperties.PropertyGridOrder, 100);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_FlagsPropertyMetadata = MetadataDefinition.Create(
            "Temporary.Variable.Flags",
            Definitions.MetadataProperties.DisplayNameGenerator,
            new Func<object, string>(p => SH.Format(
                GT._("{0} flags"),
                ((PropertyDefinitionBase)p).Name.Split('.').Last())),
            Definitions.MetadataProperties.PropertyGridOrder, 100);
        internal class ValuePropertyToController
        {
            const string GuidRegexPattern
                = @"[0-9A-Fa-f]{8}-([0-9A-Fa-f]{4}-){3}[0-9A-Fa-f]{12}";

            /// <summary>
            /// Filled by ComposeParts in the constructor with every export under this contract
            /// name.
            /// </summary>
            [ImportMany("RALROVO.SharkPLC.IDE.Views.CodeModel."
                + "ValuePropertyToController.Converters")]
            private Lazy<Func<PropertyDefinitionBase,
                Definitions.SolutionModel.ItemReference>>[] m_Converters;
            public IEnumerable<Func<PropertyDefinitionBase,
                Definitions.SolutionModel.ItemReference>> Converters
            {
                get
                {
                    // Deferred: each enumeration reads Lazy.Value, so an export is created on
                    // first use, not at import.
                    return m_Converters.Select(lazy => lazy.Value);
                }
            }

            /// <summary>
            /// Private, so only m_Instance creates it; composition therefore runs once, on the
            /// first Convert.
            /// </summary>
            private ValuePropertyToController()
            {
                var container = GlobalContext.Container;
                container.ComposeParts(this);
            }

            public static Definitions.SolutionModel.ItemReference Convert(
                PropertyDefinitionBase prop)
            {
                Definitions.SolutionModel.ItemReference transform = null;
                // Converters are tried in import order, null entries are skipped, and the first
                // non-null reference wins.
                foreach (var converter in m_Instance.Value.Converters
                    .Where(c => c != null))
                {
                    transform = converter(prop);
                    if (transform != null)
                        break;
                }
                // With no converter match, the GUID text from the name is passed to TryCreate,
                // possibly as null.
                return transform
                    ?? Definitions.SolutionModel.ItemReference.TryCreate(
                        ParseGuidStringFromValuePropertyName(prop));
            }

            public static string ParseGuidStringFromValuePropertyName(
                PropertyDefinitionBase prop)
            {
                if (prop == null)
                    return null;
                // Matching starts at index 21, the length of "Temporary.Value.Debug", so only text
                // after that prefix is searched and the first GUID-shaped run is returned.
                var guidMatch = m_GuidRegex.Value.Match(
                    prop.Name, "Temporary.Value.Debug".Length);
                if (guidMatch.Success)
                    return guidMatch.Value;
                return null;
            }

            private static readonly Lazy<Regex> m_GuidRegex
                = new Lazy<Regex>(() => new Regex(GuidRegexPattern));

            private static readonly Lazy<ValuePropertyToController> m_Instance
                = new Lazy<ValuePropertyToController>(
                    () => new ValuePropertyToController());
        }
    }
}
