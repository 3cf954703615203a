namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    public enum VariableErrorState
    {
		/// <summary>
		/// NoError is zero, so a default value means the variable is valid.
		/// </summary>
		NoError = 0,
        InvalidType,
        InvalidName,

        /// <summary>
        /// (written from its caller): a new variable's name some module's default namespace already has
        /// (332's AlreadyExists); the row gets no definition and counts in no error list.
        /// </summary>
        VariableExists
    }
}
