/*
 * Log severities numbered in reverse: Emergency is 9 and Verbose is 0, so a higher value means a
 * more severe message.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public enum LogLevel
    {
       
        Emergency = 9,
        
        Alert = 8,
        
        Critical = 7,
        
        Error = 6,
        
        Warning = 5,
        
        Notice = 4,
       
        Info = 3,
       
        Debug = 2,
        
        Trace = 1,
       
        Verbose = 0,
    }
}
