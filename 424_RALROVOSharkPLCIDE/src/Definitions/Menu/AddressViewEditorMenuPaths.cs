/*
 * Declares shared menu paths for the address view editor: two standalone paths from one segment
 * string each, and one communication path nested under the common specific context menu path.
 */
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class AddressViewEditorMenuPaths
    {
        /// <summary>
        /// Content menu for Eth.Dj and Ser configuration
        /// </summary>
        public static readonly MenuPath RM_AddressViewEditor_Communication = MenuPath.Create("80 AddressViewEditor_Communication");
        public static readonly MenuPath RM_AddressViewEditor_Counters = MenuPath.Create("81 AddressViewEditor_Counters");

        /// <summary>
        /// Unlike the two above, this path takes BaseMenuPaths.CM_Specific as its parent.
        /// </summary>
        public static readonly MenuPath CM_AddressViewEditor_Communication
            = MenuPath.Create(BaseMenuPaths.CM_Specific,
                                 "014 CommunicationMode");
    }
}
