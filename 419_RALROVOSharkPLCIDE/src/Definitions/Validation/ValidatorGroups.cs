namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
    /// <summary>
    /// Names of the validator groups (written from its callers, which register property
    /// validators with <c>[PropertyValueValidatorMetadata(type, null, ValidatorGroups.DefaultValidatorGroup)]</c>;
    /// the default key of that attribute and the groups the property grid asks for name the same group).
    /// </summary>
    public static class ValidatorGroups
    {
        public const string DefaultValidatorGroup = "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup";
    }
}
