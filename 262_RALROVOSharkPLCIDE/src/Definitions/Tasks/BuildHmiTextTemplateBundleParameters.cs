/*
 * Collects per-build data for an HMI text template: device connections, each numbered in
 * registration order, and, for each text gadget, the offset data registered against a link
 * property. Builders call RegisterGadgetVariable while producing output and GetGadgetVariables to
 * read back the matches for one gadget and property. Connections that cannot be written become
 * validation errors on the gadget's entry. Connections and gadget variables are guarded by
 * separate locks, so both can be filled from several threads.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.ImageParser;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Informace pro překlad a sestavení konfigurace HMI textové šablony
    /// </summary>
    public class BuildHmiTextTemplateBundleParameters : BuildHmiTemplateBaseBundleParameters<HmiTextTemplate, ConnectionInfoStorage>
    {
        /// <summary>
        /// One registration: the property a gadget variable is linked through, and its offset data.
        /// </summary>
        public struct VariableData
        {
            public PropertyDefinitionBase LinkProperty;
            public HmiOffsetData OffsetData;
        }

        /// <summary>
        /// For each gadget, holds registrations in arrival order; it is read and written only under
        /// m_GadgetVariablesLock.
        /// </summary>
        private Dictionary<IHmiTextGadget, List<VariableData>> m_GadgetVariables;
        private readonly object m_GadgetVariablesLock = new object();

        public BuildHmiTextTemplateBundleParameters(Item targetDevice, HmiTextTemplate targetTemplate, DeployPlatformRegistration deployPlatform, TaskBundleParameters parentParameters)
            : base(targetDevice, targetTemplate, deployPlatform, parentParameters)
        {
            m_GadgetVariables = new Dictionary<IHmiTextGadget, List<VariableData>>();
        }

        /// <summary>
        /// Zaregistruje připojení koncového zařízení
        /// </summary>
        public override void RegisterConnection(Item device, HmiConnectionData connectionData)
        {
            ItemReference deviceRef = device.GetRef();
            lock (m_MainLock)
            {
                // A second registration for the same device throws, so each device holds exactly
                // one connection.
                if (GetConnectionStorage(deviceRef) != null)
                    throw new System.Exception();

                // The index is the count taken before adding, so the first device gets 0, the
                // second gets 1, and so on.
                var conInfo = new ConnectionInfoStorage(connectionData, m_Connections.Count);
                m_Connections.Add(deviceRef, conInfo);
            }
        }

        public void RegisterGadgetVariable(IHmiTextGadget target, PropertyDefinitionBase linkProp, HmiOffsetData data)
        {
            lock (m_GadgetVariablesLock)
            {
                // The gadget's list is created on first use and the entry is then appended;
                // duplicate registrations are kept.
                m_GadgetVariables.GetCreate(target, () => new List<VariableData>()).Add(new VariableData
                {
                    LinkProperty = linkProp,
                    OffsetData = data,
                });
            }
        }

        public HmiOffsetData[] GetGadgetVariables(IHmiTextGadget gadget, PropertyDefinitionBase property)
        {
            lock (m_GadgetVariablesLock)
            {
                if (m_GadgetVariables.TryGetValue(gadget, out List<VariableData> vars))
                {
                    // Matches are counted first so the result array has exactly the right size.
                    // For example, link properties A, B, A queried with A give a count of 2 and an
                    // array holding the first and third offset data, in list order.
                    int varCount = 0;
                    for (int i = 0; i < vars.Count; i++)
                    {
                        if (vars[i].LinkProperty.Equals(property))
                            varCount++;
                    }
                    // An unknown gadget and a gadget with no match both return null, never an
                    // empty array.
                    if (varCount == 0) return null;

                    HmiOffsetData[] targetVars = new HmiOffsetData[varCount];
                    int varTargetIdx = 0;
                    for (int i = 0; i < vars.Count; i++)
                    {
                        if (vars[i].LinkProperty.Equals(property))
                        {
                            targetVars[varTargetIdx++] = vars[i].OffsetData;
                            if (varTargetIdx == varCount) break;
                        }
                    }
                    return targetVars;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports a connection that could not be written as an error on the template entry found
        /// for the gadget, pointing at the given property.
        /// </summary>
        public void RegisterUnknownConnection(IHmiTextGadget gadget, PropertyDefinitionBase property, ItemReference connectionRef)
        {
            TextTemplateValidationHelpers.EmitEntryValidationResult(this,
                ValidationResult.CreateError(HmiTemplateValidationErrors.CreateUnableToWriteConnection(connectionRef)),
                HmiTextTemplateManager.Current.GetEntryFromGadget(gadget),
                property);
        }
    }
}
