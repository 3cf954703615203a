/*
 * Pairs a method's name with its prototype and, once set, its implementing ExecSection. Metadata
 * comes from that ExecSection, or is Virtual while none is set. MethodPrototypeSection differs
 * from its base only in which magic-token bit reports a flag field.
 */
namespace RALROVO.SharkPLC.ImageParser
{
    public class MethodDescriptor
    {
        public readonly string Name;

        public readonly FunctionPrototypeSection Prototype;

        public ExecSection Exec { get; internal set; }

        public Metadata Metadata
        {
            get
            {
                if (Exec != null)
                    return Exec.Metadata;
                else
                    return Metadata.Virtual;
            }
        }

        internal MethodDescriptor( string name, FunctionPrototypeSection prototype, ExecSection exec )
        {
            Name = name;
            Prototype = prototype;
            Exec = exec;
        }
    }

    public class MethodPrototypeSection : FunctionPrototypeSection
    {
        internal override bool IsFlagPresent
        {
            get { return (MagicToken & (1 << 5)) != 0; }
        }
    }
}
