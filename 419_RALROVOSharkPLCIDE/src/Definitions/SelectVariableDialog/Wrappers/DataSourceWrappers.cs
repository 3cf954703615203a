// WARNING: This file violates the one-class-per-file-rule in the hope that this would improve comprehensibility.

using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Diagnostics;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    /// <summary>
    /// Wraps a NamespaceSection and takes its display name from that section.
    /// </summary>
    [DebuggerDisplay("DS Namespace: {Name} ({NamespaceString})")]
    public class DataSourceNamespaceWrapper : BaseChildWrapper
    {
        private NamespaceSection m_Namespace;

        public NamespaceSection Namespace => m_Namespace;

        public DataSourceNamespaceWrapper(NamespaceSection namespaceSection)
        {
            m_Namespace = namespaceSection;
        }

        override public string Name => Namespace.Name;

        override public string TypeName => GT._("Namespace");
        
        override public string NamespaceString
        {
            get
            {
                // Looks only one level up: the result is the name of the immediate parent
                // namespace, or empty when the parent section is missing or is not a
                // NamespaceSection.
                var ns = Namespace.ParentSection as NamespaceSection;
                return ns?.Name ?? string.Empty;
            }
        }

        override public string FullTypename => GT._("Namespace");
        override public string FieldType => string.Empty;

        override public string ModuleName
        {
            get
            {
                // The walk starts at the parent, not at this namespace, so a namespace that is
                // itself a module reports the enclosing module. For example, in module A holding B
                // holding C, the wrapper for C returns "A". The result is empty if no ancestor is
                // a module.
                NamespaceSection up = m_Namespace.ParentSection as NamespaceSection;
                while (up != null)
                {
                    if (up.IsModule())
                    {
                        return up.Name;
                    }
                    up = up.ParentSection as NamespaceSection;
                }
                return string.Empty;
            }
        }
    }


    /// <summary>
    /// Wraps an ExecSection; FullTypename and FieldType stay empty for programs.
    /// </summary>
    [DebuggerDisplay("DS Program: {Name} ({NamespaceString})")]
    public class DataSourceProgramWrapper : BaseChildWrapper
    {
        private ExecSection m_ExecSection;

        public ExecSection Program => m_ExecSection;

        public DataSourceProgramWrapper(ExecSection execSection)
        {
            m_ExecSection = execSection;
        }

        override public string Name => Program.Name;
        override public string TypeName => GT._("Program");
        override public string NamespaceString
        {
            get
            {
                var ns = Program.ParentSection as NamespaceSection;
                return ns?.Name ?? string.Empty;
            }
        }
        override public string FullTypename => string.Empty;
        override public string FieldType => string.Empty;

        override public string ModuleName
        {
            get
            {
                // Same module search as the namespace wrapper, starting at the program's parent
                // section and stopping at the first module found.
                NamespaceSection up = m_ExecSection.ParentSection as NamespaceSection;
                while (up != null)
                {
                    if (up.IsModule())
                    {
                        return up.Name;
                    }

                    // Iterate up
                    up = up.ParentSection as NamespaceSection;
                }
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Wraps a FieldDescriptor
    /// </summary>
    [DebuggerDisplay("DS Field: {Name} ({TypeName})")]
    public class DataSourceFieldWrapper : BaseChildWrapper, IDialogItemWrapperWithDataSourceVariable
    {
        private string m_FieldName;
        private Metadata Metadata;
        private DataTypeSection m_Type;

        /// <summary>
        /// Copies the descriptor's name, type and metadata into the other constructor.
        /// </summary>
        public DataSourceFieldWrapper(FieldDescriptor field)
            : this(field.Name, field.Type, field.Metadata)
        { }

        public DataSourceFieldWrapper(string fieldName, DataTypeSection type, Metadata meta = Metadata.None)
        {
            m_FieldName = fieldName;
            m_Type = type;
            Metadata = meta;
        }

        override public string Name => m_FieldName;

        override public string NamespaceString
        {
            get
            {
                // Name is relative, so we look for the parent variable wrapper to get full namespace
                if (Parent is DataSourceVariableWrapper)
                {
                    return (Parent as DataSourceVariableWrapper).FullTypename;
                }
                else
                {
                    return Type.Name;
                }
            }
        }
        override public string TypeName => Type.Name;

        /// <summary>
        /// Joins the parts of the type's full name identifier with dots; for example, the parts
        /// "Lib" and "Motor" give "Lib.Motor".
        /// </summary>
        override public string FullTypename => string.Join(".", Type.GetFullNameIdentifier().Value);

        public Variable.Kind Kind
        {
            get
            {
                // The order matters: In together with Out is checked first and gives InOut. In
                // alone gives Input and Out alone gives Output. Temp counts only when neither In
                // nor Out is set, and anything else is Local.
                if (Metadata.HasFlag(Metadata.In) && Metadata.HasFlag(Metadata.Out))
                    return Variable.Kind.InOut;
                else if (Metadata.HasFlag(Metadata.In))
                    return Variable.Kind.Input;
                else if (Metadata.HasFlag(Metadata.Out))
                    return Variable.Kind.Output;
                else if (Metadata.HasFlag(Metadata.Temp))
                    return Variable.Kind.Temporary;
                else
                    return Variable.Kind.Local;
            }
        }
        override public string FieldType
        {
            get
            {
                // Maps Kind to a translated label; any Kind outside the five listed gives an empty
                // string.
                switch (Kind)
                {
                    case Variable.Kind.InOut: return GT._("Input/Output");
                    case Variable.Kind.Input: return GT._("Input");
                    case Variable.Kind.Output: return GT._("Output");
                    case Variable.Kind.Temporary: return GT._("Temporary");
                    case Variable.Kind.Local: return GT._("Local");                        
                    default: return string.Empty;
                }
            }
        }

        override public string ModuleName
        {
            get
            {
                // Walks up through the parent chain, across any number of enclosing fields, to the
                // first variable wrapper and uses its module. The result is empty if the chain
                // never reaches one.
                var up = Parent;
                while (up != null)
                {
                    if (up is DataSourceVariableWrapper)
                    {
                        return (up as DataSourceVariableWrapper).ModuleName;
                    }

                    up = up.Parent;
                }
                return string.Empty;

            }
        }

        // Note: Relying on the fact the the variableWrapper has the fully qualified name in its VariableDescriptors
        // In contrast to VariableWrapper, this class does not cache MemberPath and Suffix in their counterparts since it transcends them.
        public IIdentifier SharkVarId
        {
            get
            {
                // Recurses through enclosing fields until it reaches a variable wrapper, so every
                // nested field shares that variable's identifier. The result is null when there is
                // no parent or when the chain reaches some other wrapper first.
                var parent = Parent;
                if (parent is DataSourceFieldWrapper)
                {
                    return (parent as DataSourceFieldWrapper).SharkVarId;
                }
                else if (parent is DataSourceVariableWrapper)
                {
                    return (parent as DataSourceVariableWrapper).SharkVarId;
                }

                return null;
            }
        }

        public IIdentifier FieldPath
        {
            get
            {
                // The field's own relative name, parsed as one identifier.
                var myNameId = IdentifierHelpers.Parse(Name, true);

                // The path is built recursively from enclosing fields only; the variable part
                // comes from SharkVarId instead. For example, field "Speed" under field "Drive"
                // under a variable gives Drive.Speed.
                var parent = Parent as DataSourceFieldWrapper;
                if (parent != null)
                {
                    var parentPath = parent.FieldPath;
                    if (parentPath != null)
                    {
                        // Both calls get the same two parts; a parent whose type is an
                        // ArraySection selects the object[] overload.
                        if(parent.Type is ArraySection)
                            return CasePreservingCompoundIdentifier.Create(new object[] { parentPath, myNameId }, false);
                        
                        return CasePreservingCompoundIdentifier.Create(new IIdentifier[] { parentPath, myNameId }, false);
                    }
                }

                // Reached for a top-level field, or when the parent's path is null.
                return myNameId;
            }
        }

        public DataTypeSection Type => m_Type;
    }
}
