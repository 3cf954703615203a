using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcWeather.Editor
{
	/// <summary>
	/// The address dialog the editor opens; GetData keeps the edits (after OK). The editor also
	/// hands over the variable's driver (or a new one), which the address grid doesn't need.
	/// </summary>
	public class RcWeatherAddressEditor : DriverSettingsForm
	{
		public RcWeatherAddressEditor(RcWeatherHwAddress settings, RcWeatherDriver driver) : base(settings, "RcWeather address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog: WeatherParameters is the edited copy, which the editor stores after OK.</summary>
	public class RcWeatherDriverParametersForm : DriverSettingsForm
	{
		public RcWeatherDriverParametersForm(RcWeatherParameters settings) : base(settings, "RcWeather driver") { }

		public RcWeatherParameters WeatherParameters { get { return (RcWeatherParameters)Grid.SelectedObject; } }
	}
}
