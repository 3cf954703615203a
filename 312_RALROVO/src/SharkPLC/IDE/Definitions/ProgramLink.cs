/*
 * An HMI link that points to a PLC program through a LibraryElementReference. It keeps a single
 * property-changed subscription on that reference and rebuilds it whenever the reference is
 * replaced by the constructor, ReadFrom or UpdateInnerReference. When the reference's Element
 * changes, the link re-raises Program, TargetObject and NameIdentifier. Equality and hashing
 * follow the reference. The reference is written under the Program element only when present.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{

    public class ProgramLink : HmiLinkBase, IHmiProgramLink
    {
        /// <summary>
        /// May be null; every property that depends on it then returns null.
        /// </summary>
        private LibraryElementReference m_ProgramReference;
        private IDisposable m_Subscription;

        #region IHmiProgramLink (public)
        public override object TargetObject => Program;
        /// <summary>
        /// Null when the referenced element is not a Program.
        /// </summary>
        public Program Program => m_ProgramReference?.Element as Program;
        public LibraryElementReference ProgramReference => m_ProgramReference;
        public IIdentifier NameIdentifier => m_ProgramReference?.GetNameIdentifier();
        public string ModuleName => m_ProgramReference?.ModuleName;
        public override string PathPreview => m_ProgramReference?.Name;
        public override string FullPathPreview => PathPreview;
        #endregion

        public ProgramLink()
        {
            HmiLinkRefactorManager.Current.RegisterLink(this);
        }

        public ProgramLink(LibraryElementReference programReference) : this()
        {
            m_ProgramReference = programReference;
            UpdateSubscription();
        }

        /// <summary>
        /// Disposes the old subscription before subscribing, so at most one handler is attached.
        /// </summary>
        private void UpdateSubscription()
        {
            if(m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }

            if (m_ProgramReference != null)
                m_Subscription = m_ProgramReference.AddPropertyChangedHandler(OnReferencePropertyChanged, string.Empty);
        }

        private void OnReferencePropertyChanged(LibraryElementReference obj, string propertyName)
        {
            // nameof(m_ProgramReference.Element) yields "Element". PathPreview is not raised here.
            if (propertyName.Equals(nameof(m_ProgramReference.Element)))
            {
                RaisePropertyChanged(nameof(Program));
                RaisePropertyChanged(nameof(TargetObject));
                RaisePropertyChanged(nameof(NameIdentifier));
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is ProgramLink objLink)
            {
                // Two links with null references are equal; a null reference never equals a
                // non-null one.
                if(objLink.m_ProgramReference == null || m_ProgramReference == null)
                    return objLink.m_ProgramReference == m_ProgramReference;

                return objLink.m_ProgramReference.Equals(m_ProgramReference);
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            if (m_ProgramReference == null)
                return 0;

            return m_ProgramReference.GetHashCode();
        }

        public override object Clone()
        {
            // The copy shares the same reference object and adds its own subscription to it.
            return new ProgramLink(m_ProgramReference);
        }

        public override void ReadFrom(IReader reader)
        {
            // Replaces the reference and resubscribes without raising change events, unlike
            // UpdateInnerReference.
            m_ProgramReference = reader.ReadObject<LibraryElementReference>("http://dev.vendor.example/shark-ide-2", "Program");

            UpdateSubscription();
        }

        public override void WriteTo(IWriter writer)
        {
            if (m_ProgramReference != null)
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "Program", m_ProgramReference);
        }

        /// <summary>
        /// Raises the three notifications itself, because swapping the reference does not fire the
        /// old subscription.
        /// </summary>
        internal void UpdateInnerReference(LibraryElementReference newReference)
        {
            m_ProgramReference = newReference;

            UpdateSubscription();
            RaisePropertyChanged(nameof(Program));
            RaisePropertyChanged(nameof(TargetObject));
            RaisePropertyChanged(nameof(NameIdentifier));
        }
    }
}
