/*
 * Adds a BACnet server to the executable image when the controller has an enabled server channel
 * that uses the BACnet server protocol. The step makes sure the image has a server communications
 * section and registers two BACnet attribute tokens in the version-two metadata document. It then
 * hands the work to BacnetServerDeploy and adds the channel sections it returns. Any failure is
 * reported against the controller and sets ContainsError.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RALROVO.AppCore;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Security;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static partial class SetupImage
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata", 563)]
        private static void SetupBacnetServer(DeployTaskParameters deployParams)
        {
            // Unlike SetupBacnet, this step does nothing once an earlier step has flagged an
            // error.
            if (deployParams.ContainsError)
                return;

            try
            {
                // If the image already has a server communications section, that section is reused
                // and the BACnet channels are appended to it.
                if (deployParams.Image.ServerCommunications == null)
                {
                    deployParams.Image.ServerCommunications = new ServerCommunicationSection(
                        deployParams.Image,
                        1ul);
                }

                try
                {
                    // True when at least one enabled hw.server.channel child of the controller
                    // uses the BACnet server protocol; protocols are compared by Name, not by
                    // reference.
                    bool bacnetServer = (from v in deployParams.Controller.Children.WhereIsItem("hw.server.channel")
                                         let p = v as Item
                                         where ChannelProperties.CommunicationProtocol.Get(p).Name == BacnetServerProtocol.Key.Name
                                               && ItemProperties.EnabledProperty.Get(p)
                                         select v).Any();

                    if (bacnetServer)
                    {
                        // The as-cast gives null for an older metadata section, which leads to the
                        // error below; a V2 section without a document skips the deploy with no
                        // error.
                        var metadata = deployParams.Image.Metadata as MetadataSectionV2;
                        if (metadata != null)
                        {
                            var metadataDocument = metadata.MetadataDocument;
                            if (metadataDocument != null)
                            {
                                // Name of the variable
                                metadataDocument.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 1, 5, "bacnetName");
                                
                                // Event notificaton class
                                metadataDocument.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 1, 7, "bacnetNotificationClass");
                                // The tokens are registered before the deploy runs, and the deploy
                                // writes bacnetName attributes into this same document through
                                // WriteBacnetNameMetadata.
                                var bacnetDeploy = new BacnetServerDeploy(UdpLinkProtocol.Key, BacnetServerProtocol.Key, deployParams, metadataDocument);
                                deployParams.Image.ServerCommunications.AddChannels(bacnetDeploy.Deploy());
                            }
                        }
                        else
                        {
                            DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller },
                                GT._("BACnet server requires new image metadata section (version greater or equal two)"));
                            deployParams.ContainsError = true;
                        }
                    }
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // Raised for example by EnsureBacnetDevice for a zero device instance or an
                    // unnamed notification class; the message appears as an error on the
                    // controller.
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller },
                        SH.Format(GT._("BACnet server deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                // Any other exception, including one from creating the section above, is only
                // traced, but it still marks the deploy as failed.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(
                        GT._("BACnet server deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

    }
}
