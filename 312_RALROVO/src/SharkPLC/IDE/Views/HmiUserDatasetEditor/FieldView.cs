/*
 * Wraps one field model object as an editable row in the dataset type editor, exposing name, type
 * reference and fixed offset, plus a UseFixedOffset switch that lives only in the view. In the
 * model, a fixed offset of -1 means there is no fixed offset. The switch is derived from that
 * value at construction and rewrites it when toggled. Both values reach the property grid as
 * temporary property definitions with metadata, listed as virtual properties. The rules generator
 * hides the offset entry unless the switch is on, and it rejects negative offsets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;  
using System.ComponentModel.Composition.Primitives;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.HwTools;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public class FieldView : TypeEditorBaseView, IPartContextProvider
    {
        /// <summary>
        /// View-side flag that is true when the model's FixedOffset differs from -1; the
        /// constructor and the UseFixedOffset setter keep it in step.
        /// </summary>
        private bool m_IsFixedOffset;

        private RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Field m_Field;

        internal readonly static RALROVO.ApplicationModel.Infrastructure.Document.TemporaryPropertyDefinition<int, FieldView> FixedOffsetProperty = new TemporaryPropertyDefinition<int, FieldView>(
           "Temporary.Field.FixedOffset",
           view => view.FixedOffset,
           (view, value) => view.FixedOffset = value);

        internal readonly static RALROVO.ApplicationModel.Infrastructure.Document.TemporaryPropertyDefinition<bool, FieldView> UseFixedOffsetProperty = new TemporaryPropertyDefinition<bool, FieldView>(
            "Temporary.Field.UseFixedOffset",
            view => view.UseFixedOffset,
            (view, value) => view.UseFixedOffset = value);

        [ItemDefinition, Definition(typeof(Type))]
        internal readonly static MetadataDefinition s_FieldContextMetadata = MetadataDefinition.Create(typeof(FieldView),
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.PropertyGridGroupName, GT._("Field Properties"),
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.EditableInPropertyGrid, true
        );

        /// <summary>
        /// UseFixedOffset at order 100 sits above Fixed Offset at 200, so the switch is shown
        /// before the value it controls.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        internal readonly static MetadataDefinition s_UseFixedOffsetPropertyMetadata = MetadataDefinition.Create(UseFixedOffsetProperty,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.PropertyGridOrder, 100,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.DisplayName, GT._("Use Fixed Offset")
        );

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        internal readonly static MetadataDefinition s_FixedOffsetPropertyMetadata = MetadataDefinition.Create(FixedOffsetProperty,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.PropertyGridOrder, 200,
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.DisplayName, GT._("Fixed Offset")
        );

        #region Property Grid 属性面板

        [ItemDefinition, Definition(typeof(FieldView))]
        readonly static SimplePropertyGridPart s_PropertyRulesGenerator = new FieldViewRulesGenerator();
        sealed class FieldViewRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// The switch gets only writability and an editable view, with no validation; the
            /// offset also gets visibility, sensitivity and validation; anything else gets empty
            /// rules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(FieldView.UseFixedOffsetProperty))
                {
                    return new SimplePropertyGridRules<bool> {
                        WriteabilityPredicate = PropertyGridRules_Parts.CreateWritability,
                        View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(target, prop))
                    };
                }
                if (prop.Equals(FieldView.FixedOffsetProperty))
                {
                    // The offset entry is shown only while the target is a FieldView whose switch
                    // is on; other targets hide it.
                    return new SimplePropertyGridRules<int> {
                        VisibilityPredicate = x => (x as FieldView)?.UseFixedOffset ?? false,
                        WriteabilityPredicate = PropertyGridRules_Parts.CreateWritability,
                        Sensitivity = (x, action) =>
                        {
                            // Subscribes the grid's refresh action to changes of UseFixedOffset
                            // and FixedOffset, so toggling the switch re-runs the visibility
                            // check; targets without change notification return null and get no
                            // subscription.
                            var obj = x as INotifyPropertyChanged;
                            if (!(x is INotifyPropertyChanged))
                            {
                                return null;
                            }
                            return obj.AddPropertyChangedHandler( _ => action(), nameof(FieldView.UseFixedOffset), nameof(FieldView.FixedOffset));
                        },
                        View = new EditablePropertyViewWrapper<int>(new SimplePropertyView<int>(target, prop)),
                        Validation = (x, value) =>
                        {
                            // Zero is allowed here, unlike in the bit flag rules: 0 passes and -1
                            // returns the error, so the -1 value cannot be typed in by hand.
                            if (value < 0)
                            {
                                return new Exception(GT._("Value must be non-negative."));
                            }
                            return null;
                        }
                    };
                }
                return EmptyRules<T>();
            }
        }

        #endregion

        public bool UseFixedOffset
        {
            get { return m_IsFixedOffset; }
            set
            {
                // Setting the same value returns early, so the offset is not reset and no
                // notifications are raised.
                if (m_IsFixedOffset == value)
                {
                    return;
                }
                m_IsFixedOffset = value;
                // Switching on starts the offset at 0, and switching off writes -1, discarding any
                // offset entered before; for example, offset 8 with the switch turned off becomes
                // -1, and turning it back on gives 0, not 8.
                m_Field.FixedOffset = m_IsFixedOffset ? 0 : -1;
                // Both names are raised because FixedOffset changed too, and the grid's
                // sensitivity rule listens for both.
                RaisePropertyChanged(nameof(UseFixedOffset));
                RaisePropertyChanged(nameof(FixedOffset));
            }
        }

        static RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase[] s_VirtualProperties = {
            UseFixedOffsetProperty,
            FixedOffsetProperty
        };
        public IReadOnlyList<PropertyDefinitionBase> VirtualProperties => s_VirtualProperties;

        /// <summary>
        /// Needs an existing model, since there is no parameterless constructor; the switch state
        /// is read from the given field, so a field with FixedOffset 4 starts with the switch on
        /// and one with -1 starts with it off.
        /// </summary>
        public FieldView(RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Field field)
        {
            m_Lookup = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(this, true);
            ContextsList.Add(this);
            m_Field = field;
            m_IsFixedOffset = field.FixedOffset != -1;
        }

        public override string Name {
            get { return m_Field.Name; }
            set { ChangeProperty(ref m_Field.Name, value); }
        }

        /// <summary>
        /// Stored directly in the model; grid validation keeps hand-entered values at 0 or above.
        /// </summary>
        public int FixedOffset
        {
            get { return m_Field.FixedOffset; }
            set { ChangeProperty(ref m_Field.FixedOffset, value); }
        }

        public RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.TypeReference TypeReference
        {
            get { return m_Field.Type; }
            set { ChangeProperty(ref m_Field.Type, value); }
        }

        public RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Field Field => m_Field;

        public override void AddSelfAndVisibleChildren(TypeEditorView root)
        {
            root.FlatView.Add(this);
        }

        public override void RemoveSelfAndVisibleChildren(TypeEditorView root)
        {
            root.FlatView.Remove(this);
        }
        
        public override bool CanCopy()
        {
            return ParentEditor.SupportsEditing 
                && RALROVO.SharkPLC.IDE.Definitions.EditingModes.Default.IsCurrent();
        }

        /// <summary>
        /// Returns the wrapped field object itself as the copy payload; pasting onto a field row is
        /// refused, and Paste throws.
        /// </summary>
        public override IRalrovoSerializable Copy()
        {
            return m_Field;
        }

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
        /// it a no-op.
        /// </summary>
        public override void Delete()
        {
            this.GetPredecessor<TypeNodeView>()?.TryDeletePart(this);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Only type and offset changes set HasChange here; UseFixedOffset and Name are not
            // listed.
            if (propertyName == "TypeReference" || propertyName == "FixedOffset")
            {
                HasChange = true;
            }
        }

    }
}
