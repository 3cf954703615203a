/*
 * Checks port 9876 by calling ServiceResolver.RegistryServicePortMethod with a service display
 * name, a service registry name and the port number. The Result and Hint it returns are then
 * copied onto this requirement.
 */
using System.Security.Cryptography.X509Certificates;
using WpfSetup.Helpers;
using WpfSetup.Model.Requirements.Resolvers;
using WpfSetup.Model.Requirements.Resolvers.Model;

namespace WpfSetup.Model.Requirements
{
	public class Port9876Check : RequirementBase, IRequirement
	{
		/// <summary>
		/// The same number is passed to the resolver and shown in Name, which reads "Port 9876".
		/// </summary>
		private readonly int _PortNumber = 9876;

		public override string Name => "Port " + _PortNumber;

		private RequirementResult _Result;

		/// <summary>
		/// Validation result
		/// </summary>
		public override RequirementResult Result
		{
			get { return _Result; }
			set
			{
				_Result = value;
				RaisePropertyChanged(nameof(Result));
			}
		}

		private string _Note;

		public string Note
		{
			get { return _Note; }
			set
			{
				_Note = value;
				RaisePropertyChanged(nameof(Note));
			}
		}

		private string _Hint;

		/// <summary>
		/// Hint for a user when validation fails.
		/// </summary>
		public override string Hint
		{
			get { return _Hint; }
			set
			{
				_Hint = value;
				RaisePropertyChanged(nameof(Hint));
			}
		}

		public override void CheckInternal()
		{
			ResolverResult result = ServiceResolver.RegistryServicePortMethod("Zalnofen Database", "ZalnofenDB_ZalnofenDB" , _PortNumber);

			// The resolver's outcome is taken over unchanged, and each setter raises its own
			// change notification.
			Result = result.Result;
			Hint = result.Hint;
		}
	}
}
