/*
 * Calls the given callback whenever the name of the element held by an ItemReference changes, or
 * the name of that element's "hmi_project" parent changes. The constructor subscribes to the
 * current element and its project. It then watches the reference's "Element" property. When that
 * property changes, both name subscriptions are rebuilt for the new element and the callback runs
 * once. Disposing releases all three subscriptions.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
   class TemplateNameSubscription : IDisposable
   {
      readonly ItemReference m_Source;
      readonly Action m_Callback;
      readonly IDisposable m_ReferenceSubscription;
      IDisposable m_NameSubscription;
      IDisposable m_ProjectNameSubscription;

      public TemplateNameSubscription(ItemReference source, Action callback)
      {
         if (source == null)
            throw new ArgumentNullException(nameof(source));
         if (callback == null)
            throw new ArgumentNullException(nameof(callback));

         m_Source = source;
         m_Callback = callback;
         UpdateItemSubscription();
         m_ReferenceSubscription = m_Source == null
            ? null
            : WeakExtensions.AddPropertyChangedHandler(m_Source, new Action<ItemReference>(_ => UpdateItemSubscription(true)), new[] { "Element" });
      }

      void OnNameChanged(Item source)
      {
         m_Callback?.Invoke();
      }

      /// <summary>
      /// The old subscriptions are disposed first, so a replaced element or project can no longer
      /// trigger the callback. The constructor passes false, so no callback runs during
      /// construction.
      /// </summary>
      void UpdateItemSubscription(bool raiseChange = false)
      {
         m_NameSubscription?.Dispose();
         m_ProjectNameSubscription?.Dispose();

         var item = m_Source?.Element;
         m_NameSubscription = item != null
            ? WeakExtensions.AddPropertyChangedHandler(item, new Action<Item>(OnNameChanged), new[] { ItemProperties.NameProperty.Name })
            : null;

         var project = item != null ? ItemPropertyExtensions.ParentsFirstOrDefault(item, "hmi_project") : null;
         m_ProjectNameSubscription = project != null
            ? WeakExtensions.AddPropertyChangedHandler(project, new Action<Item>(OnNameChanged), new[] { ItemProperties.NameProperty.Name })
            : null;

         // This is true only when the reference's Element changed. A different element usually has
         // a different name, even though no Name change event was raised.
         if (raiseChange)
            OnNameChanged(item);
      }

      void IDisposable.Dispose()
      {
         m_ReferenceSubscription?.Dispose();
         m_NameSubscription?.Dispose();
         m_ProjectNameSubscription?.Dispose();
      }
   }
}
