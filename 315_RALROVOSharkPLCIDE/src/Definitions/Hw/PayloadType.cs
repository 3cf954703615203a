/*
 * Names four payload kinds: XML template, JSON template, raw and state mapping.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum PayloadType { XmlTemplate, JsonTemplate, Raw, StateMapping }
}
