/*
 * Registers display names for the three ScanStatus values as localization metadata on the enum
 * type. Each text passes through the gettext @_() call once, when the static field is initialized.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Gettext;
using static RALROVO.Core.Gettext.GT;



namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    internal static class ScanStatusMetadata
    {
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition ScanStatusEnumMetadata = MetadataDefinition.Create(typeof(ScanStatus),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
        {
                {ScanStatus.InProgress, "In progress...".@_()},
                {ScanStatus.Failed, "Failure".@_()},
                {ScanStatus.Success, "Success".@_()},
        });
    }
}
