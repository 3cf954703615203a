using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PropertyExtensions = RALROVO.Core.Extensions.PropertyExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Parameters of task exporting template for EwMk.
    /// </summary>
    public class EwMkDisplayTemplateExportParameters : BuildHmiTemplateBaseBundleParameters<HmiGraphicTemplate, GraphicalConnectionInfoStorage>, IDisposable
    {
        /// <summary>
        /// The connection profile.
        /// </summary>
        public ConnectionProfile ConnectionProfile { get; private set; }
        /// <summary>
        /// The RalrovoHmiTool working directory.
        /// </summary>
        /// <remarks>
        /// Can be null only if IsExportRequest is false;
        /// </remarks>
        public DirectoryInfo WorkingDirectory { get; set; }

        /// <summary>
        /// The hmi transfer link list.
        /// </summary>
        private readonly Dictionary<object, List<EwMkExtractedLink>> m_GadgetExtractedLinksDictionary;

        public EwMkDisplayTemplateExportParameters(Item targetDevice, HmiGraphicTemplate targetTemplate, DeployPlatformsModel.DeployPlatformRegistration deployPlatform, TaskBundleParameters parentParameters)
            : base(targetDevice, targetTemplate, deployPlatform, parentParameters)
        {
            ConnectionProfile = new ConnectionProfile();
            m_GadgetExtractedLinksDictionary = new Dictionary<object, List<EwMkExtractedLink>>();
        }

        /// <summary>
        /// Registers the connection.
        /// </summary>
        public override void RegisterConnection(Item device, HmiConnectionData connectionData)
        {
            ItemReference deviceReference = device.GetRef();

            lock (m_MainLock)
            {
                GraphicalConnectionInfoStorage connection = GetConnectionStorage(deviceReference);
                if (connection is null)
                {
                    // The running count is taken inside the lock, so each new storage gets a
                    // distinct index equal to its insertion order: the first device gets 0, the
                    // second 1.
                    GraphicalConnectionInfoStorage storage = new GraphicalConnectionInfoStorage(connectionData, ConnectionProfile, m_Connections.Count);
                    m_Connections.Add(deviceReference, storage);
                    // Registering a device only succeeds once; a second call for the same device
                    // reference falls out of the lock and throws.
                    return;
                }
            }

            throw new Exception(); // shall never happens
        }

        /// <summary>
        /// Add or update the extracted link hmi offset data.
        /// </summary>
        public void AddUpdateExtractedLinkHmiOffsetData(EwMkExtractedLink extractedLink)
        {
            object target = extractedLink.Target;

            // Links without a target are dropped silently, so they can never be found by a later
            // lookup.
            if (target == null)
                return;

            // The dictionary is keyed by target reference, and nothing here locks it, so
            // concurrent callers can race on the first insert for a target.
            if(!m_GadgetExtractedLinksDictionary.ContainsKey(target))
            {
                m_GadgetExtractedLinksDictionary.Add(target, new List<EwMkExtractedLink>());
            }

            var extractedLinksList = m_GadgetExtractedLinksDictionary[target];
            AddUpdateExtractedLink(extractedLinksList, extractedLink);
        }

        /// <summary>
        /// Get the extracted link that matches all the parameters.
        /// </summary>
        /// <param name="extractedLinksList">Extracted links list.</param>
        /// <param name="target">Target of hmi links.</param>
        /// <param name="hmiLink">HmiLink.</param>
        /// <param name="property">Property definition.</param>
        /// <returns>Extracted link.</returns>
        private static EwMkExtractedLink? ExtractedLinkMatch(List<EwMkExtractedLink>? extractedLinksList, object target, HmiLinkBase? hmiLink, PropertyDefinitionBase property)
        {
            if (extractedLinksList == null)
                return null;

            // For a property typed PropertyDefinitionBase<HmiLinkBase> the HmiLink is ignored, so
            // one entry per target and property; for other properties the link must also match by
            // equality.
            return extractedLinksList.Where(l => l.Target == target)
                                     .Where(l => l.HmiLinkProperty == property)
                                     .Where(l => l.HmiLinkProperty is PropertyDefinitionBase<HmiLinkBase> || l.HmiLink == hmiLink)
                                     .FirstOrDefault();
        }

        /// <summary>
        /// Add or update the extracted link in the extracted links list.
        /// </summary>
        /// <param name="extractedLinksList">Extracted links list.</param>
        /// <param name="extractedLink">Extracted link.</param>
        private static void AddUpdateExtractedLink(List<EwMkExtractedLink>? extractedLinksList, EwMkExtractedLink extractedLink)
        {
            var matchingExtractedLink = ExtractedLinkMatch(extractedLinksList, extractedLink.Target, extractedLink.HmiLink, extractedLink.HmiLinkProperty);

            // A match only replaces the offset data; the stored entry keeps its original Target,
            // HmiLink and property.
            if(matchingExtractedLink is null)
            {
                // When the list is null ExtractedLinkMatch returns null, so this Add needs a
                // non-null list; the only caller shown always passes an existing list.
                extractedLinksList.Add(extractedLink);
            }
            else
            {
                matchingExtractedLink.HmiOffsetData = extractedLink.HmiOffsetData;
            }
        }

        /// <summary>
        /// Try to get the variable link of a property definition for a specified hmi link.
        /// <para><br/>&#xa0;</para>
        /// <i>NOTE: this method is not thread-safe because of the lack of protection of the variable <see cref="m_GadgetExtractedLinksDictionary"/>. This method must not be called from the main thread when it is possible to get non-finished values (at the end and half of the compilation progress).</i>
        /// </summary>
        /// <param name="target">Gadget or graphic editor page target.</param>
        /// <param name="hmiLink">Gadget hmi link.</param>
        /// <param name="variableLinkProperty">Property where the variable link is stored.</param>
        /// <param name="hmiOffsetData">Value of the hmi variable.</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool TryGetVariableLinkHmiOffsetData(object target, HmiLinkBase? hmiLink, PropertyDefinitionBase variableLinkProperty, out HmiOffsetData? hmiOffsetData)
        {
            hmiOffsetData = null;

            // A null target returns false, but a non-null target of an unsupported type throws
            // ArgumentException from IsTargetValid instead of returning false.
            if (!IsTargetValid(target))
                return false;

            if(m_GadgetExtractedLinksDictionary.TryGetValue(target, out var extractedLinksList))
            {
                EwMkExtractedLink? matchingExtractedLink = ExtractedLinkMatch(extractedLinksList, target, hmiLink, variableLinkProperty);

                if(matchingExtractedLink is not null)
                {
                    hmiOffsetData = matchingExtractedLink.HmiOffsetData;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get the variable link of a property definition for a specified hmi link.
        /// <para><br/>&#xa0;</para>
        /// <i>NOTE: this method is not thread-safe because of the lack of protection of the variable <see cref="m_GadgetExtractedLinksDictionary"/>. This method must not be called from the main thread when it is possible to get non-finished values (at the end and half of the compilation progress).</i>
        /// </summary>
        /// <param name="target">Gadget target.</param>
        /// <param name="hmiLink">Hmi Link</param>
        /// <param name="variableLinkProperty">Property where the variable link is stored.</param>
        /// <returns>Value of the hmi variable or null if not found.</returns>
        public HmiOffsetData? GetVariableLinkHmiOffsetData(object target, HmiLinkBase? hmiLink, PropertyDefinitionBase variableLinkProperty)
        {
            if (TryGetVariableLinkHmiOffsetData(target, hmiLink, variableLinkProperty, out HmiOffsetData? hmiOffsetData))
                return hmiOffsetData;
            else
                return null;
        }

        /// <inheritdoc cref="GetVariableLinkHmiOffsetData(object, HmiLinkBase, PropertyDefinitionBase)"/>
        public HmiOffsetData? GetVariableLinkHmiOffsetData(object target, PropertyDefinitionBase<HmiLinkBase> variableLinkProperty)
        {
            // The null link is enough here because this property type makes ExtractedLinkMatch
            // ignore the link.
            if (TryGetVariableLinkHmiOffsetData(target, null, variableLinkProperty, out HmiOffsetData? hmiOffsetData))
                return hmiOffsetData;
            else
                return null;
        }

        /// <summary>
        /// Check if the target is valid.
        /// </summary>
        /// <param name="target">Target object.</param>
        /// <exception cref="ArgumentException">Target is not valid.</exception>
        private bool IsTargetValid(object target)
        {
            if(target is null)
                return false;

            // Accepted targets are gadgets, editor pages, or an Item that IsItem recognises as an
            // hmi_graphic_template.
            if (target is IHmiGadget || target is GraphicEditorPage || target is Item editedTemplateItem && editedTemplateItem.IsItem(@"hmi_graphic_template"))
                return true;

            throw new ArgumentException(nameof(target));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // After Dispose, ConnectionProfile is null, so storages created later by
            // RegisterConnection would receive a null profile.
            ConnectionProfile = null;
        }
    }

    /// <summary>
    /// One resolved offset entry, identified by target, link and property; HmiOffsetData is filled
    /// in afterwards through AddUpdateExtractedLinkHmiOffsetData.
    /// </summary>
    public class EwMkExtractedLink
    {
        public object? Target { get; internal set; }
        public HmiLinkBase? HmiLink { get; internal set; }
        public PropertyDefinitionBase HmiLinkProperty { get; internal set; }
        public HmiOffsetData? HmiOffsetData { get; internal set; }

        public EwMkExtractedLink()
        {
        }

        /// <summary>
        /// HmiOffsetData stays null until it is assigned.
        /// </summary>
        public EwMkExtractedLink((object, HmiLinkBase?, PropertyDefinitionBase) extractedLinkTuple)
        {
            Target = extractedLinkTuple.Item1;
            HmiLink = extractedLinkTuple.Item2;
            HmiLinkProperty = extractedLinkTuple.Item3;
        }
    }
}
