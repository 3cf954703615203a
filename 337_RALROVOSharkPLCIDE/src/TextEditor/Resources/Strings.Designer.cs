namespace RALROVO.SharkPLC.IDE.TextEditor.Resources {
    using RALROVO.Core.Gettext;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public static class Strings {
        
        /// <summary>
        ///   Looks up a localized string similar to Line {0} Column {1}.
        /// </summary>
        public static string LineColumn => GT._("Line {0} Column {1}");
        
        /// <summary>
        ///   Looks up a localized string similar to Toggle switch between find and replace modes..
        /// </summary>
        public static string ToggleSwitchSearchReplace => GT._("Toggle switch between find and replace modes."); 
        
        /// <summary>
        ///   Looks up a localized string similar to Search term.
        /// </summary>
        public static string SearchTerm => GT._("Search term");
        
        /// <summary>
        ///   Looks up a localized string similar to Replace term.
        /// </summary>
        public static string ReplaceTerm => GT._("Replace term");
        
        /// <summary>
        ///   Looks up a localized string similar to Find Previous.
        /// </summary>
        public static string FindPrevious => GT._("Find Previous");
        
        /// <summary>
        ///   Looks up a localized string similar to Find Next.
        /// </summary>
        public static string FindNext => GT._("Find Next");
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string Close => GT._("Close");
        
        /// <summary>
        ///   Looks up a localized string similar to Replace.
        /// </summary>
        public static string Replace => GT._("Replace");
        
        /// <summary>
        ///   Looks up a localized string similar to Replace All.
        /// </summary>
        public static string ReplaceAll => GT._("Replace All");
        
        /// <summary>
        ///   Looks up a localized string similar to Match case.
        /// </summary>
        public static string MatchCase => GT._("Match case");
        
        /// <summary>
        ///   Looks up a localized string similar to Match whole word.
        /// </summary>
        public static string MatchWholeWord => GT._("Match whole word");
    }
}
