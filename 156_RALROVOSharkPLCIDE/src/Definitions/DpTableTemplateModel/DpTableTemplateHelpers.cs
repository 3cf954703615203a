/*
 * Builds and refreshes the items of a data-point table template from HMI links to PLC variables
 * and devices. CreateDataPointItem and UpdateDataPointItem both take a name through GetDefaultName
 * and a folder path through ParseUserFriandlyName. That parser reads a backslash-separated
 * user-friendly name kept as a temporary property on the variable model, and CreateGroup makes the
 * matching group items. Each data point owns a DpTableGadget that holds the link, an id from
 * DpIdGenerator and any history profile ids. Updating swaps in a new gadget but keeps the old id
 * and history profiles. GetDescendantDataPoints and GetGroupPath walk the resulting tree of
 * "dpt_group" and "dpt_data_point" items.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.Properties;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class DpTableTemplateHelpers
    {
        /// <summary>
        /// Walks the tree breadth-first with a queue and yields data points lazily, so nothing runs
        /// until the result is enumerated. Groups are expanded into their children. Items of any
        /// other kind are dropped together with everything below them.
        /// </summary>
        public static IEnumerable<DpTableItem> GetDescendantDataPoints(IEnumerable<DpTableItem> dpTableItems)
        {
            var itemsQueue = new Queue<DpTableItem>(dpTableItems);

            while (itemsQueue.Count > 0)
            {
                var dpTableItem = itemsQueue.Dequeue();

                if (dpTableItem.IsItem("dpt_data_point"))
                    yield return dpTableItem;
                else if (dpTableItem.IsItem("dpt_group"))
                {
                    foreach (var child in dpTableItem.Children)
                    {
                        itemsQueue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the chain of enclosing groups from the root down. For a data point X inside group
        /// B inside group A, the result is "\A\B\". The item's own name is appended only when the
        /// item is itself a group, and non-group ancestors add nothing.
        /// </summary>
        public static string GetGroupPath(this DpTableItem dpTableItem)
        {
            var sb = new StringBuilder("\\");
            // ParentsAndSelf is reversed here so that the root group is appended first.
            var parents = dpTableItem.ParentsAndSelf().Reverse().ToArray();
            foreach (var parent in parents)
            {
                if (parent.IsItem("dpt_group"))
                    sb.AppendFormat("{0}\\", parent.GetName());
            }

            // the path of a data point has to end with a \ to differentiate it from the folder
            return sb.ToString();
        }

        /// <summary>
        /// Splits a name such as "\Heating\Floor1\RoomTemp" into the name "RoomTemp" and the folder
        /// path "\Heating\Floor1\". A null or blank input gives (null, ""). A name without a
        /// leading backslash is returned whole, with an empty path, even if it contains backslashes
        /// later on.
        /// </summary>
        public static (string name, string parentPath) ParseUserFriandlyName(string userFriendlyName)
        {
            if (string.IsNullOrWhiteSpace(userFriendlyName))
                return (null, string.Empty);

            var sb = new StringBuilder();

            if (userFriendlyName.StartsWith(@"\"))
            {
                sb.Append(@"\");
                int substringStartIndex = 1;

                // Each backslash closes the segment that began at substringStartIndex. Tracing
                // "\A\\B": at index 2 the segment "A" is added, at index 3 an empty segment is
                // skipped, and "B" is left over as the name, giving ("B", "\A\").
                for (int charIndex = 1; charIndex < userFriendlyName.Length; charIndex++)
                {
                    if (userFriendlyName[charIndex] == '\\')
                    {
                        string groupName = userFriendlyName.Substring(substringStartIndex, charIndex - substringStartIndex);
                        if (groupName.Length > 0) // ignore '\\' (double backslash)
                            sb.AppendFormat("{0}\\", groupName);
                        substringStartIndex = charIndex + 1;
                    }
                }

                // When the last character is a backslash, no name follows it, so only the folder
                // path is returned. For example, "\A\" gives (null, "\A\").
                if (substringStartIndex == userFriendlyName.Length) // string ends with '\\'
                    return (null, sb.ToString());

                return (userFriendlyName.Substring(substringStartIndex), sb.ToString());
            }

            return (userFriendlyName, sb.ToString());
        }


        /// <summary>
        /// Picks the display name for a new data point. For a variable model, the name part of its
        /// user-friendly name is used, or the last part of its full path when that name is blank.
        /// For an external variable, the last part of its path is used, and for a device, the
        /// device name. Only a null result falls back to the link's own default name, so an empty
        /// string passes through unchanged.
        /// </summary>
        public static string GetDefaultName(IHmiLinkBase link)
        {
            string result = null;

            string dataPointName = null;


            if (link is IHmiDeviceVariableLink hmiDeviceVariableLink)
            {
                if (hmiDeviceVariableLink.InnerLink is VariableModelLink variableModelLink
                && variableModelLink.TargetModel is VariableModel variableModel)
                {
                    var userFriendlyName = ScadaTemporaryProperties.UserFriendlyName.Get(variableModel);
                    var (name, _) = ParseUserFriandlyName(userFriendlyName);

                    dataPointName = string.IsNullOrWhiteSpace(name) ? GetNameFromIdentifier(variableModel.FullPath) : name;
                }
                else if (hmiDeviceVariableLink.InnerLink is ExternalVariableLink externalVariableLink)
                {
                    dataPointName = GetNameFromIdentifier(externalVariableLink.FullPath);
                }
            }
            else if (link is DeviceLink deviceLink)
            {
                dataPointName = deviceLink.DeviceName;
            }

            result = dataPointName ?? (link as HmiLinkBase).GetDefaultNameFromLink()?.Item1;

            return result;
        }

        public static string GetNameFromIdentifier(IIdentifier identifier)
        {
            // For a compound identifier only its last part is used; a null identifier gives null.
            return identifier is ICompoundIdentifier compoundId ? compoundId.Last().Value : identifier?.Value;
        }

        /// <summary>
        /// The same for a variable's path as text: its last member ("RoomTemp" for "Heating.RoomTemp").
        /// </summary>
        public static string GetNameFromIdentifier(string path)
        {
            // When there is no dot, LastIndexOf returns -1, so the substring starts at 0 and the
            // whole path is returned. A null path gives null.
            return path?.Substring(path.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Returns a new data point item together with its folder path, taken from the
        /// user-friendly name. For a variable link whose inner link is neither a variable model
        /// link nor an external variable link, or when no gadget type can be found, the item is
        /// null but the path is still returned. Device links always get the date-time output gadget
        /// type.
        /// </summary>
        internal static (DpTableItem dpTableItem, string parentPath) CreateDataPointItem(IHmiLinkBase hmiLink, DpIdGenerator dpIdGenerator, IDialogItemWrapper dialogItem)
        {
            string dataPointName = null;
            DpTableGadgetDefinition gadgetType = null;
            ItemReference plcReference = null;
            string parentFolderPath = string.Empty;

            if (hmiLink is IHmiDeviceVariableLink hmiDeviceVariableLink)
            {
                plcReference = hmiDeviceVariableLink.ItemReference;
                gadgetType = GetDefaultGadgetType(hmiLink);
                string userFriendlyName;

                if (hmiDeviceVariableLink.InnerLink is VariableModelLink variableModelLink
                  && variableModelLink.TargetModel is VariableModel variableModel)
                {
                    userFriendlyName = ScadaTemporaryProperties.UserFriendlyName.Get(variableModel);
                }
                else if (hmiDeviceVariableLink.InnerLink is ExternalVariableLink)
                {
                    // External variables have no user-friendly name, so their folder path comes
                    // out empty and the item lands at the root.
                    userFriendlyName = null;
                }
                else
                    return (null, parentFolderPath);

                var (_, folderPath) = ParseUserFriandlyName(userFriendlyName);
                parentFolderPath = folderPath;

                if (gadgetType == null)
                    return (null, parentFolderPath);
            }
            else if (hmiLink is DeviceLink deviceLink)
            {
                plcReference = deviceLink.ItemReference;
                gadgetType = DpTableGadgetDefinitions.DateTimeOutput;
            }

            dataPointName = DpTableTemplateHelpers.GetDefaultName(hmiLink);
            var newItem = FactoryPrototype.Create(typeof(DpTableItem), "dpt_data_point",
                                                  ItemProperties.NameProperty, dataPointName);
            var dpTableItem = newItem.Instantiate<DpTableItem>();
            // The link is set on the gadget before InitDpTableGadget is called, and the id is
            // assigned only after that initialization.
            var gadget = new DpTableGadget(gadgetType.TypeId);
            DpTableGadgetProperties.VariableLinkProperty.Set(gadget, hmiLink);
            ScadaGadgetManager.Current.InitDpTableGadget(gadget, null);
            ItemProperties.IdProperty.Set(gadget, dpIdGenerator.GetDpId(hmiLink));
            DpTableItemProperties.GadgetProperty.Set(dpTableItem, gadget);

            // When no usable name was found, the fallback name is read from the item's data point
            // type, which is read only after the gadget has been attached to the item.
            if (string.IsNullOrWhiteSpace(dataPointName))
            {
                dataPointName = DpTableItemProperties.DataPointTypeProperty.Get(dpTableItem).Name;
                DpTableItemProperties.Name.Set(dpTableItem, dataPointName);

            }

            return (dpTableItem, parentFolderPath);

        }

        /// <summary>
        /// Sets a history profile only for device variable links that have a PLC reference. Of the
        /// cached profiles, it keeps the PLC profiles that match both that PLC and the template's
        /// associated terminal. The profile is applied only when exactly one matches; with none or
        /// several, the gadget is left as it was.
        /// </summary>
        internal static void SetDefaultPlcHistoryProfile(DpTableGadget resultGadget, DpTableTemplate destinationTemplate, HmiLinkBase hmiLink)
        {
            ItemReference plcReference = null;
            if (hmiLink is IHmiDeviceVariableLink)
            {
                plcReference = (hmiLink as IHmiDeviceVariableLink)?.ItemReference;
            }

            if (plcReference != null)
            {
                var historyProfileInfos = HistoryProfilesCache.GetHistoryProfiles().Where(
                                                                                            historyProfileInfo => historyProfileInfo.IsPlcHistoryProfile
                                                                                            && historyProfileInfo.Plc.Equals(plcReference)
                                                                                            && historyProfileInfo.Terminal.Equals(destinationTemplate.AssociatedTerminal)).ToArray();

                if (historyProfileInfos.Length == 1)
                    DpTableGadgetProperties.HistoryProfileIds.Set(resultGadget, new[] { historyProfileInfos.First().Id });
            }
        }


        /// <summary>
        /// Tries three sources in order: the data point type stored temporarily on the linked
        /// object, then a default mapped from the link's type section, then a default mapped from
        /// its variable type. If all three fail, the result is null.
        /// </summary>
        private static DpTableGadgetDefinition GetDefaultGadgetType(IHmiLinkBase link)
        {
            DpTableGadgetDefinition gadgetType = null;
            var linkedObj = link.TargetObject;
            if (linkedObj != null)
                gadgetType = ScadaTemporaryProperties.DataPointType_Temporary.Get(linkedObj);
            if (gadgetType == null)
            {
                if (LinkHelpers.TryGetTypeSection(link, out var typeSection))
                    gadgetType = DataPointTypeMapper.GetDefaultGadgetDefinitionForTypeSection(typeSection);
                else if (LinkHelpers.TryGetVariableType(link, out var varType))
                    gadgetType = DataPointTypeMapper.GetDefaultGadgetDefinitionForType(varType);
            }

            return gadgetType;
        }

        internal static DpTableItem CreateGroup(string name)
        {
            var newItem = FactoryPrototype.Create(typeof(DpTableItem), "dpt_group",
                ItemProperties.NameProperty, name);

            var dpTableItem = newItem.Instantiate<DpTableItem>();

            return dpTableItem;
        }

        /// <summary>
        /// Rebuilds a data point's gadget from the current state of its linked variable model. The
        /// item is always returned. The path is null whenever nothing was changed, and a string
        /// whenever the item was updated, since ParseUserFriandlyName never returns a null path. An
        /// update happens only for a deferred link that references a VariableModel with a temporary
        /// data point type. Unlike CreateDataPointItem, there is no fallback here to a type mapped
        /// from the variable.
        /// </summary>
        internal static (DpTableItem dpTableItem, string relativePath) UpdateDataPointItem(this DpTableItem dpTableItem)
        {
            string dataPointName = null;
            DpTableGadgetDefinition gadgetType = null;
            if (dpTableItem == null)
                return (dpTableItem, null);
            var gadget = DpTableItemProperties.GadgetProperty.Get(dpTableItem);
            var wrappedLink = DpTableGadgetProperties.VariableLinkProperty.Get(gadget);
            var parentFolderPath = String.Empty;

            if (wrappedLink is IHmiDeviceVariableLink hmiDeviceVariableLink)
            {
                if ((hmiDeviceVariableLink?.InnerLink as IHmiDeferredLink)?.Reference is VariableModelReference varmodRef && varmodRef.Element is VariableModel variableModel)
                {
                    var userFriendlyName = ScadaTemporaryProperties.UserFriendlyName.Get(variableModel);
                    var (name, folderPath) = ParseUserFriandlyName(userFriendlyName);
                    dataPointName = string.IsNullOrWhiteSpace(name) ? DpTableTemplateHelpers.GetDefaultName(hmiDeviceVariableLink) : name;
                    parentFolderPath = folderPath;
                    gadgetType = ScadaTemporaryProperties.DataPointType_Temporary.Get(variableModel);
                    if (gadgetType == null)
                        return (dpTableItem, null);
                }
                else
                    return (dpTableItem, null);
            }
            else
                return (dpTableItem, null);

            ItemProperties.NameProperty.Set(dpTableItem, dataPointName);

            // A fresh gadget is built so that its type follows the current data point type. The
            // link, the id and the history profile ids are copied over from the old gadget, so
            // existing references stay valid.
            var newGadget = new DpTableGadget(gadgetType.TypeId);
            DpTableGadgetProperties.VariableLinkProperty.Set(newGadget, wrappedLink);
            ScadaGadgetManager.Current.InitDpTableGadget(newGadget, null);
            var id = ItemProperties.IdProperty.Get(gadget);
            ItemProperties.IdProperty.Set(newGadget, id);
            var historyProfileId = DpTableGadgetProperties.HistoryProfileIds.Get(gadget);
            DpTableGadgetProperties.HistoryProfileIds.Set(newGadget, historyProfileId);
            DpTableItemProperties.GadgetProperty.Set(dpTableItem, newGadget);

            return (dpTableItem, parentFolderPath);
        }
    }
}
