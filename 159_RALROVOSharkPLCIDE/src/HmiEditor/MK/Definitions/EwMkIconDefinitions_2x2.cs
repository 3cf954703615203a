/*
 * Defines a fixed set of IconInfo values for icons that fill a 2 by 2 grid area, and exports each
 * one to MEF as an IconInfo. IconManager's [ImportMany] field gathers these exports when its
 * singleton is first built and indexes them by Id. Each entry pairs a GT._ name with an Id, the
 * grid size and a WPF pack URI into the assembly's 30x30 icon folder. Ids must stay unique across
 * this class and every other IconInfo exporter, because IconManager stores them with
 * Dictionary.Add.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions
{
    using System.ComponentModel.Composition;
    using RALROVO.Core.Gettext;

    /// <summary>
    /// Holds only static fields, so MEF can read the exported values without creating an instance
    /// of this class.
    /// </summary>
    public static class EwMkIconDefinitions_2x2
    {
        /// <summary>
        /// Id 0x01 is written in hex and equals 1. That is below both the 100 to 119 block of the
        /// other 2x2 icons and the 0x32 to 0x4A (50 to 74) block of the 5x5 set, so it collides
        /// with neither.
        /// </summary>
        [Export]
        public static IconInfo Close_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Close 2x2"),
            Id = 0x01,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/close_30x30.png"
        };

        /// <summary>
        /// Id 100 starts a run that rises by one per field, down to ArrowLeft at 119. A new 2x2
        /// icon continuing the run would take 120.
        /// </summary>
        [Export]
        public static IconInfo Heat_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heat 2x2"),
            Id = 100,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/heat_30x30.png"
        };

        /// <summary>
        /// UriString uses the WPF pack form application:,,, followed by the assembly name and a
        /// ;component/ path, so the PNG has to be built into that assembly as a resource.
        /// IconInfo.Image passes this string to BitmapHelpers each time it is read.
        /// </summary>
        [Export]
        public static IconInfo Cool_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Cool 2x2"),
            Id = 101,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/cool_30x30.png"
        };

        /// <summary>
        /// Both grid sizes are 2. With the 30x30 image named in the path, that gives 15 pixels per
        /// cell, the same ratio as the 75x75 images of the 5x5 set.
        /// </summary>
        [Export]
        public static IconInfo Bed_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Bed 2x2"),
            Id = 102,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/bed_30x30.png"
        };

        [Export]
        public static IconInfo Blind_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Blind 2x2"),
            Id = 103,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/blind_30x30.png"
        };

        [Export]
        public static IconInfo Bedroom_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Bedroom 2x2"),
            Id = 104,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/bedroom_30x30.png"
        };

        [Export]
        public static IconInfo Bathroom_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Bathroom 2x2"),
            Id = 105,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/bathroom_30x30.png"
        };

        [Export]
        public static IconInfo Lights_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Lights 2x2"),
            Id = 106,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/lights_30x30.png"
        };

        [Export]
        public static IconInfo Hall_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Hall 2x2"),
            Id = 107,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/hall_30x30.png"
        };

        [Export]
        public static IconInfo TableLamp_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Table Lamp 2x2"),
            Id = 108,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/tableLamp_30x30.png"
        };

        [Export]
        public static IconInfo Co2_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Co2 2x2"),
            Id = 109,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/co2_30x30.png"
        };

        [Export]
        public static IconInfo Rh_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Rh 2x2"),
            Id = 110,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/rh_30x30.png"
        };

        [Export]
        public static IconInfo Percent_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Percent 2x2"),
            Id = 111,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/percent_30x30.png"
        };

        [Export]
        public static IconInfo Temperature_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Temperature 2x2"),
            Id = 112,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/temperature_30x30.png"
        };

        [Export]
        public static IconInfo FloorLamp_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Floor Lamp 2x2"),
            Id = 113,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/floorLamp_30x30.png"
        };

        /// <summary>
        /// A 5x5 Heating Ladder entry also exists, with Id 0x45. The size suffix in the name is the
        /// only text that tells the two apart, and IconManager finds icons by Id alone.
        /// </summary>
        [Export]
        public static IconInfo HeatingLadder_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heating Ladder 2x2"),
            Id = 114,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/heatingLadder_30x30.png"
        };

        /// <summary>
        /// The 5x5 Heating entry is separate, with Id 0x4A. Editing this field leaves that icon
        /// unchanged.
        /// </summary>
        [Export]
        public static IconInfo Heating_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Heating 2x2"),
            Id = 115,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/heating_30x30.png"
        };

        /// <summary>
        /// The four arrows take 116 to 119 in the order down, up, right, left.
        /// IconManager.IconInfos sorts by Id, so callers receive them in that order.
        /// </summary>
        [Export]
        public static IconInfo ArrowDown_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Down 2x2"),
            Id = 116,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/arrowDown_30x30.png"
        };

        [Export]
        public static IconInfo ArrowUp_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Up 2x2"),
            Id = 117,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/arrowUp_30x30.png"
        };

        [Export]
        public static IconInfo ArrowRight_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Right 2x2"),
            Id = 118,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/arrowRight_30x30.png"
        };

        /// <summary>
        /// Another field like this one, with [Export] and an unused Id, is collected by the
        /// IconManager singleton when it is first built, as long as the container it composes from
        /// includes this class.
        /// </summary>
        [Export]
        public static IconInfo ArrowLeft_2x2IconInfo = new IconInfo()
        {
            Name = GT._("Arrow Left 2x2"),
            Id = 119,
            GridWidth = 2,
            GridHeight = 2,
            UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/Icons_30x30/arrowLeft_30x30.png"
        };
    }
}
