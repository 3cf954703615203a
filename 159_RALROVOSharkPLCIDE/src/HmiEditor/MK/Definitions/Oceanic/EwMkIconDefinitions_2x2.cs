/*
 * Declares a fixed catalog of 47 icon descriptors for the Oceanic set, one per public static
 * IconInfo field. Each field carries the MEF Export attribute, so a composition container that
 * scans this assembly can collect the fields as IconInfo exports. Every entry sets the same four
 * properties: a display name from passing a "<label> 2x2 - Oceanic" string to GT._, a numeric Id,
 * a grid width and height of 2, and a WPF pack URI to a 30x30 PNG inside the
 * RALROVO.SharkPLC.IDE.HmiEditor.MK assembly. The static initializers run once, in declaration
 * order, when the class is first used, and nothing else in the class reads or changes the fields.
 * The regions only group entries by theme and have no effect on the exports.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.Oceanic
{
    /// <summary>
    /// Holds only static fields, so it is never instantiated, and the exports are read straight
    /// from the fields. Across the class the Ids run without gaps from 700 at the first field to
    /// 746 at the last, rising in declaration order through every region.
    /// </summary>
    public static class EwMkIconDefinitions_2x2
    {
        #region Actions

        /// <summary>
        /// An Export with no contract name publishes the field under its declared type, IconInfo,
        /// so an importer asking for IconInfo gets this value along with the other 46 in this
        /// class. The pack URI form "application:,,,/Assembly;component/path" loads the image from
        /// resources compiled into the named assembly, not from a file on disk, so the PNG must be
        /// built into that assembly as a resource. Id 700 opens the numbering.
        /// </summary>
        [Export]
        public static IconInfo Close_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Close 2x2 - Oceanic"),
            Id = 700,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/close_30x30.png"
        };

        /// <summary>
        /// Id 701; the file name menu_30x30.png follows the pattern every URI here uses: a
        /// lowercase-first camel-cased label plus the _30x30 suffix, in the Oceanic/Icons_30x30
        /// folder. GridWidth and GridHeight stay at 2, which matches the "2x2" written into the
        /// display label.
        /// </summary>
        [Export]
        public static IconInfo Menu_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Menu 2x2 - Oceanic"),
            Id = 701,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/menu_30x30.png"
        };

        /// <summary>
        /// Id 702, paired with the Off Button entry at 703; the two point at separate images,
        /// onButton_30x30.png and offButton_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo OnButton_2x2IconInfo = new IconInfo()
        {
            Name = GT._("On Button 2x2 - Oceanic"),
            Id = 702,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/onButton_30x30.png"
        };

        /// <summary>
        /// Id 703 closes the Actions region, and the next region continues at 704 without
        /// restarting the numbering.
        /// </summary>
        [Export]
        public static IconInfo OffButton_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Off Button 2x2 - Oceanic"),
            Id = 703,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/offButton_30x30.png"
        };
        #endregion

        #region Activities

        /// <summary>
        /// Id 704 starts the Activities region, the largest group here, with twenty entries from
        /// 704 to 723.
        /// </summary>
        [Export]
        public static IconInfo Bathroom_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Bathroom 2x2 - Oceanic"),
            Id = 704,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/bathroom_30x30.png"
        };

        /// <summary>
        /// Id 705; only the label text "Lights" varies, while the " 2x2 - Oceanic" suffix is
        /// repeated word for word in every name string passed to GT._.
        /// </summary>
        [Export]
        public static IconInfo Lights_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Lights 2x2 - Oceanic"),
            Id = 705,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/lights_30x30.png"
        };

        /// <summary>
        /// Id 706, followed by Cool at 707; Heating (723), Heat Pump (722) and Heating Ladder (720)
        /// are separate entries with their own ids and images.
        /// </summary>
        [Export]
        public static IconInfo Heat_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heat 2x2 - Oceanic"),
            Id = 706,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/heat_30x30.png"
        };

        [Export]
        public static IconInfo Cool_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Cool 2x2 - Oceanic"),
            Id = 707,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/cool_30x30.png"
        };

        /// <summary>
        /// Id 708; the two-word label "Recycle Bin" becomes the camel-cased file name
        /// recycleBin_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo RecycleBin_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Recycle Bin 2x2 - Oceanic"),
            Id = 708,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/recycleBin_30x30.png"
        };

        /// <summary>
        /// Id 709; the field and the label use "OK" in capitals, but the file name is lowercased to
        /// ok_30x30.png, so the URI must keep that exact casing.
        /// </summary>
        [Export]
        public static IconInfo OK_2x2IconInfo = new IconInfo()
        {
            Name = GT._("OK 2x2 - Oceanic"),
            Id = 709,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/ok_30x30.png"
        };

        /// <summary>
        /// Id 710; the label "Time Program" maps to timeProgram_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo TimeProgram_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Time Program 2x2 - Oceanic"),
            Id = 710,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/timeProgram_30x30.png"
        };

        [Export]
        public static IconInfo Garage_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Garage 2x2 - Oceanic"),
            Id = 711,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/garage_30x30.png"
        };

        /// <summary>
        /// Id 712; the label "Pen Edit" maps to penEdit_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo PenEdit_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Pen Edit 2x2 - Oceanic"),
            Id = 712,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/penEdit_30x30.png"
        };

        /// <summary>
        /// Id 713; Bed here and Bedroom at 716 are separate entries with separate images,
        /// bed_30x30.png and bedroom_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo Bed_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Bed 2x2 - Oceanic"),
            Id = 713,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/bed_30x30.png"
        };

        /// <summary>
        /// Id 714; the label "Table Lamp" maps to tableLamp_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo TableLamp_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Table Lamp 2x2 - Oceanic"),
            Id = 714,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/tableLamp_30x30.png"
        };

        [Export]
        public static IconInfo Graph_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Graph 2x2 - Oceanic"),
            Id = 715,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/graph_30x30.png"
        };

        [Export]
        public static IconInfo Bedroom_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Bedroom 2x2 - Oceanic"),
            Id = 716,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/bedroom_30x30.png"
        };

        /// <summary>
        /// Id 717; the label "Living Room" maps to livingRoom_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo LivingRoom_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Living Room 2x2 - Oceanic"),
            Id = 717,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/livingRoom_30x30.png"
        };

        [Export]
        public static IconInfo Kitchen_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Kitchen 2x2 - Oceanic"),
            Id = 718,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/kitchen_30x30.png"
        };

        /// <summary>
        /// Id 719; the label "Solar Energy" maps to solarEnergy_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo SolarEnergy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Solar Energy 2x2 - Oceanic"),
            Id = 719,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/solarEnergy_30x30.png"
        };

        [Export]
        public static IconInfo HeatingLadder_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heating Ladder 2x2 - Oceanic"),
            Id = 720,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/heatingLadder_30x30.png"
        };

        [Export]
        public static IconInfo Security_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Security 2x2 - Oceanic"),
            Id = 721,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/security_30x30.png"
        };

        [Export]
        public static IconInfo HeatPump_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heat Pump 2x2 - Oceanic"),
            Id = 722,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/heatPump_30x30.png"
        };

        /// <summary>
        /// Id 723 is the last Activities entry, and the arrows continue at 724.
        /// </summary>
        [Export]
        public static IconInfo Heating_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heating 2x2 - Oceanic"),
            Id = 723,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/heating_30x30.png"
        };
        #endregion

        #region Arrows

        /// <summary>
        /// Id 724, with Arrow Right at 725. The four arrow entries sit in two regions that share
        /// the name Arrows, and the numbering runs straight through both, from 724 to 727.
        /// </summary>
        [Export]
        public static IconInfo ArrowLeft_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Left 2x2 - Oceanic"),
            Id = 724,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/arrowLeft_30x30.png"
        };

        [Export]
        public static IconInfo ArrowRight_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Right 2x2 - Oceanic"),
            Id = 725,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/arrowRight_30x30.png"
        };
        #endregion

        #region Arrows

        /// <summary>
        /// Id 726 opens the second Arrows region, carrying on from 725 in the first.
        /// </summary>
        [Export]
        public static IconInfo ArrowUp_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Up 2x2 - Oceanic"),
            Id = 726,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/arrowUp_30x30.png"
        };

        /// <summary>
        /// Id 727 is the last arrow, and Weather picks up at 728.
        /// </summary>
        [Export]
        public static IconInfo ArrowDown_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Down 2x2 - Oceanic"),
            Id = 727,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/arrowDown_30x30.png"
        };
        #endregion

        #region Weather

        /// <summary>
        /// Id 728 opens the Weather region: seventeen entries from 728 to 744, each with a file
        /// name that starts with "weather".
        /// </summary>
        [Export]
        public static IconInfo WeatherPartlyCloudyRaining_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy Raining 2x2 - Oceanic"),
            Id = 728,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherPartlyCloudyRaining_30x30.png"
        };

        [Export]
        public static IconInfo WeatherPartlyCloudyShowers_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy Showers 2x2 - Oceanic"),
            Id = 729,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherPartlyCloudyShowers_30x30.png"
        };

        /// <summary>
        /// The field is named WeatherMoon, but its display name ("Weather Night") and its image
        /// (weatherNight_30x30.png) both use Night. Code that refers to this field by name gets the
        /// night icon, Id 730.
        /// </summary>
        [Export]
        public static IconInfo WeatherMoon_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Night 2x2 - Oceanic"),
            Id = 730,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherNight_30x30.png"
        };

        [Export]
        public static IconInfo WeatherCloudy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Cloudy 2x2 - Oceanic"),
            Id = 731,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherCloudy_30x30.png"
        };

        /// <summary>
        /// Id 732; Night Raining here and Night Showers at 741 are separate entries with their own
        /// images.
        /// </summary>
        [Export]
        public static IconInfo WeatherNightRaining_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Night Raining 2x2 - Oceanic"),
            Id = 732,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherNightRaining_30x30.png"
        };

        [Export]
        public static IconInfo WeatherPartlyCloudy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy 2x2 - Oceanic"),
            Id = 733,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherPartlyCloudy_30x30.png"
        };

        /// <summary>
        /// The field name includes Cloudy, but the display name "Weather Lightning" and the image
        /// weatherLightning_30x30.png do not; Id 734.
        /// </summary>
        [Export]
        public static IconInfo WeatherCloudyLightning_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Lightning 2x2 - Oceanic"),
            Id = 734,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherLightning_30x30.png"
        };

        [Export]
        public static IconInfo WeatherCloudyWindy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Cloudy Windy 2x2 - Oceanic"),
            Id = 735,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherCloudyWindy_30x30.png"
        };

        /// <summary>
        /// Id 736; the label "Storm" maps to weatherStorm_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo WeatherStorm_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Storm 2x2 - Oceanic"),
            Id = 736,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherStorm_30x30.png"
        };

        [Export]
        public static IconInfo WeatherSun_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Sun 2x2 - Oceanic"),
            Id = 737,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherSun_30x30.png"
        };

        [Export]
        public static IconInfo WeatherWindy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Windy 2x2 - Oceanic"),
            Id = 738,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherWindy_30x30.png"
        };

        /// <summary>
        /// The field name says PartlyCloudySnowing, but the display name is "Weather Sunny Snowing"
        /// and the image is weatherSunnySnowing_30x30.png; Id 739.
        /// </summary>
        [Export]
        public static IconInfo WeatherPartlyCloudySnowing_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Sunny Snowing 2x2 - Oceanic"),
            Id = 739,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherSunnySnowing_30x30.png"
        };

        /// <summary>
        /// Id 740; plain Snowing is a separate entry from the Sunny Snowing one at 739.
        /// </summary>
        [Export]
        public static IconInfo WeatherSnowing_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Snowing 2x2 - Oceanic"),
            Id = 740,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherSnowing_30x30.png"
        };

        [Export]
        public static IconInfo WeatherNightShowers_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Night Showers 2x2 - Oceanic"),
            Id = 741,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherNightShowers_30x30.png"
        };

        /// <summary>
        /// Id 742; Sunny Windy, Partly Cloudy Windy (743), Cloudy Windy (735) and Windy (738) are
        /// four separate entries.
        /// </summary>
        [Export]
        public static IconInfo WeatherSunnyWindy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Sunny Windy 2x2 - Oceanic"),
            Id = 742,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherSunnyWindy_30x30.png"
        };

        [Export]
        public static IconInfo WeatherPartlyCloudyWindy_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy Windy 2x2 - Oceanic"),
            Id = 743,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherPartlyCloudyWindy_30x30.png"
        };

        /// <summary>
        /// Id 744 closes the Weather region, and Status continues at 745.
        /// </summary>
        [Export]
        public static IconInfo WeatherCloudyWindyRaining_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Weather Cloudy Windy Raining 2x2 - Oceanic"),
            Id = 744,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/weatherCloudyWindyRaining_30x30.png"
        };
        #endregion

        #region Status

        /// <summary>
        /// Id 745 opens the Status region; the label "CO2" becomes the all-lowercase file name
        /// co2_30x30.png.
        /// </summary>
        [Export]
        public static IconInfo CO2_2x2IconInfo = new IconInfo()
        {
            Name = GT._("CO2 2x2 - Oceanic"),
            Id = 745,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/co2_30x30.png"
        };

        /// <summary>
        /// Id 746 is the highest id in this class and the last field initialized when the type
        /// loads.
        /// </summary>
        [Export]
        public static IconInfo Temperature_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Temperature 2x2 - Oceanic"),
            Id = 746,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_30x30/temperature_30x30.png"
        };
        #endregion
    }
}
