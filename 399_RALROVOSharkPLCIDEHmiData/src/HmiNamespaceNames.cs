using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>An action of an HMI element (ActionBase), saved with the element.</summary>
    public interface IAction : IRalrovoSerializable
    {
    }

    /// <summary>An evaluator of an HMI element's state (EvaluatorBase), saved with the element.</summary>
    public interface IEvaluator : IRalrovoSerializable
    {
    }

    // The HMI XML namespace (Definitions.XML_NAMESPACE) under the other names the files use.
    public static class NsHmi
    {
        public const string NamespaceName = Definitions.XML_NAMESPACE;
    }

    public static class Namespaces
    {
        public const string shark_hmi = Definitions.XML_NAMESPACE;
    }

    public static class HmiConstants
    {
        public const string XML_NAMESPACE = Definitions.XML_NAMESPACE;
    }

    /// <summary>Element and attribute names of the HMI files.</summary>
    public static class Strings
    {
        public static class XML_ELEMENT
        {
            public const string canvas = "canvas";
        }

        public static class XML_ATTRIBUTE
        {
            public const string width = "width";
            public const string height = "height";
        }
    }
}
