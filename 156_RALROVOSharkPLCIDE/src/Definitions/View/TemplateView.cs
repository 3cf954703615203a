/*
 * Wraps a template item reference for display and comparison, exposing its name, its joined path
 * of names and whether it still resolves, and raising change notifications for them. Subscriptions
 * are set up in the constructor when updatable is true, and they are rebuilt whenever the
 * reference's resolution changes. Dispose removes them.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;



namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public class TemplateView : PropertyChangedNotifierBase, IEquatable<TemplateView>, IDisposable
    {

        IDisposable m_DeletedSubscription;
        IDisposable m_NameSubscription;

        public ItemReference WrappedItem { get; private set; }

        public Item TemplateItem { get { return WrappedItem?.Element; } }

        public string Name
        {
            get { return TemplateItem?.GetName(); }
        }
        /// <summary>
        /// Joins the names of the item and its parents with backslashes in reversed order, stopping
        /// before the first "solution" item. An unresolved reference shows its id instead, and no
        /// reference gives an empty string.
        /// </summary>
        public string FullName
        {
            get
            {
                Item ti = TemplateItem;
                if (ti != null)
                {
                    var parents = ti.ParentsAndSelf()?.TakeWhile(item => !item.IsItem("solution"))
                        .Reverse()
                        .Select(item => item.GetName());
                    return string.Join("\\", parents);
                }
                if (WrappedItem != null)
                    return SH.Format(GT._("Unresolved ({0})"), WrappedItem?.ItemId);
                return string.Empty;
            }
        }

        /// <summary>
        /// True both when there is no reference and when the reference does not resolve.
        /// </summary>
        public bool IsDeleted
        {
            get { return (WrappedItem?.IsResolved) != true; }
        }

        public TemplateView(ItemReference templateReference, bool updatable = true)
        {
            WrappedItem = templateReference;
            if (updatable)
            {
                UpdateSubscriptions();
            }
        }

        /// <summary>
        /// Old handlers are disposed first so each rebuild leaves one set attached. When IsResolved
        /// changes, the handler rebuilds everything against the new element before notifying, so a
        /// template that resolves again gets name tracking back.
        /// </summary>
        private void UpdateSubscriptions()
        {
            m_DeletedSubscription?.Dispose();
            m_NameSubscription?.Dispose();
            m_DeletedSubscription = WrappedItem?.AddPropertyChangedHandler(itemReference =>
            {
                UpdateSubscriptions();
                RaisePropertyChanged(nameof(IsDeleted));
                RaisePropertyChanged(nameof(FullName));
                RaisePropertyChanged(nameof(Name));
            }, nameof(WrappedItem.IsResolved));

            Item item = WrappedItem?.Element;
            if (item == null)
            {
                m_NameSubscription = null;
                return;
            }

            CompoundDisposable compoundDisposable = new CompoundDisposable();
            compoundDisposable.Add(item.AddPropertyChangedHandler(i =>
                {
                    RaisePropertyChanged(nameof(Name));
                    RaisePropertyChanged(nameof(FullName));
                }, ItemProperties.NameProperty.Name));

            // FullName includes parent names, so renaming the owning hmi_project must raise
            // FullName too.
            Item hmiProject = item?.ParentsFirstOrDefault("hmi_project");
            if(hmiProject != null)
            {
                compoundDisposable.Add(hmiProject.AddPropertyChangedHandler(i =>
                {
                    RaisePropertyChanged(nameof(FullName));
                }, ItemProperties.NameProperty.Name));
            }

            m_NameSubscription = compoundDisposable;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TemplateView);
        }

        /// <summary>
        /// Two views are equal when they wrap equal references, and two views without a reference
        /// are also equal. GetHashCode agrees with this by hashing the same reference.
        /// </summary>
        public bool Equals(TemplateView other)
        {
            return Equals(other?.WrappedItem, WrappedItem);
        }

        public override int GetHashCode()
        {
            return WrappedItem?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Fields are cleared after disposal, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            m_DeletedSubscription?.Dispose();
            m_DeletedSubscription = null;
            m_NameSubscription?.Dispose();
            m_NameSubscription = null;
        }
    }
 }
