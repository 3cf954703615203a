namespace RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable
{
    public enum VariableErrorState
    {
		/// <summary>
		/// NoError is zero, so a default value means the variable is valid.
		/// </summary>
		NoError = 0,
        InvalidType,
        InvalidName
    }
}
