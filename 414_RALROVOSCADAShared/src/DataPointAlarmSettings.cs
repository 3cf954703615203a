/*
 * Declares enums that choose how alarm states map and how unknown states display.
 */
using RALROVO.Core.Nt.Access.Authentication;

namespace RALROVO.SCADA.Shared
{
    public enum AmStateMappingType { Mask=0, Value=1 }

    public enum AmUnknownMappingStateType 
    {
        Text = 0,
        ValToString = 1
    }
}
