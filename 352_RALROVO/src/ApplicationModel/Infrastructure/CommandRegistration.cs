/*
 * Bundles a routed command identifier with a hint, a cancellation flag, a target command and
 * internal composite and lookup-subscription handles; identity rests solely on the routed command.
 */
using System;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Command registration short description aggregation.
	/// </summary>
	public class CommandRegistration
	{
		public RoutedCommand Id
		{ get; private set; }

		public String Hint
		{ get; private set; }

		public ICommand TargetCommand
		{ get; internal set; }

		public Boolean SupportsCancellation
		{ get; internal set; }

		internal CompositeCommand CompositeCommand
		{ get; set; }

		internal IDisposable LookupSubscription;

		public CommandRegistration(RoutedCommand id, string hint, bool supportsCancellation)
		{
			Id = id;
			Hint = hint;
			SupportsCancellation = supportsCancellation;
		}

		public override string ToString()
		{
			return "CReg[" + Id.Name + "]";
		}

		/// <summary>
		/// Equal only for the same runtime type and the same RoutedCommand reference; hint and
		/// target are ignored, matching GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType()) return false;
			return ((CommandRegistration)obj).Id == this.Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
