/*
 * Declares a fixed catalogue of 47 icon descriptors for one image set, each a 2 by 2 entry whose
 * picture is a white PNG compiled into the RALROVO.SharkPLC.IDE.HmiEditor.MK assembly. Every
 * descriptor is a public static IconInfo field built by an object initializer and marked with
 * MEF's [Export], so a composition container that scans this type can supply them wherever
 * IconInfo values are imported. No call order is involved: the static initializers fill the fields
 * once, and the Ids run from 0x320 to 0x34E without gaps.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.Oceanic.White {
	/// <summary>
	/// Static class with no methods or constructor. It only holds the exported fields, so
	/// composition reads its members and never creates an instance. Static field initializers run
	/// top to bottom, so GT._ is called once per entry, in file order, when the type is first
	/// initialized.
	/// </summary>
	public static class EwMkIconDefinitions_2x2 {
		/// <summary>
		/// An [Export] with no contract name uses the member type, IconInfo, as its contract. Name
		/// holds whatever GT._ returned for the given string during static initialization, and this
		/// code never recomputes it later. Id 0x320 is 800 decimal and is the first value in the
		/// block. GridWidth and GridHeight are both 2, as in every entry in this file. In the pack
		/// URI, the text before ";component" names the assembly and the text after it is the
		/// resource path, so the PNG must be compiled into that assembly at exactly that path or
		/// resolving the URI fails.
		/// </summary>
		[Export]
		public static IconInfo Close_2x2IconInfo = new IconInfo { Name = GT._( "Close 2x2 - Oceanic White" ), Id = 0x320, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/close_30x30_white.png" };

		/// <summary>
		/// Each entry's Id is one more than the entry above it: Menu is 0x320 + 1 = 0x321. Keeping
		/// this pattern lets a reader work out an entry's Id from its position in the file.
		/// </summary>
		[Export]
		public static IconInfo Menu_2x2IconInfo = new IconInfo { Name = GT._( "Menu 2x2 - Oceanic White" ), Id = 0x321, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/menu_30x30_white.png" };

		/// <summary>
		/// The display string and the image file share one label. The file name uses lower camel
		/// case plus a _30x30_white.png suffix, so "On Button" becomes onButton_30x30_white.png.
		/// </summary>
		[Export]
		public static IconInfo OnButton_2x2IconInfo = new IconInfo { Name = GT._( "On Button 2x2 - Oceanic White" ), Id = 0x322, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/onButton_30x30_white.png" };

		/// <summary>
		/// Takes 0x323, right after the on button's 0x322, so the two states sit next to each other
		/// in the Id range.
		/// </summary>
		[Export]
		public static IconInfo OffButton_2x2IconInfo = new IconInfo { Name = GT._( "Off Button 2x2 - Oceanic White" ), Id = 0x323, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/offButton_30x30_white.png" };

		/// <summary>
		/// Room and appliance icons such as this one follow the same shape as the controls above.
		/// Only the label, the Id and the file name change between entries.
		/// </summary>
		[Export]
		public static IconInfo Bathroom_2x2IconInfo = new IconInfo { Name = GT._( "Bathroom 2x2 - Oceanic White" ), Id = 0x324, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/bathroom_30x30_white.png" };

		[Export]
		public static IconInfo Lights_2x2IconInfo = new IconInfo { Name = GT._( "Lights 2x2 - Oceanic White" ), Id = 0x325, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/lights_30x30_white.png" };

		/// <summary>
		/// Heat and Cool take 0x326 and 0x327 and point to separate PNG files in the same
		/// Icons_30x30_white folder.
		/// </summary>
		[Export]
		public static IconInfo Heat_2x2IconInfo = new IconInfo { Name = GT._( "Heat 2x2 - Oceanic White" ), Id = 0x326, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/heat_30x30_white.png" };

		[Export]
		public static IconInfo Cool_2x2IconInfo = new IconInfo { Name = GT._( "Cool 2x2 - Oceanic White" ), Id = 0x327, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/cool_30x30_white.png" };

		[Export]
		public static IconInfo RecycleBin_2x2IconInfo = new IconInfo { Name = GT._( "Recycle Bin 2x2 - Oceanic White" ), Id = 0x328, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/recycleBin_30x30_white.png" };

		[Export]
		public static IconInfo OK_2x2IconInfo = new IconInfo { Name = GT._( "OK 2x2 - Oceanic White" ), Id = 0x329, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/ok_30x30_white.png" };

		/// <summary>
		/// 0x32A is 810 decimal. After 0x329 the last hex digit runs through A to F, so the next
		/// six entries end in letters before the count reaches 0x330.
		/// </summary>
		[Export]
		public static IconInfo TimeProgram_2x2IconInfo = new IconInfo { Name = GT._( "Time Program 2x2 - Oceanic White" ), Id = 0x32A, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/timeProgram_30x30_white.png" };

		[Export]
		public static IconInfo Garage_2x2IconInfo = new IconInfo { Name = GT._( "Garage 2x2 - Oceanic White" ), Id = 0x32B, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/garage_30x30_white.png" };

		[Export]
		public static IconInfo PenEdit_2x2IconInfo = new IconInfo { Name = GT._( "Pen Edit 2x2 - Oceanic White" ), Id = 0x32C, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/penEdit_30x30_white.png" };

		[Export]
		public static IconInfo Bed_2x2IconInfo = new IconInfo { Name = GT._( "Bed 2x2 - Oceanic White" ), Id = 0x32D, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/bed_30x30_white.png" };

		[Export]
		public static IconInfo TableLamp_2x2IconInfo = new IconInfo { Name = GT._( "Table Lamp 2x2 - Oceanic White" ), Id = 0x32E, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/tableLamp_30x30_white.png" };

		[Export]
		public static IconInfo Graph_2x2IconInfo = new IconInfo { Name = GT._( "Graph 2x2 - Oceanic White" ), Id = 0x32F, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/graph_30x30_white.png" };

		/// <summary>
		/// 0x330 is 816 decimal. The Id moves to the next hex digit here, but the sequence from the
		/// previous entry, 0x32F, stays unbroken.
		/// </summary>
		[Export]
		public static IconInfo Bedroom_2x2IconInfo = new IconInfo { Name = GT._( "Bedroom 2x2 - Oceanic White" ), Id = 0x330, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/bedroom_30x30_white.png" };

		[Export]
		public static IconInfo LivingRoom_2x2IconInfo = new IconInfo { Name = GT._( "Living Room 2x2 - Oceanic White" ), Id = 0x331, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/livingRoom_30x30_white.png" };

		[Export]
		public static IconInfo Kitchen_2x2IconInfo = new IconInfo { Name = GT._( "Kitchen 2x2 - Oceanic White" ), Id = 0x332, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/kitchen_30x30_white.png" };

		[Export]
		public static IconInfo SolarEnergy_2x2IconInfo = new IconInfo { Name = GT._( "Solar Energy 2x2 - Oceanic White" ), Id = 0x333, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/solarEnergy_30x30_white.png" };

		/// <summary>
		/// Heating Ladder (0x334) and the plain Heating entry further down (0x337) are separate
		/// descriptors with separate Ids and separate image files.
		/// </summary>
		[Export]
		public static IconInfo HeatingLadder_2x2IconInfo = new IconInfo { Name = GT._( "Heating Ladder 2x2 - Oceanic White" ), Id = 0x334, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/heatingLadder_30x30_white.png" };

		[Export]
		public static IconInfo Security_2x2IconInfo = new IconInfo { Name = GT._( "Security 2x2 - Oceanic White" ), Id = 0x335, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/security_30x30_white.png" };

		[Export]
		public static IconInfo HeatPump_2x2IconInfo = new IconInfo { Name = GT._( "Heat Pump 2x2 - Oceanic White" ), Id = 0x336, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/heatPump_30x30_white.png" };

		[Export]
		public static IconInfo Heating_2x2IconInfo = new IconInfo { Name = GT._( "Heating 2x2 - Oceanic White" ), Id = 0x337, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/heating_30x30_white.png" };

		/// <summary>
		/// The four arrows take 0x338 to 0x33B in the order left, right, up, down.
		/// </summary>
		[Export]
		public static IconInfo ArrowLeft_2x2IconInfo = new IconInfo { Name = GT._( "Arrow Left 2x2 - Oceanic White" ), Id = 0x338, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/arrowLeft_30x30_white.png" };

		[Export]
		public static IconInfo ArrowRight_2x2IconInfo = new IconInfo { Name = GT._( "Arrow Right 2x2 - Oceanic White" ), Id = 0x339, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/arrowRight_30x30_white.png" };

		[Export]
		public static IconInfo ArrowUp_2x2IconInfo = new IconInfo { Name = GT._( "Arrow Up 2x2 - Oceanic White" ), Id = 0x33A, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/arrowUp_30x30_white.png" };

		[Export]
		public static IconInfo ArrowDown_2x2IconInfo = new IconInfo { Name = GT._( "Arrow Down 2x2 - Oceanic White" ), Id = 0x33B, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/arrowDown_30x30_white.png" };

		/// <summary>
		/// The weather block starts here at 0x33C and runs to 0x34C. Its labels combine sky, time
		/// of day and precipitation words, and each combination has its own PNG.
		/// </summary>
		[Export]
		public static IconInfo WeatherPartlyCloudyRaining_2x2IconInfo = new IconInfo { Name = GT._( "Weather Partly Cloudy Raining 2x2 - Oceanic White" ), Id = 0x33C, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherPartlyCloudyRaining_30x30_white.png" };

		[Export]
		public static IconInfo WeatherPartlyCloudyShowers_2x2IconInfo = new IconInfo { Name = GT._( "Weather Partly Cloudy Showers 2x2 - Oceanic White" ), Id = 0x33D, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherPartlyCloudyShowers_30x30_white.png" };

		/// <summary>
		/// The field is named WeatherMoon, but both the display string and the image file use the
		/// label Weather Night. What the editor shows and loads comes from the string and the URI,
		/// not from the field name.
		/// </summary>
		[Export]
		public static IconInfo WeatherMoon_2x2IconInfo = new IconInfo { Name = GT._( "Weather Night 2x2 - Oceanic White" ), Id = 0x33E, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherNight_30x30_white.png" };

		[Export]
		public static IconInfo WeatherCloudy_2x2IconInfo = new IconInfo { Name = GT._( "Weather Cloudy 2x2 - Oceanic White" ), Id = 0x33F, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherCloudy_30x30_white.png" };

		/// <summary>
		/// The night variants with rain here and with showers at 0x349 are two distinct entries
		/// with different image files.
		/// </summary>
		[Export]
		public static IconInfo WeatherNightRaining_2x2IconInfo = new IconInfo { Name = GT._( "Weather Night Raining 2x2 - Oceanic White" ), Id = 0x340, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherNightRaining_30x30_white.png" };

		[Export]
		public static IconInfo WeatherPartlyCloudy_2x2IconInfo = new IconInfo { Name = GT._( "Weather Partly Cloudy 2x2 - Oceanic White" ), Id = 0x341, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherPartlyCloudy_30x30_white.png" };

		/// <summary>
		/// The field name says CloudyLightning, while the display string and the file name say
		/// Weather Lightning. As elsewhere, the string and URI decide what appears.
		/// </summary>
		[Export]
		public static IconInfo WeatherCloudyLightning_2x2IconInfo = new IconInfo { Name = GT._( "Weather Lightning 2x2 - Oceanic White" ), Id = 0x342, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherLightning_30x30_white.png" };

		[Export]
		public static IconInfo WeatherCloudyWindy_2x2IconInfo = new IconInfo { Name = GT._( "Weather Cloudy Windy 2x2 - Oceanic White" ), Id = 0x343, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherCloudyWindy_30x30_white.png" };

		/// <summary>
		/// Storm, Sun and Windy take 0x344, 0x345 and 0x346 and continue the unbroken run.
		/// </summary>
		[Export]
		public static IconInfo WeatherStorm_2x2IconInfo = new IconInfo { Name = GT._( "Weather Storm 2x2 - Oceanic White" ), Id = 0x344, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherStorm_30x30_white.png" };

		[Export]
		public static IconInfo WeatherSun_2x2IconInfo = new IconInfo { Name = GT._( "Weather Sun 2x2 - Oceanic White" ), Id = 0x345, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherSun_30x30_white.png" };

		[Export]
		public static IconInfo WeatherWindy_2x2IconInfo = new IconInfo { Name = GT._( "Weather Windy 2x2 - Oceanic White" ), Id = 0x346, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherWindy_30x30_white.png" };

		/// <summary>
		/// The field is named PartlyCloudySnowing, but the string and the image both use Sunny
		/// Snowing. The plain snowing icon follows at 0x348.
		/// </summary>
		[Export]
		public static IconInfo WeatherPartlyCloudySnowing_2x2IconInfo = new IconInfo { Name = GT._( "Weather Sunny Snowing 2x2 - Oceanic White" ), Id = 0x347, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherSunnySnowing_30x30_white.png" };

		[Export]
		public static IconInfo WeatherSnowing_2x2IconInfo = new IconInfo { Name = GT._( "Weather Snowing 2x2 - Oceanic White" ), Id = 0x348, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherSnowing_30x30_white.png" };

		[Export]
		public static IconInfo WeatherNightShowers_2x2IconInfo = new IconInfo { Name = GT._( "Weather Night Showers 2x2 - Oceanic White" ), Id = 0x349, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherNightShowers_30x30_white.png" };

		/// <summary>
		/// Sunny Windy, Partly Cloudy Windy and Cloudy Windy Raining take 0x34A to 0x34C. Each wind
		/// variant has its own file.
		/// </summary>
		[Export]
		public static IconInfo WeatherSunnyWindy_2x2IconInfo = new IconInfo { Name = GT._( "Weather Sunny Windy 2x2 - Oceanic White" ), Id = 0x34A, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherSunnyWindy_30x30_white.png" };

		[Export]
		public static IconInfo WeatherPartlyCloudyWindy_2x2IconInfo = new IconInfo { Name = GT._( "Weather Partly Cloudy Windy 2x2 - Oceanic White" ), Id = 0x34B, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherPartlyCloudyWindy_30x30_white.png" };

		[Export]
		public static IconInfo WeatherCloudyWindyRaining_2x2IconInfo = new IconInfo { Name = GT._( "Weather Cloudy Windy Raining 2x2 - Oceanic White" ), Id = 0x34C, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/weatherCloudyWindyRaining_30x30_white.png" };

		/// <summary>
		/// 0x34D is 845 decimal. The file name is co2_30x30_white.png, all in lower case, even
		/// though the display string keeps the upper-case "CO2".
		/// </summary>
		[Export]
		public static IconInfo CO2_2x2IconInfo = new IconInfo { Name = GT._( "CO2 2x2 - Oceanic White" ), Id = 0x34D, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/co2_30x30_white.png" };

		/// <summary>
		/// This is the last entry: 0x34E is 846 decimal, and counting from 800 gives 47
		/// descriptors. An icon appended here would continue with 0x34F, keep GridWidth and
		/// GridHeight at 2, and need its PNG compiled into the assembly at the path its URI names.
		/// </summary>
		[Export]
		public static IconInfo Temperature_2x2IconInfo = new IconInfo { Name = GT._( "Temperature 2x2 - Oceanic White" ), Id = 0x34E, GridWidth = 2, GridHeight = 2, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30_white/temperature_30x30_white.png" };

	}
} // End of namespace.
