using System;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// (written from its callers, the TPG dialog and its exception rows): an exception period's
    /// bound (ScheduleExceptionDefinition.From/To) is one packed unsigned value, the date and the time of day
    /// of the TPG block's Exceptions elements. No part gives that packing (nor which dates it can't hold, that
    /// ExceptionUIntToDateValue mends and reports through <c>fixedDate</c>), so the conversions are not
    /// written: they throw NotSupportedException. 0 is an unset bound (the dialog skips such exceptions
    /// without converting them).
    /// </summary>
    public static class TPG
    {
        public static DateValue ExceptionUIntToDateValue(uint bound, ref DateValue fixedDate)
        {
            throw new NotSupportedException(NoPacking);
        }

        public static TimeValue ExceptionUIntToTimeValue(uint bound)
        {
            throw new NotSupportedException(NoPacking);
        }

        public static uint DateTimeValueToExceptionUInt(DateValue date, TimeValue time)
        {
            throw new NotSupportedException(NoPacking);
        }

        private const string NoPacking = "The packed date/time of a TPG exception bound is not known here";
    }
}
