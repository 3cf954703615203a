using RALROVO.ApplicationModel.View.Dialog;
using System;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog that simplifies editation of simple string value
    /// </summary>
    /// <remarks>Default value is type's default value</remarks>
    public class StringEditDialog : ValueDialog<string>
    {
        protected StringEditDialog(string label, Predicate<string> valueValidator) : base(label, valueValidator)
        { }

        /// <summary>
        /// Create a <see cref="StringEditDialog"/>
        /// </summary>
        /// <param name="label">Dialog label</param>
        /// <param name="isValueValid">Validation function</param>
        public static StringEditDialog Create(string label, params Func<string, Tuple<bool, string>>[] isValueValid)
        {
            StringEditDialog dialog = null;

            // The closure reads the dialog variable when it runs, so validation must not run
            // before the dialog is assigned below.
            Predicate<string> isValueValidPredicate = (value) =>
            {
                // Clear error message
                dialog.ErrorMessage = null;

                // Run predicats, until error encountered
                for (int i = 0; i < isValueValid.Length; i++)
                {
                    // Get error description
                    var invalidResult = isValueValid[i](value);

                    // Test result
                    if (!invalidResult.Item1)
                    {
                        dialog.ErrorMessage = invalidResult.Item2;
                        return false;
                    }
                }

                return true;
            };

            dialog = new StringEditDialog(label, isValueValidPredicate);
            // Runs validation on the initial default value so ErrorMessage and HasResult start out
            // consistent.
            dialog.UpdateResult();

            return dialog;
        }
    }
}
