using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RALROVO.JalmeDor.RT2Com.Shared;
using Xunit;

namespace RALROVO.Tests.Drivers
{
    /// <summary>
    /// The S-Bus time program coder of 272's RT2Com drivers, called in the plug-in the SCADA server
    /// loads from plugins/Drivers. (The RcLink and SSCP coders read through ParsingHelpers, whose
    /// licence check refuses here.) Also 293's placing of a value into a write telegram, which the drivers share.
    /// </summary>
    public class Rt2ComBasicPackTests
    {
        static BasicTpgValueItem Item(int day, int hours, short value) =>
            new BasicTpgValueItem { StartTime = new TimeSpan(day, hours, 0, 0), Int16Value = value, Float32Value = value, BoolValue = value > 0 };

        [Fact]
        public void Sbus_four_transition_program_ending_on_an_on_point_is_written()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "plugins", "Drivers")))
                dir = dir.Parent;
            var pack = Assembly.LoadFrom(Path.Combine(dir.FullName, "plugins", "Drivers", "RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.dll"));
            var parser = pack.GetType("RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus.SbusParser", true);
            var fourTransitions = Enum.Parse(pack.GetType("RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus.SbusDataType", true), "TPG_FourTransitionsPerDay");
            var buffer = new byte[112];

            parser.GetMethod("PrepareTpgData").Invoke(null, new object[] { fourTransitions,
                new BasicTpgValue { WeekItems = new[] { Item(0, 6, 1), Item(0, 18, 0), Item(1, 6, 1) } }, buffer, 0 });

            // Monday's pair 06:00-18:00 is written as 600 and 1800.
            Assert.Equal(new byte[] { 0x02, 0x58, 0x07, 0x08 }, buffer.Take(4));
        }

        [Fact]
        public void Negative_SInt8_value_is_placed_for_a_write()
        {
            var parameters = new IOBinaryParsingBaseParameters(IOBinaryParsingBaseParameters.VariableType.SInt8, 0, 0, null);
            var buffer = new byte[1];
            int offset = 0;
            Assert.True(parameters.PlaceValueToBuffer(buffer, ref offset, -5));
            Assert.Equal(0xFB, buffer[0]);
        }
    }
}
