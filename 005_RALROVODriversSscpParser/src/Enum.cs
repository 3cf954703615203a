namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum ExceptionCategory
    {
        /// <summary>
        /// 
        /// </summary>
        Format = 0x01000000,
        /// <summary>
        /// 
        /// </summary>
        BuiltIn = 0x02000000,
        /// <summary>
        /// 
        /// </summary>
        Interpret = 0x04000000
    };

    /// <summary>
    /// 
    /// </summary>
    public enum EvaluatorState
    {
        /// <summary>
        /// 
        /// </summary>
        Stopped                 = 0, // Evaluation is not running
        /// <summary>
        /// 
        /// </summary>
        RunningNormalTasks      = 1, // Evaluation is running (only normal tasks)
        /// <summary>
        /// 
        /// </summary>
        StoppingExecution       = 2, // Erroneous state indicating that the last evaluation was abnormal (stack overflow for example)
        /// <summary>
        /// 
        /// </summary>
        RunningExceptionStateTask = 3, // Evaluation is running and exception state task has been executed; normal tasks are not running anymore
        /// <summary>
        /// 
        /// </summary>
        ExceptionStateTaskFailed = 4, // Evaluation is stopped and exception state task execution has failed so normal tasks were not executed at all
        /// <summary>
        /// 
        /// </summary>
        NoExceptionStateTaskDefined = 5,// Evaluation is stopped and exception state task was not defined for currently loaded project
        /// <summary>
        /// 
        /// </summary>
        Commissioning           = 6, // Commissioning mode
        /// <summary>
        /// 
        /// </summary>
        InvalidImage            = 7, // Evaluator does not run: no valid application partition
        /// <summary>
        /// 
        /// </summary>
        NoImage                 = 8, // Evaluator does not run: no loaded image (after BrutalRestart)
        /// <summary>
        /// 
        /// </summary>
        WaitingForDebugger      = 9 // Evaluation is running in debug mode: all tasks are stopped (until the debugger is accessed)
    }

    /// <summary>
    /// 
    /// </summary>
    public enum ExceptionErrorCode
    {
        /// <summary>
        /// 
        /// </summary>
        NoError         = 0x0,

        /// <summary>
        /// 
        /// </summary>
        Format          = (int)ExceptionCategory.Format,

        /// <summary>
        /// 
        /// </summary>
        BuiltIn         = (int)ExceptionCategory.BuiltIn,

        /// <summary>
        /// 
        /// </summary>
        StackOverflow   = (int)ExceptionCategory.Interpret,

        /// <summary>
        /// 
        /// </summary>
        InvalidOpcode   = (StackOverflow +1),

        /// <summary>
        /// 
        /// </summary>
        InvalidOperands = (StackOverflow +2),

        /// <summary>
        /// 
        /// </summary>
        TwoOperandsRequired = (StackOverflow + 3),

        /// <summary>
        /// 
        /// </summary>
        OperandRequired = (StackOverflow+4),

        /// <summary>
        /// 
        /// </summary>
        AddrUIDsDoNotMatch = (StackOverflow +5),

        /// <summary>
        /// 
        /// </summary>
        NonexistentStackEntry = (StackOverflow +6),

        /// <summary>
        /// 
        /// </summary>
        AddressRequired = (StackOverflow +7),

        /// <summary>
        /// 
        /// </summary>
        InvalidAddress = (StackOverflow + 8),
        /// <summary>
        /// 
        /// </summary>
        OffsetOutOfRange = (StackOverflow + 9),
        /// <summary>
        /// 
        /// </summary>
        InvalidParameter = (StackOverflow + 10),
        /// <summary>
        /// 
        /// </summary>
        ParamCountMismatch = (StackOverflow + 11),
        /// <summary>
        /// 
        /// </summary>
        IntegerRequired = (StackOverflow + 12),
        /// <summary>
        /// 
        /// </summary>
        ParamMissing = (StackOverflow + 13),

        /// <summary>
        /// 
        /// </summary>
        InvalidCALLParameter = (StackOverflow + 14),
        /// <summary>
        /// 
        /// </summary>
        ParamSizeMismatch = (StackOverflow + 15),

        /// <summary>
        /// 
        /// </summary>
        InvalidReturnValue = (StackOverflow + 16),
        /// <summary>
        /// 
        /// </summary>
        NoReturnValue = (StackOverflow + 17),

        /// <summary>
        /// 
        /// </summary>
        SizeMismatch = (StackOverflow + 18),

        /// <summary>
        /// Interpret codes count up from 0x04000000, so this one is 0x04000013.
        /// </summary>
        HaltedProgram = (StackOverflow + 19),

        /// <summary>
        /// 
        /// </summary>
        DivideByZero = (StackOverflow + 20),

        /// <summary>
        /// This is 0x04000015. Inserting an entry above would shift every later value.
        /// </summary>
        BadStackOnReturn = (StackOverflow + 21),

        /// <summary>
        /// This is 0x04000016.
        /// </summary>
        ThreeOperandsRequired = (StackOverflow + 22),

        /// <summary>
        /// This is 0x04000017.
        /// </summary>
        UserException = (StackOverflow + 23),
        /// <summary>
        /// This is 0x04000018. It is a separate value from ErrorCodes.OutOfBounds (0x0111).
        /// </summary>
        OutOfBounds = (StackOverflow + 24),
    }
}
