/*
 * Deploy task that works on a controller deployed to the LCD platform whose hardware reports a
 * character display. It loads the assigned template's exported XML file and stores it in the image
 * as the LCD menu section. Problems are reported through DeployTask.EmitError and flagged on
 * param.ContainsError rather than thrown.
 */
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.IO;
using System.Xml;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class SetupImageHmiEditor
    {
        /// <summary>
        /// SetupTextMenu - Setup text menu
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true,
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        private static void SetupTextMenu(DeployTaskParameters param)
        {
            // Earlier errors skip the whole step, including the completion status update at the
            // end.
            if (param.ContainsError)
                return;

            // Není vybrána dotyková obrazovka
            if (!param.DeployPlatforms.TryGetValue(DeployPlatformsHmiEditor.LCDPlatformKey, false))
                return;

            // A missing capability counts as 0, which means no display.
            bool hasChardisplay = TerminalProperties.HwCapabilities.Get(param.Controller).TryGetValue("capabilities.hmi.chardisplay.available", 0) != 0;

            if (hasChardisplay == true)
            {
                DeployTask.EmitTrace(param.Controller, GT._("LCD menu setup (via HMI) ..."));

                // With no assigned template, the image is left untouched and no error is raised.
                var assignedTemplateInfo = TextMenuProperties.GetAssignedTemplate(param.Controller);
                try
                {
                    if (assignedTemplateInfo != null)
                    {
                        int scrollSpeed = TextMenuProperties.ScrollSpeed.Get(param.Controller);
                        // An out-of-range speed is flagged, but the file is still loaded. For
                        // example, 0 or 31 fail, while 1 and 30 pass.
                        if (scrollSpeed < 1 || scrollSpeed > 30)
                        {
                            param.ContainsError = true;
                            DeployTask.EmitError(param.Controller, new Item[0], GT._("Text menu scroll speed have to be in range 1 to 30"));
                        }

                        if (File.Exists(assignedTemplateInfo.ExportPath))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // XmlDocument rejects malformed XML, and the resulting exception is
                            // handled in the catch below.
                            xmlDoc.Load(assignedTemplateInfo.ExportPath);
                            param.Image.LcdMenuSection = new LcdMenuSection(param.Image, 1, xmlDoc.OuterXml);
                        }
                        else
                        {
                            DeployTask.EmitError(param.Controller, new Item[0], SH.Format(GT._("Selected path '{0}' for LCD menu not found."), assignedTemplateInfo.ExportPath));
                            param.ContainsError = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as one from loading the XML, becomes an error message on
                    // the controller.
                    DeployTask.EmitError(param.Controller, new Item[0], ex.Message);
                    param.ContainsError = true;
                }
            }
            // Reached whenever no earlier error caused a return, including when there is no
            // display or no assigned template.
            TaskInstance.Current.CompletionStatus = 100.0;
        }

    }
}
