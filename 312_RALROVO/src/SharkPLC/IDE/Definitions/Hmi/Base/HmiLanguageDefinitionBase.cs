namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Base of the HMI language definitions; its <see cref="Namespace"/> is the XML namespace the
    /// HMI definitions (the gadgets' property inheritance entries) are written in.
    /// </summary>
    public abstract class HmiLanguageDefinitionBase
    {
        public const string Namespace = "http://dev.jalmedor.eu/shark-ide-2";
    }
}
