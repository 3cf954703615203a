using System;
using System.IO;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.NetDriver.DaikinITc;
using RALROVO.SharkPLC.NetDriver.Shared;
using Xunit;

namespace RALROVO.Tests.SharkPlc
{
    /// <summary>
    /// Frames of the net-driver protocol (242) and the Daikin ITC status frame (238).
    /// </summary>
    public class NetDriverFrameTests
    {
        // Two frames that arrive in one read are read one after the other.
        [Fact]
        public void Frames_sent_back_to_back_are_read_one_by_one()
        {
            var stream = new MemoryStream(new byte[] { 0, 0x10, 0, 0, 0, 1, 7, 0, 0x12, 0, 0, 0, 0 });
            var buffer = new byte[64];

            var first = stream.ReadFrame(buffer).AsTask().Result;
            Assert.Equal(Function.GetStatus, first.Function);
            Assert.Equal(7, first.Payload[0]);
            Assert.Equal(Function.StopAndUnloadImage, stream.ReadFrame(buffer).AsTask().Result.Function);
        }

        // Writing the filter sign marks its field (bit 7) as set.
        [Fact]
        public void Filter_sign_write_sets_its_flag()
        {
            var frame = new byte[24];
            var value = new ValueWithSerializationInfo(StTargetType.Byte, 0, 0) { ByteValue = 1 };

            ItcDriver.WriteVariableToSetStatusFrame(frame, ItcStatusKind.FilterSign, value);

            Assert.Equal(1, frame[22]);
            Assert.Equal(0x80, frame[4]);
        }

        // The enable/disable temperature point has the 32-bit type the driver reads it as.
        [Fact]
        public void Enable_disable_temperature_point_is_udint()
        {
            Assert.Equal(StTargetType.Udint, ItcHelpers.GetStType(ItcStatusKind.EnableDisableTemperature));
        }
    }
}
