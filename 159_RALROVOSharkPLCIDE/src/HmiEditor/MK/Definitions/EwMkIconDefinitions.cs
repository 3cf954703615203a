/*
 * Publishes a fixed catalogue of HMI icons as MEF exports. Each public static field holds an
 * IconInfo with a translated name, a numeric Id, a pixel size and a pack URI to a PNG in the
 * RALROVO.SharkPLC.IDE.HmiEditor.MK assembly. Every [Export] has no contract name, so the contract
 * is the IconInfo type and one import of IconInfo can gather them all. There are two families: 25
 * icons at 75 by 75 pixels with Ids 50 to 74, and 17 icons at 30 by 30 with Id 1 and Ids 100 to
 * 115.
 */
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions {    
    /// <summary>
    /// The class has no methods and no instances. Each Id is written out explicitly, so reordering
    /// the fields does not renumber any icon.
    /// </summary>
    public static class EwMkIconDefinitions {


        /// <summary>
        /// The pack URI loads the image as a WPF resource from the
        /// RALROVO.SharkPLC.IDE.HmiEditor.MK assembly. The PNG must be compiled into that assembly
        /// as a Resource at this exact path. A wrong path only fails when the image is loaded, not
        /// at build time.
        /// </summary>
        [Export]
        public static IconInfo Bedroom_5x5IconInfo = new IconInfo() { Name = GT._("Bedroom 5x5"), Id = 50, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bedroom_75x75.png" };

        /// <summary>
        /// In the 75-pixel family, Ids rise by one per field, starting at 50 for Bedroom, so this
        /// one is 51. Width and Height repeat the 75x75 in the file name, so resizing an image
        /// means editing both the numbers and the URI.
        /// </summary>
        [Export]
        public static IconInfo Bathroom_5x5IconInfo = new IconInfo() { Name = GT._("Bathroom 5x5"), Id = 51, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bathroom_75x75.png" };

        /// <summary>
        /// GT._ runs once, while the static fields are initialized. The English text passed to it
        /// is the gettext lookup key, so a translation applies only if the catalogue holds exactly
        /// this string.
        /// </summary>
        [Export]
        public static IconInfo Lights_5x5IconInfo = new IconInfo() { Name = GT._("Lights 5x5"), Id = 52, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/lights_75x75.png" };

        /// <summary>
        /// Off (53) and On (71) are separate IconInfo objects with their own Ids and images, not
        /// two states of one icon.
        /// </summary>
        [Export]
        public static IconInfo Off_5x5IconInfo = new IconInfo() { Name = GT._("Off 5x5"), Id = 53, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/off_75x75.png" };

        /// <summary>
        /// The four All On and All Off icons form blue and red pairs with Ids 54 to 57, and each
        /// pair member points at its own PNG.
        /// </summary>
        [Export]
        public static IconInfo AllOnBlue_5x5IconInfo = new IconInfo() { Name = GT._("All On Blue 5x5"), Id = 54, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/allOnBlue_75x75.png" };

        [Export]
        public static IconInfo AllOffBlue_5x5IconInfo = new IconInfo() { Name = GT._("All Off Blue 5x5"), Id = 55, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/allOffBlue_75x75.png" };

        [Export]
        public static IconInfo AllOnRed_5x5IconInfo = new IconInfo() { Name = GT._("All On Red 5x5"), Id = 56, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/allOnRed_75x75.png" };

        [Export]
        public static IconInfo AllOffRed_5x5IconInfo = new IconInfo() { Name = GT._("All Off Red 5x5"), Id = 57, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/allOffRed_75x75.png" };

        /// <summary>
        /// Time Management takes Id 58, the next value after the All Off Red icon.
        /// </summary>
        [Export]
        public static IconInfo TimeManagement_5x5IconInfo = new IconInfo() { Name = GT._("Time Management 5x5"), Id = 58, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/timeManagement_75x75.png" };

        /// <summary>
        /// Garage 1 to Garage 6 take Ids 59 to 64 in order. The digit in the name matches the file
        /// name, but it is not the Id: Garage 1 is 59.
        /// </summary>
        [Export]
        public static IconInfo Garage1_5x5IconInfo = new IconInfo() { Name = GT._("Garage 1 5x5"), Id = 59, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/garage1_75x75.png" };

        [Export]
        public static IconInfo Garage2_5x5IconInfo = new IconInfo() { Name = GT._("Garage 2 5x5"), Id = 60, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/garage2_75x75.png" };

        [Export]
        public static IconInfo Garage3_5x5IconInfo = new IconInfo() { Name = GT._("Garage 3 5x5"), Id = 61, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/garage3_75x75.png" };

        [Export]
        public static IconInfo Garage4_5x5IconInfo = new IconInfo() { Name = GT._("Garage 4 5x5"), Id = 62, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/garage4_75x75.png" };

        [Export]
        public static IconInfo Garage5_5x5IconInfo = new IconInfo() { Name = GT._("Garage 5 5x5"), Id = 63, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/garage5_75x75.png" };

        [Export]
        public static IconInfo Garage6_5x5IconInfo = new IconInfo() { Name = GT._("Garage 6 5x5"), Id = 64, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/garage6_75x75.png" };

        [Export]
        public static IconInfo Graf_5x5IconInfo = new IconInfo() { Name = GT._("Graf 5x5"), Id = 65, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/graf_75x75.png" };

        /// <summary>
        /// Night Bedroom (66) is a separate image from Bedroom (50), even though both names share
        /// the word Bedroom.
        /// </summary>
        [Export]
        public static IconInfo NightBedroom_5x5IconInfo = new IconInfo() { Name = GT._("Night Bedroom 5x5"), Id = 66, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/nightBedroom_75x75.png" };

        [Export]
        public static IconInfo Livingroom_5x5IconInfo = new IconInfo() { Name = GT._("Livingroom 5x5"), Id = 67, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/livingroom_75x75.png" };

        [Export]
        public static IconInfo SolarEnergy_5x5IconInfo = new IconInfo() { Name = GT._("Solar Energy 5x5"), Id = 68, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/solarEnergy_75x75.png" };

        /// <summary>
        /// Heating Ladder also exists as a 30-pixel icon with Id 114. The two differ only in the
        /// size suffix of the name, the Id, the dimensions and the file they load.
        /// </summary>
        [Export]
        public static IconInfo HeatingLadder_5x5IconInfo = new IconInfo() { Name = GT._("Heating Ladder 5x5"), Id = 69, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/heatingLadder_75x75.png" };

        [Export]
        public static IconInfo Security_5x5IconInfo = new IconInfo() { Name = GT._("Security 5x5"), Id = 70, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/security_75x75.png" };

        /// <summary>
        /// On takes Id 71, between Security (70) and Kitchen (72).
        /// </summary>
        [Export]
        public static IconInfo On_5x5IconInfo = new IconInfo() { Name = GT._("On 5x5"), Id = 71, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/on_75x75.png" };

        [Export]
        public static IconInfo Kitchen_5x5IconInfo = new IconInfo() { Name = GT._("Kitchen 5x5"), Id = 72, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/kitchen_75x75.png" };

        [Export]
        public static IconInfo HeatPump_5x5IconInfo = new IconInfo() { Name = GT._("Heat Pump 5x5"), Id = 73, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/HeatPump_75x75.png" };

        /// <summary>
        /// Heating (74) is the last 75-pixel icon, so the next unused Id after this run is 75.
        /// </summary>
        [Export]
        public static IconInfo Heating_5x5IconInfo = new IconInfo() { Name = GT._("Heating 5x5"), Id = 74, Width = 75, Height = 75, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/heating_75x75.png" };


        /// <summary>
        /// The 30-pixel family starts with Close at Id 1, outside the 100 to 115 run used by the
        /// other small icons. Across the whole class the Ids 1, 50 to 74 and 100 to 115 do not
        /// overlap.
        /// </summary>
        [Export]
        public static IconInfo Close_2x2IconInfo = new IconInfo() { Name = GT._("Close 2x2"), Id = 1, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/close_30x30.png" };

        /// <summary>
        /// The size suffix in each name gives 15 pixels per unit. A 2x2 icon is 30 by 30 pixels
        /// here, just as a 5x5 icon is 75 by 75 above.
        /// </summary>
        [Export]
        public static IconInfo Heat_2x2IconInfo = new IconInfo() { Name = GT._("Heat 2x2"), Id = 100, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/heat_30x30.png" };

        [Export]
        public static IconInfo Cool_2x2IconInfo = new IconInfo() { Name = GT._("Cool 2x2"), Id = 101, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/cool_30x30.png" };

        /// <summary>
        /// Bed (102) and Bedroom (104) are different icons, each with its own PNG and Id.
        /// </summary>
        [Export]
        public static IconInfo Bed_2x2IconInfo = new IconInfo() { Name = GT._("Bed 2x2"), Id = 102, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bed_30x30.png" };

        [Export]
        public static IconInfo Blind_2x2IconInfo = new IconInfo() { Name = GT._("Blind 2x2"), Id = 103, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/blind_30x30.png" };

        /// <summary>
        /// This is the small counterpart of Bedroom_5x5. Its URI ends in _30x30 instead of _75x75,
        /// so both PNG files must be compiled as Resources for both icons to load.
        /// </summary>
        [Export]
        public static IconInfo Bedroom_2x2IconInfo = new IconInfo() { Name = GT._("Bedroom 2x2"), Id = 104, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bedroom_30x30.png" };

        [Export]
        public static IconInfo Bathroom_2x2IconInfo = new IconInfo() { Name = GT._("Bathroom 2x2"), Id = 105, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/bathroom_30x30.png" };

        /// <summary>
        /// Lights is another name that appears in both families, with Id 52 at 75 pixels and Id 106
        /// here.
        /// </summary>
        [Export]
        public static IconInfo Lights_2x2IconInfo = new IconInfo() { Name = GT._("Lights 2x2"), Id = 106, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/lights_30x30.png" };

        [Export]
        public static IconInfo Hall_2x2IconInfo = new IconInfo() { Name = GT._("Hall 2x2"), Id = 107, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/hall_30x30.png" };

        [Export]
        public static IconInfo TableLamp_2x2IconInfo = new IconInfo() { Name = GT._("Table Lamp 2x2"), Id = 108, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/tableLamp_30x30.png" };

        /// <summary>
        /// Co2, Rh, Percent and Temperature take the consecutive Ids 109 to 112, and their names
        /// stand as written.
        /// </summary>
        [Export]
        public static IconInfo Co2_2x2IconInfo = new IconInfo() { Name = GT._("Co2 2x2"), Id = 109, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/co2_30x30.png" };

        [Export]
        public static IconInfo Rh_2x2IconInfo = new IconInfo() { Name = GT._("Rh 2x2"), Id = 110, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/rh_30x30.png" };

        [Export]
        public static IconInfo Percent_2x2IconInfo = new IconInfo() { Name = GT._("Percent 2x2"), Id = 111, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/percent_30x30.png" };

        /// <summary>
        /// Temperature is Id 112, followed by Floor Lamp at 113.
        /// </summary>
        [Export]
        public static IconInfo Temperature_2x2IconInfo = new IconInfo() { Name = GT._("Temperature 2x2"), Id = 112, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/temperature_30x30.png" };

        [Export]
        public static IconInfo FloorLamp_2x2IconInfo = new IconInfo() { Name = GT._("Floor Lamp 2x2"), Id = 113, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/floorLamp_30x30.png" };

        /// <summary>
        /// Heating Ladder at 30 pixels takes Id 114, pairing with the 75-pixel Heating Ladder at Id
        /// 69.
        /// </summary>
        [Export]
        public static IconInfo HeatingLadder_2x2IconInfo = new IconInfo() { Name = GT._("Heating Ladder 2x2"), Id = 114, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/heatingLadder_30x30.png" };

        /// <summary>
        /// Heating (115) is the last 30-pixel icon, so the next unused Id after this run is 116.
        /// </summary>
        [Export]
        public static IconInfo Heating_2x2IconInfo = new IconInfo() { Name = GT._("Heating 2x2"), Id = 115, Width = 30, Height = 30, UriString = "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor.MK;component/Resources/Images/heating_30x30.png" };
    }
}
