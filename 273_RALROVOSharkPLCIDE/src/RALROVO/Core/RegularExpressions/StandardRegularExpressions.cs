using System.Text.RegularExpressions;

namespace RALROVO.Core.RegularExpressions
{
    /// <summary>
    /// Written from its one caller (the licensing dialog's e-mail check); no part declares it.
    /// The e-mail pattern is the one the Domain2 store checks mail addresses with (267 StoreRules.CheckMailValidity).
    /// </summary>
    public static class StandardRegularExpressions
    {
        // A compiled Regex instance may be used from several threads at once.
        private static readonly Regex s_MailAddress = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$", RegexOptions.Compiled);

        public static bool CheckMailAddress_ThreadSafe(string address)
        {
            return address != null && s_MailAddress.IsMatch(address);
        }
    }
}
