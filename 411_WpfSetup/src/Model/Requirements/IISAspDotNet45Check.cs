/*
 * Decides whether IIS on the local machine reports ASP.NET 4.5 by reading the ASPNET45 value under
 * the IIS components registry key in CheckInternal. Every branch sets Result and then Hint, and
 * both setters raise a change notification so bound views refresh.
 */
using Microsoft.Win32;
using WpfSetup.Helpers;

namespace WpfSetup.Model.Requirements
{
    public class IISAspDotNet45Check : RequirementBase, IRequirement
    {
        private RequirementResult _Result;

        private string _Note;

        private string _Hint;
        public override string Name => "IIS ASP.NET 4.5";

        public override RequirementResult Result
        {
            get => _Result;
            set
            {
                _Result = value;
                RaisePropertyChanged("Result");
            }
        }

        public string Note
        {
            get => _Note;
            set
            {
                _Note = value;
                RaisePropertyChanged("Note");
            }
        }

        public override string Hint
        {
            get => _Hint;
            set
            {
                _Hint = value;
                RaisePropertyChanged("Hint");
            }
        }

        public override void CheckInternal()
        {
            // The key is opened read-only and disposed after the check; OpenSubKey returns null
            // when the key does not exist, which leads to the outermost error branch.
            using (var view64 = Registry.LocalMachine.OpenSubKey(StaticPaths.RegistryIISComponentsKey, false))
            {
                // The value is read twice: first to test that it exists, then again to read it as
                // an int.
                if (view64 != null)
                    if (view64.GetValue("ASPNET45") != null)
                    {
                        var valueIIS = (int)view64.GetValue("ASPNET45");
                        // Only exactly 1 counts as installed. A value of 0 or 2 gets the same
                        // error hint as a missing value.
                        if (valueIIS == 1)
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
                else
                {
                    Result = RequirementResult.Error;
                    Hint = Name + " is not installed as component of IIS.";
                }
            }
        }
    }
}
