/*
 * Singleton registry where other code plugs in callbacks to walk object graphs, pull out HMI
 * templates, remap GUID references and serialize template data. Each callback is keyed either by a
 * string type id or by a CLR type, and type lookups follow the base-class chain. Traverse and
 * ExtractTemplates combine these callbacks to collect the templates reachable from an object.
 * ExtractTemplateInfo snapshots those templates, and GetRecreateHmiTemplate later turns a snapshot
 * back into a live template or a deep copy inside an HMI project. Separately, a lock-guarded
 * static dictionary keeps one HmiUsedHelper per deferred reference, recording which HMI links
 * point at it; IsHmiUsed reads from that dictionary.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Practices.Composite.Presentation.Events;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;

using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;

using RALROVO.SharkPLC.IDE.Core;

using RALROVO.SharkPLC.IDE.Solution;

using RALROVO.SharkPLC.IDE.Definitions.Events;

using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Collections;
using RALROVO.Core.Persistence.Serialization;


using System.Threading;

using Type = System.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  public class HmiTemplateManager
  {
    /// <summary>
    /// Subscribes when the type is initialised and cleans up on a background thread. The
    /// IsValueCreated check means closing a solution never builds the singleton just to clean it.
    /// </summary>
    [EventSubscription]
    private static readonly IDisposable HmiTemplateManagerInvalidateAfterSolutionClose =
      SolutionEvents.SolutionClosedEvent.Subscribe(item =>
      {
        if (m_Current.IsValueCreated)
          Current.Cleanup();
      }, ThreadOption.BackgroundThread);

    /// <summary>
    /// Thread-safe Lazy, so concurrent first reads of Current still produce a single instance.
    /// </summary>
    private static Lazy<HmiTemplateManager> m_Current = new Lazy<HmiTemplateManager>(() => new HmiTemplateManager(), isThreadSafe: true);

    public static HmiTemplateManager Current { get { return m_Current.Value; } }

    /// <summary>
    /// Static, but assigned in the private constructor, which the Lazy runs once. Entries are added
    /// by GetCreateIsUsedReg and removed by UnregisterHmiUsedLink or Cleanup, always under
    /// m_IsHmiUsedLocker.
    /// </summary>
    private static Dictionary<IDeferredReference, HmiUsedHelper> m_IsHmiUsedHelpers;
    private static readonly object m_IsHmiUsedLocker = new object();
    /// <summary>
    /// Serialises the check-then-create step in GetRecreateHmiTemplate.
    /// </summary>
    private static readonly object m_HmiTemplateRecreationLocker = new object();

    // Resolver of items for all HMI templates with known and unknown refers

    private List<Func<ItemReference, IHmiTemplate>> m_Resolvers;

    /// <summary>
    /// Type-keyed callbacks are looked up for the runtime type and each base class; the
    /// typeId-keyed ones are looked up by ITypedById.TypeId.
    /// </summary>
    private Dictionary<Type, Func<object, IEnumerable<object>>> m_Traversers = new Dictionary<Type, Func<object, IEnumerable<object>>>();
    private Dictionary<string, Func<object, IEnumerable<object>>> m_TraversersTypeId = new Dictionary<string, Func<object, IEnumerable<object>>>();

    private Dictionary<Type, Func<object, IEnumerable<IHmiTemplate>>> m_Extractors = new Dictionary<Type, Func<object, IEnumerable<IHmiTemplate>>>();
    private Dictionary<string, Func<object, IEnumerable<IHmiTemplate>>> m_ExtractorsTypeId = new Dictionary<string, Func<object, IEnumerable<IHmiTemplate>>>();


    /// <summary>
    /// The bool an updater returns is ignored by UpdateTemplateReferences_Impl.
    /// </summary>
    private Dictionary<Type, Func<object, Dictionary<Guid, ItemReference>, bool>> m_Updaters =
      new Dictionary<Type, Func<object, Dictionary<Guid, ItemReference>, bool>>();

    private Dictionary<string, Func<object, Dictionary<Guid, ItemReference>, bool>> m_UpdatersTypeId =
      new Dictionary<string, Func<object, Dictionary<Guid, ItemReference>, bool>>();


    /// <summary>
    /// Serializers are looked up by the exact runtime type of the template only, while deserializer
    /// processors are matched along the base-class chain of the data.
    /// </summary>
    private Dictionary<Type, Func<IHmiTemplate, IRalrovoSerializable>> m_Serializers = new Dictionary<Type, Func<IHmiTemplate, IRalrovoSerializable>>();
    private Dictionary<Type, Action<IRalrovoSerializable, Item, Item>> m_DeserializerProcessors = new Dictionary<Type, Action<IRalrovoSerializable, Item, Item>>();

    private HmiTemplateManager()
    {
      m_IsHmiUsedHelpers = new Dictionary<IDeferredReference, HmiUsedHelper>();

      m_Resolvers = new List<Func<ItemReference, IHmiTemplate>>();
    }

    /// <summary>
    /// Disposes every helper under the lock and empties the map; links registered afterwards create
    /// fresh helpers.
    /// </summary>
    private void Cleanup()
    {
      lock (m_IsHmiUsedLocker)
      {
        foreach (var item in m_IsHmiUsedHelpers)
          item.Value.Dispose();

        m_IsHmiUsedHelpers.Clear();
      }
    }
    #region public [must be used in outdoing static ctor] 

    /// <summary>
    /// Every registration uses Dictionary.Add, so a second callback for the same key throws
    /// ArgumentException. These maps take no lock.
    /// </summary>
    public void AddTraverser(Type type, Func<object, IEnumerable<object>> traverser)
    {
      m_Traversers.Add(type, traverser);
    }

    public void AddTraverser(string typeId, Func<object, IEnumerable<object>> traverser)
    {
      m_TraversersTypeId.Add(typeId, traverser);
    }

    public void AddExtractor(Type type, Func<object, IEnumerable<IHmiTemplate>> extractor)
    {
      m_Extractors.Add(type, extractor);
    }

    public void AddExtractor(string typeId, Func<object, IEnumerable<IHmiTemplate>> extractor)
    {
      m_ExtractorsTypeId.Add(typeId, extractor);
    }

    public void AddUpdater(Type type, Func<object, Dictionary<Guid, ItemReference>, bool> updater)
    {
      m_Updaters.Add(type, updater);
    }

    public void AddUpdater(string typeId, Func<object, Dictionary<Guid, ItemReference>, bool> updater)
    {
      m_UpdatersTypeId.Add(typeId, updater);
    }

    public void AddSerializer(Type type, Func<IHmiTemplate, IRalrovoSerializable> extractor)
    {
      m_Serializers.Add(type, extractor);
    }

    public void AddDeserializerProcessor(Type type, Action<IRalrovoSerializable, Item, Item> processor)
    {
      m_DeserializerProcessors.Add(type, processor);
    }
    #endregion

    #region Placeholders 
    /// <summary>
    /// Applies the updaters to each affected item and to every descendant Traverse yields. An
    /// object reachable by two paths is therefore updated twice.
    /// </summary>
    public void UpdateTemplateReferences(Dictionary<Guid, ItemReference> guidChanges, IEnumerable affectedItems)
    {
      foreach (var item in affectedItems)
      {
        UpdateTemplateReferences_Impl(guidChanges, item);
        foreach (var child in Traverse(item))
          UpdateTemplateReferences_Impl(guidChanges, child);
      }
    }

    /// <summary>
    /// The typeId updater runs first, then every updater registered for the runtime type and its
    /// bases, most derived first. For B : A with updaters for both, B's runs and then A's. The loop
    /// stops before typeof(object), and interfaces are never matched.
    /// </summary>
    public void UpdateTemplateReferences_Impl(Dictionary<Guid, ItemReference> guidChanges, object target)
    {
      if (target == null)
        return;

      if (target is ITypedById)
      {
        Func<object, Dictionary<Guid, ItemReference>, bool> updater;
        if (m_UpdatersTypeId.TryGetValue((target as ITypedById).TypeId, out updater))
          updater(target, guidChanges);
      }

      for (Type type = target.GetType(); type != typeof(object); type = type.BaseType)
      {
        Func<object, Dictionary<Guid, ItemReference>, bool> updater;
        if (m_Updaters.TryGetValue(type, out updater))
          updater(target, guidChanges);
      }
    }

    /// <summary>
    /// Lazy depth-first pre-order walk: each child is yielded, then all its descendants, before the
    /// next child. The target itself is not yielded. No visited set is kept, so an object reachable
    /// by two paths is yielded twice.
    /// </summary>
    public IEnumerable<object> Traverse(object target)
    {
      if (target == null)
        yield break;

      if (target is ITypedById)
      {
        Func<object, IEnumerable<object>> traverser;
        if (m_TraversersTypeId.TryGetValue((target as ITypedById).TypeId, out traverser))
          foreach (object item in traverser(target))
          {
            yield return item;
            foreach (object item1 in Traverse(item))
              yield return item1;
          }
      }

      for (Type type = target.GetType(); type != typeof(object); type = type.BaseType)
      {
        Func<object, IEnumerable<object>> traverser;
        if (m_Traversers.TryGetValue(type, out traverser))
          foreach (object item in traverser(target))
          {
            yield return item;
            foreach (object item1 in Traverse(item))
              yield return item1;
          }
      }
    }

    /// <summary>
    /// Looks only at the target itself, not its descendants. Results from the typeId extractor and
    /// from each matching type extractor are concatenated without removing duplicates.
    /// </summary>
    public IEnumerable<IHmiTemplate> ExtractTemplates(object target)
    {
      if (target == null)
        yield break;

      if (target is ITypedById)
      {
        Func<object, IEnumerable<IHmiTemplate>> extractor;
        if (m_ExtractorsTypeId.TryGetValue((target as ITypedById).TypeId, out extractor))
          foreach (IHmiTemplate item in extractor(target))
            yield return item;
      }

      for (Type type = target.GetType(); type != typeof(object); type = type.BaseType)
      {
        Func<object, IEnumerable<IHmiTemplate>> extractor;
        if (m_Extractors.TryGetValue(type, out extractor))
          foreach (IHmiTemplate item in extractor(target))
            yield return item;
      }
    }

    #endregion

    #region public 
    /// <summary>
    /// Because Traverse skips the root, extractors only run on descendants. The final Remove drops
    /// the template itself when a child refers back to it.
    /// </summary>
    public IEnumerable<IHmiTemplate> FindReferencedTemplates(IHmiTemplate template)
    {
      HashSet<IHmiTemplate> templates = new HashSet<IHmiTemplate>();

      foreach (var item in Traverse(template))
        foreach (IHmiTemplate item1 in ExtractTemplates(item))
          templates.Add(item1);
      
      templates.Remove(template);
      return templates;
    }

    /// <summary>
    /// Lazy, so nothing runs until enumerated. For each target, templates on the target come first,
    /// then those on its descendants. The distinct set spans all targets, so each template yields
    /// one info per call even if several targets reference it.
    /// </summary>
    public IEnumerable<HmiTemplateInfo> ExtractTemplateInfo(IEnumerable targets)
    {
      var distinct = new HashSet<IHmiTemplate>();

      foreach (var target in targets)
      {
        foreach (IHmiTemplate item in ExtractTemplates(target))
        {
          if (distinct.Add(item))
          {
            HmiTemplateInfo info = CreateTemplateInfo(item);
            yield return info;
          }
        }
        foreach (object item in Traverse(target))
        {
          foreach (IHmiTemplate item1 in ExtractTemplates(item))
          {
            if (distinct.Add(item1))
            {
              HmiTemplateInfo info = CreateTemplateInfo(item1);
              yield return info;
            }
          }
        }
      }
    }

    /// <summary>
    /// Snapshots the template's item, GUID and name, plus serialized data when a serializer is
    /// registered for its exact runtime type. Otherwise Data stays unset.
    /// </summary>
    private HmiTemplateInfo CreateTemplateInfo(IHmiTemplate referenced)
    {
      if (referenced == null)
        return null;

      Item item = referenced.ParentItem;
      HmiTemplateInfo info = new HmiTemplateInfo();
      info.TemplateGuid = item.GetId();
      info.TemplateName = item.GetName();

      if (m_Serializers.TryGetValue(referenced.GetType(), out var serializer))
        info.Data = serializer(referenced);

      info.TemplateItem = item;
      return info;
    }

    /// <summary>
    /// If the original GUID still resolves, its item is returned and needsUpdate stays false.
    /// Otherwise needsUpdate is true, even when an earlier recreated copy is reused.
    /// </summary>
    public Item GetRecreateHmiTemplate(HmiTemplateInfo info, Item hmiProject, out bool needsUpdate)
    {
      needsUpdate = false;

      if (GetTemplateForRefer(ItemReference.Create(info.TemplateGuid)) is IHmiTemplate referencedTemplate)
        return referencedTemplate.ParentItem;

      //-->  recreate new one (dependent of project !!!)

      needsUpdate = true;

      // Holding the lock across lookup and creation keeps two callers asking for the same missing
      // GUID from each creating a copy.
      lock (m_HmiTemplateRecreationLocker)
      {
        // The mapping from original GUID to recreated copy lives on the HMI project item, so it
        // only outlives the session if the project is saved.
        var recreatedTemplates = HmiProjectProperties.RecreatedTemplatesProperty.Get(hmiProject);

        if (recreatedTemplates.TryGetValue(info.TemplateGuid, out var itemRefer))
        {
          // A recorded copy that no longer resolves, or is marked deleted, falls through. It is
          // then recreated and its map entry overwritten.
          if (GetTemplateForRefer(itemRefer) is IHmiTemplate template && !template.IsDeleted)
          {
            return template.ParentItem;
          }
        }

        var newItem = RecreateHmiTemplate(info, hmiProject);

        // note: we need saving PROJECT
        if (newItem != null)
          recreatedTemplates[info.TemplateGuid] = newItem.GetRef();
        return newItem;
      }
    }

    /// <summary>
    /// The deep copy is passed to the deserializer processors before it is added to the project.
    /// The add goes through the UI context helper rather than running on the calling thread.
    /// </summary>
    private Item RecreateHmiTemplate(HmiTemplateInfo info, Item hmiProject)
    {
      Item origItem = info.TemplateItem;
      var newItem = Factory.Current.DeepCopyItem(origItem);
      var origGuid = origItem.GetId();
      var newGuid = newItem.GetId();

      ProcessSerializedtemplateData(info.Data, newItem, hmiProject);

      UIContextHelpers.InvokeOrSendInContext(() => hmiProject.Children.Add(newItem));

      return newItem;
    }

    private void ProcessSerializedtemplateData(IRalrovoSerializable data, Item newItem, Item hmiProject)
    {
      if (data == null)
        return;

      // Every processor registered along the data's base-class chain runs, most derived first.
      for (Type type = data.GetType(); type != typeof(object); type = type.BaseType)
      {
        Action<IRalrovoSerializable, Item, Item> processor;
        if (m_DeserializerProcessors.TryGetValue(type, out processor))
          processor(data, newItem, hmiProject);
      }
    }

    /// <summary>
    /// Resolvers are asked in registration order and the first non-null answer wins. Only then is
    /// the reference's element used, with its document cast to IHmiTemplate. The result is null
    /// when neither source yields a template.
    /// </summary>
    private IHmiTemplate GetTemplateForRefer(ItemReference itemRefer)
    {
      for (int i = 0; i < m_Resolvers.Count; i++)
      {
        var result = m_Resolvers[i](itemRefer);
        if (result != null)
          return result;
      }

      var resultItem = itemRefer.Element;
      if (resultItem != null)
        return resultItem.GetDocument() as IHmiTemplate;

      return null;
    }
    #endregion  

    #region ResolverRegister
    /// <summary>
    /// Appends to a plain List with no lock; GetTemplateForRefer reads the same list.
    /// </summary>
    public void RegisterTemplateResolver(Func<ItemReference, IHmiTemplate> resolver)
    {
      m_Resolvers.Add(resolver);
    }
    #endregion

    #region UsedRegister

    /// <summary>
    /// Maps the target to a deferred reference. An FbdNode becomes its library element, looked up
    /// by full name and the project's module name. A library element under a Program is keyed as a
    /// variable reference built from its full name and module; other library elements use their own
    /// reference. A VariableModel uses its own reference.
    /// </summary>
    public bool IsHmiUsed(object target)
    {
      if (target is FbdNode node)
      {
        target = LibraryElementReference.Create(node.GetFullNameAsIdentifier().AsCompound(), node.Project.Get(CompilationProperties.ModuleNameProperty)).Element;
      }

      IDeferredReference refer = null;

      if (target is RALROVO.SharkPLC.Compiler.STLib.LibraryElement element)
      {
        if (element.GetFurthestNonNamespaceParent() is Program)
        {
          refer = (refer = VariableModelReference.Create(element.FullNameIdentifier, String.Empty, element.GetModuleName()));
        }
        else
        {
          refer = element.GetRef();
        }
      }

      if (target is VariableModel variable)
      {
        refer = variable.GetRef();
      }

      if (refer == null)
        return false;

      // TryEnter never waits: if another thread holds the lock, the answer is false rather than
      // blocking. IsUsed is then read outside the lock.
      if (!Monitor.TryEnter(m_IsHmiUsedLocker))
        return false;

      HmiUsedHelper helper;
      try
      {
        m_IsHmiUsedHelpers.TryGetValue(refer, out helper);
      }
      finally
      {
        Monitor.Exit(m_IsHmiUsedLocker);
      }

      // No helper means no link was ever registered for this reference, so the answer is false;
      // this method never creates a helper.
      if (helper != null)
        return helper.IsUsed;

      return false;
    }

    /// <summary>
    /// Creates the matching helper subclass on first request. Other reference kinds return null, so
    /// links to them are not tracked.
    /// </summary>
    private HmiUsedHelper GetCreateIsUsedReg(IDeferredReference refer)
    {
      if (refer is LibraryElementReference)
      {
        lock (m_IsHmiUsedLocker)
          return m_IsHmiUsedHelpers.GetCreate(refer, () => new HmiUsedLibraryElementHelper(refer as LibraryElementReference));
      }

      if (refer is VariableModelReference)
      {
        lock (m_IsHmiUsedLocker)
          return m_IsHmiUsedHelpers.GetCreate(refer, () => new HmiUsedVariableModelHelper(refer as VariableModelReference));
      }
      return null;
    }
    /// <summary>
    /// Walks the chain from the outer link inward. Each deferred link found registers the outer
    /// link, not itself, with its reference's helper. For chain A → B (ref R1) → C (ref R2), the
    /// helpers for R1 and R2 both receive A.
    /// </summary>
    public void RegisterHmiUsedLink(IHmiLinkBase link, bool callback = false)
    {
      if (!(link is IHmiChainLink) && !(link is IHmiDeferredLink))
        return;

      IHmiDeferredLink deferredLink;

      var innerLink = link;
      do
      {
        if (innerLink is IHmiDeferredLink)
          if ((deferredLink = innerLink as IHmiDeferredLink).Reference is IDeferredReference refer)
            if (GetCreateIsUsedReg(refer) is HmiUsedHelper reg)
              reg.Add(link);

        if (!(innerLink is IHmiChainLink))
          break;

        innerLink = (innerLink as IHmiChainLink).InnerLink;
      }
      while (innerLink != null);

    }

    /// <summary>
    /// Mirrors RegisterHmiUsedLink and removes the same outer link from each helper on the chain. A
    /// helper left empty is taken out of the map under the lock and disposed after the lock is
    /// released, so its OnDisposing runs without holding it.
    /// </summary>
    public void UnregisterHmiUsedLink(IHmiLinkBase link)
    {
      if (!(link is IHmiChainLink) && !(link is IHmiDeferredLink))
        return;

      IHmiDeferredLink deferredLink;

      var innerLink = link;
      do
      {
        if (innerLink is IHmiDeferredLink)
          if ((deferredLink = innerLink as IHmiDeferredLink).Reference is IDeferredReference refer)
          {
            HmiUsedHelper helperToDispose = null;
            lock (m_IsHmiUsedLocker)
            {
              if (m_IsHmiUsedHelpers.TryGetValue(refer, out var helper) && helper != null)
              {
                if (helper.Remove(link))
                {
                  m_IsHmiUsedHelpers.Remove(refer);
                  helperToDispose = helper;
                }
              }
            }
            if (helperToDispose != null)
              helperToDispose.Dispose();
          }

        if (!(innerLink is IHmiChainLink))
          break;

        innerLink = (innerLink as IHmiChainLink).InnerLink;
      }
      while (innerLink != null);

    }

    /// <summary>
    /// Invalidates every other helper whose Target is the same object instance as oldTarget. The
    /// comparison is reference equality on object.
    /// </summary>
    internal void InvalidateHmiUsed(HmiUsedHelper helper, object oldTarget)
    {
      lock (m_IsHmiUsedLocker)
      {
        var helpers = m_IsHmiUsedHelpers.Values.Where(v => v != helper && v.Target == oldTarget).ToList();
        if (helpers.Count > 0)
        {
          foreach (var item in helpers)
            item.Invalidate();

          return;
        }
      }

    }
    #endregion

    #region Utils
    /// <summary>
    /// A null link accepts all templates. A DeviceLink that is not a chain link accepts PLC
    /// templates only. A chain link is unwrapped one level; an inner program link accepts Program
    /// templates, and anything else accepts FunctionBlock templates.
    /// </summary>
    public static Func<Item, bool> CreateInnerTemplateFilter(IHmiLinkBase link)
    {
      if (link == null)
        return (templateItem) => true;

      if (link is DeviceLink && !(link is IHmiChainLink))
      {
        return (templateItem) =>
        {
          return templateItem.Get(HmiTemplateItemProperties.TypeProperty) == HmiTemplateType.PLC;
        };
      }

      var chainLink = link as IHmiChainLink;
      if (chainLink != null)
        link = chainLink.InnerLink;

      if (link is IHmiProgramLink)
      {
        return (templateItem) =>
        {
          return templateItem.Get(HmiTemplateItemProperties.TypeProperty) == HmiTemplateType.Program;
        };
      }

      return (templateItem) =>
      {
        var type = templateItem.Get(HmiTemplateItemProperties.TypeProperty);
        return type == HmiTemplateType.FunctionBlock;
      };
    }

    /// <summary>
    /// Makes the same decision as CreateInnerTemplateFilter but on HmiTemplateType values; the two
    /// must stay in step.
    /// </summary>
    public static Func<HmiTemplateType, bool> CreateInnerTemplateTypeFilter(IHmiLinkBase link)
    {
      if (link == null)
        return (type) => true;

      if (link is DeviceLink && !(link is IHmiChainLink))
      {
        return (type) => type == HmiTemplateType.PLC;
      }

      var chainLink = link as IHmiChainLink;
      if (chainLink != null)
        link = chainLink.InnerLink;

      if (link is IHmiProgramLink)
      {
        return (type) => type == HmiTemplateType.Program;
      }

      return (type) => type == HmiTemplateType.FunctionBlock;
    }

    /// <summary>
    /// Device and program links are judged after unwrapping one chain level. The type-section and
    /// variable-type lookups get the original outer link (baseLink). When nothing matches, the
    /// result is null.
    /// </summary>
    public static IDeferredReference GetExpectedAssociatedReference(IHmiLinkBase link)
    {
      if (link is DeviceLink && !(link is IHmiChainLink))
        return (link as DeviceLink).ItemReference;

      IHmiLinkBase baseLink = link;
      if (link is IHmiChainLink chainLink)
        link = chainLink.InnerLink;

      if (link is IHmiProgramLink program)
      {

        if (program is ProgramLink programLink)
          return programLink.ProgramReference;
        else
          return LibraryElementReference.Create(program.NameIdentifier.AsCompound(), program.ModuleName ?? String.Empty);

      }
      if (LinkHelpers.TryGetTypeSection(baseLink, out DataTypeSection dataType))
      {
        return LibraryElementReference.Create(dataType.GetFullNameIdentifier(), dataType.GetModuleName() ?? String.Empty);
      }

      if (LinkHelpers.TryGetVariableType(baseLink, out RALROVO.SharkPLC.Compiler.STLib.Type variableType))
      {
        return variableType.GetRef();
      }

      return null;
    }
    #endregion
  }
}
