using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
    /// <summary>
    /// Marks a member of an occurrence contract as one its JSON form carries; nothing here reads the
    /// mark (the occurrences are written through IRalrovoSerializable).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RALROVO_JsonSerializableAttribute : Attribute
    {
    }
}
