/*
 * Names a variable's error state: none, an invalid type or an invalid name.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog {
	public enum VariableErrorState {
		NoError,
		InvalidType,
		InvalidName
	}
}
