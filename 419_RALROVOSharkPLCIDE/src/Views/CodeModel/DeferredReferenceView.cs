/*
 * Wraps a deferred reference for display, forwarding its module, names, version, resolution state,
 * image and library status to the wrapped item or its extension methods. Property-change
 * notifications from the wrapped item are re-raised on this view under the same name. Equality and
 * hashing delegate to the wrapped item, so two views over equal references compare equal.
 */
using System;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;


using DeferredRef = RALROVO.SharkPLC.IDE.Definitions.CodeModel.DeferredReference;
using CodeVersion = RALROVO.SharkPLC.IDE.Definitions.ProjectModel.CodeVersion;

using RALROVO.Core.Extensions;
using System.Windows.Media.Imaging;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;


namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    public class DeferredReferenceView<T> : ModelViewModel<T>, IEquatable<DeferredReferenceView<T>>
        where T : DeferredRef
    {
        public virtual string Module => WrappedItem.GetModuleName();
        public virtual string Name => "TODO ...";
        public virtual string FullNamePlain => WrappedItem.GetFullNamePlain();
        public virtual string FullNameNoVersion => WrappedItem.GetFullNameNoVersion();
        public virtual string NamespaceNoVersion => WrappedItem.GetNamespaceNoVersion();
        public virtual CodeVersion Version => WrappedItem.GetVersion();

        public bool IsResolved => WrappedItem.IsResolved;

        public BitmapSource Image => WrappedItem.GetImage();

        public LibraryElementStatus? Status => WrappedItem.GetStatus();
        public string StatusInfo => WrappedItem.GetStatusInfo();


        public DeferredReferenceView(T o) : base("", o)
        {

        }

        protected override void OnWrappedItemPropertyChanged(string propertyName) => this.RaisePropertyChanged(propertyName);

        public override bool Equals(Object obj) => Equals(obj as DeferredReferenceView<T>);
        public override int GetHashCode() => WrappedItem.GetHashCode();

        public bool Equals(DeferredReferenceView<T> other)
        {
            // Same instance wins at once; otherwise the two-argument call resolves to the static
            // object.Equals, which also handles a null WrappedItem on either side.
            return this == other || (other != null && Equals(other.WrappedItem, WrappedItem));
        }

    }
}
