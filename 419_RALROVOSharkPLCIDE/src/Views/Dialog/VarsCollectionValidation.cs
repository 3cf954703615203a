/*
 * Shows variable validation problems as one text block and lets the user confirm to go on. The
 * constructor walks each identifier and error pair in the result collection. It turns each known
 * ValidationError into a translated sentence that names the identifier, then joins the sentences
 * one per line into ResultText. HasResult is set true at once, so OK is always allowed.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class VarsCollectionValidation : DialogLogicBase<bool>, ILocallyCommandable
    {
        private ValidationCollectionResult m_Results;

        private string m_HintMessage;

        public string ResultText { get; private set; }

        /// <summary>
        /// Hint message
        /// </summary>
        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }
        }

        public VarsCollectionValidation(ValidationCollectionResult results)
        {
            m_Results = results;

            // Example: entries (a, Missing) and (b, SizeTooLarge) give two lines, one reporting
            // variable a as missing and one reporting b as larger than the current definition,
            // each ended by Environment.NewLine.
            var textCompound = "";
            foreach (System.Collections.Generic.KeyValuePair<RALROVO.SharkPLC.Compiler.Utilities.IIdentifier, ValidationError> result in m_Results)
            {
                var text = "";
                var name = result.Key.Value;

                // Error values without a case leave text empty and are skipped below, so they add
                // no line.
                switch (result.Value)
                {
                    case ValidationError.Missing:
                        text = SH.Format(GT._("Variable '{0}' is missing"), name);
                        break;
                    case ValidationError.MissingField:
                        text = SH.Format(GT._("Field '{0}' is missing"), name);
                        break;
                    case ValidationError.IncompatibleType:
                        text = SH.Format(GT._("Variable or field '{0}' has incompatible type"), name);
                        break;
                    case ValidationError.SizeTooLarge:
                        text = SH.Format(GT._("Variable or field '{0}' is larger than current definition"), name);
                        break;
                    case ValidationError.SizeTooSmall:
                        text = SH.Format(GT._("Variable or field '{0}' is smaller than current definition"), name);
                        break;
                    case ValidationError.Changed:
                        text = SH.Format(GT._("Cannot find definition for '{0}', please run the build command"), name);
                        break;
                }

                if (text != "")
                {
                    textCompound += text + Environment.NewLine;
                }
            }

            HintMessage = GT._("Press OK to ignore these warnings and errors");
            ResultText = textCompound;

            UpdateResult();
        }

        private void UpdateResult()
        {
            // Always true: the dialog only reports and never blocks confirmation; Result itself is
            // not set here.
            HasResult = true;
        }
    }
}
