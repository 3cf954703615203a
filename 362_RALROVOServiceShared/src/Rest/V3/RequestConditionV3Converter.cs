using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable CA1707        // Identifiers should not contain underscores

// Nomenclature:
//      scalar ........ int, string, bool, date and time, etc
//      false ......... false
//      others ........ vector, class, yaml elements, other unknown types, ...

namespace RALROVO.Service.Shared.Rest.V3
{
    // https://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_JsonConverter.htm

    // https://docs.microsoft.com/en-us/dotnet/standard/serialization/system-text-json-converters-how-to

    // https://docs.microsoft.com/en-us/dotnet/standard/serialization/system-text-json-migrate-from-newtonsoft-how-to

    // thx to:  https://codingsight.com/inheritance-with-basejsonconverter-using-system-text-json/
}
