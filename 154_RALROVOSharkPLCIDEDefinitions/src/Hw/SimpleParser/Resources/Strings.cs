/*
 * Exposes translated captions for the simple-parser user interface, such as Ok, Cancel, Add, Apply
 * and the labels for type, order, command, expected response and length offset. Each property
 * calls GT._ on every read instead of caching, so the text comes from the lookup made at the
 * moment it is read.
 */
using RALROVO.Core.Gettext;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.SimpleParser.Resources {
    public static class Strings {
        public static string Ok { get { return GT._("Ok"); } }
        public static string Cancel { get { return GT._("Cancel"); } }
        public static string AddCommand { get { return GT._("Add"); } }
        public static string CommandType { get { return GT._("Type"); } }
        public static string CommandOrder { get { return GT._("Order"); } }
        public static string CommandString { get { return GT._("Command"); } }
        public static string CommandExpectedResponse { get { return GT._("Expected response"); } }
        public static string CommandLengthOffset { get { return GT._("Length offset"); } }

        public static string Apply { get { return GT._("Apply"); } }
    }
}
