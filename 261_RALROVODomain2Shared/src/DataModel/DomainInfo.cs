namespace RALROVO.Domain2.Shared.DataModel
{
    /// <summary>
    /// Written from 366's StoreData.ApiReads readers (nothing calls them), which parse a home domain's type by
    /// name; no caller names a type, so the one member is chosen.
    /// </summary>
    public class DomainInfo
    {
        public enum DomainType
        {
            STANDARD,
        }
    }
}
