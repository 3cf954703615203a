namespace RALROVO.EvaluationEngine.FBD
{
    /// <summary>
    /// Determines the reason why InitializeVariablesFromCommunicator is called.
    /// </summary>
	public enum InitializationReason
	{
 
        /// <summary>
        /// Reason for the function call is a new variable compiling
        /// </summary>
		Compile,
		Compilation = Compile,
        /// <summary>
        /// Reason for the function call is a program start
        /// </summary>
        ProgramStart,
		// The AlvoTix engine's names: a program download compiles, an evaluation start starts it.
		InitialProgramDownload = Compile, RuntimeEvaluationStartup = ProgramStart,
		// 176's name: the engine initializes a node only at ProgramStart, once its program is loaded.
		AfterLoad = ProgramStart
	}
}
