using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    ///   Provides the comparison rules for propertygrid-refresh
    /// </summary>
    public static class PropertyGridRulesTemplateLink
    {
        /// <summary>
        /// Creates an Observable to track changes on TemplateName
        /// </summary>
        public static IDisposable CreateTemplateNameSubscription (Action callback, TemplateLinkBase link)
        {
            // Returns null when there is no link or no reference, so callers must accept a null
            // subscription and the grid gets no sensitivity for that value.
            var reference = link?.TemplateReference;
            return reference == null ? null : new TemplateNameSubscription (reference, callback);
        }

        /// <summary>
        /// Makes every property whose type derives from TemplateLinkBase refresh the whole grid
        /// when the linked template or its project is renamed.
        /// </summary>
        class TemplateLinkRenameSensitivityRulesGenerator : ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRulesGenerator
        {
            protected override ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules GenerateRulesFor<T> (ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (typeof (TemplateLinkBase).IsAssignableFrom (typeof (T)))
                {
                    return new ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<TemplateLinkView>
                    {
                        Sensitivity = (source, callback) => CreateTemplateNameSubscription (callback, prop.Get (source) as TemplateLinkBase),
                        SensitivityRefreshAction = RALROVO.ApplicationModel.View.SimplePropertyGrid.SensitivityRefreshAction.DefaultRefresh | RALROVO.ApplicationModel.View.SimplePropertyGrid.SensitivityRefreshAction.RefreshValue | RALROVO.ApplicationModel.View.SimplePropertyGrid.SensitivityRefreshAction.RefreshVisual,
                    };
                }

                // Properties of any other type get no rename sensitivity.
                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Exported through the composition attributes so the property grid picks up this generator
        /// without an explicit registration.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition]
        static ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridPart m_GenericRenameSensitivity = new TemplateLinkRenameSensitivityRulesGenerator();

        /// <summary>
        /// Tracks three sources at once: the reference's Element, the element's name and the name
        /// of its enclosing hmi_project. Any change ends in the callback.
        /// </summary>
        class TemplateNameSubscription : IDisposable
        {
            private ItemReference m_Source;
            private Action m_Callback;
            private IDisposable m_ReferenceSubscription;
            private IDisposable m_NameSubscription;
            private IDisposable m_ProjectNameSubscription;

            /// <summary>
            /// Listens on changes on an item to call the callback
            /// </summary>
            /// <param name="source">Item to listen on</param>
            /// <param name="callback">Callback for the changed event</param>
            public TemplateNameSubscription (ItemReference source, Action callback)
            {
                // Both arguments are required, because the handlers below dereference them without
                // further checks.
                if (source == null)
                    throw new ArgumentNullException (nameof (source));
                if (callback == null)
                    throw new ArgumentNullException (nameof (callback));

                m_Source = source;
                m_Callback = callback;

                // The initial subscription must not raise a change, or the grid would refresh
                // while the subscription is still being built.
                UpdateItemSubscription (raiseChange: false);
                // Re-subscribes whenever the reference resolves to a different Element, so the
                // name handlers never stay attached to a stale item.
                m_ReferenceSubscription = m_Source.AddPropertyChangedHandler (_ => UpdateItemSubscription (raiseChange: true), nameof (m_Source.Element));
            }

            /// <summary>
            /// Handles the name changed event
            /// </summary>
            /// <param name="source">Item to listen on</param>
            private void OnNameChanged (ApplicationModel.Infrastructure.Document.Item source)
            {
                // The source argument is ignored; every name change simply triggers the callback.
                m_Callback?.Invoke ();
            }

            /// <summary>
            /// Updates the subscription.
            /// </summary>
            /// <param name="raiseChange">Whether to raise a change notification</param>
            private void UpdateItemSubscription (bool raiseChange = false)
            {
                // The old handlers are disposed before new ones are attached, so a re-resolved
                // reference never leaves two live handlers that would each fire the callback.
                m_NameSubscription?.Dispose ();
                m_ProjectNameSubscription?.Dispose ();

                // Element may be null while the reference is unresolved; then only the reference
                // handler stays active until it resolves again.
                var element = m_Source.Element;
                if (element != null)
                {
                    m_NameSubscription = element.AddPropertyChangedHandler (OnNameChanged, ItemProperties.NameProperty.Name);
                    // A project rename changes the displayed full name, so the project name is
                    // watched as well as the item name.
                    var project = element.ParentsFirstOrDefault ("hmi_project");
                    if (project != null)
                        m_ProjectNameSubscription = project.AddPropertyChangedHandler (OnNameChanged, ItemProperties.NameProperty.Name);
                }

                // Raised even when element is null, so a reference that becomes unresolved still
                // refreshes the grid.
                if (raiseChange)
                    OnNameChanged (element);
            }

            /// <summary>
            /// Implemented explicitly, so callers reach Dispose only through IDisposable, as the
            /// property grid does with the returned subscription.
            /// </summary>
            void IDisposable.Dispose ()
            {
                m_ReferenceSubscription?.Dispose ();
                m_NameSubscription?.Dispose ();
                m_ProjectNameSubscription?.Dispose ();
            }
        }
    }

    /// <summary>
    /// Provides a reference for a template link
    /// </summary>
    public class TemplateLinkView : PropertyChangedNotifierBase, ApplicationModel.ISelectable, IDisposable
    {
        /// <summary>
        /// Gets the wrapped templatereference.
        /// </summary>
        /// <value>
        /// The wrapped item.
        /// </value>
        public ItemReference WrappedItem { get; private set; }

        /// <summary>
        /// Watches IsResolved on the wrapped reference. It is only set when the view was created as
        /// updatable.
        /// </summary>
        private IDisposable m_DeletedSubscription = null;

        /// <summary>
        /// Holds either a single item-name handler or a compound of item and project name handlers,
        /// depending on whether a project parent exists.
        /// </summary>
        private IDisposable m_NameSubscription = null;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TemplateLinkView" /> is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        private bool m_IsSelected = false;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { DoPropertyChange (ref m_IsSelected, nameof (IsSelected), value); }
        }
        /// <summary>
        /// Gets a value indicating whether [is deleted].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is deleted]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeleted
        {
            get
            {
                // A null WrappedItem also counts as deleted.
                return !(WrappedItem?.IsResolved ?? false);
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                var item = TemplateItem;
                return item != null ? item.GetName() : string.Empty;
            }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <value>
        /// The full name.
        /// </value>
        public string FullName
        {
            get
            {
                var item = TemplateItem;
                if (item != null)
                {
                    var project = item.ParentsFirstOrDefault ("hmi_project");
                    // With a parent project the result has the form "Project.Template", for
                    // example "Main.Overview". Without one it is just the item name.
                    return project != null ? SH.Format ("{0}.{1}", project.GetName (), item.GetName ()) : item.GetName ();
                }
                else if (WrappedItem != null)
                {
                    // An unresolved reference still shows its id, so the user can tell which link
                    // broke.
                    return SH.Format (GT._("Unresolved ({0})"), WrappedItem.ItemId);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the template item.
        /// </summary>
        /// <value>
        /// The template item.
        /// </value>
        public ApplicationModel.Infrastructure.Document.Item TemplateItem
        {
            get { return WrappedItem?.Element; }
        }

        /// <summary>
        /// Gets the type of the template.
        /// </summary>
        /// <value>
        /// The type of the template.
        /// </value>
        public HmiTemplateType TemplateType
        {
            get
            {
                var item = TemplateItem;
                return item != null ? HmiTemplateItemProperties.TypeProperty.Get (item) : HmiTemplateType.Undefined;
            }
        }

        /// <summary>
        /// Gets the associated object.
        /// </summary>
        /// <value>
        /// The associated object.
        /// </value>
        public ApplicationModel.Infrastructure.Document.IDeferredReference AssociatedObject
        {
            get
            {
                var item = TemplateItem;
                // item may be null here, but then TemplateType is Undefined and the default branch
                // returns null without touching item.
                switch (TemplateType)
                {
                    case HmiTemplateType.FunctionBlock: return HmiTemplateItemProperties.AssociatedFunctionBlockProperty.Get (item);
                    case HmiTemplateType.Program: return HmiTemplateItemProperties.AssociatedProgramProperty.Get (item);
                    case HmiTemplateType.PLC: return HmiTemplateItemProperties.AssociatedPlcProperty.Get (item);
                    case HmiTemplateType.Terminal: return HmiTemplateItemProperties.AssociatedTerminalProperty.Get (item);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateLinkView" /> class.
        /// </summary>
        /// <param name="templateReference">The item.</param>
        public TemplateLinkView (ItemReference templateReference, bool updatable = true)
        {
            this.WrappedItem = templateReference;

            // Non-updatable views attach no handlers, so their Name and FullName never raise
            // change notifications.
            if (updatable)
                UpdateSubscriptions ();
        }

        private void UpdateSubscriptions ()
        {
            // This method runs again from the IsResolved handler, so the previous handlers must be
            // released first to avoid piling up duplicates.
            if (m_DeletedSubscription != null)
            {
                m_DeletedSubscription.Dispose ();
                m_DeletedSubscription = null;
            }

            if (m_NameSubscription != null)
            {
                m_NameSubscription.Dispose ();
                m_NameSubscription = null;
            }

            if (WrappedItem != null)
            {
                m_DeletedSubscription = WrappedItem.AddPropertyChangedHandler (refer =>
                {
                    // Re-subscribes first, so the name handlers follow the newly resolved element
                    // before the UI re-reads the properties.
                    UpdateSubscriptions ();
                    RaisePropertyChanged (nameof (IsDeleted));
                    RaisePropertyChanged (nameof (FullName));
                    RaisePropertyChanged (nameof (Name));
                }, nameof (WrappedItem.IsResolved));

                var element = WrappedItem.Element;
                if (element != null)
                {
                    var project = element.ParentsFirstOrDefault ("hmi_project");
                    if (project != null)
                    {
                        m_NameSubscription = CompoundDisposable.Create
                        (
                            project.AddPropertyChangedHandler (_ => RaisePropertyChanged (nameof (FullName)), ItemProperties.NameProperty.Name),
                            element.AddPropertyChangedHandler (_ =>
                            {
                                RaisePropertyChanged (nameof (Name));
                                RaisePropertyChanged (nameof (FullName));
                            }, ItemProperties.NameProperty.Name)
                        );
                    }
                    else
                    {
                        m_NameSubscription = element.AddPropertyChangedHandler (_ =>
                        {
                            RaisePropertyChanged (nameof (Name));
                            RaisePropertyChanged (nameof (FullName));
                        }, ItemProperties.NameProperty.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals (object obj)
        {
            var otherTemplateLink = obj as TemplateLinkView;
            // Equality and the hash code depend only on WrappedItem, so two views of the same
            // reference are equal whether or not they are updatable.
            return otherTemplateLink != null && object.Equals (otherTemplateLink.WrappedItem, WrappedItem);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode ()
        {
            return WrappedItem?.GetHashCode () ?? 0;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose ()
        {
            if (m_DeletedSubscription != null)
            {
                m_DeletedSubscription.Dispose ();
                m_DeletedSubscription = null;
            }

            if (m_NameSubscription != null)
            {
                m_NameSubscription.Dispose ();
                m_NameSubscription = null;
            }
        }

        /// <summary>
        /// Creates a template link view for a wrapped templatereference.
        /// </summary>
        /// <param name="templateReference"></param>
        /// <returns></returns>
        public static TemplateLinkView Create (ItemReference templateReference)
        {
            // Read-only view without change tracking. Returns null for a null reference, so a view
            // never wraps null through this factory.
            return  templateReference != null ? new TemplateLinkView (templateReference, updatable: false) : null;
        }

        /// <summary>
        /// Creates an editable template link.
        /// </summary>
        /// <param name="templateReference"></param>
        /// <returns></returns>
        public static TemplateLinkView CreateUpdatable (ItemReference templateReference)
        {
            // Tracking view; the caller owns it and must dispose it to detach the handlers.
            return templateReference != null ? new TemplateLinkView (templateReference, updatable: true) : null;
        }
    }
}
