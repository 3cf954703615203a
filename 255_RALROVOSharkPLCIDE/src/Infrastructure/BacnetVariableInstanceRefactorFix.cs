/*
 * Two solution validator tasks migrate old BACnet data in a solution.
 * BacnetVariableInstanceRefactorFix finds each .spr sub item listed in the solution XML and
 * follows its Id to a sibling .smt metadata file. It then rewrites metadata entries that carry
 * separate BacnetVisible, BacnetAssignedDevice and BacnetNotificationClass lists into one
 * BacnetVariableInstances list, saving the metadata file in place.
 * NotificationClassPriorityRefactorFix walks the device tree inside the solution XML and turns
 * NormalPriority and OffNormalPriority values stored as names into byte numbers, changing only the
 * passed document. In both tasks DetectIssue sets IssueDetected and Message, and FixIssue repeats
 * the same search before changing anything, so it does not depend on an earlier DetectIssue call.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.IO;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// Moves per-variable BACnet settings from three parallel lists in .smt metadata files into one
    /// list of items. Each item combines the variable, its device and its notification class.
    /// </summary>
    public class BacnetVariableInstanceRefactorFix : SolutionValidatorTask
    {
        private BacnetVariableInstanceRefactorFix()
        {
        }
        
        /// <summary>
        /// The constructor is private, so instances come only from this factory.
        /// </summary>
        public static BacnetVariableInstanceRefactorFix Create()
        {
            return new BacnetVariableInstanceRefactorFix();
        }

        public static readonly XNamespace ReferencesNamespace =
            (XNamespace)"http://dev.jalmedor.eu/serialization/references";
        /// <summary>
        /// Namespace given to every element this fix creates. Lookups of existing elements go
        /// through the helpers below, which ignore namespaces.
        /// </summary>
        public static readonly XNamespace DefaultNamespace =
            (XNamespace)"http://dev.jalmedor.eu/shark-ide-2";

        /// <summary>
        /// Reports the issue as soon as any existing .spr sub item points to a loadable metadata
        /// file holding at least one m element with a BacnetVisible child. Sub items that are
        /// missing, are not .spr or have no Id are skipped without error, as are metadata files
        /// that are missing or fail to load.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset first so that a solution without the issue does not keep a result from an
            // earlier run. Message is only written when the issue is found.
            IssueDetected = false;

            bool isOldMetadataPresent = false;
            // The sub item sequence is lazy, so breaking out early also stops any further path
            // building.
            foreach (FileInfo subItemFile in GetSolutionSubItems(
                solutionDocument,
                fileName))
            {
                if (subItemFile.Exists)
                {
                    // The extension comparison is ordinal and case-sensitive, so a file ending in
                    // .SPR is not examined.
                    if (subItemFile.Extension == ".spr")
                    {
                        if (TryGetMetadataFile(subItemFile, out FileInfo metadataFile))
                        {
                            XDocument metadataDocument;
                            Exception exception;
                            // A metadata file that is absent or cannot be parsed is skipped rather
                            // than reported.
                            if (!(metadataFile.Exists &&
                                TryLoadDocument(metadataFile, out metadataDocument, out exception)))
                            {
                                continue;
                            }

                            foreach (XElement metaValElement in GetMetadata(metadataDocument))
                            {
                                XElement visibleElement = GetElementByInvariantName(
                                    metaValElement,
                                    "BacnetVisible");

                                if (visibleElement != null)
                                {
                                    // One BacnetVisible element is enough. The inner break stops
                                    // scanning this file, and the check below stops the sub item
                                    // loop.
                                    isOldMetadataPresent = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (isOldMetadataPresent)
                    {
                        break;
                    }
                }
            }

            if (isOldMetadataPresent)
            {
                IssueDetected = true;
                Message = GT._("Solution metadata contains old definition of BacnetVisible/AssignedDevice/NotificationClass");
            }
        }

        /// <summary>
        /// Converts every affected m element in every reachable metadata file, whether or not
        /// DetectIssue ran. A file is written back only when at least one of its elements changed,
        /// and missing or unloadable files are skipped as in detection.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (FileInfo subItemFile in GetSolutionSubItems(solutionDocument, fileName))
            {
                if (subItemFile.Exists && subItemFile.Extension == ".spr")
                {
                    if (!TryGetMetadataFile(subItemFile, out FileInfo metadataFile))
                    {
                        continue;
                    }

                    XDocument metadataDocument;
                    if (metadataFile.Exists &&
                        TryLoadDocument(metadataFile, out metadataDocument, out Exception ex))
                    {
                        bool changed = false;
                        foreach (XElement metaValElement in GetMetadata(metadataDocument))
                        {
                            XElement existingVisibleElement = GetElementByInvariantName(
                                metaValElement,
                                "BacnetVisible");

                            // Only m elements that have BacnetVisible are converted. A
                            // BacnetAssignedDevice or BacnetNotificationClass without it stays as
                            // it is.
                            if (existingVisibleElement != null)
                            {
                                XElement assignedDeviceElement = GetElementByInvariantName(
                                    metaValElement,
                                    "BacnetAssignedDevice");
                                XElement assignedNotificationClass = GetElementByInvariantName(
                                    metaValElement,
                                    "BacnetNotificationClass");

                                // The three lists are parallel: position i in the visible list
                                // pairs with position i in the device and notification class
                                // lists. A missing device or class list becomes an empty array, so
                                // the index checks below simply find no entry.
                                XElement[] visibleArray = existingVisibleElement.Elements()
                                    .Where(el => string.Equals(
                                        "item",
                                        el.Name.LocalName,
                                        StringComparison.InvariantCultureIgnoreCase))
                                    .ToArray();
                                XElement[] assignedDeviceArray = assignedDeviceElement == null ? new XElement[] { } : assignedDeviceElement.Elements()
                                    .Where(el =>
                                        string.Equals(
                                            "item",
                                            el.Name.LocalName,
                                            StringComparison.InvariantCultureIgnoreCase))
                                    .ToArray();
                                XElement[] assignedNotificationClassArray = assignedNotificationClass == null ? new XElement[] { } : assignedNotificationClass.Elements()
                                    .Where(el =>
                                        string.Equals(
                                            "item",
                                            el.Name.LocalName,
                                            StringComparison.InvariantCultureIgnoreCase))
                                    .ToArray();

                                List<XElement> newList = new List<XElement>(visibleArray.Length);
                                // The shared loop index keeps the pairing even when a visible item
                                // has no id. That item is skipped, but the device and class at the
                                // same index do not shift onto the next item. Example: visible ids
                                // [A, none, C] with devices [D1, D2, D3] give items A with D1 and
                                // C with D3.
                                for (int i = 0; i < visibleArray.Length; i++)
                                {
                                    XAttribute idAttr = GetAttributeByInvariantName(
                                        visibleArray[i],
                                        "id");
                                    if (idAttr != null)
                                    {
                                        string variableId = idAttr.Value;
                                        string deviceId = null;
                                        // A device list shorter than the visible list leaves later
                                        // variables without a device element. A device item
                                        // without an id attribute has the same result.
                                        if (assignedDeviceArray.Length > i)
                                        {
                                            idAttr = GetAttributeByInvariantName(assignedDeviceArray[i], "id");
                                            if (idAttr != null)
                                            {
                                                deviceId = idAttr.Value;
                                            }
                                        }

                                        // A value of 0 means no class attribute is written.
                                        // byte.TryParse leaves 0 when the text is not a number or
                                        // lies outside 0 to 255. So '3' gives class='3', while
                                        // 'abc' or '300' give no attribute.
                                        byte notificationClass = 0;
                                        if (assignedNotificationClassArray.Length > i &&
                                            !string.IsNullOrEmpty(assignedNotificationClassArray[i].Value))
                                        {
                                            byte.TryParse(assignedNotificationClassArray[i].Value, out notificationClass);
                                        }

                                        // Builds an item element holding a controller child with
                                        // the variable id. An optional device child and an
                                        // optional class attribute are added after it, and every
                                        // new element is in DefaultNamespace.
                                        XElement newElement = new XElement(
                                            DefaultNamespace + "item",
                                            new XElement(
                                                DefaultNamespace + "controller",
                                                new XAttribute(
                                                    "id",
                                                    variableId)));

                                        if (deviceId != null)
                                        {
                                            newElement.Add(new XElement(
                                                DefaultNamespace + "device",
                                                new XAttribute(
                                                    "id",
                                                    deviceId)));
                                        }

                                        if (notificationClass != 0)
                                        {
                                            newElement.Add(new XAttribute(
                                                "class",
                                                notificationClass.ToString()));
                                        }

                                        newList.Add(newElement);
                                    }
                                }

                                // If no visible item had an id, no new list is added, yet the old
                                // elements are still removed below.
                                if (newList.Count > 0)
                                {
                                    // The new list starts with one empty item element, and the
                                    // converted items follow in their original order.
                                    XElement newArray = new XElement(
                                        DefaultNamespace + "BacnetVariableInstances",
                                        new XElement(DefaultNamespace + "item"));

                                    for (int i = 0; i < newList.Count; i++)
                                    {
                                        newArray.Add(newList[i]);
                                    }

                                    metaValElement.Add(newArray);
                                }

                                // Removing BacnetVisible is what stops DetectIssue from finding
                                // this entry again. changed is set even when nothing was added, so
                                // the file is still saved.
                                existingVisibleElement.Remove();
                                if (assignedDeviceElement != null)
                                {
                                    assignedDeviceElement.Remove();
                                }
                                if (assignedNotificationClass != null)
                                {
                                    assignedNotificationClass.Remove();
                                }

                                changed = true;
                            }
                        }

                        if (changed)
                        {
                            // Writes over the existing file through FileAccessLock, starting at
                            // position 0, instead of creating a new file.
                            FileAccessLock.PerformActionSafe(
                                metadataFile,
                                fs => {
                                    fs.Position = 0;
                                    metadataDocument.Save(fs);
                                    fs.Flush();
                                    // OpenOrCreate keeps the old bytes, so a shorter document
                                    // would leave a tail of old XML behind. Example: a 5000-byte
                                    // file rewritten with 4200 bytes ends at position 4200 and is
                                    // cut to that length.
                                    if (fs.Position < fs.Length)
                                    {
                                        fs.SetLength(fs.Position);
                                    }
                                },
                                FileMode.OpenOrCreate,
                                FileAccess.ReadWrite,
                                FileShare.Inheritable,
                                null,
                                null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first direct child whose local name equals elementName, ignoring case and
        /// namespace, or null if there is none. Deeper descendants are not searched.
        /// </summary>
        public static XElement GetElementByInvariantName(XElement parentElement, string elementName)
        {
            IEnumerable<XElement> children = parentElement.Elements();
            foreach (XElement childElem in children)
            {
                if (string.Equals(
                    childElem.Name.LocalName, elementName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return childElem;
                }
            }

            return null;
        }

        /// <summary>
        /// Attribute counterpart of GetElementByInvariantName. It returns the first attribute whose
        /// local name matches, ignoring case and namespace, or null if there is none.
        /// </summary>
        public static XAttribute GetAttributeByInvariantName(XElement parentElement, string attributeName)
        {
            IEnumerable<XAttribute> attributes = parentElement.Attributes();
            foreach (XAttribute attribute in attributes)
            {
                if (string.Equals(
                    attribute.Name.LocalName, attributeName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return attribute;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Lazily yields the m children of the root's first values child, matched without regard to
        /// case or namespace. It yields nothing when there is no values element, and it runs only
        /// as the caller enumerates it.
        /// </summary>
        public static IEnumerable<XElement> GetMetadata(XDocument metadataDocument)
        {
            XElement valuesElem = GetElementByInvariantName(metadataDocument.Root, "values");
            if (valuesElem == null)
            {
                yield break;
            }

            foreach (XElement metaElem in valuesElem.Elements())
            {
                if (string.Equals(metaElem.Name.LocalName, "m", StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return metaElem;
                }
            }
        }

        /// <summary>
        /// Loads the .spr file and maps its Id child to '&lt;Id&gt;.smt' in the same folder, so Id
        /// 42 gives 42.smt beside the .spr. Returns false if the .spr cannot be loaded or has no Id
        /// child. Whether the .smt exists is left to the callers.
        /// </summary>
        public static bool TryGetMetadataFile(FileInfo sprFile, out FileInfo metadataFile)
        {
            metadataFile = null;
            if (!TryLoadDocument(sprFile, out XDocument solutionItemDocument, out Exception exception))
            {
                return false;
            }

            XElement spIdElem = GetElementByInvariantName(solutionItemDocument.Root, "Id");
            if (spIdElem != null)
            {
                string solutionItemId = spIdElem.Value;
                metadataFile = new FileInfo(
                Path.Combine(sprFile.Directory.FullName, string.Format("{0}.smt", solutionItemId)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lazily yields one FileInfo per item child that has a value attribute, under the first
        /// SubItemsPathsProperty element found anywhere in the solution. Each value is resolved
        /// against the solution file's folder, and Path.Combine returns an absolute value
        /// unchanged. Paths are only built, not checked, so callers test Exists.
        /// </summary>
        public static IEnumerable<FileInfo> GetSolutionSubItems(
            XDocument solutionDocument,
            string solutionDocumentPath)
        {
            FileInfo solutionFile = new FileInfo(solutionDocumentPath);
            // A solution path whose folder does not exist yields nothing.
            if (!solutionFile.Directory.Exists)
            {
                yield break;
            }

            XElement subItemRoot =
                solutionDocument.Descendants().FirstOrDefault(
                    d => d.Name.LocalName.Equals(
                            "SubItemsPathsProperty",
                            StringComparison.InvariantCultureIgnoreCase));
            if (subItemRoot == null) { yield break; }

            IEnumerable<XElement> subItems =
                subItemRoot.Elements()
                .Where(el => el.Name.LocalName.Equals(
                    "item", StringComparison.InvariantCultureIgnoreCase));

            foreach (XElement subItemElement in subItems)
            {
                XAttribute idAttribute =
                    subItemElement.Attributes()
                    .FirstOrDefault(attr =>
                    attr.Name.LocalName.Equals("value", StringComparison.InvariantCultureIgnoreCase));

                if (idAttribute != null)
                {
                    FileInfo subItemFile = new FileInfo(Path.Combine(
                        solutionFile.Directory.FullName, idAttribute.Value));
                    yield return subItemFile;
                }
            }
        }
    }

    /// <summary>
    /// Converts BACnet notification class priorities saved as BacnetPriorityLevel names into byte
    /// numbers, inside the solution XML itself.
    /// </summary>
    public class NotificationClassPriorityRefactorFix : SolutionValidatorTask
    {
        public static readonly XNamespace ReferencesNamespace =
            (XNamespace)"http://dev.jalmedor.eu/serialization/references";
        public static readonly XNamespace DefaultNamespace =
            (XNamespace)"http://dev.jalmedor.eu/shark-ide-2";

        private NotificationClassPriorityRefactorFix()
        {
        }

        public static NotificationClassPriorityRefactorFix Create()
        {
            return new NotificationClassPriorityRefactorFix();
        }

        /// <summary>
        /// Scans server devices whose DeviceParameters carry the exact BacnetDeviceParameters type
        /// name. Within one device, the first BacnetNotificationClass item with a NormalPriority
        /// element settles the result; if that item has none, its OffNormalPriority settles it. A
        /// value that parses as a byte ends that device's scan, while one that does not flags the
        /// issue and stops all scanning. Items with neither element are passed over.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;

            bool isEnumTypePrioritySet = false;
            foreach (XElement device in GetServerDevices(solutionDocument))
            {
                XElement deviceParametersEl = device.Element(DefaultNamespace + "DeviceParameters");
                if (deviceParametersEl != null && CheckTypeAttribute(deviceParametersEl, "RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel.BacnetDeviceParameters"))
                {
                    XElement notificationClassesParam = deviceParametersEl.Element(DefaultNamespace + "NotificationClasses");
                    if (notificationClassesParam != null)
                    {

                        var items = notificationClassesParam.Elements(DefaultNamespace + "item");
                        foreach (XElement notificationClassItem in items)
                        {
                            if (CheckTypeAttribute(notificationClassItem, "RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel.BacnetNotificationClass"))
                            {
                                XElement normalPriority = notificationClassItem.Element(DefaultNamespace + "NormalPriority");
                                if (normalPriority != null)
                                {
                                    if (byte.TryParse(normalPriority.Value, out byte value1))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        isEnumTypePrioritySet = true;
                                        break;
                                    }
                                }

                                XElement offNormalPriority = notificationClassItem.Element(DefaultNamespace + "OffNormalPriority");
                                if (offNormalPriority != null)
                                {
                                    if (byte.TryParse(offNormalPriority.Value, out byte value2))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        isEnumTypePrioritySet = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (isEnumTypePrioritySet)
                        {
                            break;
                        }
                    }
                }
            }

            if (isEnumTypePrioritySet)
            {
                IssueDetected = true;
                Message = GT._("Solution contains wrong type of type for Notification Class priorities.");
            }
        }
        

        /// <summary>
        /// Yields hw.server.device elements reached by the fixed path
        /// root/items/deploy/items/controller/items/hw.server.channel/items. Every step needs
        /// DefaultNamespace and exact case, unlike the case-insensitive helpers of the other fix. A
        /// missing items level only ends that branch.
        /// </summary>
        private IEnumerable<XElement> GetServerDevices(XDocument solutionDocument)
        {
            XElement itemsElement = solutionDocument.Root.Element(DefaultNamespace + "items");
            if (itemsElement != null)
            {
                var deployEl = itemsElement.Elements(DefaultNamespace + "deploy");
                foreach (XElement deploy in deployEl)
                {
                    XElement deployItemsElement = deploy.Element(DefaultNamespace + "items");
                    if (deployItemsElement != null)
                    {
                        var controllerEl = deployItemsElement.Elements(DefaultNamespace + "controller");
                        foreach (XElement controller in controllerEl)
                        {
                            XElement controllerItemsElment = controller.Element(DefaultNamespace + "items");
                            if (controllerItemsElment != null)
                            {
                                var serverChannelEl = controllerItemsElment.Elements(DefaultNamespace + "hw.server.channel");
                                foreach (XElement serverChannel in serverChannelEl)
                                {
                                    XElement serverChannelItemsElement = serverChannel.Element(DefaultNamespace + "items");
                                    if (serverChannelItemsElement != null)
                                    {
                                        var devicesEl = serverChannelItemsElement.Elements(DefaultNamespace + "hw.server.device");
                                        foreach (XElement devicesElem in devicesEl)
                                        {
                                            yield return devicesElem;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Matches the unqualified type attribute against a full type name, exactly and with case.
        /// A missing attribute gives false.
        /// </summary>
        private bool CheckTypeAttribute(XElement deviceParameters, string type)
        {
            XAttribute typeAttrib = deviceParameters.Attribute("type");
            return (typeAttrib != null && typeAttrib.Value == type);
        }

        /// <summary>
        /// Rewrites every non-byte NormalPriority and OffNormalPriority in matching notification
        /// class items, including items that DetectIssue never reached. Only the passed XDocument
        /// is changed; this method writes no file.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (XElement device in GetServerDevices(solutionDocument))
            {
                XElement deviceParametersEl = device.Element(DefaultNamespace + "DeviceParameters");
                if (deviceParametersEl != null && CheckTypeAttribute(deviceParametersEl, "RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel.BacnetDeviceParameters"))
                {
                    XElement notificationClassesParam = deviceParametersEl.Element(DefaultNamespace + "NotificationClasses");
                    if (notificationClassesParam != null)
                    {
                        var items = notificationClassesParam.Elements(DefaultNamespace + "item");
                        foreach (XElement notificationClassItem in items)
                        {
                            if (CheckTypeAttribute(notificationClassItem, "RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel.BacnetNotificationClass"))
                            {
                                XElement normalPriority = notificationClassItem.Element(DefaultNamespace + "NormalPriority");
                                // A value that already parses as a byte is left alone, so running
                                // the fix a second time changes nothing more.
                                if (normalPriority != null && !byte.TryParse(normalPriority.Value, out byte value1))
                                {
                                    byte byteValue = 0;
                                    // Text accepted by Enum.TryParse for BacnetPriorityLevel
                                    // becomes its numeric value cast to byte. Any other text falls
                                    // back to 0.
                                    if (Enum.TryParse(normalPriority.Value, out RALROVO.SharkPLC.IDE.Definitions.Hw.BacnetPriorityLevel value2))
                                    {
                                        byteValue = (byte)value2;
                                    }

                                    // XmlConvert.ToString writes the byte as plain decimal digits,
                                    // which the byte.TryParse check in DetectIssue accepts.
                                    normalPriority.Value = XmlConvert.ToString(byteValue);
                                }

                                XElement offNormalPriority = notificationClassItem.Element(DefaultNamespace + "OffNormalPriority");
                                if (offNormalPriority != null && !byte.TryParse(offNormalPriority.Value, out byte value))
                                {
                                    byte byteValue = 0;
                                    if (Enum.TryParse(offNormalPriority.Value, out RALROVO.SharkPLC.IDE.Definitions.Hw.BacnetPriorityLevel value2))
                                    {
                                        byteValue = (byte)value2;
                                    }
                                    offNormalPriority.Value = XmlConvert.ToString(byteValue);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
