/*
 * Checks port 18502 by calling ServiceResolver.RegistryServicePortMethod with a service display
 * name, a service registry name and the port number. The Result and Hint it returns are then
 * copied onto this requirement.
 */
using System.Security.Cryptography.X509Certificates;
using WpfSetup.Helpers;
using WpfSetup.Model.Requirements.Resolvers;
using WpfSetup.Model.Requirements.Resolvers.Model;

namespace WpfSetup.Model.Requirements
{
	public class Port18502Check : RequirementBase, IRequirement
	{
		/// <summary>
		/// The same value feeds both the resolver call and Name, so Name reads "Port 18502".
		/// </summary>
		private readonly int _PortNumber = 18502;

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
			ResolverResult result = ServiceResolver.RegistryServicePortMethod("Zalnofen User Policy", "NetCoreServiceShell_ZalnofenDomainServer2", _PortNumber);

			// Nothing in the returned result is changed; both values are passed on unchanged to
			// the bound properties.
			Result = result.Result;
			Hint = result.Hint;
		}
	}
}
