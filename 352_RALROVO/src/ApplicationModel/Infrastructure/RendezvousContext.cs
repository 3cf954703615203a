/*
 * Rendezvous activity context: it always extends lifetime, has nothing to release on dispose, and
 * reports its activation count.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[DebuggerDisplay ("rendezvous, act = {m_ActivationCount}")]
	class RendezvousContext : ActivityContextBase
	{
		public RendezvousContext ()
		{
		}

		public override Boolean ExtendsLifetime
		{
			get 
			{
				return true;
			}
		}

		protected override void DisposeCore ()
		{
		}

		public override String ToString ()
		{
			// Matches the DebuggerDisplay format, so the debugger and the text output read alike.
			return String.Format ("rendezvous, act = {0}", m_ActivationCount);
		}
	}
}
