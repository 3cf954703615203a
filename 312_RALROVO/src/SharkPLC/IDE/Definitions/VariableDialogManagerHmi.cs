/*
 * Builds the wrapper tree that the variable dialog shows for an HMI user dataset. The
 * ItemReference overload checks the item type and passes it to the Item overload. That overload
 * wraps each instance node and descends recursively through DelveInstanceModel, attaching a
 * wrapper only when VariableDialogManager.ShouldIncludeSelfOrAnyDescendant accepts it under the
 * filter. One shared instance is resolved lazily from the composition container.
 */
#region Usings
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Implementation;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
#endregion

namespace RALROVO.SharkPLC.IDE.Definitions;

[Export, PartCreationPolicy(CreationPolicy.Shared)]
public sealed class VariableDialogManagerHmi
{
    public static VariableDialogManagerHmi Instance => s_InstanceLazy.Value;
    
    /// <summary>
    /// The export is resolved on first access to Instance, and the Shared creation policy makes the
    /// container hand back one instance.
    /// </summary>
    private static readonly Lazy<VariableDialogManagerHmi> s_InstanceLazy = new Lazy<VariableDialogManagerHmi>(() => GlobalContext.Container.GetExportedValue<VariableDialogManagerHmi>());

    public DatasetWrapper BuildVariableTreeForUserDataset(ItemReference itemRef, Func<IDialogItemWrapper, bool> filter = null)
    {
        var item = itemRef?.Element;
        // Returns null rather than an empty tree when the reference or element is missing or the
        // item is not "hmi_resources_user_dataset".
        if (item == null || !item.IsItem("hmi_resources_user_dataset"))
            return null;

        return this.BuildVariableTreeForUserDataset(item, filter);
    }

    public DatasetWrapper BuildVariableTreeForUserDataset(Item item, Func<IDialogItemWrapper, bool> filter = null)
    {
        var wrappedModel = new DatasetWrapper(item);

        // When the document is not an HmiUserDataset, the tree gets one dummy child carrying a
        // message instead of being left empty.
        if (item.GetDocument() is not HmiUserDataset userDataset)
        {
            var dummyWrapper = new DummyWrapper(GT._("No values available"), GT._("Error"), "", "", "")
            {
                VisibilityFilterCache = true
            };
            wrappedModel.AddChild(dummyWrapper);

            return wrappedModel;
        }

        foreach (var instanceModel in userDataset.InstanceNodes)
        {
            var wrappedInstanceModel = new InstanceModelWrapper(instanceModel);
            // A top-level node is added only after its children have been processed and its
            // wrapper is judged to be kept.
            if (DelveInstanceModel(instanceModel, wrappedInstanceModel, filter))
                wrappedModel.AddChild(wrappedInstanceModel);
        }

        return wrappedModel;
    }

    /// <summary>
    /// Children are wrapped and attached depth-first before this node is judged, so the check sees
    /// the wrapper with its kept children already in place, and the result tells the caller whether
    /// to attach it.
    /// </summary>
    public bool DelveInstanceModel(InstanceModel model, IDialogItemWrapperWithChildren wrappedModel, Func<IDialogItemWrapper, bool> filter = null)
    {
        foreach (var childModel in model.Children)
        {
            var wrappedChildModel = new InstanceModelWrapper(childModel);
            if (DelveInstanceModel(childModel, wrappedChildModel, filter))
                wrappedModel.AddChild(wrappedChildModel);
        }
        
        return VariableDialogManager.ShouldIncludeSelfOrAnyDescendant(wrappedModel, filter);
    }
}
