/*
 * Checks, before deployment, that every channel under the controller uses a protocol and link
 * protocol that the controller's hardware capabilities list as supported.
 * CheckSupportedChannelsAndDrivers reads the client and server protocol id lists, walks the
 * controller's children that are channels or the server channel, and reports each problem against
 * the controller. Enabled channels get errors and set ContainsError on the shared parameters,
 * while disabled channels only get warnings. The second task, registered after the projects, has
 * an empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
        [Task( "RALROVO.SharkPLC.IDE.Definitions.DeployTask.NonSpecificCheck", DeployControllerTask )]
        private static void CheckSupportedChannelsAndDrivers( DeployTaskParameters param )
        {
            EmitPhase( param.Controller, GT._( "Checking supported channels and drivers for controller" ) );

            var capabilities = ControllerProperties.HwCapabilities.Get( param.Controller );

            // Without capabilities the whole check is skipped and nothing is reported, not even a
            // warning.
            if ( capabilities != null )
            {
                var clientProtocolsCapabilities = capabilities.TryGetValue<List<string>>( "capabilities.communication.client.protocols.protocol.id", null );
                var serverProtocolsCapabilities = capabilities.TryGetValue<List<string>>( "capabilities.communication.server.protocols.protocol.id", null );

                // Both lists must be present; if either key is missing, the loop never runs and
                // every channel passes.
                if ( clientProtocolsCapabilities != null && serverProtocolsCapabilities != null ) // if we did't receive this capability we have wrong version of controller
                {
                    // we are in a situation to check cannels and links
                    foreach ( Item channel in param.Controller.Children )
                    {
                        // This flag sets the severity of every message below: an enabled channel
                        // gets an error and fails the deploy, while a disabled one only gets a
                        // warning.
                        var enabled = ItemProperties.EnabledProperty.Get( channel );
                        bool serverChannel = channel.IsItem( "hw.server.channel" );

                        // check if there is some channel or the server channel (now this server channel can exist only one)
                        if ( channel.IsItem( "channel" ) || serverChannel )
                        {
                            bool supportedByCapabilities = false;
                            var protocol = ChannelProperties.CommunicationProtocol.Get( channel );
                            var linkProtocol = ChannelProperties.LinkProtocol.Get( channel );

                            // A missing protocol is turned into the text "no protocol", which the
                            // checks below compare against instead of testing for null.
                            var sProtocolName = protocol != null ? protocol.Name : "no protocol";
                            var sLinkProtocol = linkProtocol != null ? linkProtocol.Name : "no protocol";

                            // noError stops later checks once an error has been raised for this
                            // channel. protocolCheck skips the capability lookup when either name
                            // is missing, since there is nothing to look up.
                            bool noError = true;
                            bool protocolCheck = true;

                            if ( sProtocolName == "no protocol" )
                            {
                                if ( enabled )
                                {
                                    EmitError( param.Controller, new[] { channel }, GT._( "Channel doesn't have assigned protocol" ) );
                                    noError = false;
                                }
                                else
                                {
                                    EmitWarning( param.Controller, new[] { channel }, GT._( "Channel doesn't have assigned protocol" ) );
                                }

                                protocolCheck = false; // this protocol stuff is not possible to check in capabilities
                            }

                            // A disabled channel missing both protocols keeps noError true, so it
                            // gets both warnings. An enabled one stops after the first error.
                            if ( noError && sLinkProtocol == "no protocol" )
                            {
                                if ( enabled )
                                {
                                    EmitError( param.Controller, new[] { channel }, GT._( "Channel doesn't have assigned link protocol" ) );
                                    noError = false;
                                }
                                else
                                {
                                    EmitWarning( param.Controller, new[] { channel }, GT._( "Channel doesn't have assigned link protocol" ) );
                                }

                                protocolCheck = false; // this protocol stuff is not possible to check in capabilities
                            }

                            if ( noError && protocolCheck )
                            {
                                if ( serverChannel )
                                {
                                    // this is server channel
                                    if ( serverProtocolsCapabilities.Any( x => x == sProtocolName ) )
                                    {
                                        // The server entry is looked up under a key built from the
                                        // protocol id. Its value is split on '|', and the link
                                        // matches if any part contains its name, ignoring case.
                                        // Example: a value of "serial|tcp" with link "TCP" finds
                                        // "tcp" and passes. A missing key yields "", so a
                                        // non-empty link name fails.
                                        supportedByCapabilities = capabilities.TryGetValue( "capabilities.communication.server.protocols.protocol.id=" + sProtocolName + ".linkprotocol", "" ).Split( '|' ).Any( s => s.IndexOf( sLinkProtocol, StringComparison.OrdinalIgnoreCase ) >= 0 );
                                    }
                                }
                                else if ( clientProtocolsCapabilities.Any( x => x == sProtocolName ) )
                                {
                                    // Every channel that is not the server channel is checked
                                    // against the client list. A protocol missing from that list
                                    // leaves supportedByCapabilities false and falls through to
                                    // the report below.
                                    supportedByCapabilities = capabilities.TryGetValue( "capabilities.communication.client.protocols.protocol.id=" + sProtocolName + ".linkprotocol", "" ).Split( '|' ).Any( s => s.IndexOf( sLinkProtocol, StringComparison.OrdinalIgnoreCase ) >= 0 );
                                }

                                if ( !supportedByCapabilities )
                                {
                                    if ( enabled )
                                    {
                                        // No items are attached here, unlike the messages above,
                                        // so the channel is named inside the text instead.
                                        EmitError( param.Controller, null, SH.Format( GT._( "Driver \"{0}\" with the link \"{1}\" on channel \"{2}\" is not supported by the target controller" ), sProtocolName, sLinkProtocol, channel.GetName() ) );
                                        noError = false;
                                    }
                                    else
                                    {
                                        EmitWarning( param.Controller, null, SH.Format( GT._( "Driver \"{0}\" with the link \"{1}\" on channel \"{2}\" is not supported by the target controller" ), sProtocolName, sLinkProtocol, channel.GetName() ) );
                                    }
                                }
                            }

                            if ( !noError )
                            {
                                // This only ever sets the flag to true, so a failure found by any
                                // channel stays on the parameters for the rest of the deploy.
                                param.ContainsError = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This task takes the run projects as a second argument but does nothing with them, so its
        /// body is empty.
        /// </summary>
        [Task( "RALROVO.SharkPLC.IDE.Definitions.DeployTask.NonSpecificCheckAfterProjects", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection" )]
        private static void NonSpecificCheckAfterProjectsImpl( DeployTaskParameters param, IEnumerable<Tuple<object, CompoundTable>> runProjects )
        {
        }
    }
}
