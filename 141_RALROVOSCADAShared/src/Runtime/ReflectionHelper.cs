/*
 * Looks up the DataMember name of a public member from its C# name, throwing when the member is
 * missing, overloaded or has no such attribute; OffsetAndCountRequest with "ProjectIds" gives
 * "projIds".
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.Runtime
{
    public static class ReflectionHelper
    {
        public static string GetSerializationName(Type type, string memberName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrWhiteSpace(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            // GetMember with no binding flags sees only public members, so a private field counts
            // as not found.
            MemberInfo[] member = type.GetMember(memberName);
            if (member == null || member.Length == 0)
            {
                throw new Exception($"Member '{memberName}' not found in type '{type.FullName}'.");
            }
            if (member.Length > 1)
            {
                throw new Exception($"Ambiguous member '{memberName}' found in type '{type.FullName}'.");
            }
            Attribute customAttribute = member[0].GetCustomAttribute(typeof(DataMemberAttribute));
            if (customAttribute != null)
            {
                // A DataMember attribute without a Name returns null here.
                return ((DataMemberAttribute)customAttribute).Name;
            }
            throw new Exception($"Missing DataMember attribute for member '{memberName}' of type '{type.FullName}'.");
        }
    }
}
