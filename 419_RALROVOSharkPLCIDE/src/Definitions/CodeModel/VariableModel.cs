using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// The view model of one variable instance, written from its callers: the roots are the global and
    /// program variables (built by <see cref="Service.VariableManager"/>, kept in its Children); below
    /// them stand the fields, the base-class part, the array elements and the not yet built array
    /// segments, each told apart by its <see cref="Role"/>. The children are built lazily
    /// (<see cref="IsFullyRebuilt"/>) under the manager's per-model <see cref="Lock"/>.
    /// </summary>
    public sealed partial class VariableModel : PropertyChangedNotifierBase, IExposedChangedNotificationMethod
    {
        #region Roles

        /// <summary>What a model stands for within its parent.</summary>
        public abstract class ModelRole
        {
            /// <summary>(371's manual-mode errors): a field's or array element's own name, else null.</summary>
            public virtual string FieldName => null;
        }

        /// <summary>A root: a global or program variable.</summary>
        public sealed class VariableRole : ModelRole
        {
            public Variable Variable { get; set; }
        }

        /// <summary>A field of a structure or function block.</summary>
        public sealed class FieldRole : ModelRole
        {
            public Variable Variable { get; set; }

            public override string FieldName => Variable?.NameIdentifier.Value;
        }

        /// <summary>The part a function block inherits from its super block.</summary>
        public sealed class BaseClassRole : ModelRole
        {
            public Type Type { get; set; }
        }

        /// <summary>One array element; Index is the linear, zero-based element index.</summary>
        public sealed class ArrayElementRole : ModelRole
        {
            public int Index { get; set; }
            public ArrayType ArrayType { get; set; }

            public override string FieldName => GetIndexText(ArrayType, Index);
        }

        /// <summary>The not yet built elements StartIndex..StartIndex+Length-1 of an array.</summary>
        public sealed class ArraySegmentRole : ModelRole
        {
            public int StartIndex { get; set; }
            public int Length { get; set; }
            public ArrayType Type { get; set; }
        }

        #endregion

        /// <summary>The per-model lock slot the variable manager installs its pooled locks into.</summary>
        internal object Lock;

        private readonly ObservableCollectionEx<VariableModel> m_Children = new ObservableCollectionEx<VariableModel>();
        private ModelRole m_Role;

        public static readonly EventDefinition<bool> VariableModelUpdateStarted = CodeModelEvents.VariableModelUpdateStartedEvent;
        public static readonly EventDefinition<bool> VariableModelUpdated = CodeModelEvents.VariableModelUpdatedEvent;

        #region Structure

        public VariableModel Parent { get; private set; }

        public IObservableList<VariableModel> Children => m_Children;

        public int Count => m_Children.Count;

        public VariableModel this[int index] => m_Children[index];

        /// <summary>The field child of that name (case-insensitive), or null.</summary>
        public VariableModel this[ReadOnlySpan<char> fieldName]
        {
            get
            {
                for (int i = 0; i < m_Children.Count; i++)
                {
                    var child = m_Children[i];
                    if (child.Role is FieldRole fr && fr.Variable != null && ((IIdentifier)fr.Variable.NameIdentifier).CanonicalEquals(fieldName))
                        return child;
                }
                return null;
            }
        }

        public VariableModel this[string fieldName] => this[fieldName.AsSpan()];

        public int IndexOf(VariableModel child) => m_Children.IndexOf(child);

        public void AddChild(VariableModel child)
        {
            child.Parent = this;
            m_Children.Add(child);
        }

        public void InsertChild(int index, VariableModel child)
        {
            child.Parent = this;
            m_Children.Insert(index, child);
        }

        public void RemoveAt(int index)
        {
            var child = m_Children[index];
            m_Children.RemoveAt(index);
            child.Parent = null;
        }

        public void Clear()
        {
            for (int i = 0; i < m_Children.Count; i++)
                m_Children[i].Parent = null;
            m_Children.Clear();
        }

        /// <summary>The root (the global or program variable's model) above this one, or this.</summary>
        public VariableModel VariableModelParentOrSelf
        {
            get
            {
                var result = this;
                while (result.Parent != null)
                    result = result.Parent;
                return result;
            }
        }

        /// <summary>The variable of the root above this model (the enclosing global or program variable).</summary>
        public Variable VariableParentOrSelf => VariableModelParentOrSelf.Variable;

        /// <summary>(371's alarm tree): the chain above the model, outermost first, without the model.</summary>
        public static ReadOnlySpan<VariableModel> GetParents(VariableModel model)
        {
            var chain = GetParentsAndSelf(model);
            return chain.IsEmpty ? chain : chain.Slice(0, chain.Length - 1);
        }

        /// <summary>The chain from the root down to the model, root first.</summary>
        public static ReadOnlySpan<VariableModel> GetParentsAndSelf(VariableModel model)
        {
            if (model == null)
                return ReadOnlySpan<VariableModel>.Empty;
            var chain = new List<VariableModel>();
            for (var m = model; m != null; m = m.Parent)
                chain.Add(m);
            chain.Reverse();
            return chain.ToArray();
        }

        /// <summary>
        /// The EN input of the function block instance the model stands for, when it has one.
        /// </summary>
        public static bool TryGetEnValue(VariableModel model, out VariableModel enModel)
        {
            enModel = null;
            if (model == null || !(model.Type is FunctionBlockType))
                return false;
            var children = model.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                var variable = children[i].Variable;
                if (variable != null && variable.IsEnEno && variable.NameIdentifier.Equals(CommonStIdentifiers.EN))
                {
                    enModel = children[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The element of linear index <paramref name="index"/> among the parent's children, which may
        /// be cut into built elements and segments; a segment holding it is built first. The caller
        /// holds the parent's upgradeable lock.
        /// </summary>
        internal static VariableModel FindArrayItemInternalNeedsLock(VariableModel parent, int index)
        {
            var children = parent.m_Children;
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                if (child.Role is ArrayElementRole element && element.Index == index)
                    return child;
                if (child.Role is ArraySegmentRole segment && index >= segment.StartIndex && index < segment.StartIndex + segment.Length)
                {
                    Service.VariableManager.Current.TryExpand(child, index);
                    for (int j = 0; j < children.Count; j++)
                        if (children[j].Role is ArrayElementRole built && built.Index == index)
                            return children[j];
                    return null;
                }
            }
            return null;
        }

        #endregion

        #region Properties

        public ModelRole Role
        {
            get => m_Role;
            set => m_Role = value;
        }

        /// <summary>The build of the variable manager that made or refreshed this model.</summary>
        public int BuildId { get; set; }

        /// <summary>False while the children still have to be built (or an array chunk is missing).</summary>
        public bool IsFullyRebuilt { get; set; }

        /// <summary>The module (project or library item) the variable comes from.</summary>
        public ItemReference ModuleOriginRef { get; set; }

        public Item ModuleOrigin => ModuleOriginRef?.Element;

        /// <summary>The variable of a root or field model; null for base-class parts, elements and segments.</summary>
        public Variable Variable
        {
            get
            {
                switch (m_Role)
                {
                    case VariableRole vr: return vr.Variable;
                    case FieldRole fr: return fr.Variable;
                    default: return null;
                }
            }
        }

        /// <summary>The type of the value the model stands for.</summary>
        public Type Type
        {
            get
            {
                switch (m_Role)
                {
                    case VariableRole vr: return vr.Variable?.Type;
                    case FieldRole fr: return fr.Variable?.Type;
                    case BaseClassRole br: return br.Type;
                    case ArrayElementRole er: return er.ArrayType?.ElementType;
                    case ArraySegmentRole sr: return sr.Type;
                    default: return null;
                }
            }
        }

        /// <summary>Whether the model has children: a structured type, or a segment still to be built.</summary>
        public bool IsStructured => m_Role is ArraySegmentRole || Type is Type type && BackendHelpers.IsStructured(type);

        public string ModuleName => VariableParentOrSelf?.GetModuleName();

        public string VariableFullNameEscaped => VariableParentOrSelf?.FullNameIdentifier.EscapedValue;

        /// <summary>A field's name in canonical form (the key the builder finds a field's child by); else the plain name.</summary>
        public string CanonicalFieldName => m_Role is FieldRole fr && fr.Variable != null ? fr.Variable.NameIdentifier.CanonicalForm.Value : FieldName;

        /// <summary>The model's own part of the field path: ".name", "[i,j]", ".base", or empty.</summary>
        public string FieldName
        {
            get
            {
                switch (m_Role)
                {
                    case FieldRole fr: return fr.FieldName;
                    case BaseClassRole _: return "base";
                    case ArrayElementRole er: return GetIndexText(er.ArrayType, er.Index);
                    case ArraySegmentRole sr: return GetIndexText(sr.Type, sr.StartIndex) + ".." + GetIndexText(sr.Type, sr.StartIndex + sr.Length - 1);
                    default: return Variable?.NameIdentifier.Value;
                }
            }
        }

        /// <summary>
        /// The escaped path from the root variable to this model, empty for a root
        /// (".field", "[3]", ".base"; the form the reference and the image offset lookups parse).
        /// </summary>
        public string FieldPath
        {
            get
            {
                if (Parent == null)
                    return string.Empty;
                var parentPath = Parent.FieldPath;
                switch (m_Role)
                {
                    case FieldRole fr: return parentPath + "." + fr.Variable.NameIdentifier.EscapedValue;
                    case BaseClassRole _: return parentPath + ".base";
                    case ArrayElementRole er: return parentPath + GetIndexText(er.ArrayType, er.Index);
                    default: return parentPath;
                }
            }
        }

        /// <summary>The root variable's full name followed by the field path.</summary>
        public string FullPath => VariableFullNameEscaped + FieldPath;

        private static string GetIndexText(ArrayType type, int index)
        {
            if (type == null || type.Dimensions == null || type.Dimensions.Length == 0)
                return "[" + index + "]";
            return "[" + string.Join(",", ArrayType.GetItemIndexes(type.Dimensions, index).ToArray()) + "]";
        }

        #endregion

        /// <summary>
        /// Offset and length of the model's value within its root variable's section of the compiled
        /// image, and whether it is read-only; false when the section map has no section for the root
        /// or the path does not lead through its type.
        /// </summary>
        public bool GetOffsetAndLength(IDictionary<SectionMapKey, ProgramPartSection> sectionMap, out bool readOnly, out uint offset, out uint length)
        {
            return GetOffsetAndLength(sectionMap, out readOnly, out offset, out length, out _);
        }

        /// <summary>The same, with the type of the value (424's and 332's server exports take it).</summary>
        public bool GetOffsetAndLength(IDictionary<SectionMapKey, ProgramPartSection> sectionMap, out bool readOnly, out uint offset, out uint length, out DataTypeSection type)
        {
            readOnly = false;
            offset = 0;
            length = 0;
            type = null;
            if (sectionMap == null || !sectionMap.TryGetValue(VariableModelParentOrSelf.GetSectionMapKey(), out var section) || !(section is VariableSection variableSection) || variableSection.Type == null)
                return false;
            readOnly = (variableSection.Flags & Flags.Readonly) != 0;
            return Image.TryCalculateOffsetByPath(FieldPath.AsSpan(), variableSection.Type, out offset, out length, out type);
        }

        public new void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        public override string ToString() => FullPath;
    }
}
