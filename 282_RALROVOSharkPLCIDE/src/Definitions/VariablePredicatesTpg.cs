namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// (written from its callers): the names the TPG and alarm variable predicates' keys end in
    /// (VariablePredicatesValueEditorsBase builds its keys with nameof of these; 262 and the metadata
    /// attributes name the keys as strings). Each member is its key.
    /// </summary>
    public static class VariablePredicatesTpg
    {
        public const string BoolTpgType = VariablePredicatesValueEditorsBase.BoolTpgTypeKey;
        public const string RealTpgType = VariablePredicatesValueEditorsBase.RealTpgTypeKey;
        public const string IntegerType = VariablePredicatesValueEditorsBase.IntTpgTypeKey;
        public const string AnyTpgType = VariablePredicatesValueEditorsBase.AnyTpgTypeKey;
    }

    /// <summary>
    /// As <see cref="VariablePredicatesTpg"/>, the alarm predicate's key.
    /// </summary>
    public static class VariablePredicatesAlarm
    {
        public const string AlarmType = VariablePredicatesValueEditorsBase.AlarmTypeKey;
    }
}
