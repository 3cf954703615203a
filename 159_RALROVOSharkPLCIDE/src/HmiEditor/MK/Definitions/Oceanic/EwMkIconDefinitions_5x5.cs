/*
 * Declares a fixed catalogue of 49 icon entries that share one visual set. Each entry has a 5 by 5
 * grid footprint and a PNG packed into the HMI editor assembly, and each is published to MEF
 * through a field-level export. Every entry is a static IconInfo built by an object initializer
 * from a label passed through GT._, a numeric Id, the two grid sizes and a pack URI. No entry
 * refers to another and no call order is needed. A MEF catalog that includes this class reads each
 * exported field and supplies its value to imports of IconInfo.
 */
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.Oceanic
{
    /// <summary>
    /// The class is static, so MEF can never construct it and reads the exports straight from the
    /// static fields. All field initializers run once, in declaration order, when the type is first
    /// touched. Each GT._ call therefore happens one time, and its result stays in Name for as long
    /// as the process runs. The Ids run without gaps from 500 on the first field to 548 on the
    /// last, and no two entries share one. A new entry placed at the end would take 549 to keep
    /// that run unbroken.
    /// </summary>
    public static class EwMkIconDefinitions_5x5
    {
        /// <summary>
        /// [Export] on a field exports the field's value under a contract taken from the field
        /// type, IconInfo. The pack URI resolves to a resource inside the named assembly, at the
        /// path after component/. The image loads only if a file at that exact path is compiled
        /// into that assembly as a resource, and nothing here checks this when the entry is built.
        /// </summary>
        [Export]
        public static IconInfo Close_5x5IconInfo = new IconInfo
        {
            Name = GT._("Close 5x5 - Oceanic"),
            Id = 500,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/close_75x75.png",
        };
        /// <summary>
        /// Id 501. For this and every other entry, the field name, label, Id and file name are kept
        /// in step only by hand.
        /// </summary>
        [Export]
        public static IconInfo Menu_5x5IconInfo = new IconInfo
        {
            Name = GT._("Menu 5x5 - Oceanic"),
            Id = 501,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/menu_75x75.png",
        };
        /// <summary>
        /// On Button (502) and Off Button (503) point to separate images, so the two states never
        /// share a file.
        /// </summary>
        [Export]
        public static IconInfo OnButton_5x5IconInfo = new IconInfo
        {
            Name = GT._("On Button 5x5 - Oceanic"),
            Id = 502,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/onButton_75x75.png",
        };
        /// <summary>
        /// Id 503. The file name starts with a lowercase letter where the label starts with a
        /// capital, a pattern every entry in this class follows.
        /// </summary>
        [Export]
        public static IconInfo OffButton_5x5IconInfo = new IconInfo
        {
            Name = GT._("Off Button 5x5 - Oceanic"),
            Id = 503,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/offButton_75x75.png",
        };
        /// <summary>
        /// Id 504. Bathroom and Bedroom (516) are separate entries from Bed (513), each with its
        /// own Id and file.
        /// </summary>
        [Export]
        public static IconInfo Bathroom_5x5IconInfo = new IconInfo
        {
            Name = GT._("Bathroom 5x5 - Oceanic"),
            Id = 504,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/bathroom_75x75.png",
        };
        /// <summary>
        /// Lights (505) and Table Lamp (514) are distinct entries that share nothing beyond the 5
        /// by 5 size.
        /// </summary>
        [Export]
        public static IconInfo Lights_5x5IconInfo = new IconInfo
        {
            Name = GT._("Lights 5x5 - Oceanic"),
            Id = 505,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/lights_75x75.png",
        };
        /// <summary>
        /// Heat (506) is one of four heating-related entries, along with Heating Ladder (520), Heat
        /// Pump (522) and Heating (523). Each has a different label, so no two share a display
        /// name.
        /// </summary>
        [Export]
        public static IconInfo Heat_5x5IconInfo = new IconInfo
        {
            Name = GT._("Heat 5x5 - Oceanic"),
            Id = 506,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/heat_75x75.png",
        };
        /// <summary>
        /// Id 507. Every GridWidth and GridHeight in this class is 5, matching the 5x5 suffix on
        /// the field names and labels.
        /// </summary>
        [Export]
        public static IconInfo Cool_5x5IconInfo = new IconInfo
        {
            Name = GT._("Cool 5x5 - Oceanic"),
            Id = 507,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/cool_75x75.png",
        };
        /// <summary>
        /// The label Recycle Bin has a space that the file name recycleBin drops, so the image path
        /// cannot be built from the label text.
        /// </summary>
        [Export]
        public static IconInfo RecycleBin_5x5IconInfo = new IconInfo
        {
            Name = GT._("Recycle Bin 5x5 - Oceanic"),
            Id = 508,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/recycleBin_75x75.png",
        };
        /// <summary>
        /// The label reads OK in capitals, while the field uses Ok_ and the file uses ok_. Only the
        /// URI decides which image loads.
        /// </summary>
        [Export]
        public static IconInfo Ok_5x5IconInfo = new IconInfo
        {
            Name = GT._("OK 5x5 - Oceanic"),
            Id = 509,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/ok_75x75.png",
        };
        /// <summary>
        /// Time Program (510) and the two timer entries at the end (547, 548) are unrelated entries
        /// with separate images.
        /// </summary>
        [Export]
        public static IconInfo TimeProgram_5x5IconInfo = new IconInfo
        {
            Name = GT._("Time Program 5x5 - Oceanic"),
            Id = 510,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/timeProgram_75x75.png",
        };
        /// <summary>
        /// Id 511. The pack URI authority application:,,, marks the resource as part of the running
        /// application rather than the site of origin.
        /// </summary>
        [Export]
        public static IconInfo Garage_5x5IconInfo = new IconInfo
        {
            Name = GT._("Garage 5x5 - Oceanic"),
            Id = 511,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/garage_75x75.png",
        };
        /// <summary>
        /// Id 512. The verbatim @ prefix keeps the URI exactly as written, although the path holds
        /// no backslashes that would need it.
        /// </summary>
        [Export]
        public static IconInfo PenEdit_5x5IconInfo = new IconInfo
        {
            Name = GT._("Pen Edit 5x5 - Oceanic"),
            Id = 512,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/penEdit_75x75.png",
        };
        /// <summary>
        /// Id 513. The object initializer sets properties after IconInfo's parameterless
        /// constructor runs, so these values overwrite any defaults that constructor assigns.
        /// </summary>
        [Export]
        public static IconInfo Bed_5x5IconInfo = new IconInfo
        {
            Name = GT._("Bed 5x5 - Oceanic"),
            Id = 513,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/bed_75x75.png",
        };
        /// <summary>
        /// Id 514. The trailing comma after UriString is allowed in a C# object initializer and
        /// changes nothing.
        /// </summary>
        [Export]
        public static IconInfo TableLamp_5x5IconInfo = new IconInfo
        {
            Name = GT._("Table Lamp 5x5 - Oceanic"),
            Id = 514,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/tableLamp_75x75.png",
        };
        /// <summary>
        /// Graph (515) sits among room and device entries, so Id order follows declaration order
        /// rather than any grouping by subject.
        /// </summary>
        [Export]
        public static IconInfo Graph_5x5IconInfo = new IconInfo
        {
            Name = GT._("Graph 5x5 - Oceanic"),
            Id = 515,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/graph_75x75.png",
        };
        /// <summary>
        /// Id 516. Every URI in this class shares one folder, so moving the images means editing
        /// all 49 strings.
        /// </summary>
        [Export]
        public static IconInfo Bedroom_5x5IconInfo = new IconInfo
        {
            Name = GT._("Bedroom 5x5 - Oceanic"),
            Id = 516,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/bedroom_75x75.png",
        };
        /// <summary>
        /// Id 517. The file livingRoom_75x75.png keeps the field name's camelCase without the _5x5
        /// part.
        /// </summary>
        [Export]
        public static IconInfo LivingRoom_5x5IconInfo = new IconInfo
        {
            Name = GT._("Living Room 5x5 - Oceanic"),
            Id = 517,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/livingRoom_75x75.png",
        };
        /// <summary>
        /// Id 518. Each field name ends in _5x5IconInfo, while each file name ends in _75x75
        /// instead.
        /// </summary>
        [Export]
        public static IconInfo Kitchen_5x5IconInfo = new IconInfo
        {
            Name = GT._("Kitchen 5x5 - Oceanic"),
            Id = 518,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/kitchen_75x75.png",
        };
        /// <summary>
        /// Id 519. The field is public and static, so the object MEF exports is the same one code
        /// reaches directly through EwMkIconDefinitions_5x5.SolarEnergy_5x5IconInfo.
        /// </summary>
        [Export]
        public static IconInfo SolarEnergy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Solar Energy 5x5 - Oceanic"),
            Id = 519,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/solarEnergy_75x75.png",
        };
        /// <summary>
        /// Id 520. The file heatingLadder differs from heating (523) only by its suffix, so a
        /// mistyped path could load the other image without any error.
        /// </summary>
        [Export]
        public static IconInfo HeatingLadder_5x5IconInfo = new IconInfo
        {
            Name = GT._("Heating Ladder 5x5 - Oceanic"),
            Id = 520,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/heatingLadder_75x75.png",
        };
        [Export]
        public static IconInfo Security_5x5IconInfo = new IconInfo
        {
            Name = GT._("Security 5x5 - Oceanic"),
            Id = 521,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/security_75x75.png",
        };
        [Export]
        public static IconInfo HeatPump_5x5IconInfo = new IconInfo
        {
            Name = GT._("Heat Pump 5x5 - Oceanic"),
            Id = 522,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/heatPump_75x75.png",
        };
        [Export]
        public static IconInfo Heating_5x5IconInfo = new IconInfo
        {
            Name = GT._("Heating 5x5 - Oceanic"),
            Id = 523,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/heating_75x75.png",
        };
        /// <summary>
        /// Ids 524 to 527 are the four arrows, one file each, in the order left, right, up, down.
        /// </summary>
        [Export]
        public static IconInfo ArrowLeft_5x5IconInfo = new IconInfo
        {
            Name = GT._("Arrow Left 5x5 - Oceanic"),
            Id = 524,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/arrowLeft_75x75.png",
        };
        [Export]
        public static IconInfo ArrowRight_5x5IconInfo = new IconInfo
        {
            Name = GT._("Arrow Right 5x5 - Oceanic"),
            Id = 525,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/arrowRight_75x75.png",
        };
        [Export]
        public static IconInfo ArrowUp_5x5IconInfo = new IconInfo
        {
            Name = GT._("Arrow Up 5x5 - Oceanic"),
            Id = 526,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/arrowUp_75x75.png",
        };
        [Export]
        public static IconInfo ArrowDown_5x5IconInfo = new IconInfo
        {
            Name = GT._("Arrow Down 5x5 - Oceanic"),
            Id = 527,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/arrowDown_75x75.png",
        };
        /// <summary>
        /// Ids 528 to 544 are all weather pictures, and every label starts with Weather, so a list
        /// sorted by Name would keep them together.
        /// </summary>
        [Export]
        public static IconInfo WeatherPartlyCloudyRaining_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Partly Cloudy Raining 5x5 - Oceanic"),
            Id = 528,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherPartlyCloudyRaining_75x75.png",
        };
        [Export]
        public static IconInfo WeatherPartlyCloudyShowers_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Partly Cloudy Showers 5x5 - Oceanic"),
            Id = 529,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherPartlyCloudyShowers_75x75.png",
        };
        /// <summary>
        /// Night (530), Night Raining (532) and Night Showers (541) are separate images. Raining
        /// and Showers stay distinct labels and files throughout the weather set.
        /// </summary>
        [Export]
        public static IconInfo WeatherNight_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Night 5x5 - Oceanic"),
            Id = 530,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherNight_75x75.png",
        };
        [Export]
        public static IconInfo WeatherCloudy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Cloudy 5x5 - Oceanic"),
            Id = 531,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherCloudy_75x75.png",
        };
        [Export]
        public static IconInfo WeatherNightRaining_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Night Raining 5x5 - Oceanic"),
            Id = 532,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherNightRaining_75x75.png",
        };
        [Export]
        public static IconInfo WeatherPartlyCloudy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Partly Cloudy 5x5 - Oceanic"),
            Id = 533,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherPartlyCloudy_75x75.png",
        };
        [Export]
        public static IconInfo WeatherLightning_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Lightning 5x5 - Oceanic"),
            Id = 534,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherLightning_75x75.png",
        };
        [Export]
        public static IconInfo WeatherCloudyWindy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Cloudy Windy 5x5 - Oceanic"),
            Id = 535,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherCloudyWindy_75x75.png",
        };
        [Export]
        public static IconInfo WeatherStorm_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Storm 5x5 - Oceanic"),
            Id = 536,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherStorm_75x75.png",
        };
        /// <summary>
        /// Id 537. This label says Sun while related entries say Sunny (539, 542), so a search on
        /// one of those words finds only part of the set.
        /// </summary>
        [Export]
        public static IconInfo WeatherSun_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Sun 5x5 - Oceanic"),
            Id = 537,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherSun_75x75.png",
        };
        [Export]
        public static IconInfo WeatherWindy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Windy 5x5 - Oceanic"),
            Id = 538,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherWindy_75x75.png",
        };
        [Export]
        public static IconInfo WeatherSunnySnowing_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Sunny Snowing 5x5 - Oceanic"),
            Id = 539,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherSunnySnowing_75x75.png",
        };
        [Export]
        public static IconInfo WeatherSnowing_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Snowing 5x5 - Oceanic"),
            Id = 540,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherSnowing_75x75.png",
        };
        [Export]
        public static IconInfo WeatherNightShowers_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Night Showers 5x5 - Oceanic"),
            Id = 541,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherNightShowers_75x75.png",
        };
        [Export]
        public static IconInfo WeatherSunnyWindy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Sunny Windy 5x5 - Oceanic"),
            Id = 542,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherSunnyWindy_75x75.png",
        };
        [Export]
        public static IconInfo WeatherPartlyCloudyWindy_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Partly Cloudy Windy 5x5 - Oceanic"),
            Id = 543,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherPartlyCloudyWindy_75x75.png",
        };
        [Export]
        public static IconInfo WeatherCloudyWindyRaining_5x5IconInfo = new IconInfo
        {
            Name = GT._("Weather Cloudy Windy Raining 5x5 - Oceanic"),
            Id = 544,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/weatherCloudyWindyRaining_75x75.png",
        };
        /// <summary>
        /// Id 545. The label keeps CO2 in capitals while the file is co2_75x75.png.
        /// </summary>
        [Export]
        public static IconInfo CO2_5x5IconInfo = new IconInfo
        {
            Name = GT._("CO2 5x5 - Oceanic"),
            Id = 545,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/co2_75x75.png",
        };
        [Export]
        public static IconInfo Temperature_5x5IconInfo = new IconInfo
        {
            Name = GT._("Temperature 5x5 - Oceanic"),
            Id = 546,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/temperature_75x75.png",
        };
        /// <summary>
        /// Timer (547) and Timer Empty (548) point to two distinct files.
        /// </summary>
        [Export]
        public static IconInfo Timer_5x5IconInfo = new IconInfo
        {
            Name = GT._("Timer 5x5 - Oceanic"),
            Id = 547,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/timer_75x75.png",
        };
        /// <summary>
        /// Id 548 is the highest in the class and closes the run that starts at 500.
        /// </summary>
        [Export]
        public static IconInfo TimerEmpty_5x5IconInfo = new IconInfo
        {
            Name = GT._("Timer Empty 5x5 - Oceanic"),
            Id = 548,
            GridWidth = 5,
            GridHeight = 5,
            UriString = @"pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Oceanic/Icons_75x75/timerEmpty_75x75.png",
        };
    }
}
