/*
 * Attaches property-grid metadata to BacnetServerEditorVariableItemView, held in a private static
 * field that this class never reads itself.
 */
using System;
using System.Collections.Concurrent;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    internal static class BacnetServerEditorVariableItemViewMetadata
    {
        /// <summary>
        /// Create takes the target type, then alternating property-key and value arguments; the
        /// group label goes through GT._ from the Gettext namespace, so it can be translated.
        /// </summary>
        [ItemDefinition]
        [Definition(new Type[] { typeof(Type) })]
        readonly static MetadataDefinition m_BacnetServerEditorVariableItemViewMetadata = MetadataDefinition.Create(
            typeof(BacnetServerEditorVariableItemView),
            MetadataProperties.PropertyGridGroupName, GT._("BACnet Data Point Parameters"),
            MetadataProperties.EditableInPropertyGrid, true);
    }
}
