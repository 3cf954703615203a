/*
 * Request and response bodies for obtaining an identifier for a group, valid until a given time,
 * and for removing one by group and identifier. The removal reply is empty.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    using System;

    public class GetIdentifierRequest
    {
        public int IdentifierType { get; set; }
        public string Group { get; set; }
        public DateTime ValidTo { get; set; }
    }

    public class GetIdentifierResponse
    {
        public string Identifier { get; set; }
    }

    public class RemoveIdentifierRequest
    {
        public string Group { get; set; }
        public string Identifier { get; set; }
    }

    public class RemoveIdentifierResponse
    {
    }
}
