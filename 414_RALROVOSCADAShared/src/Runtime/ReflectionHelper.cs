/*
 * Returns the serialization name that a member's DataMember attribute declares, found by
 * reflection. It throws rather than fall back to the member's own name.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.Runtime
{
    /// <summary>
    /// Pomocník pro práci s reflexí.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Vrací jméno serializace daného elementu/proměnné jako hodnota atributu DataMemberAttribute.
        /// </summary>
        /// <param name="type">Typ, ve kterém je element/proměnná deklaravána.</param>
        /// <param name="memberName">Jméno elementu/proměnné.</param>
        /// <returns></returns>
        public static string GetSerializationName(Type type, string memberName)
        {
            // A null type, or a null, empty or whitespace member name, throws
            // ArgumentNullException.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrWhiteSpace(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            // GetMember with default binding searches public instance and static members.
            // Overloaded methods return several matches and so hit the ambiguity error below.
            var members = type.GetMember(memberName);
            if (members == null || members.Length == 0)
            {
                throw new Exception($"Member '{memberName}' not found in type '{type.FullName}'.");
            }
            if (members.Length > 1)
            {
                throw new Exception($"Ambiguous member '{memberName}' found in type '{type.FullName}'.");
            }
            // The attribute's Name is returned as set; for example, [DataMember(Name = "dpId")] on
            // DpId gives "dpId". A DataMember without Name gives null, not the member name.
            var attr = members[0].GetCustomAttribute(typeof(DataMemberAttribute));
            if (attr != null)
            {
                return ((DataMemberAttribute)attr).Name;
            }
            throw new Exception($"Missing DataMember attribute for member '{memberName}' of type '{type.FullName}'.");
        }
    }
}
