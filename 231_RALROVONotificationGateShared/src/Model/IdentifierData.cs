/*
 * Stores an identifier within a group together with its validity end. Copy returns a shallow
 * memberwise clone.
 */
namespace RALROVO.NotificationGate.Shared.Model
{
    using System;

    public class IdentifierData
    {
        public uint Id { get; set; }
        public string Group { get; set; }
        public string Identifier { get; set; }
        public DateTime ValidTo { get; set; }

        public IdentifierData Copy()
        {
            return (IdentifierData) MemberwiseClone();
        }
    }
}
