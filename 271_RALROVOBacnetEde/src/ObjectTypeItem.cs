/*
 * Pairs an unsigned object type code with its display text; both are settable, and ToString prints
 * them with the invariant culture as Code:n, ObjectType:text.
 */
using System.Security.Cryptography;

namespace RALROVO.Bacnet.Ede
{
    public class ObjectTypeItem
    {
        public uint Code { get; set; }

        public string ObjectType { get; set; }

        public ObjectTypeItem(uint code, string objectType)
        {
            this.Code = code;
            this.ObjectType = objectType;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Code:{0}, ObjectType:{1}", this.Code, this.ObjectType);
        }
    }
}
