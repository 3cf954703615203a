using WpfSetup.Model;

namespace WpfSetup.Helpers
{
    public static class Converters
    {
        /// <summary>A ticked product is prepared for installation; an unticked or unknown one is left undetermined.</summary>
        public static InstallationState NullableBoolToInstallationState(bool? value) =>
            value == true ? InstallationState.PreparedForInstallation : InstallationState.NotDetermined;
    }
}
