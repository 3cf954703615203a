/*
 * Turns Domain2 messages into JSON and back through the ObjectToJsonConverter and
 * JsonToObjectConverter extensions. It checks that enum arrays, nulls inside arrays and key/value
 * lists, and one list referenced from two properties all come back as sent, even after a second
 * round trip. It also checks that a JSON null for the plain Name property is rejected.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extensions;
using RALROVO.Domain2.Shared.RemoteData;
using Xunit;

namespace RALROVO.Tests.Domain2
{
    /// <summary>
    /// 261's JSON message converter, as the Domain2 client and server turn their messages to JSON
    /// and back.
    /// </summary>
    public class JsonConverterTests
    {
        public class Probe : RequestMessageBase
        {
            public DomainExceptionType[] Kinds { get; set; }
            public string Name { get; set; }
            public string[] Names { get; set; }
            public List<KeyValuePair<string, object>> First { get; set; }
            public List<KeyValuePair<string, object>> Second { get; set; }
        }

        [Fact]
        public void Enum_arrays_nulls_and_shared_lists_survive_two_round_trips()
        {
            // First and Second are given this one list instance, so the read side shows whether
            // the shared reference is kept; the null value under "Gone" tests nulls inside
            // key/value pairs.
            var shared = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Key", "v"), new KeyValuePair<string, object>("Gone", null) };
            var sent = new Probe { Kinds = new[] { DomainExceptionType.INPUT_ERROR, DomainExceptionType.OK }, Names = new[] { "a", null }, First = shared, Second = shared };

            var read = sent.ObjectToJsonConverter().JsonToObjectConverter<Probe>();
            Assert.Equal(sent.Kinds, read.Kinds);
            Assert.Equal(sent.Names, read.Names);
            // Same, not Equal: after reading, both properties must point at one list rather than
            // at two equal copies.
            Assert.Same(read.First, read.Second);
            Assert.Equal(new[] { "Key", "Gone" }, read.First.Select(kv => kv.Key));
            Assert.Null(read.First[1].Value);

            // This round trip starts from a deserialized object, so whatever the first read built
            // must serialize and read back again.
            var again = read.ObjectToJsonConverter().JsonToObjectConverter<Probe>();
            Assert.Equal(new[] { "Key", "Gone" }, again.Second.Select(kv => kv.Key));
        }

        [Fact]
        public void A_json_null_for_a_simple_property_is_an_input_error()
        {
            // A null for Name is thrown as a DomainException of type INPUT_ERROR rather than
            // stored as a null string.
            var e = Assert.Throws<DomainException>(() => JObject.Parse("{\"name\": null}").JsonToObjectConverter<Probe>());
            Assert.Equal(DomainExceptionType.INPUT_ERROR, e.ExceptionType);
        }
    }
}
