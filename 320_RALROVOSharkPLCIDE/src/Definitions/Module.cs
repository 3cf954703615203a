/*
 * Wires text-parser support into the application when the module initializes, and supplies two
 * themes for composition. Initialize fills the XML serializer's abstract-object identification
 * table, registers a creator for text-parser driver sections with the executable-image section
 * factory, and adds a net channel-helper generator keyed by FileChannelSection. The light and dark
 * themes are fields marked [Export], so MEF composition picks them up without any call to
 * Initialize.
 */
using RALROVO.App.Types.Infrastructure.Attributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Devices.Members.RootIO;
using RALROVO.SharkPLC.ExecutableImage.Net.TextParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Devices.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.ValueEditors;
using System;
using System.ComponentModel.Composition;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Definitions {
  class Module : IModule {
    public void Initialize() {
      RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

      SharkExecutableImage.SectionFactory.RegisterCreator(new TextParserDriverSectionCreator(null));

      // The generator is looked up by the FileChannelSection type, and builds a helper that pairs
      // the channel with its one driver section and the channel's own id.
      SetupImageNetHelpers.ChannelGeneratorFactories.Add(typeof(FileChannelSection),
        (integrationChannel) => {
          if (integrationChannel is FileChannelSection fileChannel)
            return new NetChannelHelper {
              ChannelId = integrationChannel.ChannelId,
              DriverSections = new[] { fileChannel.DriverSection },
              DriversChannelId = new uint[] { fileChannel.ChannelId }
            };
          // Any section that is not a FileChannelSection yields no helper.
          return null;
        });
    }

    /// <summary>
    /// Both theme URIs are relative, so they resolve against the application's resources rather
    /// than a file path.
    /// </summary>
    [Export]
    RALROVO.SharkPLC.IDE.Infrastructure.Theme lightTheme = new Theme(
      new Uri("Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative),
      "Light");

    [Export]
    RALROVO.SharkPLC.IDE.Infrastructure.Theme darkTheme = new Theme(
      new Uri("Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative),
      "Dark");
  }
}
