using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RALROVO.NotificationLibrary.Shared.Persistence;
using RALROVO.NotificationLibrary.Shared.Prototype;
using Xunit;

namespace RALROVO.Tests.AlarmServer
{
    public class NotificationJsonTests
    {
        // The notification library writes its objects by short type name: the binder finds the
        // IJsonType classes in the dlls beside the library (loaded with Assembly.LoadFrom).
        [Fact]
        public void JsonTypes_RoundTripByShortName_OthersAreRefused()
        {
            var prototype = new PrototypeGraph { PrototypeId = Guid.NewGuid(), PrototypeName = "pump alarm" };
            string json = Json.SerializeCustomObject<object>(prototype);
            Assert.Contains("\"$type\":\"PrototypeGraph\"", json);
            var back = Assert.IsType<PrototypeGraph>(Json.DeserializeCustomObject<object>(json));
            Assert.Equal(prototype.PrototypeId, back.PrototypeId);

            string other = Json.SerializeCustomObject<object>(new List<int> { 1 });
            Assert.Contains("___NotRecognizedType___", other);
            Assert.ThrowsAny<JsonException>(() => Json.DeserializeCustomObject<object>(other));
        }
    }
}
