/*
 * Wraps one member model object, a name with a decimal value, as a row in the dataset type editor.
 * Unlike the flag and field rows, it offers no grid properties of its own. Instead, the enclosing
 * type node validates the value, and the result is stored as errors on the Value property after
 * each change and on full validation.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.HwTools;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public class MemberView : TypeEditorBaseView
    {
        private RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Member m_Member;

        /// <summary>
        /// Registers in the global lookup and adds itself as its own context, then creates an empty
        /// model; the other constructor chains here and swaps in the given member.
        /// </summary>
        public MemberView()
        {
            m_Lookup = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GetLookup(this, true);
            ContextsList.Add(this);
            m_Member = new RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Member();
        }

        public MemberView(RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Member member) : this()
        {
            m_Member = member;
        }

        public override string Name {
            get { return m_Member.Name; }
            set { ChangeProperty(ref m_Member.Name, value); }
        }

        public decimal Value {
            get { return m_Member.Value; }
            set { ChangeProperty(ref m_Member.Value, value); }
        }

        public RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel.Member Member => m_Member;

        public override void AddSelfAndVisibleChildren(TypeEditorView root)
        {
            root.FlatView.Add(this);
        }

        public override void RemoveSelfAndVisibleChildren(TypeEditorView root)
        {
            root.FlatView.Remove(this);
        }

        /// <summary>
        /// Copying is allowed only with an editable parent and the default editing mode, and it
        /// returns the member object itself; CanPaste returns false for every input, and Paste
        /// throws.
        /// </summary>
        public override bool CanCopy()
        {
            return ParentEditor.SupportsEditing 
                && RALROVO.SharkPLC.IDE.Definitions.EditingModes.Default.IsCurrent();
        }

        public override IRalrovoSerializable Copy()
        {
            return m_Member;
        }

        public override bool CanPaste(IRalrovoSerializable o)
        {
            return false;
        }

        public override void Paste(IRalrovoSerializable o)
        {
            throw new InvalidOperationException();
        }

        public override void Delete()
        {
            this.GetPredecessor<TypeNodeView>()?.TryDeletePart(this);
        }

        /// <summary>
        /// Name goes through the base checks, and Value is checked by the TypeNodeView returned by
        /// GetPredecessor within its scope; any other name yields no errors.
        /// </summary>
        public override IReadOnlyList<ValidationError> ValidateProperty(string propertyName, object candidate)
        {
            if (propertyName == "Name")
            {
                return base.ValidateProperty(propertyName, candidate);
            }
            else if (propertyName == "Value")
            {
                return this.GetPredecessor<TypeNodeView>().ValidateInScope(this, "Value", candidate);
            }
            else
            {
                return Array.Empty<ValidationError>();
            }
        }

        public override void Validate()
        {
            base.Validate();
            // Value is checked after the base pass so its errors are recorded even when nothing
            // has changed.
            SetErrors(nameof(Value), ValidateProperty(nameof(Value), Value));
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "Value")
            {
                // Each Value change revalidates at once and stores the errors before marking the
                // row changed.
                SetErrors(nameof(Value), ValidateProperty(nameof(Value), Value));
                HasChange = true;
            }
        }
    }
}
