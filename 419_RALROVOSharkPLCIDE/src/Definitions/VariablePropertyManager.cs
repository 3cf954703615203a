/*
 * Decides which property definitions apply to a variable, library element or type by evaluating
 * imported predicate rules. Property definitions are fetched per marker string from the
 * composition container. On first use they are compiled, under a lock, into arrays of predicate
 * groups built from their metadata, and kept for the life of the singleton. Each query walks those
 * groups and evaluates predicates through a dictionary cache, so a predicate runs once per
 * variable; a property applies when any of its groups passes. Multi-variable queries keep only the
 * properties that pass for every variable, and type queries run predicates against a cached
 * placeholder variable of that type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  public class VariablePropertyManager
  {
    /// <summary>
    /// Per-thread scratch array that ClearCache uses to hold StatePredicate results while the cache
    /// is emptied. It is sized from m_StatePredicatesCount on first use in each thread, so that
    /// count must already be computed.
    /// </summary>
    [ThreadStatic]
    private static KeyValuePair<VariablePredicate, bool>[] m_StatePredicatesBuffer;

    /// <summary>
    /// Every VariablePredicate export, filled by ComposeParts in the constructor; GetPredicates and
    /// TryCheckPredicate match against these by Key.
    /// </summary>
    [ImportMany]
    private Lazy<VariablePredicate>[] m_Predicates;

    /// <summary>
    /// One rule of a group: its predicates are combined according to the Mode flags, as traced in
    /// PredicateGroup.Evaluate.
    /// </summary>
    internal struct PredicateRule
    {
      public PredicateMode Mode;
      public VariablePredicate[] Predicates;
    }

    internal struct PredicateGroup
    {
      public string Key;
      public PredicateRule[] Rules;

      /// <summary>
      /// Within a rule, OR mode stops at the first true predicate and AND mode stops at the first
      /// false one. A rule with no predicates starts false, and the N flag inverts the outcome.
      /// Rules are then combined by Key: a null Key passes if any rule passes, a named Key passes
      /// only if every rule passes, and a group with no rules fails. Example: an AND rule where A
      /// is true and B is false gives false, or true with N. The factory runs only on a cache miss.
      /// </summary>
      public bool Evaluate(Func<VariablePredicate, bool> factory, Dictionary<VariablePredicate, bool> cache)
      {
        var result = Rules.Length > 0;
        for (var i = 0; i < Rules.Length; i++)
        {
          ref var rule = ref Rules[i];

          var ruleResult = rule.Predicates.Length > 0;
          for (var j = 0; j < rule.Predicates.Length; j++)
          {
            if (!cache.TryGetValue(rule.Predicates[j], out var predicateResult))
            {
              predicateResult = factory(rule.Predicates[j]);
              cache[rule.Predicates[j]] = predicateResult;
            }

            // Without the OR flag, a true predicate neither ends the loop nor resets a false
            // result seen earlier.
            if (predicateResult)
            {
              if ((rule.Mode & PredicateMode.OR) == PredicateMode.OR)
              {
                ruleResult = true;
                break;
              }
            }
            else
            {
              ruleResult = false;
              if ((rule.Mode & PredicateMode.AND) == PredicateMode.AND)
                break;
            }
          }

          if ((rule.Mode & PredicateMode.N) == PredicateMode.N)
            ruleResult = !ruleResult;

          if (ruleResult)
          {
            if (Key is null)
            {
              result = true;
              break;
            }
          }
          else
          {
            result = false;
            if (Key is not null)
              break;
          }
        }

        return result;
      }
    }

    /// <summary>
    /// The three arrays are read together by index: entry i of PredicateKeys, EvaluationGroups and
    /// Modes describes one rule.
    /// </summary>
    public interface IVariablePropertyMetadata
    {
      string[][] PredicateKeys { get; }

      string[] EvaluationGroups { get; }

      PredicateMode[] Modes { get; }
    }

    /// <summary>
    /// Created on first access; the Lazy is thread-safe, so the constructor and its composition run
    /// once.
    /// </summary>
    public static VariablePropertyManager Current => m_Current.Value;

    private static Lazy<VariablePropertyManager> m_Current = new(() => new(), true);

    public static PropertyDefinitionBase[] EmptyProperties = new PropertyDefinitionBase[0];

    /// <summary>
    /// Number of imported StatePredicate instances, or -1 until the first marker is compiled; it
    /// sizes the ClearCache buffer.
    /// </summary>
    private int m_StatePredicatesCount = -1;

    private readonly object m_Locker = new();

    /// <summary>
    /// Guards m_DummyDictionary and m_LastPurgeTime in TypeResultFactory. It is separate from
    /// m_Locker, which guards m_PropertyCache.
    /// </summary>
    private readonly object m_DummyLocker = new();

    /// <summary>
    /// Maps each marker to per-property predicate groups; filled lazily by GetPropertiesForMarker
    /// and never cleared.
    /// </summary>
    private Dictionary<string, Dictionary<PropertyDefinitionBase, PredicateGroup[]>> m_PropertyCache;

    /// <summary>
    /// Dictionary key for rules whose evaluation group is null, because a Dictionary cannot hold a
    /// null key; it turns back into a null Key when the groups are built.
    /// </summary>
    private const string NullGroupKey = "NullGroup_55F8F931-2BB8-4F82-A2EF-934A090F6C86";
    /// <summary>
    /// Placeholder variables keyed by Type for type-only checks. Entries are held weakly, and
    /// collected ones are purged at most once per m_PurgeInterval (one minute).
    /// </summary>
    private WeakDictionary<Type, Variable> m_DummyDictionary;
    private DateTime m_LastPurgeTime;
    private static readonly TimeSpan m_PurgeInterval = new(0, 1, 0);

    private VariablePropertyManager()
    {
      GlobalContext.Container.ComposeParts(this);
      m_PropertyCache = new();
    }

    /// <summary>
    /// Every lookup and build runs under m_Locker, so concurrent callers for a new marker compile
    /// it once. The state predicate count is computed here on the first build, before any
    /// ClearCache call can need it.
    /// </summary>
    private Dictionary<PropertyDefinitionBase, PredicateGroup[]> GetPropertiesForMarker(string marker)
    {
      Dictionary<PropertyDefinitionBase, PredicateGroup[]> result;

      lock (m_Locker)
      {
        if (!m_PropertyCache.TryGetValue(marker, out result))
        {
          var properties = GlobalContext.Container.GetExports<PropertyDefinitionBase, IVariablePropertyMetadata>(marker) as Collection<Lazy<PropertyDefinitionBase, IVariablePropertyMetadata>>;
          result = new();

          var temp = new Dictionary<PropertyDefinitionBase, Dictionary<string, List<PredicateRule>>>();

          foreach (var property in properties)
          {
            var tempMap = temp.GetCreate(property.Value, () => new());
            for (int i = 0; i < property.Metadata.EvaluationGroups.Length; i++)
            {
              // Rules with the same evaluation group name are gathered into one list. Rule i takes
              // its predicates from PredicateKeys[i] and its mode from Modes[i].
              tempMap.GetCreate(property.Metadata.EvaluationGroups[i] ?? NullGroupKey, () => new()).Add(new()
              {
                Predicates = GetPredicates(property.Metadata.PredicateKeys[i]).ToArray(),
                Mode = property.Metadata.Modes[i]
              });
            }
          }

          foreach (var prop in temp)
          {
            // OrderBy on a bool puts named groups first and the unnamed group last, keeping the
            // existing order within each. Mapping NullGroupKey back to null switches Evaluate to
            // combining the rules as any-passes.
            var ruleGroups = prop.Value.OrderBy(group => group.Key == NullGroupKey).Select(g => new PredicateGroup
            {
              Key = g.Key == NullGroupKey ? null : g.Key,
              Rules = g.Value.ToArray()
            }).ToArray();

            result.Add(prop.Key, ruleGroups);
          }

          m_PropertyCache[marker] = result;

          if (m_StatePredicatesCount == -1)
          {
            int sum = 0;
            for (int i = 0; i < m_Predicates.Length; i++)
            {
              if (m_Predicates[i].Value is StatePredicate)
              {
                sum++;
              }
            }
            m_StatePredicatesCount = sum;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Evaluates each property's groups against the type alone, through TypeResultFactory; each
    /// property gets a fresh cache.
    /// </summary>
    public IEnumerable<PropertyDefinitionBase> GetPropertiesForVariableType(Type variableType, string marker)
    {
      return GetPropertiesForMarker(marker).Where(p => CheckPropertyForType(variableType, p.Value)).Select(l => l.Key);
    }

    /// <summary>
    /// Lazily yields each property whose groups pass for one variable. One cache is shared across
    /// all properties, so a predicate used by several properties runs once per enumeration.
    /// </summary>
    public IEnumerable<PropertyDefinitionBase> GetProperties(VariableModel variable, string marker)
    {
      var marked = GetPropertiesForMarker(marker);
      using (var props = marked.GetEnumerator())
      {
        if (!props.MoveNext())
          yield break;

        var cache = new Dictionary<VariablePredicate, bool>();
        do
        {
          if (CheckProperty(variable, props.Current.Value, null, null, cache))
            yield return props.Current.Key;
        }
        while (props.MoveNext());
      }
    }

    public IEnumerable<PropertyDefinitionBase> GetProperties(LibraryElement variable, string marker)
    {
      var marked = GetPropertiesForMarker(marker);
      using (var props = marked.GetEnumerator())
      {
        if (!props.MoveNext())
          yield break;

        var cache = new Dictionary<VariablePredicate, bool>();
        do
        {
          if (CheckProperty(variable, props.Current.Value, null, null, cache))
            yield return props.Current.Key;
        }
        while (props.MoveNext());
      }
    }

    /// <summary>
    /// Returns the properties that apply to every variable. The first variable seeds the list,
    /// later ones remove failures, and the loop stops early once nothing remains. No cache is
    /// passed, so each CheckProperty call starts a new one. Empty input returns EmptyProperties.
    /// </summary>
    public IEnumerable<PropertyDefinitionBase> GetProperties(IEnumerable<VariableModel> variables, string marker)
    {
      List<KeyValuePair<PropertyDefinitionBase, PredicateGroup[]>> marked = null;
      using (var variable = variables.GetEnumerator())
      {
        if (variable.MoveNext())
        {
          marked = GetPropertiesForMarker(marker).Where(p => CheckProperty(variable.Current, p.Value, null, null)).ToList();
          while (marked.Count > 0 && variable.MoveNext())
          {
            for (int i = 0; i < marked.Count;)
            {
              if (!CheckProperty(variable.Current, marked[i].Value, null, null))
              {
                // RemoveAt shifts the next entry into slot i, so the index advances only when the
                // entry is kept.
                marked.RemoveAt(i);
              }
              else
              {
                i++;
              }
            }
          }
        }
      }

      if (marked is null || marked.Count is 0)
        return EmptyProperties;

      return marked.Select(l => l.Key);
    }

    /// <summary>
    /// Same intersection, but one cache spans all elements. Before each further element, ClearCache
    /// drops every result except StatePredicate ones, so those are reused and the rest are
    /// recomputed.
    /// </summary>
    public IEnumerable<PropertyDefinitionBase> GetProperties(IEnumerable<LibraryElement> variables, string marker)
    {
      List<KeyValuePair<PropertyDefinitionBase, PredicateGroup[]>> marked = null;
      Dictionary<VariablePredicate, bool> cache = null;
      using (var variable = variables.GetEnumerator())
      {
        if (variable.MoveNext())
        {
          cache = new();
          marked = GetPropertiesForMarker(marker).Where(p => CheckProperty(variable.Current, p.Value, null, null, cache)).ToList();
          while (marked.Count > 0 && variable.MoveNext())
          {
            ClearCache(variable.Current, cache);
            for (int i = 0; i < marked.Count;)
            {
              if (!CheckProperty(variable.Current, marked[i].Value, null, null, cache))
              {
                marked.RemoveAt(i);
              }
              else
              {
                i++;
              }
            }
          }
        }
      }

      if (marked is null || marked.Count is 0)
        return EmptyProperties;

      return marked.Select(l => l.Key);
    }

    /// <summary>
    /// Same intersection, also subscribing to invalidation. Each predicate evaluated with
    /// onInvalidated may return a disposable, which is kept even if its property is later removed.
    /// A cached result skips the factory, so no second subscription is made for it. The out value
    /// is null for none, the single subscription for one, or a combined disposable for several.
    /// </summary>
    public IEnumerable<PropertyDefinitionBase> GetProperties(IEnumerable<object> variables, string marker, Action onInvalidated, out IDisposable invalidatedSubscription)
    {
      List<KeyValuePair<PropertyDefinitionBase, PredicateGroup[]>> marked = null;
      Dictionary<VariablePredicate, bool> cache = null;
      List<IDisposable> invalidatedSubscriptions = new();
      using (var variable = variables.GetEnumerator())
      {
        if (variable.MoveNext())
        {
          cache = new();
          marked = GetPropertiesForMarker(marker).Where(p => CheckProperty(variable.Current, p.Value, onInvalidated, invalidatedSubscriptions, cache)).ToList();
          while (marked.Count > 0 && variable.MoveNext())
          {
            ClearCache(variable.Current, cache);
            for (int i = 0; i < marked.Count;)
            {
              if (!CheckProperty(variable.Current, marked[i].Value, onInvalidated, invalidatedSubscriptions, cache))
              {
                marked.RemoveAt(i);
              }
              else
              {
                i++;
              }
            }
          }
        }
      }

      if (invalidatedSubscriptions.Count > 0)
      {
        if (invalidatedSubscriptions.Count == 1)
        {
          invalidatedSubscription = invalidatedSubscriptions[0];
        }
        else
        {
          invalidatedSubscription = invalidatedSubscriptions.ToDisposable();
        }
      }
      else
      {
        invalidatedSubscription = null;
      }

      if (marked is null || marked.Count is 0)
        return EmptyProperties;

      return marked.Select(l => l.Key);
    }

    /// <summary>
    /// Copies the StatePredicate entries to the thread's buffer and returns unchanged when every
    /// entry is one; otherwise it clears the cache and re-adds them. Example: 3 entries with 1
    /// state predicate gives index 1, the cache is cleared, and that one entry is re-added. Cache
    /// keys come from m_Predicates, so the buffer is large enough.
    /// </summary>
    private void ClearCache(object current, Dictionary<VariablePredicate, bool> cache)
    {
      if (cache.Count == 0) return;
      if (m_StatePredicatesBuffer is null)
        m_StatePredicatesBuffer = new KeyValuePair<VariablePredicate, bool>[m_StatePredicatesCount];

      var index = 0;
      foreach (var c in cache)
      {
        if (c.Key is StatePredicate)
        {
          m_StatePredicatesBuffer[index++] = c;
        }
      }

      if (index == cache.Count) return;
      cache.Clear();
      if (index > 0)
      {
        for (var i = 0; i < index; i++)
        {
          cache.Add(m_StatePredicatesBuffer[i].Key, m_StatePredicatesBuffer[i].Value);
        }
      }
    }

    /// <summary>
    /// Yields imported predicates, in import order, whose Key is in keys. Unknown keys add nothing,
    /// and a rule left with no predicates evaluates false unless negated.
    /// </summary>
    private IEnumerable<VariablePredicate> GetPredicates(string[] keys)
    {
      for (int i = 0; i < m_Predicates.Length; i++)
      {
        var p = m_Predicates[i].Value;
        if (Array.IndexOf(keys, p.Key) != -1)
        {
          yield return p;
        }
      }
    }

    /// <summary>
    /// A property applies to the type when any of its groups passes.
    /// </summary>
    private bool CheckPropertyForType(Type variableType, PredicateGroup[] ruleGroups, Dictionary<VariablePredicate, bool> cache = null)
    {
      if (variableType is null) return false;
      if (cache == null)
        cache = new();

      for (int i = 0; i < ruleGroups.Length; i++)
      {
        ref var ruleGroup = ref ruleGroups[i];
        if (ruleGroup.Evaluate(p => TypeResultFactory(variableType, p), cache))
        {
          return true;
        }
      }

      return false;
    }

    private bool TypeResultFactory(Type variableType, VariablePredicate predicate)
    {
      // PurgeCollected
      if (m_DummyDictionary is not null && m_DummyDictionary.Count > 0 && DateTime.UtcNow - m_LastPurgeTime >= m_PurgeInterval)
      {
        // The interval is checked again under the lock, so only one thread purges per interval.
        Monitor.Enter(m_DummyLocker);
        if (DateTime.UtcNow - m_LastPurgeTime >= m_PurgeInterval)
        {
          if (m_DummyDictionary.Count > 0)
          {
            m_DummyDictionary.PurgeCollected();
          }
          m_LastPurgeTime = DateTime.UtcNow;
        }
        Monitor.Exit(m_DummyLocker);
      }

      // Type predicates check the type directly and the AnyVariable key always passes. Any other
      // predicate runs against a placeholder Variable with an empty name and the given type,
      // created once per type and reused while it is alive.
      if (predicate is VariableTypePredicate typePredicate)
      {
        return typePredicate.CheckType(variableType);
      }
      else if (predicate.Key == "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable")
      {
        return true;
      }

      Monitor.Enter(m_DummyLocker);
      if (m_DummyDictionary == null) m_DummyDictionary = new();
      if (!m_DummyDictionary.TryGetValue(variableType, out var variable))
      {
        variable = m_DummyDictionary.GetOrAdd(variableType, () => new()
        {
          NameIdentifier = CasePreservingIdentifier.Empty,
          Type = variableType
        });
      }
      Monitor.Exit(m_DummyLocker);

      return predicate.Check((LibraryElement)variable);
    }

    /// <summary>
    /// Returns false when the property isn't registered for marker. Otherwise it evaluates the
    /// property's groups with a fresh cache and no subscriptions.
    /// </summary>
    public bool CheckProperty(object variable, PropertyDefinitionBase property, string marker)
    {
      var marked = GetPropertiesForMarker(marker);
      return marked is not null && marked.TryGetValue(property, out var ruleGroups) && CheckProperty(variable, ruleGroups, null, null);
    }

    /// <summary>
    /// Runs every imported predicate that has predicateKey. Returns null when the object is neither
    /// supported kind or no predicate has the key, false when any of them fails, and true when all
    /// pass.
    /// </summary>
    public bool? TryCheckPredicate(object variable, string predicateKey)
    {
      if (variable is not LibraryElement && variable is not VariableModel)
        return null;

      var predicates = m_Predicates.Select(p => p.Value).Where(p => p.Key == predicateKey);
      var result = false;
      foreach (var p in predicates)
      {
        result = true;
        if (variable is LibraryElement libel && !p.Check(libel))
          return false;

        if (variable is VariableModel model && !p.Check(model))
          return false;
      }
      if (result) return true;
      return null;
    }

    /// <summary>
    /// Returns false for objects that are neither VariableModel nor LibraryElement; otherwise any
    /// passing group makes the property apply.
    /// </summary>
    private bool CheckProperty(object variable, PredicateGroup[] ruleGroups, Action onInvalidated,
      List<IDisposable> invalidatedSubscriptions, Dictionary<VariablePredicate, bool> cache = null)
    {
      if (variable is not VariableModel && variable is not LibraryElement)
      {
        return false;
      }

      if (cache == null)
        cache = new();

      for (int i = 0; i < ruleGroups.Length; i++)
      {
        ref var ruleGroup = ref ruleGroups[i];
        if (ruleGroup.Evaluate(p => ResultFactory(variable, p, onInvalidated, invalidatedSubscriptions), cache))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Uses the subscribing Check overload only when both onInvalidated and the list are given,
    /// collecting any non-null disposable; otherwise it calls plain Check. Callers have already
    /// limited variable to VariableModel or LibraryElement, so the cast that is used matches the
    /// object.
    /// </summary>
    private bool ResultFactory(object variable, VariablePredicate predicate,
      Action onInvalidated, List<IDisposable> invalidatedSubscriptions)
    {
      if (onInvalidated is not null && invalidatedSubscriptions is not null)
      {
        Tuple<bool, IDisposable> result;
        if (variable is VariableModel)
        {
          result = predicate.Check(variable as VariableModel, onInvalidated);
        }
        else
        {
          result = predicate.Check(variable as LibraryElement, onInvalidated);
        }

        if (result.Item2 is not null)
          invalidatedSubscriptions.Add(result.Item2);

        return result.Item1;
      }

      if (variable is VariableModel)
      {
        return predicate.Check(variable as VariableModel);
      }
      return predicate.Check(variable as LibraryElement);
    }
  }
}
