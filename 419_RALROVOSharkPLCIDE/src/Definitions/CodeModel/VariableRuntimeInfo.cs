/*
 * Describes one segment of a controller variable's value by byte offset, length and depth within
 * the root variable's type, and maps that segment back to source terms. ResolvePath and
 * ResolveVariableModel walk the same route down from the root type. At each step they enter the
 * class or struct field covering the offset, the array element containing it, or a class's base
 * class, until offset, size and depth all match. ResolvePath builds a readable path along the way,
 * while ResolveVariableModel follows the matching child VariableModels. Stack value models are
 * cached per task for each segment.
 */
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    [System.Diagnostics.DebuggerDisplay("[{Offset}:{Length}|{Depth}] {DebugPath} = {Value}")]
    public class VariableRuntimeInfo : CommunicationValueSegmentBase<VariableValueNode, VariableRuntimeInfo>, IEquatable<VariableRuntimeInfo>
    {
        public VariableRuntimeInfo(VariableValueNode owner, int offset, RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition type, int depth, int valueIndex)
            : base(owner, offset, type, depth, valueIndex)
        {
        }

        /// <summary>
        /// InvalidValue re-exposes the image parser's invalid marker, while NoValue is plain null
        /// and stays distinct from it.
        /// </summary>
        public static readonly RALROVO.SharkPLC.ImageParser.Value InvalidValue = RALROVO.SharkPLC.ImageParser.Value.InvalidValue;
        public static readonly RALROVO.SharkPLC.ImageParser.Value NoValue = null;

        public string DebugPath { get { return ResolvePath(); } }

        /// <summary>
        /// Keyed by task number. Entries are created on demand and kept as long as this segment
        /// lives.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<int, ValueModel> m_StackValues = new System.Collections.Concurrent.ConcurrentDictionary<int, ValueModel>();

        /// <summary>
        /// (337's watches): the variable's value on the stack of a task (a function's or method's
        /// variable lives there), one value model per task, made on first use.
        /// </summary>
        public ValueModel GetStackValue(int taskNumber)
        {
            // Under contention GetOrAdd may run the factory more than once, but only one model per
            // task is stored and handed to every caller. The model binds the owner's controller to
            // this segment's variable model, which may be null.
            return m_StackValues.GetOrAdd(taskNumber, _ => new ValueModel(Owner.ControllerRef.Element, ResolveVariableModel()));
        }

        private bool m_IsWriteProcess;

        public bool IsWriteProcess
        {
            get { return m_IsWriteProcess; }
            set { m_IsWriteProcess = value; }
        }

        /// <summary>
        /// Worked example: root type is a struct with field a at offset 0 of size 4 and field b at
        /// offset 4 of size 2, and the segment has offset 4, length 2, depth 1. Step 0 finds b
        /// covering offset 4, appends ".b" and sets the accumulated offset to 4. Step 1 then
        /// matches offset, size and depth, giving "root.b".
        /// </summary>
        public string ResolvePath()
        {
            var sb = new StringBuilder();

            // The root segment is named by the source's name alone.
            var rootName = Owner.Source.GetNameIdentifier();
            var root = Owner.RootSegment;
            if (ReferenceEquals(this, root)) return rootName.Value;

            sb.Append(rootName.Value);


            RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition t = Owner.Source.Type;
            var ofs = Offset;
            var length = Length;
            var depth = Depth;

            int accoffset = 0;
            for (int i = 0; ; ++i)
            {
                // Depth breaks the tie when a nested member starts at the same offset and has the
                // same size as its container. The walk must take at least depth steps before it
                // can stop.
                if (ofs == accoffset && length == t.Size && i >= depth) break;


                RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition nextType = null;
                IEnumerable<RALROVO.SharkPLC.ImageParser.TypeModel.FieldRecord> fields = null;

                {
                    var classType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IClassTypeDefinition;
                    if (classType != null)
                    {
                        fields = classType.Fields;
                    }
                    else
                    {
                        var structType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IStructTypeDefinition;
                        if (structType != null)
                        {
                            fields = structType.Fields;
                        }
                        else
                        {
                            var arrayType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IArrayTypeDefinition;
                            if (arrayType != null)
                            {
                                nextType = arrayType.ElementType;

                                // Integer division picks the element containing the offset, and
                                // the printed index is shifted by LowIndex. With element size 4,
                                // remaining offset 13 and LowIndex 1, element 3 is entered and
                                // "[4]" is appended.
                                var elementStart = (ofs - accoffset) / nextType.Size;
                                accoffset += elementStart * nextType.Size;
                                int elementIndex = elementStart + arrayType.LowIndex;

                                sb.Append('[');
                                sb.Append(elementIndex);
                                sb.Append(']');
                            }
                        }
                    }
                }


                if (fields != null)
                {
                    foreach (var f in fields)
                    {
                        // Takes the first field whose byte range, shifted by the accumulated
                        // offset, contains the segment offset.
                        if (accoffset + f.Offset <= ofs && accoffset + f.Offset + f.Type.Size > ofs)
                        {
                            sb.Append('.');
                            sb.Append(f.Name);
                            nextType = f.Type;
                            accoffset += f.Offset;
                            break;
                        }
                    }
                }

                // If no field covers the offset in a class, the walk moves into the base class at
                // the same accumulated offset.
                if (nextType == null)
                {
                    var classType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IClassTypeDefinition;
                    if (classType != null)
                    {
                        nextType = classType.BaseClass;
                        sb.Append(".base");
                    }
                }

                t = nextType;
                // A type that is neither class, struct nor array ends the walk, and the path built
                // so far is returned.
                if (t == null) break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Follows the same route as ResolvePath through the variable-model tree. It returns the
        /// root model for the root segment, returns early if the root model or type is missing, and
        /// returns null once any step has no matching child.
        /// </summary>
        public VariableModel ResolveVariableModel()
        {
            var rootImg = Owner.Source;
            RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition t = rootImg.Type;

            var result = VariableManager.Current.Get(NameHelper.GetModuleName(rootImg), rootImg.GetFullNameIdentifier());
            var root = Owner.RootSegment;
            if (ReferenceEquals(this, root)) return result;
            if (result == null || t == null) return result;


            var ofs = Offset;
            var length = Length;
            var depth = Depth;

            int accoffset = 0;
            for (int i = 0; ; ++i)
            {
                if (ofs == accoffset && length == t.Size && i >= depth) break;


                RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition nextType = null;
                VariableModel nextVariableModel = null;
                IEnumerable<RALROVO.SharkPLC.ImageParser.TypeModel.FieldRecord> fields = null;

                {
                    var classType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IClassTypeDefinition;
                    if (classType != null)
                    {
                        fields = classType.Fields;
                    }
                    else
                    {
                        var structType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IStructTypeDefinition;
                        if (structType != null)
                        {
                            fields = structType.Fields;
                        }
                        else
                        {
                            var arrayType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IArrayTypeDefinition;
                            if (arrayType != null)
                            {
                                nextType = arrayType.ElementType;

                                var elementStart = (ofs - accoffset) / nextType.Size;
                                accoffset += elementStart * nextType.Size;
                                // The array item is looked up by zero-based position, without
                                // LowIndex.
                                nextVariableModel = VariableManager.Current.FindArrayItem(result, elementStart);
                            }
                        }
                    }
                }

                if (fields != null)
                {
                    foreach (var f in fields)
                    {
                        if (accoffset + f.Offset <= ofs && accoffset + f.Offset + f.Type.Size > ofs)
                        {
                            // The child is matched by field name, ignoring case. If no child
                            // matches, nextVariableModel stays null and the walk ends with null.
                            foreach (VariableModel item in result.Children)
                            {
                                var fr = item.Role as VariableModel.FieldRole;
                                if (fr != null)
                                {
                                    if (string.Equals(f.Name, fr.FieldName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        nextVariableModel = item;
                                        break;
                                    }
                                }
                            }

                            nextType = f.Type;
                            accoffset += f.Offset;
                            break;
                        }
                    }
                }

                if (nextType == null)
                {
                    var classType = t as RALROVO.SharkPLC.ImageParser.TypeModel.IClassTypeDefinition;
                    if (classType != null)
                    {
                        nextType = classType.BaseClass;

                        // The base class is represented by the first child that has a base-class
                        // role.
                        foreach (VariableModel item in result.Children)
                        {
                            var car = item.Role as VariableModel.BaseClassRole;
                            if (car != null)
                            {
                                nextVariableModel = item;
                                break;
                            }
                        }
                    }
                }

                // The walk stops as soon as either the model or the type runs out.
                result = nextVariableModel;
                if (result == null) break;
                t = nextType;
                if (t == null) break;
            }

            return result;
        }

        /// <summary>
        /// Equality is object identity only.
        /// </summary>
        public bool Equals(VariableRuntimeInfo other)
        {
            return (object)other == this;
        }
    }
}
