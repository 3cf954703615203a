/*
 * Builds a readable description of a print queue status by testing the PrintQueueStatus flags one
 * by one and appending a sentence for each flag that is set. Sentences are appended in the fixed
 * order of the checks, each ending in a space, so a status with several problems yields several
 * sentences. A status with none of the checked flags reads as Ready, and a value that is not a
 * PrintQueueStatus yields an empty string.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;
using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf.Converters
{

    /// <summary>
    ///     A value converter which converts a <see cref="System.Printing.PrintQueueStatus"/> to a user-friendly <see cref="String"/> value
    /// </summary>
    [ValueConversion(typeof(PrintQueueStatus), typeof(string))]
    public class PrintQueueStatusStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PrintQueueStatus)
            {
                PrintQueueStatus status = (PrintQueueStatus)value;
                string message = string.Empty;

                // The status is a flags enumeration, so each check masks out one flag and
                // compares, letting several checks match the same status; the order of these
                // blocks sets the order of the sentences.
                if ((status & PrintQueueStatus.PaperProblem) == PrintQueueStatus.PaperProblem)
                {
                    message += GT._("Has a paper problem. ");
                }

                if ((status & PrintQueueStatus.NoToner) == PrintQueueStatus.NoToner)
                {
                    message += GT._("Is out of toner. ");
                }

                if ((status & PrintQueueStatus.DoorOpen) == PrintQueueStatus.DoorOpen)
                {
                    message += GT._("Has an open door. ");
                }

                if ((status & PrintQueueStatus.Error) == PrintQueueStatus.Error)
                {
                    message += GT._("Is in an error state. ");
                }

                if ((status & PrintQueueStatus.NotAvailable) == PrintQueueStatus.NotAvailable)
                {
                    message += GT._("Is not available. ");
                }

                if ((status & PrintQueueStatus.Offline) == PrintQueueStatus.Offline)
                {
                    message += GT._("Is off line. ");
                }

                if ((status & PrintQueueStatus.OutOfMemory) == PrintQueueStatus.OutOfMemory)
                {
                    message += GT._("Is out of memory. ");
                }

                if ((status & PrintQueueStatus.PaperOut) == PrintQueueStatus.PaperOut)
                {
                    message += GT._("Is out of paper. ");
                }

                if ((status & PrintQueueStatus.OutputBinFull) == PrintQueueStatus.OutputBinFull)
                {
                    message += GT._("Has a full output bin. ");
                }

                if ((status & PrintQueueStatus.PaperJam) == PrintQueueStatus.PaperJam)
                {
                    message += GT._("Has a paper jam. ");
                }

                // E.g. a status with Paused and PaperOut set produces "Is out of paper. Is paused.
                // ", following block order rather than flag values.
                if ((status & PrintQueueStatus.Paused) == PrintQueueStatus.Paused)
                {
                    message += GT._("Is paused. ");
                }

                if ((status & PrintQueueStatus.TonerLow) == PrintQueueStatus.TonerLow)
                {
                    message += GT._("Is low on toner. ");
                }

                if ((status & PrintQueueStatus.UserIntervention) == PrintQueueStatus.UserIntervention)
                {
                    message += GT._("Needs user intervention. ");
                }

                // Only the flags tested above add text; a status of None, or one holding only
                // unchecked flags such as Busy or Printing, ends up empty and is reported as
                // Ready.
                if (message == string.Empty)
                {
                    return GT._("Ready");
                }

                // The message keeps the trailing space of its last sentence.
                return message;
            }

            // Non-status values, including null, produce an empty string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
