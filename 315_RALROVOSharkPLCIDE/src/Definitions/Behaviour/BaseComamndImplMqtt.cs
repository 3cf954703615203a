/*
 * Builds two command implementations that keep MQTT group payload templates in step with copy and
 * paste. Copy is a compound command over "ISelectable" contexts. It waits until the copy targets
 * are determined, checks the operation, then refreshes the payload template of every MQTT group
 * among the targets. Paste gets a finalizer instead. It reads the pasted items from the command
 * workspace, matches pasted datapoints to pasted groups by group name, and posts a remap of each
 * group's template onto the new datapoint references. The results are kept in the two fields
 * marked [CommandImplementation].
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Behaviour
{
	//[Comments: Command implementations]
	internal static class BaseComamndImplMqtt
	{
        /// <summary>
        /// Runs once, before the first use of any static member, so both fields are set by the time
        /// they are read.
        /// </summary>
        static BaseComamndImplMqtt()
        {
            var contextDescriptor = "ISelectable";
            var command = BaseCommands.Copy;
            var copyParts = new ContractCommandPartColl<ICopyPaste, Tuple<IEnumerable<ICopyPaste>, System.Windows.IDataObject>>();
            // The parts are added in this order: the gate on determined targets, the operation
            // check, and then the template refresh step.
            copyParts.Add(RC.When(CopyPasteCommandContract.TargetsDetermined));  
            copyParts.Add(CopyPasteCommandContract.OperationChecked); 
            copyParts.Add((IEnumerable<ICopyPaste> targets, Tuple<IEnumerable<ICopyPaste>, System.Windows.IDataObject> parameter) =>
            {
                // The targets come from CopyPasteCommandContract.GetUnwrappedTargets(), not from
                // the delegate's targets argument. Each target is expanded with
                // DescendantsAndSelf, so a group nested under a selected parent is refreshed as
                // well as a selected group.
                foreach (var groupItem in CopyPasteCommandContract.GetUnwrappedTargets().OfType<Item>().SelectMany(x => x.DescendantsAndSelf()).WhereIsItem("group"))
                {

                    // Groups whose parameters are not MqttGroupParameters, or that have no payload
                    // template, are skipped.
                    if (DataPointProperties.GroupParameters.Get(groupItem) is MqttGroupParameters group)
                    {
                        var payloadTemplate = MqttGroupParameters.PayloadTemplateProperty.Get(group);
                        if (payloadTemplate != null)
                        {
                            // The out result of the refresh is discarded. Only the side effect on
                            // the template is used here.
                            payloadTemplate.RefreshDocumentAndMappings(out _);
                            continue;
                        }
                    }
                }
            });
            // The closing predicate returns true for every target and parameter.
            m_CopyCommandImplementation = CommandFactory.CreateCompound(contextDescriptor, command, copyParts, (targets, parameter) => true);


            // Registered as a finalizer of BaseCommands.Paste, so it works on the items that the
            // paste has already created.
            m_PasteCommandFinalizer_MqttTemplateRefactor = CommandFactory.CreateFinalizer(BaseCommands.Paste, (object _) =>
            {
                // If the workspace has no "actedItems" entry, or the entry is not a List of Item,
                // the finalizer does nothing.
                if(CommandContext.Current.Workspace.TryGetValue("actedItems", out object actedItems) && actedItems is List<RALROVO.ApplicationModel.Infrastructure.Document.Item> pastedItems)
                {
                    var pastedGroups = new List<RALROVO.ApplicationModel.Infrastructure.Document.Item>();
                    // Keys are group names taken from each datapoint's GroupProperty. Datapoints
                    // with a null or empty group are left out.
                    var dpDict = new Dictionary<string, List<RALROVO.ApplicationModel.Infrastructure.Document.Item>>();
                    foreach (var item in pastedItems.SelectMany(i => i.DescendantsAndSelf()).OfType<Item>())
                    {
                        if (item.IsItem("datapoint"))
                        {
                            var group = DataPointProperties.GroupProperty.Get(item);
                            if(!string.IsNullOrEmpty(group))
                            {
                                if(!dpDict.TryGetValue(group, out var datapoints))
                                {
                                    dpDict[group] = datapoints = new List<RALROVO.ApplicationModel.Infrastructure.Document.Item>();
                                }

                                datapoints.Add(item);
                            }
                        }
                        else if(item.IsItem("group"))
                        {
                            pastedGroups.Add(item);
                        }
                    }

                    // Matching is by name and only among pasted items. For example, a pasted group
                    // "G1" with pasted datapoints A and B whose group is "G1" gets the map {A→ref
                    // A, B→ref B}. A pasted group with no matching datapoints is left untouched.
                    foreach (var group in pastedGroups)
                    {
                        var groupName = ItemProperties.NameProperty.Get(group);
                        if (dpDict.TryGetValue(groupName, out var groupDataPoints))
                        {
                            if (DataPointProperties.GroupParameters.Get(group) is MqttGroupParameters parameters)
                            {
                                var template = MqttGroupParameters.PayloadTemplateProperty.Get(parameters);
                                if (template != null)
                                {
                                    var map = new Dictionary<string, ItemReference>();
                                    foreach (var dataPoint in groupDataPoints)
                                    {
                                        var dpName = ItemProperties.NameProperty.Get(dataPoint);
                                        // When two datapoints in one group share a name, the first
                                        // one keeps the entry.
                                        if (!map.ContainsKey(dpName))
                                        {
                                            map[dpName] = dataPoint.GetRef();
                                        }
                                    }
                                    // The remap is posted to run later in the command context
                                    // rather than inside this loop.
                                    CommandContext.Current.AttachInContextPost(_ =>
                                    {
                                        template.RemapDataPoints(map);
                                    });
                                }
                            }
                        }
                    }

                }
                
            });

        }
        #region Implementations

        [CommandImplementation]
        private static ICommand m_CopyCommandImplementation;


        [CommandImplementation]
        private static ICommand m_PasteCommandFinalizer_MqttTemplateRefactor;
        #endregion
    }
}
