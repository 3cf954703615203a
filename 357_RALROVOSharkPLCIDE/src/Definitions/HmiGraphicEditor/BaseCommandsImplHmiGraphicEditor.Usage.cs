/*
 * Records, while items are being deleted, which remaining solution items still refer to them, and
 * detaches pages from user groups that are being deleted. Each collector gets the removed set from
 * BaseCommandsImplHmiBase.GetRemovedItems and keeps only the items of the kind it guards. It then
 * scans only devices and templates outside that set, so references held by items deleted in the
 * same operation are not reported. Findings go to DeleteCommandContract.SetDeleteData as pairs of
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// The delete command's usage collectors (written from the delete parts that read their data). Each
    /// records, for the items being deleted, who still uses them: the keys the prompts read ("key" lists the
    /// used items' names or the kinds of users, "key.name" the users' names).
    /// </summary>
    public static partial class BaseCommandsImplHmiGraphicEditor
    {
        /// <summary>Graphic templates being deleted that devices, or template and pop-up gadgets of other templates, still show.</summary>
        private static void CollectHmiTemplatesUsage(IEnumerable<IDeletable> targets, object parameter)
        {
            var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();
            // Templates are matched by id, because devices and template gadgets refer to a
            // template through its id.
            var deleted = removedItems.WhereIsItem("hmi_graphic_template").OfType<Item>().Select(item => item.GetId()).ToHashSet();
            if (deleted.Count == 0)
                return;

            // Devices deleted in the same operation are skipped.
            var devices = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsAnyItemOf("controller", "terminal").OfType<Item>().Where(dev => !removedItems.Contains(dev));
            foreach (var device in devices)
            {
                // A device counts as a user when any of its aggregated DeviceTemplate values is
                // export info for a deleted template; values of other types are ignored.
                var used = BaseCommandsImplHmiBase.GetAggregablePropertyValues(GraphicProperties.DeviceTemplate, device)
                    .Any(value => value.Value is HmiGraphicTemplateExportInfo info && deleted.Contains(info.TemplateId));
                if (!used)
                    continue;
                var kind = device.IsItem("controller") ? ControllersKey : TerminalsKey;
                DeleteCommandContract.SetDeleteData(BaseCommandsImplHmiBase.DeleteContractTemplateIsHmiUsed, kind);
                // Example: a controller named PLC1 that shows a deleted template adds
                // ControllersKey under DeleteContractTemplateIsHmiUsed, and adds PLC1 under that
                // key followed by a dot and ControllersKey.
                DeleteCommandContract.SetDeleteData($"{BaseCommandsImplHmiBase.DeleteContractTemplateIsHmiUsed}.{kind}", device.GetName());
            }

            // A template that embeds a deleted template through a gadget is reported with
            // GraphicalTemplatesKey as the kind and the embedding template's name.
            foreach (var (templateItem, gadgets) in GetRemainingTemplatesGadgets(removedItems))
            {
                if (gadgets.Any(gadget => GadgetProperties.TemplateProperty.Get(gadget) is GraphicTemplateLink link && deleted.Contains(link.TemplateId)))
                {
                    DeleteCommandContract.SetDeleteData(BaseCommandsImplHmiBase.DeleteContractTemplateIsHmiUsed, GraphicalTemplatesKey);
                    DeleteCommandContract.SetDeleteData($"{BaseCommandsImplHmiBase.DeleteContractTemplateIsHmiUsed}.{GraphicalTemplatesKey}", templateItem.GetName());
                }
            }
        }

        /// <summary>Gadget styles being deleted that pages or gadgets of the remaining templates still name.</summary>
        private static void CollectGadgetStylesUsage(IEnumerable<IDeletable> targets, object parameter)
        {
            var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();
            // Ids map to names because the entries report a style's name, not its id.
            var deleted = removedItems.WhereIsItem("hmi_graphic_gadget_styles").OfType<Item>().ToDictionary(item => item.GetId(), item => item.GetName());
            if (deleted.Count == 0)
                return;

            foreach (var (templateItem, template) in GetRemainingTemplates(removedItems))
            {
                var styles = template.EditorPages.Select(page => GraphicEditorPageProperties.GadgetStylesProperty.Get(page))
                    .Concat(GetGadgets(template).Select(gadget => GadgetProperties.GadgetStylesProperty.Get(gadget)));
                // Page styles and gadget styles are pooled, nulls are dropped and ids are made
                // distinct, so each template is reported once per style however many pages and
                // gadgets use it.
                foreach (var id in styles.Where(style => style != null).Select(style => style.ItemId).Distinct())
                {
                    if (!deleted.TryGetValue(id, out var styleName))
                        continue;
                    DeleteCommandContract.SetDeleteData(DeleteContractGadgetStylesIsHmiUsed, styleName);
                    // Unlike in the template collector, the first entry names the used style
                    // itself and the suffix is the style's name, so each style gets its own list
                    // of templates.
                    DeleteCommandContract.SetDeleteData(DeleteContractGadgetStylesIsHmiUsed + "." + styleName, templateItem.GetName());
                }
            }
        }

        /// <summary>Image resources being deleted that gadgets of the remaining templates still show.</summary>
        private static void CollectImageResourcesUsage(IEnumerable<IDeletable> targets, object parameter)
        {
            var removedItems = BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet();
            // Default images count as image resources too.
            var deleted = removedItems.WhereIsAnyItemOf("hmi_resources_image", "hmi_resources_default_image").OfType<Item>().ToDictionary(item => item.GetId(), item => item.GetName());
            if (deleted.Count == 0)
                return;

            foreach (var (templateItem, gadgets) in GetRemainingTemplatesGadgets(removedItems))
            {
                // Each resource info is matched by its ResourceGuid against the item ids of the
                // deleted images.
                foreach (var info in HmiResourcesManager.Current.ExtractResourceInfo(gadgets))
                {
                    if (!deleted.TryGetValue(info.ResourceGuid, out var imageName))
                        continue;
                    DeleteCommandContract.SetDeleteData(DeleteContractImageResourcesIsHmiUsed, imageName);
                    DeleteCommandContract.SetDeleteData(DeleteContractImageResourcesIsHmiUsed + "." + imageName, templateItem.GetName());
                }
            }
        }

        /// <summary>Pages of the remaining templates that name a user group being deleted fall back to no group (0).</summary>
        private static void HandleDeletedUserGroups(IEnumerable<IDeletable> targets, object parameter)
        {
            // User groups come from the unwrapped delete targets as GroupsParameters, not from the
            // removed items.
            var deleted = DeleteCommandContract.GetUnwrappedTargets().OfType<GroupsParameters>().Select(group => group.ID).ToHashSet();
            if (deleted.Count == 0)
                return;
            // Only GraphicEditorPageBase pages are checked, and a page whose group is being
            // deleted is set to 0 in place, which changes the remaining template documents.
            foreach (var (_, template) in GetRemainingTemplates(BaseCommandsImplHmiBase.GetRemovedItems().ToHashSet()))
                foreach (var page in template.EditorPages.OfType<GraphicEditorPageBase>().Where(page => deleted.Contains(page.UserGroup)))
                    page.UserGroup = 0;
        }

        /// <summary>
        /// Lists, lazily, the templates that are not being removed, paired with their documents.
        /// Items whose document is not an HmiGraphicTemplate are skipped, so every template yielded
        /// is non-null.
        /// </summary>
        private static IEnumerable<(Item item, HmiGraphicTemplate template)> GetRemainingTemplates(HashSet<Item> removedItems) =>
            GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("hmi_graphic_template").OfType<Item>()
                .Where(item => !removedItems.Contains(item))
                .Select(item => (item, template: item.GetDocument() as HmiGraphicTemplate))
                .Where(entry => entry.template != null);

        /// <summary>
        /// Each template's gadgets are gathered into a list once, so the callers' scans don't run
        /// the page query again.
        /// </summary>
        private static IEnumerable<(Item item, List<GadgetBase> gadgets)> GetRemainingTemplatesGadgets(HashSet<Item> removedItems) =>
            GetRemainingTemplates(removedItems).Select(entry => (entry.item, GetGadgets(entry.template).ToList()));

        /// <summary>
        /// Only GraphicEditorPageImpl pages contribute gadgets; other kinds of page are passed
        /// over.
        /// </summary>
        private static IEnumerable<GadgetBase> GetGadgets(HmiGraphicTemplate template) =>
            template.EditorPages.OfType<GraphicEditorPageImpl>().SelectMany(page => page.Gadgets);
    }
}
