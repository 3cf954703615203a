/*
 * Defines the syntax tree node classes for parsed Shark source: compilation units, namespaces,
 * configurations, using directives, named type definitions and the kinds of type specification.
 * Every class derives from STNode. Each node is built from a token type and, for some, a name,
 * import path, target type, element list or length, which is stored at construction and not
 * changed afterwards. Nested parts are not stored in fields but read back from the node's children
 * by type through GetChild and GetChildren. These parts are a definition's specification, an
 * initial value, structure fields, array index ranges and a subrange bound, so they reflect
 * whatever children the parser attached.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.Compiler.Backend;

namespace RALROVO.SharkPLC.Compiler.Ast
{
    /// <summary>
    /// Compilation unit node.
    /// </summary>
	public class CompilationUnitNode : STNode
    {
        /// <summary>
        /// Overrides the base metadata store with a dictionary owned by this node instance,
        /// preallocated for 1000 entries.
        /// </summary>
        protected internal override Dictionary<object, object> MetadataDictionary { get { return m_MetadataDictionary; } }
        private Dictionary<object, object> m_MetadataDictionary = new Dictionary<object, object>(1000);
        public CompilationUnitNode() : base(17) { }
        /// <summary>
        /// The ttype argument is not used; chaining to this() always gives token type 17.
        /// </summary>
        public CompilationUnitNode(int ttype) :
            this()
        {
        }
    }
    /// <summary>
    /// Name space node.
    /// </summary>
    public class NamespaceNode : STNode
    {
        /// <summary>
        /// Name of the node.
        /// </summary>
        public string Name { get { return m_Name; } }

        /// <summary>
        /// True when no name was given, because m_Name starts as string.Empty; passing null to the
        /// two-argument constructor gives false.
        /// </summary>
        public bool IsDefault { get { return Name == string.Empty; } }
        public NamespaceNode(int ttype, string name)
            : this(ttype)
        {
            m_Name = name;
        }
        private string m_Name = string.Empty;
        public NamespaceNode(int ttype) : base(ttype)
        {
        }

        public NamespaceNode(int ttype, IToken t) : base(ttype, t)
        {
        }
    }
    /// <summary>
    /// Configuration LED node.
    /// </summary>
    public class ConfigurationLEDNode : STNode
    {
        public ConfigurationLEDNode() : base(18) { }
        /// <summary>
        /// As with CompilationUnitNode, ttype is ignored and the token type is always 18.
        /// </summary>
        public ConfigurationLEDNode(int ttype) :
            this()
        {
        }

    }
    /// <summary>
    /// Using node.
    /// </summary>
    public class UsingNode : STNode
    {
        public readonly string[] Imported;
        /// <summary>
        /// ttype is ignored and the token type is always 168; the imported array is kept by
        /// reference, so later changes to it by the caller show here.
        /// </summary>
        public UsingNode(int ttype, string[] imported) :
            this()
        {
            Imported = imported;
        }
        public UsingNode() : base(168) { }
    }
    /// <summary>
    /// Named type definition: the name is held in a field, while the specification is read from the
    /// node's children, so TypeSpec depends on the parser attaching a TypeSpecNode child.
    /// </summary>
    public class TypeLED : STNode
    {
        /// <summary>
        /// Name of the object variable.
        /// </summary>
        public string Name { get { return m_Name; } }
        /// <summary>
        /// Type specification.
        /// </summary>
        public TypeSpecNode TypeSpec { get { return this.GetChild<TypeSpecNode>(); } }
        /// <summary>
        /// Creates a type definition.
        /// </summary>
        /// <param name="ttype"></param>
        /// <param name="name"></param>
        public TypeLED(int ttype, string name) : this()
        {
            m_Name = name;
        }
        private string m_Name = string.Empty;
        /// <summary>
        /// Fixes token type 162; the named constructor chains here and ignores its own ttype.
        /// </summary>
        public TypeLED() : base(162) { }
    }    
    /// <summary>
    /// Type specification node base class.
    /// </summary>
    public class TypeSpecNode : STNode
    {
        /// <summary>
        /// Optional initial value to be used for given type by default.
        /// </summary>
        public InitialValueNode InitVal { get { return this.GetChild<InitialValueNode>(); } }
        public TypeSpecNode(int ttype) : base(ttype)
        {
        }
        public TypeSpecNode(int ttype, IToken t) : base(ttype, t)
        {
        }
    }
    /// <summary>
    /// Structure type specification node.
    /// </summary>
    public class StructureTypeSpecNode : TypeSpecNode
    {
        /// <summary>
        /// All fields in the node.
        /// </summary>
        public IEnumerable<StructureFieldSpecNode> Fields { get { return this.GetChildren<StructureFieldSpecNode>(); } }
        public StructureTypeSpecNode(int ttype) : base(ttype)
        {
        }
        public StructureTypeSpecNode(int ttype, IToken t) : base(ttype, t)
        {
        }
    }
    /// <summary>
    /// Structure field full specification node.
    /// </summary>
    public class StructureFieldSpecNode : STNode
    {
        /// <summary>
        /// Name of the structure field.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Type specification associated with the field.
        /// </summary>
        public TypeSpecNode TypeSpec { get { return this.GetChild<TypeSpecNode>(); } }
        public StructureFieldSpecNode(int ttype, string name) : base(ttype)
        {
            Name = name;
        }
    }

    public class PointerTypeSpecNode : TypeSpecNode
    {
        public readonly string[] TargetType;
        public PointerTypeSpecNode(int ttype, string[] targettype) : base(ttype)
        {
            TargetType = targettype;
        }
    }

    public class ReferenceTypeSpecNode : TypeSpecNode
    {
        public readonly string[] TargetType;
        public ReferenceTypeSpecNode(int ttype, string[] targettype) : base(ttype)
        {
            TargetType = targettype;
        }
    }

    public class ArrayTypeSpecNode : TypeSpecNode
    {

        public readonly string[] TargetType;
        /// <summary>
        /// Holds one SubrangeNode child per index range, enumerated in child order.
        /// </summary>
        public IEnumerable<SubrangeNode> Indexes{ get { return this.GetChildren<SubrangeNode>(); } }
        public ArrayTypeSpecNode( int ttype, string[] targettype) : base(ttype)
        {
            TargetType = targettype;
        }
        
    }

    public class EnumeratedTypeSpecNode : TypeSpecNode
    {
        public readonly IList<string> Elements;
        public EnumeratedTypeSpecNode(int ttype, IList<string> elems) : base(ttype)
        {
            Elements = elems;
        }
    }

    public class StringTypeSpecNode : TypeSpecNode
    {
        /// <summary>
        /// Stored exactly as passed; no range check is made here.
        /// </summary>
        public readonly int Len;
        public StringTypeSpecNode(int ttype, int len) : base(ttype)
        {
            Len = len;
        }
    }

    public class SubrangeTypeSpecNode : TypeSpecNode {

        public readonly string[] BaseType;
        /// <summary>
        /// The bounds come from a SubrangeNode child, while the base type name is kept in BaseType.
        /// </summary>
        public SubrangeNode Range { get { return this.GetChild<SubrangeNode>(); } }
        public SubrangeTypeSpecNode(int ttype, string[] basetype) : base(ttype)
        {
            BaseType = basetype;
        }

    }
}
