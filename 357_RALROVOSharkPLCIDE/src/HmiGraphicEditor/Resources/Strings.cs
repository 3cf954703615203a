/*
 * Provides the translatable UI texts of the HMI graphic editor as static read-only properties,
 * each passing an English message ID to the gettext lookup GT._. The lookup runs inside every
 * getter and nothing is cached, so a caller gets the text for whatever language is active at the
 * moment of the read. The message ID is the translation key, so properties sharing an ID always
 * share one translation.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources
{
    public static class Strings
    {
        public static string State { get { return GT._("State"); } }

        public static string Add { get { return GT._("Add"); } }
        public static string Remove { get { return GT._("Remove"); } }
        public static string MoveUp { get { return GT._("Move Up"); } }
        public static string MoveDown { get { return GT._("Move Down"); } }

        /// <summary>
        /// The property name and the text differ: callers look for ColumnName, translators see only
        /// "Name".
        /// </summary>
        public static string ColumnName { get { return GT._("Name"); } }

        public static string TextColon { get { return GT._("Text:"); } }

        public static string ValueColon { get { return GT._("Value:"); } }
        public static string ImageSourceColon { get { return GT._("Image Source:"); } }
        public static string LanguageColon { get { return GT._("Language:"); } }
        /// <summary>
        /// These three return texts without a trailing colon, despite the Colon suffix in their
        /// names.
        /// </summary>
        public static string PageIdColon { get { return GT._("Page ID"); } }
        public static string VariableColon { get { return GT._("Variable"); } }
        public static string ConfirmationMessageColon { get { return GT._("Confirmation message"); } }

        /// <summary>
        /// ImageAdd and VariableAdd use the same message ID, so they always translate identically.
        /// Giving one of them its own caption needs a distinct ID.
        /// </summary>
        public static string ImageAdd { get { return GT._("..."); } }
        public static string VariableAdd { get { return GT._("..."); } }



        #region Text Format

        /// <summary>
        /// Text format font
        /// </summary>
        public static string FontFamilyColon { get { return GT._("Font:"); } }

        /// <summary>
        /// Text format font size
        /// </summary>
        public static string FontSizeColon { get { return GT._("Font Size:"); } }

        /// <summary>
        /// Text format bold
        /// </summary>
        public static string BoldColon { get { return GT._("Bold:"); } }

        /// <summary>
        /// Text format italic
        /// </summary>
        public static string ItalicColon { get { return GT._("Italic:"); } }

        /// <summary>
        /// Text format foreground color
        /// </summary>
        public static string ForegroundColorColon { get { return GT._("Foreground:"); } }

        /// <summary>
        /// Text format background color
        /// </summary>
        public static string BackgroundColorColon { get { return GT._("Background:"); } }

        /// <summary>
        /// Default tab header
        /// </summary>
        public static string DefaultState { get { return GT._("Default State"); } }

        /// <summary>
        /// Text format reset button
        /// </summary>
        public static string Reset { get { return GT._("Reset"); } }

        /// <summary>
        /// Text format toolbar button
        /// </summary>
        public static string ResetFormatting { get { return GT._("Reset Formatting"); } }

        /// <summary>
        /// Text format toolbar button
        /// </summary>
        public static string ResetAllTextFormatting { get { return GT._("Reset All Text Formatting"); } }

        /// <summary>
        /// Error and Warning sit inside the Text Format region, but their texts are general labels.
        /// </summary>
        public static string ErrorText { get { return GT._("Error"); } }
        public static string WarningText { get { return GT._("Warning"); } }
        #endregion

        // hmi graphical gadget 
        public static string GadgetType { get { return GT._("Gadget Type:"); } }
        /// <summary>
        /// Gadget property captions; most of them end in a colon, as field labels do.
        /// </summary>
        public static string GadgetStyles { get { return GT._("Gadget Styles:"); } }
        public static string New { get { return GT._("New"); } }
        public static string SourceStyles { get { return GT._("Source Styles"); } }
        public static string IdColon { get { return GT._("Id:"); } }
        public static string MaxColon { get { return GT._("Max:"); } }
        public static string MinColon { get { return GT._("Min:"); } }
        public static string ColorColon { get { return GT._("Color:"); } }
        public static string ThicknessColon { get { return GT._("Thickness:"); } }
        public static string FormatStringColon { get { return GT._("Format String:"); } }
        public static string UnitColon { get { return GT._("Unit:"); } }
        public static string ShowPointsColon { get { return GT._("Show Points:"); } }
        public static string YAxisColon { get { return GT._("Y Axis:"); } }



        /// <summary>
        /// One-letter message IDs reach translators with no surrounding context, so each letter is
        /// translated on its own.
        /// </summary>
        public static string VariableClear { get { return GT._("X"); } }
        public static string ResetR { get { return GT._("R"); } }

        /// <summary>
        /// These labels carry no colon and read as headers or column titles rather than field
        /// captions.
        /// </summary>
        public static string NewValue { get { return GT._("New Value"); } }
        public static string CurrentValue { get { return GT._("Current Value"); } }
        public static string Property { get { return GT._("Property"); } }
        public static string Background { get { return GT._("Background"); } }
        public static string SelectionHighlight { get { return GT._("Selection Highlight"); } }
        public static string ZIndex { get { return GT._("Z-Index"); } }

        /// <summary>
        /// This text ends with a colon although the property name ends in Column.
        /// </summary>
        public static string MappingTypeColumn { get { return GT._("Mapping Type:"); } }
        public static string AndMaskColon { get { return GT._("And Mask:"); } }
        public static string NopMaskColon { get { return GT._("Nop Mask:"); } }
        public static string UnknownValueColon { get { return GT._("Unknown Value:"); } }
        public static string AlarmStateColon { get { return GT._("Alarm State:"); } }

        public static string Mapping { get { return GT._("Mapping"); } }
        public static string Format { get { return GT._("Format"); } }


        //Document toolBar
        public static string Cancel { get { return GT._("Cancel"); } }
        /// <summary>
        /// Cancel and Commit are document toolbar captions, grouped apart from the gadget texts
        /// above.
        /// </summary>
        public static string Commit { get { return GT._("Commit"); } }

    }
}
