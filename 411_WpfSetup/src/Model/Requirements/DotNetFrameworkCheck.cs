/*
 * Decides whether .NET Framework 4.7.2 or later is installed by reading the numeric Release value
 * from the registry and mapping it to a framework name. CheckInternal opens the keys and hands the
 * release number to GetByReleaseKey, which fills the Version, Supported and FrameworkName fields.
 * CheckInternal then turns Supported into Result and FrameworkName into Hint, so GetByReleaseKey
 * must run before those fields are read. Registry failures are not caught here, so a missing key
 * throws out of CheckInternal.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Security.AccessControl;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class DotNetFrameworkCheck : RequirementBase, IRequirement
	{
		public override string Name => ".NET 4.7.2 or newer";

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
				RaisePropertyChanged( nameof( Result ) );
			}
		}

		private string _Note;

		public string Note
		{
			get { return _Note; }
			set
			{
				_Note = value;
				RaisePropertyChanged( nameof( Note ) );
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
				RaisePropertyChanged( nameof( Hint ) );
			}
		}

		private Version Version;
		/// <summary>
		/// Only the 4.8 and 4.7.2 branches set this to true. Every older branch and the fallback
		/// set it to false.
		/// </summary>
		private bool Supported;
		private string FrameworkName;

		public override void CheckInternal()
		{
			using( RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey( StaticPaths.RegistryDotNetPath ) )
			{
				string[] foundSubkeys = ndpKey.GetSubKeyNames();

				// The last subkey name, minus its first character, must convert to a number using
				// the invariant culture, and that subkey must open. If either step fails, an
				// exception ends the check before the release value is read.
				var version = Convert.ToDouble(foundSubkeys[foundSubkeys.Length-1].Remove( 0, 1 ), CultureInfo.InvariantCulture);
				var sp = Convert.ToInt32(ndpKey.OpenSubKey( foundSubkeys[foundSubkeys.Length - 1] ).GetValue("SP",0));

				// This key is opened through the 32-bit registry view rather than the default view
				// used for the key above.
				using( RegistryKey ndpKeyVersion = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine,
					RegistryView.Registry32 ).OpenSubKey( StaticPaths.RegistryDotNetPathVersionMoreThanFour) )
				{
					// A missing Release value converts to 0, which falls through to the final else
					// branch and reports Error.
					int releaseKey = Convert.ToInt32( ndpKeyVersion.GetValue( "Release" ) );
					GetByReleaseKey( releaseKey );
				}
			}
			if( Supported )
			{
				Result = RequirementResult.Success;
				Hint = FrameworkName + " is installed.";
			}
			else
			{
				Result = RequirementResult.Error;
				Hint = FrameworkName + " is not supported.";
			}
		}

		/// <summary>
		/// Thresholds are tested from highest to lowest and the first match wins, so a new version
		/// must be added above the entries it exceeds. Example: release 461814 fails the 528040
		/// test but passes 461808, giving .NET Framework 4.7.2 with Supported true, so
		/// CheckInternal reports Success.
		/// </summary>
		private void GetByReleaseKey( int releaseKey )
		{
			if( releaseKey >= 528040 )
			{
				Version = new Version( 4, 8 );
				Supported = true;
				FrameworkName = ".NET Framework 4.8";
			}
			else if( releaseKey >= 461808 )
			{
				Version = new Version( 4, 7, 2 );
				Supported = true;
				FrameworkName = ".NET Framework 4.7.2";
			}
			else if( releaseKey >= 461310 )
			{
				Version = new Version( 4, 7, 1 );
				Supported = false;
				FrameworkName = ".NET Framework 4.7.1";
			}
			else if( releaseKey >= 461308 )
			{
				Version = new Version( 4, 7, 1 );
				Supported = false;
				FrameworkName = ".NET Framework 4.7.1 Fall Creators Update";
			}
			else if( releaseKey >= 460805 )
			{
				Version = new Version( 4, 7 );
				Supported = false;
				FrameworkName = ".NET Framework 4.7";
			}
			else if( releaseKey >= 460798 )
			{
				Version = new Version( 4, 7 );
				Supported = false;
				FrameworkName = ".NET Framework 4.7 Creators Update";
			}
			else if( releaseKey >= 394806 )
			{
				Version = new Version( 4, 6, 2 );
				Supported = false;
				FrameworkName = ".NET Framework 4.6.2";
			}
			else if( releaseKey >= 394802 )
			{
				Version = new Version( 4, 6, 2 );
				Supported = false;
				FrameworkName = ".NET Framework 4.6.2 Anniversary Update";
			}
			else if( releaseKey >= 394271 )
			{
				Version = new Version( 4, 6, 1 );
				Supported = false;
				FrameworkName = ".NET Framework 4.6.1";
			}
			else if( releaseKey >= 394254 )
			{
				Version = new Version( 4, 6, 1 );
				Supported = false;
				FrameworkName = ".NET Framework 4.6.1";
			}
			else if( releaseKey >= 393297 )
			{
				Version = new Version( 4, 6 );
				Supported = false;
				FrameworkName = ".NET Framework 4.6";
			}
			else if( releaseKey >= 393295 )
			{
				Version = new Version( 4, 6 );
				Supported = false;
				FrameworkName = ".NET Framework 4.6";
			}
			else if( releaseKey >= 393273 )
			{
				Version = new Version( 4, 6 );
				Supported = false;
				FrameworkName = "4.6 RC or later";
			}
			else if( releaseKey >= 379893 )
			{
				Version = new Version( 4, 5, 2 );
				Supported = false;
				FrameworkName = "4.5.2 or later";
			}
			else if( releaseKey >= 378758 )
			{
				Version = new Version( 4, 5, 1 );
				Supported = false;
				FrameworkName = "4.5.1 or later";
			}
			else if( releaseKey >= 378675 )
			{
				Version = new Version( 4, 5, 1 );
				Supported = false;
				FrameworkName = "4.5.1 or later";
			}
			else if( releaseKey >= 378389 )
			{
				Version = new Version( 4, 5 );
				Supported = false;
				FrameworkName = "4.5 or later";
			}
			// This code should never execute. A non-null release key should mean
			// that 4.5 or later is installed.
			else
			{
				Version = new Version( 0, 0 );
				Supported = false;
				FrameworkName = "No 4.5 or later version detected";
			}
		}
	}
}
