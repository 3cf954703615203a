namespace RALROVO.SharkPLC.IDE.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public static class Strings {
        public static string Address {
            get {
                return RALROVO.Core.Gettext.GT._("Address");
            }
        }
        public static string Import {
            get {
                return RALROVO.Core.Gettext.GT._("Import");
            }
        }
        public static string Variable {
            get {
                return RALROVO.Core.Gettext.GT._("Variable");
            }
        }
        public static string Type {
            get {
                return RALROVO.Core.Gettext.GT._("Type");
            }
        }
    }
}
