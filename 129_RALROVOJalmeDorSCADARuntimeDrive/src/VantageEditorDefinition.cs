/*
 * Defines two fixed catalogues of Vantage values, HILOWS and LOOP, as arrays of
 * VantageVariableDefinition rows. Each row holds a display label, a start offset, a length, a
 * conversion tag and a data type. In both arrays the first row is a "User defined" placeholder
 * with offset 0 and length 0. After that row, each row starts exactly where the one before it
 * ends, so the rows describe ranges with no gaps and no overlaps. Nothing here computes anything:
 * the static initializer builds the arrays once, and after that they only hold data.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.VantageMeteo.Editor
{
	/// <summary>
	/// The class is internal, so only code in this assembly can see it. Both fields are static
	/// readonly, which stops the field references from being reassigned but does not freeze them.
	/// Array elements can still be swapped, and every row property has a public setter. There is
	/// only one shared instance of each array, so a change made through any reference is seen by
	/// every reader. Inserting or removing a row moves every later row to a new array position.
	/// Adding a row in the middle also needs later offsets shifted to keep the ranges back to back.
	/// </summary>
	internal static class VantageEditorDefinition
	{
		#region VantageVariableDefintion arrays

        /// <summary>
        /// Rows are grouped by measurement (barometer, wind speed, inside and outside temperature,
        /// humidity, dew point, wind chill, heat, THSW, solar radiation, UV, rain rate). The rows
        /// run contiguously from offset 0 up to the last row at offset 124 with length 2, so the
        /// covered range ends at 126. As a trace, "Wind Speed Daily Hi" starts at 16 with length 1,
        /// "Wind Speed Time of Hi" follows at 17 with length 2, and the next row begins at 19. The
        /// bracketed units in the labels are display text only. Any scaling is marked solely by the
        /// row's conversion tag.
        /// </summary>
        public static readonly VantageVariableDefinition[] HILOWS = new VantageVariableDefinition[] 
		{
            new VantageVariableDefinition("User defined", 0, 0, VantageConversion.None, VantageDataType.String),
            new VantageVariableDefinition("Barometer Daily Low [hPa]", 0, 2, VantageConversion.Barometer, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Daily High [hPa]", 2, 2, VantageConversion.Barometer, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Month Low [hPa]", 4, 2, VantageConversion.Barometer, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Month High [hPa]", 6, 2, VantageConversion.Barometer, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Year Low [hPa]", 8, 2, VantageConversion.Barometer, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Year High [hPa]", 10, 2, VantageConversion.Barometer, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Time of Day Low", 12, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Barometer Time of Day High", 14, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Wind Speed Daily Hi [km/h]", 16, 1, VantageConversion.WindSpeed, VantageDataType.Int),
            new VantageVariableDefinition("Wind Speed Time of Hi [km/h]", 17, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Wind Speed Month Hi [km/h]", 19, 1, VantageConversion.WindSpeed, VantageDataType.Int),
            new VantageVariableDefinition("Wind Speed Year Hi [km/h]", 20, 1, VantageConversion.WindSpeed, VantageDataType.Int),
            new VantageVariableDefinition("Inside Temperature Day Hi [°C]", 21, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Temperature Day Low [°C]", 23, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Temperature Time Day Hi", 25, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Temperature Time Day Low", 27, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Temperature Month Low [°C]", 29, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Temperature Month Hi [°C]", 31, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Temperature Year Low [°C]", 33, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Temperature Year Hi [°C]", 35, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Humidity Day Hi [%]", 37, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Day Low [%]", 38, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Time Day Hi", 39, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Time Day Low", 41, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Month Hi [%]", 43, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Month Low [%]", 44, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Year Hi [%]", 45, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Humidity Year Low [%]", 46, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Outside Temperature Day Low [°C]", 47, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Outside Temperature Day Hi [°C]", 49, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Outside Temperature Time Day Low [°C]", 51, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Outside Temperature Time Day Hi [°C]", 53, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Outside Temperature Month Hi [°C]", 55, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Outside Temperature Month Low [°C]", 57, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Outside Temperature Year Hi [°C]", 59, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Outside Temperature Year Low [°C]", 61, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Dew Point Day Low [°C]", 63, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Dew Point Day Hi [°C]", 65, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Dew Point Time Day Low", 67, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Dew Point Time Day Hi", 69, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Dew Point Month Hi [°C]", 71, 2, VantageConversion.Temperature, VantageDataType.Int),
            new VantageVariableDefinition("Dew Point Month Low [°C]", 73, 2, VantageConversion.Temperature, VantageDataType.Int),
            new VantageVariableDefinition("Dew Point Year Hi [°C]", 75, 2, VantageConversion.Temperature, VantageDataType.Int),
            new VantageVariableDefinition("Dew Point Year Low [°C]", 77, 2, VantageConversion.Temperature, VantageDataType.Int),
            new VantageVariableDefinition("Wind Chill Day Low", 79, 2, VantageConversion.TemperatureWhole, VantageDataType.Int),
            new VantageVariableDefinition("Wind Chill Time Day Low", 81, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Wind Chill Month Low", 83, 2, VantageConversion.TemperatureWhole, VantageDataType.Int),
            new VantageVariableDefinition("Wind Chill Year Low", 85, 2, VantageConversion.TemperatureWhole, VantageDataType.Int),
            new VantageVariableDefinition("Heat Day High [°C]", 87, 2, VantageConversion.TemperatureWhole, VantageDataType.Int),
            new VantageVariableDefinition("Heat Time of Day High", 89, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Heat Month High [°C]", 91, 2, VantageConversion.TemperatureWhole, VantageDataType.Int),
            new VantageVariableDefinition("Heat Year High [°C]", 93, 2, VantageConversion.TemperatureWhole, VantageDataType.Int),
            new VantageVariableDefinition("THSW Day High", 95, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("THSW Time of Day High", 97, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("THSW Month High", 99, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("THSW Year High", 101, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Solar Radiation Day High [W/m]", 103, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Solar Radiation Time of Day High", 105, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Solar Radiation Month High [W/m]", 107, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Solar Radiation Year High [W/m]", 109, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("UV Day High", 111, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("UV Time of Day High", 112, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("UV Month High", 114, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("UV Year High", 115, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Rain Rate Day High [0.2 mm]", 116, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Rain Rate Time of Day High", 118, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Rain Rate Hour High [0.2 mm]", 120, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Rain Rate Month High [0.2 mm]", 122, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Rain Rate Year High [0.2 mm]", 124, 2, VantageConversion.None, VantageDataType.Int)
		};

        /// <summary>
        /// After the placeholder, this table starts at offset 7, not 1, and no row covers offsets 1
        /// through 6. From there the rows are back to back up to "Time of Sunset" at 93 with length
        /// 2, ending at 95. Runs of single-length rows sit side by side: seven extra temperatures
        /// at 18–24, four soil temperatures at 25–28 and four leaf temperatures at 29–32, all
        /// tagged TemperatureExtra. Two alarm rows are wider, with length 8 at 74–81 and length 4
        /// at 82–85. As a trace, Rain Rate starts at 41 with length 2, so UV starts at 43 and Solar
        /// Radiation at 44.
        /// </summary>
        public static readonly VantageVariableDefinition[] LOOP = new VantageVariableDefinition[] 
		{
            new VantageVariableDefinition("User defined", 0, 0, VantageConversion.None, VantageDataType.String),
            new VantageVariableDefinition("Barometr [hPa]", 7, 2, VantageConversion.Barometer, VantageDataType.String),
            new VantageVariableDefinition("Inside Temperature [°C]", 9, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Inside Humidity [%]", 11, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Outside Temperature [°C]", 12, 2, VantageConversion.Temperature, VantageDataType.String),
            new VantageVariableDefinition("Wind Speed [km/h]", 14, 1, VantageConversion.WindSpeed, VantageDataType.Int),
            new VantageVariableDefinition("Wind Speed 10 Min. Avg. [km/h]", 15, 1, VantageConversion.WindSpeed, VantageDataType.Int),
            new VantageVariableDefinition("Wind Direction [°]", 16, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 1 [°C]", 18, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 2 [°C]", 19, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 3 [°C]", 20, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 4 [°C]", 21, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 5 [°C]", 22, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 6 [°C]", 23, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temperature 7 [°C]", 24, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Soil Temperature 1 [°C]", 25, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Soil Temperature 2 [°C]", 26, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Soil Temperature 3 [°C]", 27, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Soil Temperature 4 [°C]", 28, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Temperature 1 [°C]", 29, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Temperature 2 [°C]", 30, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Temperature 3 [°C]", 31, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Temperature 4 [°C]", 32, 1, VantageConversion.TemperatureExtra, VantageDataType.Int),
            new VantageVariableDefinition("Outside Humidity [%]", 33, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 1 [%]", 34, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 2 [%]", 35, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 3 [%]", 36, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 4 [%]", 37, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 5 [%]", 38, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 6 [%]", 39, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Humidity 7 [%]", 40, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Rain Rate [0.2 mm]", 41, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("UV", 43, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Solar Radiation [W/m]", 44, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Storm Rain [0.02 mm]", 46, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Start date of current storm", 48, 2, VantageConversion.None, VantageDataType.Int) ,
            new VantageVariableDefinition("Day Rain [0.2 mm]", 50, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Month Rain [0.2 mm]", 52, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Year Rain [0.2 mm]", 54, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Day ET [0.001 in]", 56, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Month ET [0.01 in]", 58, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Year ET [0.01 in]", 60, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Soil Moisture 1 [cbar]", 62, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Soil Moisture 2 [cbar]", 63, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Soil Moisture 3 [cbar]", 64, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Soil Moisture 4 [cbar]", 65, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Wetnesses 1", 66, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Wetnesses 2", 67, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Wetnesses 3", 68, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Leaf Wetnesses 4", 69, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Inside Alarms", 70, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Rain Alarms", 71, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Outside Alarms", 72, 2, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Extra Temp/Hum Alarms", 74, 8, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Soil & Leaf Alarms", 82, 4, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Transmitter Battery Status", 86, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Console Battery Voltage [V]", 87, 2, VantageConversion.Console, VantageDataType.Int),
            new VantageVariableDefinition("Forecast Icons", 89, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Forecast Rule number", 90, 1, VantageConversion.None, VantageDataType.Int),
            new VantageVariableDefinition("Time of Sunrise", 91, 2, VantageConversion.TimeOfDay, VantageDataType.Int),
            new VantageVariableDefinition("Time of Sunset", 93, 2, VantageConversion.TimeOfDay, VantageDataType.Int)
		};
        #endregion
    }
}
