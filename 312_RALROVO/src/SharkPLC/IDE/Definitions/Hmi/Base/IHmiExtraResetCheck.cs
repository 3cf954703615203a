/*
 * Reports whether the implementer is viable for a reset involving another object.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public interface IHmiExtraResetCheck
    {
        bool IsViableForReset(object other);
    }
}
