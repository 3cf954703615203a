/*
 * Declares 49 icon descriptors for the white Oceanic look, each a 5 by 5 grid entry that pairs a
 * display name with a numeric id and a WPF pack URI to a PNG compiled into the
 * RALROVO.SharkPLC.IDE.HmiEditor.MK assembly. Each field carries the MEF Export attribute with no
 * contract name or type, so its contract is the field type, IconInfo, and any importer of that
 * contract can take the icons as a set instead of naming fields. Block comments split the fields
 * into navigation, rooms, energy, heating, arrow, weather and misc groups. The ids climb by one
 * through the file from 600 to 648 without gaps.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.Oceanic.White
{
    /// <summary>
    /// The class is static and holds only field initializers, so all 49 IconInfo objects are built
    /// together, in textual order, when the type is first initialized. Every entry keeps one shape:
    /// GridWidth and GridHeight both 5, a name ending in "5x5 - Oceanic White", and a URI in the
    /// Icons_75x75_white folder whose file stem is the field name in lower camel case (co2 for CO2)
    /// plus _75x75_white. Within this file the next unused id is 649.
    /// </summary>
    public static class EwMkIconDefinitions_5x5
    {
        /* Oceanic White - Navigation */

        [Export]
        public static IconInfo Close_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Close 5x5 - Oceanic White"),
            Id = 600u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/close_75x75_white.png"
        };

        /// <summary>
        /// Id 601 is one above Close at 600; the navigation group holds ids 600 to 603: Close,
        /// Menu, On Button and Off Button, in that order.
        /// </summary>
        [Export]
        public static IconInfo Menu_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Menu 5x5 - Oceanic White"),
            Id = 601u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/menu_75x75_white.png"
        };

        /// <summary>
        /// Id 602, the third navigation entry; it pairs with Off Button at 603, and the two differ
        /// only in On and Off across label, field name and file stem.
        /// </summary>
        [Export]
        public static IconInfo OnButton_5x5IconInfo = new IconInfo()
        {
            Name = GT._("On Button 5x5 - Oceanic White"),
            Id = 602u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/onButton_75x75_white.png"
        };

        /// <summary>
        /// Id 603 ends the navigation group, so the rooms group begins at 604 with Bathroom.
        /// </summary>
        [Export]
        public static IconInfo OffButton_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Off Button 5x5 - Oceanic White"),
            Id = 603u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/offButton_75x75_white.png"
        };

        /* Oceanic White - Rooms */

        [Export]
        public static IconInfo Bathroom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Bathroom 5x5 - Oceanic White"),
            Id = 604u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/bathroom_75x75_white.png"
        };

        /// <summary>
        /// Id 605 is the second rooms entry after Bathroom at 604; the rooms group runs to Kitchen
        /// at 618.
        /// </summary>
        [Export]
        public static IconInfo Lights_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Lights 5x5 - Oceanic White"),
            Id = 605u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/lights_75x75_white.png"
        };

        /// <summary>
        /// Id 606 = 600 + 6, the seventh entry counted from Close; position in the file, counted
        /// from zero, plus 600 gives the id throughout.
        /// </summary>
        [Export]
        public static IconInfo Heat_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heat 5x5 - Oceanic White"),
            Id = 606u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/heat_75x75_white.png"
        };

        /// <summary>
        /// Id 607 follows Heat at 606, giving a heat and cool pair inside the rooms group.
        /// </summary>
        [Export]
        public static IconInfo Cool_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Cool 5x5 - Oceanic White"),
            Id = 607u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/cool_75x75_white.png"
        };

        /// <summary>
        /// Id 608; the two-word field name RecycleBin becomes the stem recycleBin and the label
        /// "Recycle Bin", the pattern every multi-word field here follows.
        /// </summary>
        [Export]
        public static IconInfo RecycleBin_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Recycle Bin 5x5 - Oceanic White"),
            Id = 608u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/recycleBin_75x75_white.png"
        };

        /// <summary>
        /// Id 609; the label spells OK in capitals while the field is Ok and the stem is ok, so the
        /// label is not a plain copy of the field name.
        /// </summary>
        [Export]
        public static IconInfo Ok_5x5IconInfo = new IconInfo()
        {
            Name = GT._("OK 5x5 - Oceanic White"),
            Id = 609u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/ok_75x75_white.png"
        };

        /// <summary>
        /// Id 610, the eleventh entry from 600; its URI points into the same 75x75 white folder as
        /// every other entry in this file.
        /// </summary>
        [Export]
        public static IconInfo TimeProgram_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Time Program 5x5 - Oceanic White"),
            Id = 610u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/timeProgram_75x75_white.png"
        };

        [Export]
        public static IconInfo Garage_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 5x5 - Oceanic White"),
            Id = 611u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/garage_75x75_white.png"
        };

        /// <summary>
        /// Id 612; the ;component/ after the assembly name marks the rest of the path as a resource
        /// path inside that assembly.
        /// </summary>
        [Export]
        public static IconInfo PenEdit_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Pen Edit 5x5 - Oceanic White"),
            Id = 612u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/penEdit_75x75_white.png"
        };

        /// <summary>
        /// Id 613; Bed and Bedroom at 616 are separate entries with separate files,
        /// bed_75x75_white.png and bedroom_75x75_white.png.
        /// </summary>
        [Export]
        public static IconInfo Bed_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Bed 5x5 - Oceanic White"),
            Id = 613u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/bed_75x75_white.png"
        };

        /// <summary>
        /// Id 614 = 604 + 10, the eleventh rooms entry counted from Bathroom.
        /// </summary>
        [Export]
        public static IconInfo TableLamp_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Table Lamp 5x5 - Oceanic White"),
            Id = 614u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/tableLamp_75x75_white.png"
        };

        /// <summary>
        /// Id 615; the object initializer builds IconInfo with its parameterless constructor and
        /// then assigns Name, Id, GridWidth, GridHeight and UriString in the written order.
        /// </summary>
        [Export]
        public static IconInfo Graph_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Graph 5x5 - Oceanic White"),
            Id = 615u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/graph_75x75_white.png"
        };

        /// <summary>
        /// Id 616, three above Bed at 613; Bedroom, Living Room and Kitchen at 616 to 618 close the
        /// rooms group.
        /// </summary>
        [Export]
        public static IconInfo Bedroom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Bedroom 5x5 - Oceanic White"),
            Id = 616u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/bedroom_75x75_white.png"
        };

        /// <summary>
        /// Id 617; the u suffix types each id literal as uint.
        /// </summary>
        [Export]
        public static IconInfo LivingRoom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Living Room 5x5 - Oceanic White"),
            Id = 617u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/livingRoom_75x75_white.png"
        };

        /// <summary>
        /// Id 618 ends the rooms group, which holds 618 - 604 + 1 = 15 entries.
        /// </summary>
        [Export]
        public static IconInfo Kitchen_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Kitchen 5x5 - Oceanic White"),
            Id = 618u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/kitchen_75x75_white.png"
        };

        /* Oceanic White - Energy */

        [Export]
        public static IconInfo SolarEnergy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Solar Energy 5x5 - Oceanic White"),
            Id = 619u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/solarEnergy_75x75_white.png"
        };

        /// <summary>
        /// Id 620, between Solar Energy at 619 and Security at 621, the three entries of the energy
        /// group.
        /// </summary>
        [Export]
        public static IconInfo HeatingLadder_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heating Ladder 5x5 - Oceanic White"),
            Id = 620u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/heatingLadder_75x75_white.png"
        };

        /// <summary>
        /// Id 621 ends the energy group; the heating group starts at 622 with Heat Pump.
        /// </summary>
        [Export]
        public static IconInfo Security_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Security 5x5 - Oceanic White"),
            Id = 621u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/security_75x75_white.png"
        };

        /* Oceanic White - Heating */

        [Export]
        public static IconInfo HeatPump_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heat Pump 5x5 - Oceanic White"),
            Id = 622u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/heatPump_75x75_white.png"
        };

        /// <summary>
        /// Id 623; the heating group holds only Heat Pump at 622 and this entry, while Heat at 606
        /// and Heating Ladder at 620 sit in other groups.
        /// </summary>
        [Export]
        public static IconInfo Heating_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heating 5x5 - Oceanic White"),
            Id = 623u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/heating_75x75_white.png"
        };

        /* Oceanic White - Arrow */

        [Export]
        public static IconInfo ArrowLeft_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Left 5x5 - Oceanic White"),
            Id = 624u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/arrowLeft_75x75_white.png"
        };

        /// <summary>
        /// Id 625; the arrow group runs 624 to 627 in the order left, right, up, down.
        /// </summary>
        [Export]
        public static IconInfo ArrowRight_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Right 5x5 - Oceanic White"),
            Id = 625u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/arrowRight_75x75_white.png"
        };

        /// <summary>
        /// Id 626 = 624 + 2, the third arrow entry.
        /// </summary>
        [Export]
        public static IconInfo ArrowUp_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Up 5x5 - Oceanic White"),
            Id = 626u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/arrowUp_75x75_white.png"
        };

        /// <summary>
        /// Id 627 ends the arrow group; the weather group starts at 628.
        /// </summary>
        [Export]
        public static IconInfo ArrowDown_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Down 5x5 - Oceanic White"),
            Id = 627u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/arrowDown_75x75_white.png"
        };

        /* Oceanic White - Weather */

        [Export]
        public static IconInfo WeatherPartlyCloudyRaining_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy Raining 5x5 - Oceanic White"),
            Id = 628u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherPartlyCloudyRaining_75x75_white.png"
        };
        
        /// <summary>
        /// Id 629, second of the seventeen weather entries at 628 to 644; every weather field name
        /// starts with Weather and every weather file stem with weather.
        /// </summary>
        [Export]
        public static IconInfo WeatherPartlyCloudyShowers_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy Showers 5x5 - Oceanic White"),
            Id = 629u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherPartlyCloudyShowers_75x75_white.png"
        };

        /// <summary>
        /// Id 630; Night, Night Raining at 632 and Night Showers at 641 are separate files and
        /// separate entries.
        /// </summary>
        [Export]
        public static IconInfo WeatherNight_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Night 5x5 - Oceanic White"),
            Id = 630u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherNight_75x75_white.png"
        };

        /// <summary>
        /// Id 631 = 628 + 3, the fourth weather entry; weather ids are not sorted by condition, and
        /// cloudy variants sit at 631, 635 and 644.
        /// </summary>
        [Export]
        public static IconInfo WeatherCloudy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Cloudy 5x5 - Oceanic White"),
            Id = 631u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherCloudy_75x75_white.png"
        };
        
        /// <summary>
        /// Id 632; between weather entries only the label, id and file stem change, while grid size
        /// and folder stay the same.
        /// </summary>
        [Export]
        public static IconInfo WeatherNightRaining_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Night Raining 5x5 - Oceanic White"),
            Id = 632u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherNightRaining_75x75_white.png"
        };

        /// <summary>
        /// Id 633; the partly cloudy family spans 628, 629, 633 and 643, each its own IconInfo.
        /// </summary>
        [Export]
        public static IconInfo WeatherPartlyCloudy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy 5x5 - Oceanic White"),
            Id = 633u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherPartlyCloudy_75x75_white.png"
        };
        
        /// <summary>
        /// Id 634 is the seventh weather entry, since 634 - 628 = 6 counted from zero.
        /// </summary>
        [Export]
        public static IconInfo WeatherLightning_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Lightning 5x5 - Oceanic White"),
            Id = 634u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherLightning_75x75_white.png"
        };
        
        /// <summary>
        /// Id 635, one before Weather Storm at 636.
        /// </summary>
        [Export]
        public static IconInfo WeatherCloudyWindy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Cloudy Windy 5x5 - Oceanic White"),
            Id = 635u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherCloudyWindy_75x75_white.png"
        };

        /// <summary>
        /// Id 636; all fields are initialized in one type initializer, so an exception from any
        /// initializer here makes the whole class fail to initialize, not just this entry.
        /// </summary>
        [Export]
        public static IconInfo WeatherStorm_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Storm 5x5 - Oceanic White"),
            Id = 636u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherStorm_75x75_white.png"
        };

        /// <summary>
        /// Id 637; Sun, Sunny Snowing at 639 and Sunny Windy at 642 differ in stem, weatherSun
        /// against weatherSunny.
        /// </summary>
        [Export]
        public static IconInfo WeatherSun_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Sun 5x5 - Oceanic White"),
            Id = 637u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherSun_75x75_white.png"
        };
        
        /// <summary>
        /// Id 638; Windy stands alone here, while windy also appears in Cloudy Windy, Sunny Windy,
        /// Partly Cloudy Windy and Cloudy Windy Raining.
        /// </summary>
        [Export]
        public static IconInfo WeatherWindy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Windy 5x5 - Oceanic White"),
            Id = 638u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherWindy_75x75_white.png"
        };

        /// <summary>
        /// Id 639, one before Weather Snowing at 640.
        /// </summary>
        [Export]
        public static IconInfo WeatherSunnySnowing_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Sunny Snowing 5x5 - Oceanic White"),
            Id = 639u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherSunnySnowing_75x75_white.png"
        };

        /// <summary>
        /// Id 640 = 628 + 12, the thirteenth weather entry.
        /// </summary>
        [Export]
        public static IconInfo WeatherSnowing_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Snowing 5x5 - Oceanic White"),
            Id = 640u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherSnowing_75x75_white.png"
        };

        /// <summary>
        /// Id 641; it joins Night at 630 and Night Raining at 632 as the third night entry.
        /// </summary>
        [Export]
        public static IconInfo WeatherNightShowers_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Night Showers 5x5 - Oceanic White"),
            Id = 641u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherNightShowers_75x75_white.png"
        };
        
        /// <summary>
        /// Id 642, the fifteenth weather entry, since 642 - 628 = 14 counted from zero.
        /// </summary>
        [Export]
        public static IconInfo WeatherSunnyWindy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Sunny Windy 5x5 - Oceanic White"),
            Id = 642u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherSunnyWindy_75x75_white.png"
        };
        
        /// <summary>
        /// Id 643; its stem weatherPartlyCloudyWindy extends weatherPartlyCloudy at 633 by one
        /// word.
        /// </summary>
        [Export]
        public static IconInfo WeatherPartlyCloudyWindy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Partly Cloudy Windy 5x5 - Oceanic White"),
            Id = 643u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherPartlyCloudyWindy_75x75_white.png"
        };
        
        /// <summary>
        /// Id 644 ends the weather group; the misc group begins at 645 with CO2.
        /// </summary>
        [Export]
        public static IconInfo WeatherCloudyWindyRaining_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Weather Cloudy Windy Raining 5x5 - Oceanic White"),
            Id = 644u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/weatherCloudyWindyRaining_75x75_white.png"
        };

        /* Oceanic White - Misc */

        [Export]
        public static IconInfo CO2_5x5IconInfo = new IconInfo()
        {
            Name = GT._("CO2 5x5 - Oceanic White"),
            Id = 645u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/co2_75x75_white.png"
        };

        /// <summary>
        /// Id 646, between CO2 at 645 and Timer at 647.
        /// </summary>
        [Export]
        public static IconInfo Temperature_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Temperature 5x5 - Oceanic White"),
            Id = 646u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/temperature_75x75_white.png"
        };

        /// <summary>
        /// Id 647; Timer and Timer Empty at 648 are two files, timer and timerEmpty, in the same
        /// folder.
        /// </summary>
        [Export]
        public static IconInfo Timer_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Timer 5x5 - Oceanic White"),
            Id = 647u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/timer_75x75_white.png"
        };

        /// <summary>
        /// Id 648 is the last and highest id in the file; 648 - 600 + 1 = 49 entries, matching the
        /// 49 exported fields.
        /// </summary>
        [Export]
        public static IconInfo TimerEmpty_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Timer Empty 5x5 - Oceanic White"),
            Id = 648u,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75_white/timerEmpty_75x75_white.png"
        };
    }
}
