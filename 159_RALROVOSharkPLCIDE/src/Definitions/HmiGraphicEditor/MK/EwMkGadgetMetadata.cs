/*
 * Attaches to particular gadget types a function that collects the HMI links held in that gadget's
 * properties, and defines the property through which such a function is looked up. The two gauge
 * entries flatten every segment's From and To links, while the two bar-graph entries gather the
 * Value of each under-limit and over-limit entry. Each collected link is wrapped with the gadget
 * and the property it came from. The getter property resolves its value through
 * MetadataDefinition.GetValue, and the ITypedById override adds a type-id match.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using GT = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class EwMkGadgetMetadata
    {
        /// <summary>
        /// Keyed by the type id "ew_Gauge18"; the lambda is cast to the getter's delegate shape so
        /// MetadataDefinition.Create receives a value of the type the getter property declares.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        private static readonly MetadataDefinition m_HmiLinkProperties_Gauge18Metadata =
            MetadataDefinition.Create("ew_Gauge18",
            EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter, (Func<GadgetBase, EwMkExtractedLink[]>)(gadget =>
            {
                var gaugeSegments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget);
                if (gaugeSegments == null)
                {
                    // Returns null rather than an empty array when the gadget has no segment list,
                    // so callers of this getter must handle both null and empty results.
                    return null;
                }

                // Each segment yields two candidates and null ones are dropped: two segments, one
                // lacking a To link, give three extracted links. All of them carry
                // GaugeSegmentsProperty, not a per-end property.
                return gaugeSegments
                    .SelectMany(gaugeSegment => new HmiLinkBase[] { gaugeSegment.From, gaugeSegment.To })
                    .Where(hmiLink => hmiLink != null)
                    .Select(hmiLink =>
                    {
                        return new EwMkExtractedLink()
                        {
                            Target = gadget,
                            HmiLink = hmiLink,
                            HmiLinkProperty = EwMkGadgetProperties.GaugeSegmentsProperty,
                        };
                    })
                    .ToArray();
            }));

        /// <summary>
        /// Same extraction as the Gauge18 entry, registered under the type id "ew_Gauge12".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        private static readonly MetadataDefinition m_HmiLinkProperties_Gauge12Metadata =
            MetadataDefinition.Create("ew_Gauge12",
            EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter, (Func<GadgetBase, EwMkExtractedLink[]>)(gadget =>
            {
                var gaugeSegments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget);
                if (gaugeSegments == null)
                {
                    return null;
                }

                return gaugeSegments
                    .SelectMany(gaugeSegment => new HmiLinkBase[] { gaugeSegment.From, gaugeSegment.To })
                    .Where(hmiLink => hmiLink != null)
                    .Select(hmiLink =>
                    {
                        return new EwMkExtractedLink()
                        {
                            Target = gadget,
                            HmiLink = hmiLink,
                            HmiLinkProperty = EwMkGadgetProperties.GaugeSegmentsProperty,
                        };
                    })
                    .ToArray();
            }));

        /// <summary>
        /// Unlike the gauge entries, this always returns an array, which is empty when both limit
        /// lists are null or empty.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        private static readonly MetadataDefinition m_HmiLinkProperties_DynamicBarGraphMetadata =
            MetadataDefinition.Create("ew_DynamicBarGraph",
            EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter, (Func<GadgetBase, EwMkExtractedLink[]>)(gadget =>
            {
                var hmiLinks = new List<EwMkExtractedLink>();
                // Under-limit links are added before over-limit links, so the result keeps that
                // order, each list in its own enumeration order.
                var barGraphUnderLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget);
                if (barGraphUnderLimits != null)
                {
                    foreach (var item in barGraphUnderLimits)
                    {
                        // Each limit entry contributes its Value as-is, with no null filtering
                        // here, tagged with the list property it was read from.
                        hmiLinks.Add(new EwMkExtractedLink()
                        {
                            Target = gadget,
                            HmiLink = item.Value,
                            HmiLinkProperty = EwMkGadgetProperties.BarGraphUnderLimitsProperty,
                        });
                    }
                }
                var barGraphOverLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget);
                if (barGraphOverLimits != null)
                {
                    foreach (var item in barGraphOverLimits)
                    {
                        hmiLinks.Add(new EwMkExtractedLink()
                        {
                            Target = gadget,
                            HmiLink = item.Value,
                            HmiLinkProperty = EwMkGadgetProperties.BarGraphOverLimitsProperty,
                        });
                    }
                }
                return hmiLinks.ToArray();
            }));

        /// <summary>
        /// Identical extraction to the DynamicBarGraph entry, registered under the type id
        /// "ew_BipolarDynamicBarGraph".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        private static readonly MetadataDefinition m_HmiLinkProperties_BipolarDynamicBarGraphMetadata =
            MetadataDefinition.Create("ew_BipolarDynamicBarGraph",
            EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter, (Func<GadgetBase, EwMkExtractedLink[]>)(gadget =>
            {
                var hmiLinks = new List<EwMkExtractedLink>();
                var barGraphUnderLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget);
                if (barGraphUnderLimits != null)
                {
                    foreach (var item in barGraphUnderLimits)
                    {
                        hmiLinks.Add(new EwMkExtractedLink()
                        {
                            Target = gadget,
                            HmiLink = item.Value,
                            HmiLinkProperty = EwMkGadgetProperties.BarGraphUnderLimitsProperty,
                        });
                    }
                }
                var barGraphOverLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget);
                if (barGraphOverLimits != null)
                {
                    foreach (var item in barGraphOverLimits)
                    {
                        hmiLinks.Add(new EwMkExtractedLink()
                        {
                            Target = gadget,
                            HmiLink = item.Value,
                            HmiLinkProperty = EwMkGadgetProperties.BarGraphOverLimitsProperty,
                        });
                    }
                }
                return hmiLinks.ToArray();
            }));
    }

    public class EwMkGadgetMetadataProperties
    {
        /// <summary>
        /// Predicate handed to MetadataDefinition.GetValue: it is false whenever the type id is not
        /// a string, and otherwise defers to IsItem on the target.
        /// </summary>
        private static readonly Func<object, object, bool> m_IsOfType =
            (target, typeid) => typeid is string && target.IsItem((string)typeid);

        /// <summary>
        /// Defined on Type items with a null default; its initializer asks MetadataDefinition for
        /// the value stored under this same property, which is how the Create calls above become
        /// reachable. Marked Internal.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        public static readonly SimplePropertyDefinition<Func<GadgetBase, IEnumerable<EwMkExtractedLink>>> HmiLinkPropertiesGetter =
            PropertyDefinitions.DefineSimple("Metadata.HmiLinkPropertiesGetter",
                (Func<GadgetBase, IEnumerable<EwMkExtractedLink>>)null,
                x => MetadataDefinition.GetValue(x, HmiLinkPropertiesGetter), PropertyFlags.Internal);

        /// <summary>
        /// Overrides the getter for ITypedById items: the default is again null, but the lookup
        /// passes m_IsOfType so a metadata entry applies when the item matches its string type id.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ITypedById))]
        private static readonly PropertyDefinitionBase<Func<GadgetBase, IEnumerable<EwMkExtractedLink>>> m_TypedByIdHmiLinkPropertiesGetter =
            PropertyDefinitions.Override(HmiLinkPropertiesGetter,
                defaultValue: (Func<GadgetBase, IEnumerable<EwMkExtractedLink>>)null,
                initializer: x => MetadataDefinition.GetValue(x, HmiLinkPropertiesGetter, m_IsOfType));
    }
}
