using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Used by platform exporter MEF parts. Converts a template to a (platform specific) executable file.
    /// </summary>
    public interface IHmiTemplateExporter
    {
        /// <summary>
        /// Saves a template in the parentParameters.SavePath to be downloaded to a device.
        /// </summary>
        /// <param name="targetTemplate">The template that needs to be published</param>
        /// <param name="targetItem">Used to create tasks relevant to the specific device</param>
        /// <param name="savePath">The path to save the exported file</param>
        /// <param name="platform">Optional platform registration that can be used to determine if specific parts need to be activated</param>
        /// <param name="parentParameters">A taskbundle that can be used to add tasks. Can also be used to store/retreive shared tasks e.g. macrotext tasks</param>
        /// <returns></returns>
        bool SaveTemplate(
            IHmiTemplate targetTemplate, 
            Item targetItem, 
            string savePath, 
            DeployPlatformRegistration platform, 
            TaskBundleParameters parentParameters);

        /// <summary>
        /// Adds a part to the collection of parts supported by the platform exporter
        /// </summary>
        /// <param name="part">The part that needs to be added</param>
        /// <param name="partKey">Used to order the parts and/or retreive the correct part</param>
        void AddPart(IHmiTemplateExportPart part, object partKey);
    }

    /// <summary>
    /// Extension of platform exported to allow getting more detailed offset data. Used by data subscriber.
    /// </summary>
    public interface IHmiTemplateExporter_OffsetDataProvider : IHmiTemplateExporter
    {
        /// <summary>
        /// Gets relative offset data along the link.
        /// </summary>
        /// <returns></returns>
        HmiOffsetData GetOffsetData(HmiLinkBase link, IIdentifier linkOffsetPath);

        /// <summary>
        /// Gets offset for full link (linkOffsetPath = null)
        /// </summary>
        /// <returns></returns>
        HmiOffsetData GetOffsetData(HmiLinkBase link);
    }
}
