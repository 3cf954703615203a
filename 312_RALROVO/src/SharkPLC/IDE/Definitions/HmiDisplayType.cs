/*
 * Defines the abstract contract for HMI display types and a process-wide manager that collects
 * their implementations through MEF. The manager is created on the first read of Current. Its
 * constructor composes the instance against the global container while holding the shared
 * composition lock, which fills the imported array of lazy display types. DisplayTypes creates
 * each display type when it is first enumerated. The two dictionaries are built once, under a
 * private lock, from each type's AllowedTypes or AllowedTypesSimpleMode, and later reads return
 * the same cached instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using RALROVO.SharkPLC.IDE.Core;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions {
  /// <summary>
  /// Base/abstract class which describes individual display types.
  /// DisplayTypes are discovered in composition via MEF.
  /// </summary>
  public abstract class HmiDisplayType {
    public abstract string Name { get; }
    public abstract string Tooltip { get; }

    public abstract IEnumerable<HmiTemplateType> AllowedTypes { get; }

    public abstract IEnumerable<HmiTemplateType> AllowedTypesSimpleMode { get; }

    /// <summary>
    /// Implementations receive the parent item as scope and return a function that maps a candidate
    /// template name to a flag and a string.
    /// </summary>
    public abstract System.Func<string, System.Tuple<bool, string>> CreateTemplateNamePredicate(Item parentScope);

    public abstract HmiDisplayTypeParameters CreateDisplayTypeParameters();

    public HmiDisplayType() {
    }
  }

  /// <summary>
  /// Just a MEF wrapper around <see cref="Lazy{T}"/>.
  /// Internally it's an array of lazy objects (discovered via MEF)
  /// </summary>
  public class HmiDisplayTypeManager {

    /// <summary>
    /// Lazy&lt;T&gt; with the default mode is thread-safe, so concurrent first reads of Current
    /// construct and compose only one manager.
    /// </summary>
    private static readonly Lazy<HmiDisplayTypeManager> m_Current = new Lazy<HmiDisplayTypeManager>(() => new HmiDisplayTypeManager());
    
    public static HmiDisplayTypeManager Current => m_Current.Value;

    /// <summary>
    /// ComposeParts fills this array in the constructor, and each element creates its display type
    /// only when Value is first read.
    /// </summary>
    [ImportMany]
    private Lazy<HmiDisplayType>[] m_DisplayTypes;

    /// <summary>
    /// Lazy caches each created value, so repeated enumeration returns the same display type
    /// objects.
    /// </summary>
    public IEnumerable<HmiDisplayType> DisplayTypes => m_DisplayTypes.Select(lazy => lazy.Value);

    /// <summary>
    /// Guards the one-time build of both cached dictionaries.
    /// </summary>
    readonly object locker = new object();

    private Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>> m_AllowedTemplateTypes;
    public Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>> AllowedTemplateTypes {
      get {
        lock (locker) {
          // The dictionary keeps the sequence object returned at build time, and AllowedTypes is
          // not called again afterwards.
          if (m_AllowedTemplateTypes == null) {
            m_AllowedTemplateTypes = new Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>>();
            foreach (var displayType in DisplayTypes) {
              // Assignment through the indexer means a repeated display type instance overwrites
              // its entry instead of throwing.
              m_AllowedTemplateTypes[displayType] = displayType.AllowedTypes;
            }
          }
        }
        return m_AllowedTemplateTypes;
      }
    }
    
    private Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>> m_AllowedTemplateTypesSimpleMode;
    public Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>> AllowedTemplateTypesSimpleMode {
      get {
        lock (locker) {
          // Uses the same one-time pattern as AllowedTemplateTypes and shares the same lock, but
          // reads AllowedTypesSimpleMode.
          if (m_AllowedTemplateTypesSimpleMode == null) {
            m_AllowedTemplateTypesSimpleMode = new Dictionary<HmiDisplayType, IEnumerable<HmiTemplateType>>();
            foreach (var displayType in DisplayTypes) {
              m_AllowedTemplateTypesSimpleMode[displayType] = displayType.AllowedTypesSimpleMode;
            }
          }
        }
        return m_AllowedTemplateTypesSimpleMode;
      }
    }

    /// <summary>
    /// The constructor is private, so the only instance is the one created through Current.
    /// </summary>
    private HmiDisplayTypeManager() {
      // Composition runs under the shared composition lock so it does not overlap other MEF
      // composition. The lock is released even if ComposeParts throws.
      Monitor.Enter(CompositionLock.Locker);
      try {
        GlobalContext.Container.ComposeParts(this);
      } finally {
        Monitor.Exit(CompositionLock.Locker);
      }
    }
  }
}
