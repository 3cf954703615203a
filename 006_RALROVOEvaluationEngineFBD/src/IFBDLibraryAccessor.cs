using System;
using System.Collections;

namespace RALROVO.EvaluationEngine.FBD
{
	/// <summary>
	/// This interface provides communication between RALROVO.EvaluationEngine engine and the 
	/// FBD standard library.
	/// </summary>
	public interface IFBDLibraryAccessor : System.Collections.IEnumerable
	{
		#region Std properties

		string LibraryName
		{
			get;
		}
		Guid   LibraryGUID
		{
			get;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Get the FBD definition of the function with given name and area.
		/// </summary>
		FBDDescription GetFBD(string group, string name);
		/// <summary>
		/// Gets the FBD definition of the function for given node.
		/// </summary>
		FBDDescription GetFBD(FunctionNode node);

		/// <summary>
		/// Creates node of the FB with given type in the library.
		/// All created nodes are removed after the call of the "DisconnectAndRemove..." function.
		/// Because of that you have to use this function before the call of that function.
		/// If type is unknown, returns null.
		/// </summary>
		/// <param name="type_name">Function type name.</param>
		/// <param name="guid">Node GUID to be used for the created node.</param>
		FunctionNode CreateNode(String type_name, Guid guid);
		#endregion
	}
}
