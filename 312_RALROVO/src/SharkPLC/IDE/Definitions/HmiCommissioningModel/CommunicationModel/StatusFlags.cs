/*
 * Bit flags for communication status, with IsCommError as the only non-zero flag.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel
{
    [Flags]
    public enum StatusFlags
    {
        None = 0,
        IsCommError = 1
    }
}
