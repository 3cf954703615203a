/*
 * Defines the IconInfo values for icons that take a 5 by 5 grid area, and exports each one to MEF
 * as an IconInfo alongside the 2x2 set. IconManager collects them through its [ImportMany] field
 * and keys them by Id, so the Ids here, 0x32 through 0x4A, must not repeat any Id exported
 * elsewhere. The URIs point into the 75x75 image folder of the same assembly that holds the 2x2
 * icons.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions
{
    using System.ComponentModel.Composition;
    using RALROVO.Core.Gettext;

    /// <summary>
    /// Like the 2x2 class, it holds only static fields, so the exports can be read without an
    /// instance.
    /// </summary>
    public static class EwMkIconDefinitions_5x5
    {
        /// <summary>
        /// The Ids are written in hex and run without gaps. 0x32 is 50, and the last, Heating at
        /// 0x4A, is 74, which gives 25 entries lying between the 2x2 Close icon at 1 and the 2x2
        /// block that starts at 100.
        /// </summary>
        [Export]
        public static IconInfo Bedroom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Bedroom 5x5"),
            Id = 0x32,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/bedroom_75x75.png"
        };

        /// <summary>
        /// Bedroom, Bathroom and Lights also exist as 2x2 icons, with Ids 104 to 106. Each size is
        /// its own entry, and only the Id tells IconManager which one a caller means.
        /// </summary>
        [Export]
        public static IconInfo Bathroom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Bathroom 5x5"),
            Id = 0x33,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/bathroom_75x75.png"
        };

        [Export]
        public static IconInfo Lights_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Lights 5x5"),
            Id = 0x34,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/lights_75x75.png"
        };

        /// <summary>
        /// Off at 0x35 and On at 0x47 are not neighbours. A caller holding one of these Ids cannot
        /// reach the other by adding or subtracting one.
        /// </summary>
        [Export]
        public static IconInfo Off_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Off 5x5"),
            Id = 0x35,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/off_75x75.png"
        };

        /// <summary>
        /// The All On and All Off icons come in pairs: 0x36 and 0x37 are blue, 0x38 and 0x39 are
        /// red. Within each pair, On comes before Off.
        /// </summary>
        [Export]
        public static IconInfo AllOnBlue_5x5IconInfo = new IconInfo()
        {
            Name = GT._("All On Blue 5x5"),
            Id = 0x36,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/allOnBlue_75x75.png"
        };

        [Export]
        public static IconInfo AllOffBlue_5x5IconInfo = new IconInfo()
        {
            Name = GT._("All Off Blue 5x5"),
            Id = 0x37,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/allOffBlue_75x75.png"
        };

        [Export]
        public static IconInfo AllOnRed_5x5IconInfo = new IconInfo()
        {
            Name = GT._("All On Red 5x5"),
            Id = 0x38,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/allOnRed_75x75.png"
        };

        [Export]
        public static IconInfo AllOffRed_5x5IconInfo = new IconInfo()
        {
            Name = GT._("All Off Red 5x5"),
            Id = 0x39,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/allOffRed_75x75.png"
        };

        /// <summary>
        /// 0x3A is 58. The hex digits A to F start appearing here, so compare Ids as numbers and
        /// not as text.
        /// </summary>
        [Export]
        public static IconInfo TimeManagement_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Time Management 5x5"),
            Id = 0x3A,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/timeManagement_75x75.png"
        };

        /// <summary>
        /// Garage 1 to Garage 6 take 0x3B to 0x40, with the number in the name rising together with
        /// the Id. Garage n therefore has Id 0x3A plus n; for example, Garage 4 is 0x3E.
        /// </summary>
        [Export]
        public static IconInfo Garage1_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 1 5x5"),
            Id = 0x3B,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/garage1_75x75.png"
        };

        [Export]
        public static IconInfo Garage2_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 2 5x5"),
            Id = 0x3C,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/garage2_75x75.png"
        };

        [Export]
        public static IconInfo Garage3_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 3 5x5"),
            Id = 0x3D,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/garage3_75x75.png"
        };

        [Export]
        public static IconInfo Garage4_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 4 5x5"),
            Id = 0x3E,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/garage4_75x75.png"
        };

        [Export]
        public static IconInfo Garage5_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 5 5x5"),
            Id = 0x3F,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/garage5_75x75.png"
        };

        [Export]
        public static IconInfo Garage6_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Garage 6 5x5"),
            Id = 0x40,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/garage6_75x75.png"
        };

        /// <summary>
        /// The name and field read Graf, but the resource file is graph_75x75.png. Search by path,
        /// not by field name, when replacing this image.
        /// </summary>
        [Export]
        public static IconInfo Graf_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Graf 5x5"),
            Id = 0x41,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/graph_75x75.png"
        };

        [Export]
        public static IconInfo NightBedroom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Night Bedroom 5x5"),
            Id = 0x42,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/nightBedroom_75x75.png"
        };

        [Export]
        public static IconInfo Livingroom_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Livingroom 5x5"),
            Id = 0x43,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/livingroom_75x75.png"
        };

        [Export]
        public static IconInfo SolarEnergy_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Solar Energy 5x5"),
            Id = 0x44,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/solarEnergy_75x75.png"
        };

        /// <summary>
        /// The 2x2 counterpart is HeatingLadder_2x2 with Id 114. The two share no data.
        /// </summary>
        [Export]
        public static IconInfo HeatingLadder_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heating Ladder 5x5"),
            Id = 0x45,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/heatingLadder_75x75.png"
        };

        [Export]
        public static IconInfo Security_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Security 5x5"),
            Id = 0x46,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/security_75x75.png"
        };

        [Export]
        public static IconInfo On_5x5IconInfo = new IconInfo()
        {
            Name = GT._("On 5x5"),
            Id = 0x47,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/on_75x75.png"
        };

        [Export]
        public static IconInfo Kitchen_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Kitchen 5x5"),
            Id = 0x48,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/kitchen_75x75.png"
        };

        [Export]
        public static IconInfo HeatPump_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heat Pump 5x5"),
            Id = 0x49,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/heatPump_75x75.png"
        };

        /// <summary>
        /// Highest Id in the set, 0x4A (74). A new 5x5 icon continuing the run would take 0x4B
        /// (75), still below the 2x2 block at 100.
        /// </summary>
        [Export]
        public static IconInfo Heating_5x5IconInfo = new IconInfo()
        {
            Name = GT._("Heating 5x5"),
            Id = 0x4A,
            GridWidth = 5,
            GridHeight = 5,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_75x75/heating_75x75.png"
        };
    }
}
