using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

// The IDE side of a platform plug-in (205 loads them from Platforms/, 209 implements them), written from
// their callers: 205's MainForm (GetPlatform, CompileOnPlatform, the remote commands) and 209's
// IDEPlatformExtension.
namespace RALROVO.AlvoTix.Platforms.IDEExtension
{
    /// <summary>The platform's own project settings, kept by the IDE project and handed back to the plug-in.</summary>
    public interface IIDEPlatformExtensionParameters
    {
    }

    /// <summary>The IDE's compile of the current project (MainForm.CompileCurrentProject).</summary>
    public delegate bool CompileProjectDelegate();

    /// <summary>Runs the generic code generation (Evaluation.GenerateCode) over the platform's generator.</summary>
    public delegate void CodeGeneratorUserDelegate(ICodeGenerator code_generator);

    public enum RemoteConnectionFeatures { FileSystem, PLCSettings, PLCSettingsDownload, ProjectFiles, ProjectFilesDownload }

    public interface ICodeGeneratorOutput
    {
        byte[] CodeImage { get; }
        bool CodeSuccessfullyCompiled { get; }
    }

    /// <summary>What the IDE hands the platform's code generator (filled field by field in CompileOnPlatform).</summary>
    public struct CodeGeneratorCreationParameters
    {
        public AlvoTixChannels HWChannels;
        public DeviceToolAndConnectedVariables[] DeviceBoxes;
        public VariablesStorage VariableStorage;
        public TimeTransformations TimeTransforms;
        public Guid ProjectGUID;
        public DateTime ProjectSaveTime;
        public string ProjectName;
        public CompilerResults CompilerOutputResults;
        public string EditedBy;
        public DateTime EditedTime;
        public bool NoSaveRequest;
    }

    public interface IIDEPlatformExtension
    {
        IPlatform Platform { get; }
        CompileProjectDelegate CompileProject { get; set; }
        List<TreeNode> AvailableNodesForTreeView { get; set; }
        bool HasConfigDialog { get; }
        void ShowConfigDialog(Form dialogOwner, ref IIDEPlatformExtensionParameters platform_parameters);
        bool SupportsRemoteFeature(RemoteConnectionFeatures remote_feature);
        void SavePlatformSettingsToXML(XmlWriter writer, IIDEPlatformExtensionParameters ide_platform_parameters);
        IIDEPlatformExtensionParameters LoadPlatformSettingsFromXML(XmlNode platform_node);
        ICodeGeneratorOutput GenerateCode(CodeGeneratorCreationParameters code_creation_parameters, IIDEPlatformExtensionParameters platform_parameters, CodeGeneratorUserDelegate code_generator_user);
    }
}
