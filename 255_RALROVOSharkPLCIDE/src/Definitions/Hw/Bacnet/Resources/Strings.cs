#pragma warning disable
#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.Resources {
    using RALROVO.Core.Gettext;
    
    
    /// <summary>
    ///    A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public static class Strings {
        /// <summary>
        /// The English argument to GT._ is the gettext message key, so editing it detaches the
        /// property from existing translations until the catalogs are updated.
        /// </summary>
        public static string VariablesTabHeader {
            get {
                return GT._("Variables");
            }
        }
        
        public static string NotificationClassesTabHeader {
            get {
                return GT._("Notification Classes");
            }
        }
        
        public static string ObjectIdentifier {
            get {
                return GT._("Object Identifier");
            }
        }
        
        public static string ObjectType {
            get {
                return GT._("Object Type");
            }
        }
        
        public static string ObjectInstance {
            get {
                return GT._("Object Instance");
            }
        }
        
        public static string ObjectName {
            get {
                return GT._("Object Name");
            }
        }
        
        public static string MappedVariable {
            get {
                return GT._("Mapped Variable");
            }
        }
        
        public static string Units {
            get {
                return GT._("Units");
            }
        }
        
        public static string NotApplicable {
            get {
                return GT._("n/a");
            }
        }
        
        public static string InvalidValue {
            get {
                return GT._("Invalid value");
            }
        }
        
        /// <summary>
        /// Fixed message with no format placeholder, so callers cannot insert the conflicting
        /// instance number into it.
        /// </summary>
        public static string UsedObjectInstance {
            get {
                return GT._("This object instance is already used");
            }
        }
        
        /// <summary>
        /// A full sentence used as one key, so translators get it as a single unit.
        /// </summary>
        public static string YouMustCommitAllChangesToMakeThemPermanent {
            get {
                return GT._("You must commit all changes to make them permanent");
            }
        }
        
        /// <summary>
        /// Properties ending in Colon return text that already includes the trailing colon, so a
        /// label that uses them must not add another.
        /// </summary>
        public static string FileNameColon {
            get {
                return GT._("File name:");
            }
        }
        
        public static string EncodingColon {
            get {
                return GT._("Encoding:");
            }
        }
        
        public static string MaxGroupSizeColon {
            get {
                return GT._("Max. Group Size:");
            }
        }
        
        public static string NameColon {
            get {
                return GT._("Name:");
            }
        }
        
        public static string FolderColon {
            get {
                return GT._("Folder:");
            }
        }
        
        public static string Ok {
            get {
                return GT._("OK");
            }
        }
        
        public static string Cancel {
            get {
                return GT._("Cancel");
            }
        }
    }
}
