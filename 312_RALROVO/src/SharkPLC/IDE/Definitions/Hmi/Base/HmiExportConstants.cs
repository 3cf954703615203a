using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// The links the HMI exports derive from a linked time program (TPG) or alarm point: its members by name,
    /// below the same device or variable link. The TPG's value and exceptions members are those 282's TPG type
    /// descriptors look up; the alarm point's state is the member 262's default generators link.
    /// </summary>
    public static class HmiExportConstants
    {
        public const string TpgValueMember = "TpgValue";
        public const string TpgOutMember = "Out";
        public const string TpgDefaultValueMember = "DefaultValue";
        public const string TpgExceptionsMember = "Exceptions";
        public const string AlarmPointStateMember = "State";

        public static IEnumerable<HmiLinkBase> CreateTpgValueVariableLinks(HmiLinkBase tpgLink) => MemberLinks(tpgLink, TpgValueMember);

        public static IEnumerable<HmiLinkBase> CreateTpgOutVariableLinks(HmiLinkBase tpgLink) => MemberLinks(tpgLink, TpgOutMember);

        public static IEnumerable<HmiLinkBase> CreateTpgDefaultValueVariableLinks(HmiLinkBase tpgLink) => MemberLinks(tpgLink, TpgDefaultValueMember);

        /// <summary>Null where the link gives no member path (no link, or not a variable or device link).</summary>
        public static HmiLinkBase CreateTpgExceptionsVariablePath(HmiLinkBase tpgLink) => MemberLink(tpgLink, TpgExceptionsMember);

        public static HmiLinkBase CreateAlarmPointStateVariablePath(HmiLinkBase alarmPointLink) => MemberLink(alarmPointLink, AlarmPointStateMember);

        private static IEnumerable<HmiLinkBase> MemberLinks(HmiLinkBase link, string member)
        {
            var memberLink = MemberLink(link, member);
            return memberLink != null ? new[] { memberLink } : new HmiLinkBase[0];
        }

        private static HmiLinkBase MemberLink(HmiLinkBase link, string member)
        {
            return LinkHelpers.TryCreateRelativeVariableLink(link, new[] { member }, out var memberLink) ? memberLink : null;
        }
    }
}
