/*
 * Activity context that always extends lifetime, frees nothing on dispose and shows its activation
 * count.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[DebuggerDisplay ("dummy, act = {m_ActivationCount}")]
	sealed class DummyContext : ActivityContextBase
	{
		public override Boolean ExtendsLifetime
		{
			get 
			{
				return true;
			}
		}

		/// <summary>
		/// It holds nothing of its own, so there is nothing to release.
		/// </summary>
		protected override void DisposeCore() 
		{ 
		}

		public override String ToString()
		{
			return string.Format ("dummy, act = {0}", m_ActivationCount);
		}
	}
}
