/*
 * Registers, for five gadget keys, a function that pulls the HMI links out of a gadget and returns
 * them as EwMkExtractedLink entries. Each static field passes a key,
 * EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter and a lambda to MetadataDefinition.Create.
 * The gauge lambdas read the gauge segments, and the bar graph lambdas read the under and over
 * limit lists. Every entry records the gadget, the link, and the property it came from, so callers
 * can trace each link back to its source. Each call builds a new array and shares no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
	public class EwMkGadgetMetadata_Oceanic
	{
		public EwMkGadgetMetadata_Oceanic()
		{
		}

		/// <summary>
		/// Same extraction as the Gauge8 and Gauge10 fields; only the key differs.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GadgetBase))]
		static readonly MetadataDefinition m_HmiLinkProperties_Gauge14Metadata =
			MetadataDefinition.Create("ew_Gauge14_Oceanic", EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter,
				new Func<GadgetBase, EwMkExtractedLink[]>((gadget) =>
				{
					// When the property yields null, the ?. below makes the lambda return null
					// rather than an empty array.
					IEnumerable<GaugeSegment> gaugeSegments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget);

					// Each segment is flattened to From then To, and null links are dropped. For
					// example, segment A with both links and segment B with only To gives A.From,
					// A.To, B.To.
					return gaugeSegments?.SelectMany(gaugeSegment => new HmiLinkBase[] { gaugeSegment.From, gaugeSegment.To })
						.Where(hmiLink => hmiLink != null)
						.Select(hmiLink => new EwMkExtractedLink
						{
							Target = gadget,
							HmiLink = hmiLink,
							HmiLinkProperty = EwMkGadgetProperties.GaugeSegmentsProperty
						}).ToArray();
				})
			);

		[ItemDefinition]
		[Definition(typeof(GadgetBase))]
		static readonly MetadataDefinition m_HmiLinkProperties_Gauge8Metadata =
			MetadataDefinition.Create("ew_Gauge8_Oceanic", EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter,
				new Func<GadgetBase, EwMkExtractedLink[]>((gadget) =>
				{
					IEnumerable<GaugeSegment> gaugeSegments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget);

					return gaugeSegments?.SelectMany(gaugeSegment => new HmiLinkBase[] { gaugeSegment.From, gaugeSegment.To })
						.Where(hmiLink => hmiLink != null)
						.Select(hmiLink => new EwMkExtractedLink
						{
							Target = gadget,
							HmiLink = hmiLink,
							HmiLinkProperty = EwMkGadgetProperties.GaugeSegmentsProperty
						}).ToArray();
				})
			);

		[ItemDefinition]
		[Definition(typeof(GadgetBase))]
		static readonly MetadataDefinition m_HmiLinkProperties_DynamicBarGraphMetadata =
			MetadataDefinition.Create("ew_DynamicBarGraph_Oceanic", EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter,
				new Func<GadgetBase, EwMkExtractedLink[]>((gadget) =>
				{
					// Unlike the gauge lambdas, this always returns an array, which is empty when
					// both limit lists are null or empty.
					List<EwMkExtractedLink> extractedHmiLinks = new List<EwMkExtractedLink>();

					IEnumerable<BarGraphLimit> underLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget);

					if (underLimits != null)
					{
						foreach (BarGraphLimit limit in underLimits)
						{
							// There is no null filter here, so each limit yields exactly one entry
							// whatever its Value.
							extractedHmiLinks.Add(new EwMkExtractedLink
							{
								Target = gadget,
								HmiLink = limit.Value,
								HmiLinkProperty = EwMkGadgetProperties.BarGraphUnderLimitsProperty
							});
						}
					}

					// Over limits are appended after all under limits. Two under limits and one
					// over limit give three entries: indices 0 and 1 are tagged with the under
					// property and index 2 with the over property.
					IEnumerable<BarGraphLimit> overLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget);

					if (overLimits != null)
					{
						foreach (BarGraphLimit limit in overLimits)
						{
							extractedHmiLinks.Add(new EwMkExtractedLink
							{
								Target = gadget,
								HmiLink = limit.Value,
								HmiLinkProperty = EwMkGadgetProperties.BarGraphOverLimitsProperty
							});
						}
					}

					return extractedHmiLinks.ToArray();
				})
			);

		[ItemDefinition]
		[Definition(typeof(GadgetBase))]
		static readonly MetadataDefinition m_HmiLinkProperties_BipolarDynamicBarGraphMetadata =
			MetadataDefinition.Create("ew_BipolarDynamicBarGraph_Oceanic", EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter,
				new Func<GadgetBase, EwMkExtractedLink[]>((gadget) =>
				{
					// This matches the dynamic bar graph lambda, reading the same two limit
					// properties in the same order.
					List<EwMkExtractedLink> extractedHmiLinks = new List<EwMkExtractedLink>();

					IEnumerable<BarGraphLimit> underLimits = EwMkGadgetProperties.BarGraphUnderLimitsProperty.Get(gadget);

					if (underLimits != null)
					{
						foreach (BarGraphLimit limit in underLimits)
						{
							extractedHmiLinks.Add(new EwMkExtractedLink
							{
								Target = gadget,
								HmiLink = limit.Value,
								HmiLinkProperty = EwMkGadgetProperties.BarGraphUnderLimitsProperty
							});
						}
					}

					// Over limits are collected second, so callers see all under-limit entries
					// before any over-limit entry.
					IEnumerable<BarGraphLimit> overLimits = EwMkGadgetProperties.BarGraphOverLimitsProperty.Get(gadget);

					if (overLimits != null)
					{
						foreach (BarGraphLimit limit in overLimits)
						{
							extractedHmiLinks.Add(new EwMkExtractedLink
							{
								Target = gadget,
								HmiLink = limit.Value,
								HmiLinkProperty = EwMkGadgetProperties.BarGraphOverLimitsProperty
							});
						}
					}

					return extractedHmiLinks.ToArray();
				})
			);
		
		[ItemDefinition]
		[Definition(typeof(GadgetBase))]
		static readonly MetadataDefinition m_HmiLinkProperties_Gauge10Metadata =
			MetadataDefinition.Create("ew_Gauge10_Oceanic", EwMkGadgetMetadataProperties.HmiLinkPropertiesGetter,
				new Func<GadgetBase, EwMkExtractedLink[]>((gadget) =>
				{
					// Same segment flattening as the Gauge14 field. It returns null, not an empty
					// array, when the segments property gives null.
					IEnumerable<GaugeSegment> gaugeSegments = EwMkGadgetProperties.GaugeSegmentsProperty.Get(gadget);

					return gaugeSegments?.SelectMany(gaugeSegment => new HmiLinkBase[] { gaugeSegment.From, gaugeSegment.To })
						.Where(hmiLink => hmiLink != null)
						.Select(hmiLink => new EwMkExtractedLink
						{
							Target = gadget,
							HmiLink = hmiLink,
							HmiLinkProperty = EwMkGadgetProperties.GaugeSegmentsProperty
						}).ToArray();
				})
			);
	}
}
