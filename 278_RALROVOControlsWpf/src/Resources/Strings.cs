using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf.Resources
{
    /// <summary>
    /// Every getter calls GT._ on each access, so captions follow the language that is current at
    /// the time of reading. An underscore marks the access-key letter, as in "E_xit".
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Looks up a localized string similar to About.
        /// </summary>
        public static string AboutBox_About { get => GT._(@"About"); }

        /// <summary>
        /// Looks up a localized string similar to False.
        /// </summary>
        public static string Boolean_False { get => GT._(@"False"); }

        /// <summary>
        /// Looks up a localized string similar to True.
        /// </summary>
        public static string Boolean_True { get => GT._(@"True"); }

        /// <summary>
        /// Looks up a localized string similar to ColorPicker.
        /// </summary>
        public static string ColorPickerDialog_ColorPicker { get => GT._(@"ColorPicker"); }

        /// <summary>
        /// Looks up a localized string similar to Hexadecimal Notation.
        /// </summary>
        public static string ColorPickerDialog_HexadecimalNotation { get => GT._(@"Hexadecimal Notation"); }

        /// <summary>
        /// Looks up a localized string similar to Opacity.
        /// </summary>
        public static string ColorPickerDialog_Opacity { get => GT._(@"Opacity"); }

        /// <summary>
        /// Looks up a localized string similar to sA:.
        /// </summary>
        public static string ColorPickerDialog_sA { get => GT._(@"sA:"); }

        /// <summary>
        /// Looks up a localized string similar to sB:.
        /// </summary>
        public static string ColorPickerDialog_sB { get => GT._(@"sB:"); }

        /// <summary>
        /// Looks up a localized string similar to scA:.
        /// </summary>
        public static string ColorPickerDialog_scA { get => GT._(@"scA:"); }

        /// <summary>
        /// Looks up a localized string similar to scB:.
        /// </summary>
        public static string ColorPickerDialog_scB { get => GT._(@"scB:"); }

        /// <summary>
        /// Looks up a localized string similar to scG:.
        /// </summary>
        public static string ColorPickerDialog_scG { get => GT._(@"scG:"); }

        /// <summary>
        /// Looks up a localized string similar to scR:.
        /// </summary>
        public static string ColorPickerDialog_scR { get => GT._(@"scR:"); }

        /// <summary>
        /// Looks up a localized string similar to scRGB.
        /// </summary>
        public static string ColorPickerDialog_scRGB { get => GT._(@"scRGB"); }

        /// <summary>
        /// Looks up a localized string similar to Selected Color.
        /// </summary>
        public static string ColorPickerDialog_SelectedColor { get => GT._(@"Selected Color"); }

        /// <summary>
        /// Looks up a localized string similar to sG:.
        /// </summary>
        public static string ColorPickerDialog_sG { get => GT._(@"sG:"); }

        /// <summary>
        /// Looks up a localized string similar to sR:.
        /// </summary>
        public static string ColorPickerDialog_sR { get => GT._(@"sR:"); }

        /// <summary>
        /// Looks up a localized string similar to sRGB.
        /// </summary>
        public static string ColorPickerDialog_sRGB { get => GT._(@"sRGB"); }

        /// <summary>
        /// Looks up a localized string similar to Select Color.
        /// </summary>
        public static string ColorPickerDialog_SelectColor { get => GT._(@"Select Color"); }

        /// <summary>
        /// Looks up a localized string similar to Close.
        /// </summary>
        public static string ColumnPropertiesDialog_Close { get => GT._(@"Close"); }

        /// <summary>
        /// Looks up a localized string similar to Column Header.
        /// </summary>
        public static string ColumnPropertiesDialog_ColumnHeader { get => GT._(@"Column Header"); }

        /// <summary>
        /// Looks up a localized string similar to Column Properties.
        /// </summary>
        public static string ColumnPropertiesDialog_ColumnProperties { get => GT._(@"Column Properties"); }

        /// <summary>
        /// Looks up a localized string similar to Hide All.
        /// </summary>
        public static string ColumnPropertiesDialog_HideAll { get => GT._(@"Hide All"); }

        /// <summary>
        /// Looks up a localized string similar to Show.
        /// </summary>
        public static string ColumnPropertiesDialog_Show { get => GT._(@"Show"); }

        /// <summary>
        /// Looks up a localized string similar to Show All.
        /// </summary>
        public static string ColumnPropertiesDialog_ShowAll { get => GT._(@"Show All"); }

        /// <summary>
        /// Looks up a localized string similar to Unconverted Column Header.
        /// </summary>
        public static string ColumnPropertiesDialog_UnconvertedColumnHeader { get => GT._(@"Unconverted Column Header"); }

        /// <summary>
        /// Looks up a localized string similar to Not a Double number..
        /// </summary>
        public static string DoubleValidator_NotADoubleNumber { get => GT._(@"Not a Double number."); }

        /// <summary>
        /// Looks up a localized string similar to File name must be at least one character long..
        /// </summary>
        public static string FileNameValidator_ErrorEmptyString { get => GT._(@"File name must be at least one character long."); }

        /// <summary>
        /// Looks up a localized string similar to File name contains invalid characters..
        /// </summary>
        public static string FileNameValidator_ErrorInvalidChars { get => GT._(@"File name contains invalid characters."); }

        /// <summary>
        /// Looks up a localized string similar to Not an Integer number..
        /// </summary>
        public static string IntegerValidator_NotAnIntegerNumber { get => GT._(@"Not an Integer number."); }

        /// <summary>
        /// Looks up a localized string similar to Field should not be empty..
        /// </summary>
        public static string NullOrEmptyStringValidator_FieldShouldNotBeEmpty { get => GT._(@"Field should not be empty."); }

        /// <summary>
        /// Looks up a localized string similar to Password:.
        /// </summary>
        public static string PasswordInputDialog_Label { get => GT._(@"Password:"); }

        /// <summary>
        /// Looks up a localized string similar to PasswordInputDialog.
        /// </summary>
        public static string PasswordInputDialog_Title { get => GT._(@"PasswordInputDialog"); }

        /// <summary>
        /// Looks up a localized string similar to Invalid password..
        /// </summary>
        public static string PasswordValidator_InvalidPassword { get => GT._(@"Invalid password."); }

        /// <summary>
        /// Looks up a localized string similar to _Add.
        /// </summary>
        public static string _Add { get => GT._(@"_Add"); }

        /// <summary>
        /// Looks up a localized string similar to _Cancel.
        /// </summary>
        public static string _Cancel { get => GT._(@"_Cancel"); }

        /// <summary>
        /// Looks up a localized string similar to _Close.
        /// </summary>
        public static string _Close { get => GT._(@"_Close"); }

        /// <summary>
        /// Looks up a localized string similar to _Delete.
        /// </summary>
        public static string _Delete { get => GT._(@"_Delete"); }

        /// <summary>
        /// Looks up a localized string similar to E_xit.
        /// </summary>
        public static string _Exit { get => GT._(@"E_xit"); }

        /// <summary>
        /// Looks up a localized string similar to _New.
        /// </summary>
        public static string _New { get => GT._(@"_New"); }

        /// <summary>
        /// Looks up a localized string similar to _No.
        /// </summary>
        public static string _No { get => GT._(@"_No"); }

        /// <summary>
        /// Looks up a localized string similar to _OK.
        /// </summary>
        public static string _Ok { get => GT._(@"_OK"); }

        /// <summary>
        /// Looks up a localized string similar to _Open.
        /// </summary>
        public static string _Open { get => GT._(@"_Open"); }

        /// <summary>
        /// Looks up a localized string similar to _Print.
        /// </summary>
        public static string _Print { get => GT._(@"_Print"); }

        /// <summary>
        /// Looks up a localized string similar to _Redo.
        /// </summary>
        public static string _Redo { get => GT._(@"_Redo"); }

        /// <summary>
        /// Looks up a localized string similar to _Remove.
        /// </summary>
        public static string _Remove { get => GT._(@"_Remove"); }

        /// <summary>
        /// Looks up a localized string similar to Rename.
        /// </summary>
        public static string Rename { get => GT._(@"Rename"); }

        /// <summary>
        /// Looks up a localized string similar to _Save.
        /// </summary>
        public static string _Save { get => GT._(@"_Save"); }

        /// <summary>
        /// Looks up a localized string similar to Save _As.
        /// </summary>
        public static string _SaveAs { get => GT._(@"Save _As"); }

        /// <summary>
        /// Looks up a localized string similar to _Search.
        /// </summary>
        public static string _Search { get => GT._(@"_Search"); }

        /// <summary>
        /// Looks up a localized string similar to _Undo.
        /// </summary>
        public static string _Undo { get => GT._(@"_Undo"); }

        /// <summary>
        /// Looks up a localized string similar to _Yes.
        /// </summary>
        public static string _Yes { get => GT._(@"_Yes"); }

        /// <summary>
        /// Looks up a localized string similar to Label:.
        /// </summary>
        public static string StringInputDialog_Label { get => GT._(@"Label:"); }

        /// <summary>
        /// Looks up a localized string similar to StringInputDialog.
        /// </summary>
        public static string StringInputDialog_Title { get => GT._(@"StringInputDialog"); }

        /// <summary>
        /// These two captions have no access-key underscore.
        /// </summary>
        public static string Retry { get => GT._("Retry"); }
        public static string Abort { get => GT._("Abort"); }
    }
}
