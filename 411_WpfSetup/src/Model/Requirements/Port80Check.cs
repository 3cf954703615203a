/*
 * Checks port 80 by calling WebSiteResolver.RegistryWebserverMethod with a site name and the port
 * number. The Result and Hint it returns are then copied onto this requirement.
 */
using System.Security.Cryptography.X509Certificates;
using WpfSetup.Helpers;
using WpfSetup.Model.Requirements.Resolvers;
using WpfSetup.Model.Requirements.Resolvers.Model;

namespace WpfSetup.Model.Requirements
{
	public class Port80Check : RequirementBase, IRequirement
	{
		/// <summary>
		/// This value is used both as the resolver argument and in Name, which reads "Port 80".
		/// </summary>
		private readonly int _PortNumber = 80;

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
			ResolverResult result = WebSiteResolver.RegistryWebserverMethod("Zalnofen SCADA Web", _PortNumber);

			// The returned result is taken over unchanged, and each assignment raises its own
			// change notification.
			Result = result.Result;
			Hint = result.Hint;
		}
	}
}
