namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
    /// <summary>
    /// Written from its one caller, <see cref="VariableManager"/>, which is exported under this contract
    /// besides its own (<c>[Export(typeof(IExportable))]</c>); nothing imports it and no member of it is called.
    /// Its namespace is not told: it stands in its caller's.
    /// </summary>
    public interface IExportable
    {
    }
}
