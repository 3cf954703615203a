/*
 * Imports SCADA variables into a data point table template from the terminal associated with its
 * parent item. First, depending on the method, existing data points are re-evaluated and moved
 * into the group paths they now resolve to. Unless the method is update-only, it then builds the
 * terminal's categorized variable tree. For each resolved controller, it creates data points for
 * variables flagged for deferred SCADA import that have no data point yet. Both phases feed one
 * group generator, which places items by group path, and new items take ids from a shared id
 * generator.
 */
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.ExecutableImage.Serialization;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.NetCore.SharkPLC.IDE.HmiData;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;
using System.Linq;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class VariablesImporter
    {
        internal static void ImportScadaImportVariables(DpTableTemplateModel.DpTableTemplate dpTableTemplate, ImportScadaVariablesMethod importMethod)
        {
            if (dpTableTemplate is null)
                return;
            // A missing terminal reference does not stop the import; only a reference that exists
            // but cannot be resolved reports an error and aborts.
            var associatedTerminalRef = DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty.Get(dpTableTemplate.ParentItem);
            if (associatedTerminalRef != null && !associatedTerminalRef.IsResolved)
            {
                CommonTaskHelpers.EmitError("HMI", SH.Format(GT._("HMI Import failed, unable to retrieve Associated {0}"), GT._("Terminal")));
                return;
            }

            // Holds the existing points for every method, so points already present are not
            // added again; only the update methods update them.
            var dataPoints = dpTableTemplate.Items.GetDescendantDataPoints().ToArray();
            if (importMethod != ImportScadaVariablesMethod.AddNew)
            {
                // in case of 'UpdateExisting' or 'UpdateExistingAndAddNew'
                // update all existing variables from associated terminal
                dataPoints = dpTableTemplate.Items.GetDescendantDataPoints().ToArray();
            }

            // Declared with using, so it is disposed at every exit after this point, including the
            // early return for UpdateExisting.
            using var dpGroupGenerator = DpGroupGenerator.Create(dpTableTemplate);

            // Only points whose refreshed group path is non-empty and differs from their current
            // path are regrouped. Sorting by path plus name keeps each group's items in name
            // order: points named B and A, both resolving to Pumps, arrive as A then B under the
            // key Pumps.
            if ((importMethod is ImportScadaVariablesMethod.UpdateExisting or ImportScadaVariablesMethod.UpdateExistingAndAddNew) && dataPoints.Length > 0)
            {
                var dpPathTuples = from dataPoint in dataPoints
                                    let dpPathTuple = dataPoint.UpdateDataPointItem()
                                    where dpPathTuple.Item1 is not null && !string.IsNullOrEmpty(dpPathTuple.Item2)
                                            && !dpPathTuple.Item1.GetGroupPath().Equals(dpPathTuple.Item2)
                                    orderby dpPathTuple.Item2 + dpPathTuple.Item1.GetName()
                                    group dpPathTuple by dpPathTuple.Item2 into dpPathGrouping
                                    select dpPathGrouping;

                foreach (var dpPathGrouping in dpPathTuples)
                    dpGroupGenerator.UpdateDataPointItems(dpPathGrouping.Key, dpPathGrouping.Select(dpPathTuple => dpPathTuple.Item1));
            }

            // UpdateExisting stops after regrouping, while the other methods go on to add new
            // points.
            if (importMethod == ImportScadaVariablesMethod.UpdateExisting)
                return;

            var filter = ScadaGadgetManager.Current.CreateAddVariableDialogFilter(DpTableGadgetProperties.VariableLinkProperty);
            var deviceTreeWrapper = VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(associatedTerminalRef, filter);
            if (deviceTreeWrapper is not null)
            {
                // Only the tree's direct children that are device wrappers are treated as
                // controllers.
                var controllerWrappers = deviceTreeWrapper.Children.OfType<SelectVariableDialog.Wrappers.DeviceWrapper>().ToArray();
                // Disposed when this block ends, after every controller has been processed.
                using var dpIdGenerator = DpIdGenerator.GetGenerator(dpTableTemplate);

                foreach (var controllerWrapper in controllerWrappers)
                {
                    // Variables under a controller whose reference cannot be resolved are not
                    // imported.
                    if (!controllerWrapper.ItemReference.IsResolved) continue;

                    // Collects the distinct variables under this controller that are marked for
                    // deferred SCADA import, as references that can be compared with those held by
                    // existing points.
                    var variablesToImport = controllerWrapper.FlatChildren
                        .OfType<SelectVariableDialog.Wrappers.VariableWrapper>()
                        .Select(variableWrapper => variableWrapper.Model)
                        .OfType<VariableModel>()
                        .Where(variableModel => ScadaTemporaryProperties.GetSCADAImportDeferred(variableModel))
                        .Distinct()
                        .Select(variableModel => variableModel.GetRef())
                        .ToArray();

                    if (variablesToImport.Length > 0)
                    {
                        // Pairs each existing data point with its gadget, device variable link and
                        // deferred reference, keeping only points linked to the current
                        // controller.
                        var dpVMRefs = dataPoints
                            .Select(dataPoint => 
                            {
                                var gadgetModel = DpTableItemProperties.GadgetProperty.Get(dataPoint);
                                var variableLink = gadgetModel?.Get(DpTableGadgetProperties.VariableLinkProperty) as IHmiDeviceVariableLink;
                                var deferredReference = (variableLink?.InnerLink as IHmiDeferredLink)?.Reference;
                                return(dataPoint, gadgetModel, variableLink, deferredReference); 
                            })
                            .Where(dpTuple => dpTuple.variableLink is not null && dpTuple.deferredReference is not null
                                && dpTuple.variableLink.ItemReference.Equals(controllerWrapper.ItemReference))
                            .ToArray();

                        // Variables already referenced by a point of this controller; the query
                        // below skips them so that no duplicate is created.
                        var existingDataPointsVariableModelReferencesSet = dpVMRefs
                            .Select(dpTuple => dpTuple.deferredReference)
                            .OfType<VariableModelReference>()                                
                            .ToHashSet();

                        (DpTableItem, string) CreateDataPointItemWithHistoryProfile(PlcVariableLink variableLink)
                        {
                            // The history profile default is applied only when a data point item
                            // was actually created.
                            var dpPathTuple = DpTableTemplateHelpers.CreateDataPointItem(variableLink, dpIdGenerator, null);
                            if (dpPathTuple.Item1 is not null)
                                DpTableTemplateHelpers.SetDefaultPlcHistoryProfile(DpTableItemProperties.GadgetProperty.Get(dpPathTuple.Item1), dpTableTemplate, variableLink);
                            return dpPathTuple;
                        }

                        // Each remaining variable is wrapped in a link to this controller, turned
                        // into a data point, and grouped by the path that was returned. Variables
                        // for which no item was created are dropped.
                        var dataPointGroupings = from variable in variablesToImport
                                                    where !existingDataPointsVariableModelReferencesSet.Contains(variable) 
                                                    let variableLink = new PlcVariableLink(controllerWrapper.ItemReference, new VariableModelLink(variable, null))
                                                    let dpPathTuple = CreateDataPointItemWithHistoryProfile(variableLink)
                                                    where dpPathTuple.Item1 is not null
                                                    orderby dpPathTuple.Item2 + dpPathTuple.Item1.GetName()
                                                    group dpPathTuple.Item1 by dpPathTuple.Item2 into dpPathGrouping
                                                    select dpPathGrouping;

                        // Each group's new items are added under that group's path, in the order
                        // produced by the sort.
                        foreach (var dpPathGrouping in dataPointGroupings)
                            dpGroupGenerator.AddDataPointItems(dpPathGrouping.Key, dpPathGrouping);
                    }
                }
            }
        }
    }
}
