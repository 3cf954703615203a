/*
 * Presents an item reference, or the absence of one, with a name, id and resolution state. While
 * the referenced element is resolved, a subscription to its name property re-raises Name on this
 * view. When IsResolved changes on the reference, the old subscription is released and, if now
 * resolved, a new one is made on the current element. Dispose, also run by the finalizer, releases
 * it. Equality and hashing follow the wrapped reference.
 */
using System;
using System.Linq;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.SolutionModel
{
    public class ItemView : ModelViewModel<ItemReference>, IEquatable<ItemView>, IDisposable
    {
        /// <summary>
        /// A missing reference shows the translated "None", an unresolved one shows its Id, and a
        /// resolved one shows the element's name.
        /// </summary>
        public new string Name => WrappedItem == null
                                ? GT._("None")
                                : !WrappedItem.IsResolved
                                    ? $"unresolved {WrappedItem.Id}"
                                    : WrappedItem.Element.GetName();

        public Guid Id => WrappedItem?.ItemId ?? Guid.Empty;
        public string FullNamePlain => Name;
        /// <summary>
        /// A missing reference counts as resolved, so a "none" view never reports itself
        /// unresolved.
        /// </summary>
        public bool IsResolved => WrappedItem == null || WrappedItem.IsResolved;

        public bool IsNone => WrappedItem == null;

        public ItemView(ItemReference itemReference)
            : base("", itemReference)
        {
            // The element may already be available at construction, so the name subscription is
            // made here too, not only on a later IsResolved change.
            var element = itemReference?.Element;
            if (element != null)
            {
                m_TargetItemNameChangedSubscription =
                    element.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Name)),
                        ItemProperties.NameProperty.Name);
            }
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);

            // Resolving or unresolving switches Name between the "unresolved" text and the element
            // name, so Name is raised as well.
            if (propertyName.Equals(nameof(IsResolved)))
            {
                RaisePropertyChanged(nameof(Name));
                // Releasing the old subscription first keeps a handler on a previous element from
                // lingering alongside the new one.
                if (m_TargetItemNameChangedSubscription != null)
                {
                    m_TargetItemNameChangedSubscription.Dispose();
                    m_TargetItemNameChangedSubscription = null;
                }

                if (IsResolved)
                {
                    var element = WrappedItem.Element;
                    if (element != null)
                    {
                        m_TargetItemNameChangedSubscription =
                            element.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Name)),
                                ItemProperties.NameProperty.Name);
                    }
                }
            }
        }

        // this name changed subscription is an event, so we better deregister from it
        private IDisposable m_TargetItemNameChangedSubscription;

        #region Equality and Comparability

        /// <summary>
        /// Shared placeholder so every view with no reference hashes alike; two such views also
        /// compare equal, since object.Equals(null, null) is true.
        /// </summary>
        private static object m_NullHashCodeObject = new object();
        public override bool Equals(Object obj) => Equals(obj as ItemView);

        #pragma warning disable CS0660
        #pragma warning disable CS0661
        public override int GetHashCode() => (WrappedItem ?? m_NullHashCodeObject).GetHashCode();

        public bool Equals(ItemView other)
        {
            return this == other || other != null && Equals(other.WrappedItem, WrappedItem);
        }

        #pragma warning restore CS0661
        #pragma warning restore CS0660

        ~ItemView()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Clearing the field makes repeated calls, such as Dispose followed by the finalizer,
            // do nothing.
            if (m_TargetItemNameChangedSubscription != null)
            {
                m_TargetItemNameChangedSubscription.Dispose();
                m_TargetItemNameChangedSubscription = null;
            }
        }

        #endregion
    }
}
