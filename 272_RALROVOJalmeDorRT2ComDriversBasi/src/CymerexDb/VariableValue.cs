using RALROVO.Db.Server.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{

    /// <summary>
    /// struktura hodnoty promene ulozene v interni pameti driveru
    /// </summary>
    internal struct VariableValue
    {
        /// <summary>
        /// priznak chyby na prislusne adrese
        /// </summary>
        internal bool CommError;
        /// <summary>
        /// cast mrakove reprezentace CymerexDbQueryElement.ValueItem,
        /// hodnota promenne obsazena v ramci lokalni vyrovnavaci pameti driveru
        /// v podobne typu dotazu  CYMEREX DB.
        /// </summary>
        internal ValueItem  Value;

    }
}
