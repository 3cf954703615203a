/*
 * A view wrapping a VariableModel, exposed as WrappedItem.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
	public interface IVariableView
	{
		VariableModel WrappedItem { get; }
	}
}
