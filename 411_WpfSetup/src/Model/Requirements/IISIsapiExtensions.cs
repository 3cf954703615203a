/*
 * Reports whether the IIS ISAPI Extensions component is installed by reading the ISAPIExtensions
 * value under the IIS components registry key. Only a value of exactly 1 gives Success. A missing
 * key, a missing value and any other number all give the same Error hint.
 */
using Microsoft.Win32;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class IISIsapiExtensions : RequirementBase, IRequirement
	{
		public override string Name => "IIS ISAPI Extensions";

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

		/// <summary>
		/// If the IIS components key is absent, the requirement is reported as an error.
		/// </summary>
		public override void CheckInternal()
		{
			// The key is opened read-only and is disposed when the using block ends.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StaticPaths.RegistryIISComponentsKey, false))
			{
				if (key != null)
				{
					object value = key.GetValue("ISAPIExtensions");

					if (value != null)
					{
						// The cast expects the value to be stored as a 32-bit integer. A value of
						// any other registry type throws InvalidCastException out of this method.
						int result = (int)value;

						if (result == 1)
						{
							Result = RequirementResult.Success;
							Hint = Name + " is part of your system.";
						}
						else
						{
							Result = RequirementResult.Error;
							Hint = Name + " is not installed as component of IIS.";
						}
					}
					else
					{
						Result = RequirementResult.Error;
						Hint = Name + " is not installed as component of IIS.";
					}
				}
				else
				{
					Result = RequirementResult.Error;
					Hint = Name + " is not installed as component of IIS.";
				}
			}
		}
	}
}
