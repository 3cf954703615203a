/*
 * Outcome codes for a command; OK is the default value.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Commands
{
    public enum ErrorSpec
    { 
        OK  ,
        NOT_VALID_SOURCE ,
        NOT_VALID_AP ,
        NOT_VALID_PARAMETER 
    }
}
