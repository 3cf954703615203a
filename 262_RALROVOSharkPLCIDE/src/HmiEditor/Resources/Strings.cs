/*
 * Static text properties for the HMI template editor. Some pass through to the same-named
 * IDEResources strings shared with the base HMI resources. The rest pass a fixed English text to
 * GT._ each time they are read. No value is cached, so each get repeats the lookup.
 */
using RALROVO.Core.Gettext;
using IDEResources = RALROVO.SharkPLC.IDE.Hmi.Base.Resources.Strings;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Resources
{
    public static class Strings
    {
        /// <summary>
        /// The colon-suffixed labels and the file path come straight from IDEResources. Changing
        /// their text means changing it there, and every user of that shared property sees the
        /// change.
        /// </summary>
        public static string NameColon
        {
            get
            {
                return IDEResources.NameColon;
            }
        }

        public static string HmiTemplateTypeColon
        {
            get
            {
                return IDEResources.HmiTemplateTypeColon;
            }
        }

        public static string PlcColon
        {
            get
            {
                return IDEResources.PlcColon;
            }
        }

        public static string TerminalColon
        {
            get
            {
                return IDEResources.TerminalColon;
            }
        }

        public static string SelectObjectForTemplateTooltip
        {
            get
            {
                return IDEResources.SelectObjectForTemplateTooltip;
            }
        }

        public static string FilePath
        {
            get
            {
                return IDEResources.FilePath;
            }
        }

        /// <summary>
        /// The LCD and screen column headers differ only in the text passed; the property name says
        /// Web, but the text says screen.
        /// </summary>
        public static string ColumnDisplayNameForLcd
        {
            get
            {
                return GT._("Display name for LCD");
            }
        }

        public static string ColumnDisplayNameForWeb
        {
            get
            {
                return GT._("Display name for screen");
            }
        }

        public static string ColumnVariable
        {
            get
            {
                return GT._("Variable");
            }
        }

        public static string ColumnGadgetType
        {
            get
            {
                return GT._("Gadget type");
            }
        }

        public static string ColumnPlc
        {
            get
            {
                return GT._("PLC");
            }
        }
        public static string ColumnUserGroup
        {
            get
            {
                return GT._("User group");
            }
        }

        /// <summary>
        /// Unlike its screen counterpart ColumnFormatWeb, this name carries no Column prefix; the
        /// two texts differ only in LCD versus screen.
        /// </summary>
        public static string FormatForLcd
        {
            get
            {
                return GT._("Format for LCD");
            }
        }

        public static string ColumnFormatWeb
        {
            get
            {
                return GT._("Format for screen");
            }
        }

        /// <summary>
        /// Names and texts diverge here: TemplateName gives just 'Template', and AssociatedObject
        /// below gives 'Target'.
        /// </summary>
        public static string TemplateName
        {
            get
            {
                return GT._("Template");
            }
        }

        public static string TemplateType
        {
            get
            {
                return GT._("Template type");
            }
        }

        public static string AssociatedObject
        {
            get
            {
                return GT._("Target");
            }
        }

        /// <summary>
        /// Pulled from IDEResources like the colon labels, not passed to GT._.
        /// </summary>
        public static string InsertIn
        {
            get
            {
                return IDEResources.InsertIn;
            }
        }

        public static string HmiUsed
        {
            get
            {
                return IDEResources.HmiUsed;
            }
        }

        // Import
        public static string HmiImport
        {
            // This text is quoted again inside ImportHmiVariablesTooltip, so the two must change
            // together to stay consistent.
            get
            {
                return GT._("For HMI Import");
            }
        }

        // Unit
        public static string Unit
        {
            get
            {
                return IDEResources.Unit;
            }
        }

        /// <summary>
        /// Repeats 'For HMI Import' as a literal inside its own text rather than reading HmiImport.
        /// </summary>
        public static string ImportHmiVariablesTooltip
        {
            get
            {
                return GT._("Imports variables which were tagged as 'For HMI Import'");
            }
        }

        public static string ImportHmiVariables
        {
            get
            {
                return GT._("HMI Import");
            }
        }

        /// <summary>
        /// Like the other GT._ texts, this one is looked up anew on every read.
        /// </summary>
        public static string ClearFilterValues
        {
            get
            {
                return GT._("Clear Filter Values");
            }
        }
    }
}
