/*
 * Declares data shared by web template export: a record describing one file to upload, an enum
 * selecting how much to upload, and constant string keys.
 */
using System.Collections.Immutable;
using System.IO;

using RALROVO.ApplicationModel.Infrastructure.Build;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;
using RALROVO.Core.Text;

using RALROVO.SharkPLC.HmiGraphicData.DataModels;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Actions;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Base;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Behavior;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Computation;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Context;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Data;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Expressions;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Expressions.Operands;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Expressions.Operands.InAppModels;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Expressions.Operands.References;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Graphics;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Graphics.Objects;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Graphics.Panels;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Graphics.Scripts.ModuleParameters;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Scripting;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Scripting.CodeModel;
using RALROVO.SharkPLC.HmiGraphicData.DataModels.Scripting.Compiler.Emitters;
using RALROVO.SharkPLC.HmiGraphicData.Utilities;
using RALROVO.SharkPLC.HmiGraphicEditor.DataMerge;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.ExportInfo;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.FeatureMap;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// A mutable struct, so copies duplicate the two names but share one Stream reference;
    /// disposing the stream through any copy affects them all.
    /// </summary>
    internal struct FileToUploadInfo
    {
        public string LocalName;
        public string RemoteName;
        public Stream FileContent;
    }

    /// <summary>
    /// All is the first member and thus the default value, so an unset field of this type selects
    /// All.
    /// </summary>
    public enum UploadItemsKind
    {
        All,
        PanelsAndImages,
        Panels,
    }

    /// <summary>
    /// Each key is a compile-time constant built from nameof segments sharing one prefix and
    /// differing only in the suffix, so FeatureMapKey becomes
    /// RALROVO.SharkPLC.IDE.Definitions.Tasks.WebTemplateExportWorkspaceKeys.FeatureMap; renaming
    /// any namespace segment or this class changes every key value, since nameof tracks the current
    /// names.
    /// </summary>
    public static class WebTemplateExportWorkspaceKeys
    {
        public const string FeatureMapKey = nameof(RALROVO) + "." + nameof(SharkPLC) + "." + nameof(IDE) + "." + nameof(Definitions) + "." + nameof(Tasks) + "." + nameof(WebTemplateExportWorkspaceKeys) + "." + "FeatureMap";
        public const string WebConfigKey = nameof(RALROVO) + "." + nameof(SharkPLC) + "." + nameof(IDE) + "." + nameof(Definitions) + "." + nameof(Tasks) + "." + nameof(WebTemplateExportWorkspaceKeys) + "." + "WebConfig";
        public const string UsedUsersKey = nameof(RALROVO) + "." + nameof(SharkPLC) + "." + nameof(IDE) + "." + nameof(Definitions) + "." + nameof(Tasks) + "." + nameof(WebTemplateExportWorkspaceKeys) + "." + "UsedUsers";
        public const string HmiSettingsKey = nameof(RALROVO) + "." + nameof(SharkPLC) + "." + nameof(IDE) + "." + nameof(Definitions) + "." + nameof(Tasks) + "." + nameof(WebTemplateExportWorkspaceKeys) + "." + "HmiSettings";
    }
}
