/*
 * Wraps one bit flag model object as an editable row in the dataset type editor, exposing its
 * name, bit offset, bit length and type reference through properties that write back into the
 * model. The two bit properties are also published as temporary property definitions with group,
 * order and display name metadata. They reach the property grid through the virtual properties
 * list and a rules generator, which allows edits only when the enclosing editor supports editing
 * and rejects values below one. Changes to the type or bit fields mark the row as changed.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public class BitFlagView : TypeEditorBaseView, IPartContextProvider
    {
        /// <summary>
        /// Grid-facing handle for BitOffset: the getter and setter lambdas route reads and writes
        /// through the view property, so grid edits go through ChangeProperty like any other edit.
        /// </summary>
        internal readonly static RALROVO.ApplicationModel.Infrastructure.Document.TemporaryPropertyDefinition<int, BitFlagView> BitOffsetProperty = new TemporaryPropertyDefinition<int, BitFlagView>(
            "Temporary.BitFlag.BitOffset",
            view => view.BitOffset,
            (view, value) => view.BitOffset = value);

        internal readonly static RALROVO.ApplicationModel.Infrastructure.Document.TemporaryPropertyDefinition<int, BitFlagView> BitLengthProperty = new TemporaryPropertyDefinition<int, BitFlagView>(
            "Temporary.BitFlag.BitLength",
            view => view.BitLength,
            (view, value) => view.BitLength = value);

        /// <summary>
        /// Registers grid metadata for the view type itself, so rows of this type appear under the
        /// flag properties group and are marked editable in the grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        internal readonly static MetadataDefinition s_BitFlagContextMetadata = MetadataDefinition.Create(typeof(BitFlagView),
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.PropertyGridGroupName, GT._("Flag Properties"),
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.EditableInPropertyGrid, true
        );

        /// <summary>
        /// Order 100 places Bit Offset above Bit Length, which uses 200.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        internal readonly static MetadataDefinition s_BitOffsetPropertyMetadata = MetadataDefinition.Create(BitOffsetProperty,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.PropertyGridOrder, 100,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.DisplayName, GT._("Bit Offset")
        );
        
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        internal readonly static MetadataDefinition s_BitLengthPropertyMetadata = MetadataDefinition.Create(BitLengthProperty,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.PropertyGridOrder, 200,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.DisplayName, GT._("Bit Length")
        );

        #region Property Grid 属性面板

        [ItemDefinition, Definition(typeof(BitFlagView))]
        readonly static SimplePropertyGridPart s_PropertyRulesGenerator = new BitFlagRulesGenerator();
        /// <summary>
        /// Both bit properties get the same rules, and any other property falls through to empty
        /// rules.
        /// </summary>
        sealed class BitFlagRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(BitFlagView.BitLengthProperty) || prop.Equals(BitFlagView.BitOffsetProperty))
                {
                    return new SimplePropertyGridRules<int> {
                        View = new EditablePropertyViewWrapper<int>(new SimplePropertyView<int>(target, prop)),
                        WriteabilityPredicate = PropertyGridRules_Parts.CreateWritability,
                        Validation = (x, value) =>
                        {
                            // Zero and negatives are rejected for both offset and length: 0
                            // returns the error, while 1 returns null, meaning no error.
                            if (value <= 0)
                            {
                                return new Exception(GT._("Value must be a positive integer"));
                            }
                            else
                            {
                                return null;
                            }
                        }
                    };
                }
                return EmptyRules<T>();
            }
        }

        #endregion

        private RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.BitFlag m_BitFlag;

        /// <summary>
        /// Shared by every BitFlagView instance; the parts generator compares these lists by
        /// reference, so one static array lets a selection of flag rows skip the intersection step.
        /// </summary>
        static RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase[] s_VirtualProperties = {
            BitOffsetProperty,
            BitLengthProperty
        };
        public IReadOnlyList<PropertyDefinitionBase> VirtualProperties => s_VirtualProperties;

        /// <summary>
        /// Registers the view in the global lookup, where it is published as ISelectable, and adds
        /// itself as its own context before creating an empty model to wrap.
        /// </summary>
        public BitFlagView()
        {
            m_Lookup = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("ISelectable", this);
            ContextsList.Add(this);
            m_BitFlag = new RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.BitFlag();
        }

        /// <summary>
        /// Chains to the parameterless constructor for lookup and context setup, then replaces the
        /// empty model with the given one, so edits here change that object directly.
        /// </summary>
        public BitFlagView(RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.BitFlag bitFlag) : this()
        {
            m_BitFlag = bitFlag;
        }

        public override string Name {
            get { return m_BitFlag.Name; }
            set { ChangeProperty(ref m_BitFlag.Name, value); }
        }

        /// <summary>
        /// ChangeProperty takes the model field by reference, so the value is stored in the model
        /// rather than in the view.
        /// </summary>
        public int BitLength
        {
            get { return m_BitFlag.BitLength; }
            set { ChangeProperty(ref m_BitFlag.BitLength, value); }
        }

        public int BitOffset
        {
            get { return m_BitFlag.BitOffset; }
            set { ChangeProperty(ref m_BitFlag.BitOffset, value); }
        }

        public RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.TypeReference TypeReference
        {
            get { return m_BitFlag.Type; }
            set { ChangeProperty(ref m_BitFlag.Type, value); }
        }

        public RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.BitFlag BitFlag => m_BitFlag;

        /// <summary>
        /// A flag row has no children, so adding or removing it from the editor's flat list touches
        /// only itself.
        /// </summary>
        public override void AddSelfAndVisibleChildren(TypeEditorView root)
        {
            root.FlatView.Add(this);
        }

        public override void RemoveSelfAndVisibleChildren(TypeEditorView root)
        {
            root.FlatView.Remove(this);
        }

        /// <summary>
        /// Copying needs both an editable parent editor and the default editing mode to be current.
        /// </summary>
        public override bool CanCopy()
        {
            return ParentEditor.SupportsEditing 
                && RALROVO.SharkPLC.IDE.Definitions.EditingModes.Default.IsCurrent();
        }

        /// <summary>
        /// Returns the wrapped model object itself as the copy payload.
        /// </summary>
        public override IRalrovoSerializable Copy()
        {
            return m_BitFlag;
        }

        /// <summary>
        /// Pasting onto a flag row is refused for any input; Paste throws if it is called anyway.
        /// </summary>
        public override bool CanPaste(IRalrovoSerializable o)
        {
            return false;
        }

        public override void Paste(IRalrovoSerializable o)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Removal is delegated to the TypeNodeView returned by GetPredecessor; a null result makes
        /// the null-conditional call a no-op.
        /// </summary>
        public override void Delete()
        {
            this.GetPredecessor<TypeNodeView>()?.TryDeletePart(this);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Only the type and bit properties set HasChange; Name is not in this list.
            if (propertyName == "TypeReference" || propertyName == "BitLength" || propertyName == "BitOffset")
            {
                HasChange = true;
            }
        }
    }
}
