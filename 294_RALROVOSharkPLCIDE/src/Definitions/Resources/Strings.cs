namespace RALROVO.SharkPLC.IDE.Definitions.Resources
{
    using RALROVO.Core.Gettext;
    
    
    /// <summary>
    ///  Class for managing localized strings.
    /// </summary>
    public static class Strings
    {

        /// <summary>
        ///  Looks up a localized string similar to AlvoTix 1 Project File:.
        /// </summary>
        public static string AlvoTix1ProjectFileColon
        {
            get
            {
                // The English text is the gettext lookup key; changing it drops existing
                // translations for this string.
                return GT._("AlvoTix 1 Project File:");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to OPC variables only:.
        /// </summary>
        public static string OPCVariablesOnlyColon
        {
            get
            {
                return GT._("OPC variables only:");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to Name.
        /// </summary>
        public static string Name
        {
            get
            {
                return GT._("Name");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to Type.
        /// </summary>
        public static string Type
        {
            get
            {
                return GT._("Type");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to GUID.
        /// </summary>
        public static string Guid
        {
            get
            {
                return GT._("GUID");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to Reload .splcproj file..
        /// </summary>
        public static string Reload
        {
            get
            {
                return GT._("Reload .splcproj file.");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to Expand All.
        /// </summary>
        public static string ExpandAll
        {
            get
            {
                return GT._("Expand All");
            }
        }
        
        /// <summary>
        ///  Looks up a localized string similar to Collapse All.
        /// </summary>
        public static string CollapseAll
        {
            get
            {
                return GT._("Collapse All");
            }
        }
    }
}
