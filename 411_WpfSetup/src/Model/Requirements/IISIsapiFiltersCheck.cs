/*
 * Reports whether the IIS ISAPI Filters component is installed by reading the ISAPIFilter value
 * under the IIS components registry key. Success needs that value to equal 1. A missing key, an
 * absent value and any other number all produce the same Error hint.
 */
using Microsoft.Win32;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
	public class IISIsapiFiltersCheck : RequirementBase, IRequirement
	{
		public override string Name => "IIS ISAPI Filters";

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
			// The second argument false opens the key read-only, and the using block disposes it
			// on every path.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StaticPaths.RegistryIISComponentsKey, false))
			{
				if (key != null)
				{
					object value = key.GetValue("ISAPIFilter");

					if (value != null)
					{
						// The unboxing cast works only for a value stored as a 32-bit integer. Any
						// other registry type throws InvalidCastException from here.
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
