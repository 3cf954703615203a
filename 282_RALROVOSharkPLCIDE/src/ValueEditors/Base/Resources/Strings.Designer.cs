namespace RALROVO.SharkPLC.IDE.ValueEditors.Base.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public static class Strings {
        
        public static string State {
            get {
                return global::RALROVO.Core.Gettext.GT._("State");
            }
        }
        
        public static string StartMinute {
            get {
                return global::RALROVO.Core.Gettext.GT._("Start Minute");
            }
        }
        
        public static string ScheduleView {
            get {
                return global::RALROVO.Core.Gettext.GT._("Schedule View");
            }
        }
        
        public static string TableView {
            get {
                return global::RALROVO.Core.Gettext.GT._("Table View");
            }
        }
        
        public static string Exceptions {
            get {
                return global::RALROVO.Core.Gettext.GT._("Exceptions");
            }
        }
        
        public static string StateDescriptions {
            get {
                return global::RALROVO.Core.Gettext.GT._("State Descriptions");
            }
        }
        
        public static string StartMinuteToolTip {
            get {
                return global::RALROVO.Core.Gettext.GT._("Start Minute: {0}");
            }
        }
        
        public static string CompactAndRefresh {
            get {
                return global::RALROVO.Core.Gettext.GT._("Compact And Refresh");
            }
        }
        
        public static string Add {
            get {
                return global::RALROVO.Core.Gettext.GT._("Add");
            }
        }
        
        public static string TextColon {
            get {
                return global::RALROVO.Core.Gettext.GT._("Text:");
            }
        }
        
        public static string ValueColon {
            get {
                return global::RALROVO.Core.Gettext.GT._("Value:");
            }
        }
        
        public static string MoveUp {
            get {
                return global::RALROVO.Core.Gettext.GT._("Move Up");
            }
        }
        
        public static string MoveDown {
            get {
                return global::RALROVO.Core.Gettext.GT._("Move Down");
            }
        }
        
        public static string Remove {
            get {
                return global::RALROVO.Core.Gettext.GT._("_Remove");
            }
        }
        
        public static string MappingTypeColumn {
            get {
                return global::RALROVO.Core.Gettext.GT._("Mapping Type:");
            }
        }
        
        public static string AndMaskColon {
            get {
                return global::RALROVO.Core.Gettext.GT._("And Mask:");
            }
        }

        public static string NopMaskColon {
            get {
                return global::RALROVO.Core.Gettext.GT._("Nop Mask:");
            }
        }

        public static string UnknownValueColon {
            get {
                return global::RALROVO.Core.Gettext.GT._("Unknown Value:");
            }
        }

        public static string ZeroToNotDefined {
            get {
                return global::RALROVO.Core.Gettext.GT._("0 -> ?");
            }
        }

        public static string ZeroToOne {
            get {
                return global::RALROVO.Core.Gettext.GT._("0 -> 1");
            }
        }

        public static string NotDefinedToZero {
            get {
                return global::RALROVO.Core.Gettext.GT._("? -> 0");
            }
        }

        public static string NotDefinedToOne {
            get {
                return global::RALROVO.Core.Gettext.GT._("? -> 1");
            }
        }

        public static string OneToZero {
            get {
                return global::RALROVO.Core.Gettext.GT._("1 -> 0");
            }
        }

        public static string OneToNotDefined {
            get {
                return global::RALROVO.Core.Gettext.GT._("1 -> ?");
            }
        }

        public static string NormalState {
            get {
                return global::RALROVO.Core.Gettext.GT._("Normal");
            }
        }

        public static string ActiveState {
            get {
                return global::RALROVO.Core.Gettext.GT._("Active");
            }
        }

        public static string ActiveAcknowledgedState {
            get {
                return global::RALROVO.Core.Gettext.GT._("Active Acknowledged");
            }
        }

        public static string MemoryState {
            get {
                return global::RALROVO.Core.Gettext.GT._("Memory");
            }
        }

        public static string MemoryAcknowledgedState {
            get {
                return global::RALROVO.Core.Gettext.GT._("Memory Acknowledged");
            }
        }
    }
}
