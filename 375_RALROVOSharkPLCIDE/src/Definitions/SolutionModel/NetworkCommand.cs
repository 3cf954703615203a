/*
 * Declares the network enums. NicAuthenticationType chooses none, PAP or CHAP. RoutingTableFlags
 * is a bit set whose Default and Implicit bits can be combined.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum NicAuthenticationType
    {
        None,
        Pap,
        Chap,
    }

    [Flags]
    public enum RoutingTableFlags
    {
        None = 0,

        Default = 0x1,
        Implicit = 0x2,
    }



}
