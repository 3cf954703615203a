/*
 * Holds the shared state of a box-version replacement command in one dictionary kept in the
 * current CommandContext's workspace. Five rendezvous points name the stages of the command, from
 * targets determined through deleting originals. Participants use the accessors here to record the
 * scope code unit, the set of target types, original-to-new type replacements and original-to-new
 * node replacements, or to deny the operation. Every accessor works on CommandContext.Current and
 * throws ArgumentNullException when that is null.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System;
using System.Linq;
using System.Collections.Generic;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class ReplaceBoxVersionCommandContract
  {
    public static readonly RC.Rendezvous TargetsDetermined = RC.Get(
      nameof(ReplaceBoxVersionCommandContract) + ".TargetsDetermined");

    public static readonly RC.Rendezvous AssignReplacements = RC.Get(
      nameof(ReplaceBoxVersionCommandContract) + ".AssignReplacements");

    public static readonly RC.Rendezvous CreateReplacements = RC.Get(
      nameof(ReplaceBoxVersionCommandContract) + ".CreateReplacements");

    public static readonly RC.Rendezvous ProcessReplacements = RC.Get(
      nameof(ReplaceBoxVersionCommandContract) + ".ProcessReplacements");

    public static readonly RC.Rendezvous DeleteOriginals = RC.Get(
      nameof(ReplaceBoxVersionCommandContract) + ".DeleteOriginals");

    const string ScopeKey = "ScopeCodeUnit";
    const string TargetTypesKey = "TargetTypes";
    const string TypeReplacementsKey = "TypeReplacements";
    const string ReplacedNodesKey = "ReplacedNodes";

    const string WorkspaceKey = nameof(ReplaceBoxVersionCommandContract);

    /// <summary>
    /// Can be set only once per command, since SetResult rejects a key that is already present, as
    /// well as a null value.
    /// </summary>
    public static Item ScopeCodeUnit
    {
      get => TryGetResult<Item>(CommandContext.Current, ScopeKey);
      set => SetResult(CommandContext.Current, ScopeKey, value);
    }

    /// <summary>
    /// Reads as allowed until DenyOperation stores false. Checking first lets DenyOperation be
    /// called repeatedly without hitting the write-once exception.
    /// </summary>
    public static bool IsOperationAllowed() => TryGetResult(CommandContext.Current, @"allow", true);
    public static void DenyOperation()
    {
      if (IsOperationAllowed())
        SetResult(CommandContext.Current, @"allow", false);
    }

    /// <summary>
    /// Returns a snapshot array, or null if no type has been pushed yet.
    /// </summary>
    public static LibraryElement[] GetTargetTypes()
    {
      var types = TryGetResult<HashSet<LibraryElement>>(CommandContext.Current, TargetTypesKey);
      return types != null
        ? types.ToArray()
        : null;
    }

    public static void PushTargetType(LibraryElement type)
    {
      var types = TryGetResult<HashSet<LibraryElement>>(CommandContext.Current, TargetTypesKey);

      // The set is created on the first push and then read back, so later pushes add to the same
      // stored instance. Pushing the same type twice adds it once.
      if (types == null)
      {
        SetResult(CommandContext.Current, TargetTypesKey, new HashSet<LibraryElement>());
        types = TryGetResult<HashSet<LibraryElement>>(CommandContext.Current, TargetTypesKey);
      }

      types.Add(type);
    }

    /// <summary>
    /// A read-only view of the dictionary filled by PushTypeReplacement. It is null before the
    /// first push.
    /// </summary>
    public static IReadOnlyDictionary<LibraryElement, LibraryElement> GetTypeReplacements()
    {
      return TryGetResult<IReadOnlyDictionary<LibraryElement, LibraryElement>>(
        CommandContext.Current, TypeReplacementsKey);
    }

    public static void PushTypeReplacement(LibraryElement originalType, LibraryElement newType)
    {
      var replacements = TryGetResult<IDictionary<LibraryElement, LibraryElement>>(
        CommandContext.Current, TypeReplacementsKey);

      if (replacements == null)
      {
        SetResult(CommandContext.Current, TypeReplacementsKey, new Dictionary<LibraryElement, LibraryElement>());
        replacements = TryGetResult<IDictionary<LibraryElement, LibraryElement>>(
          CommandContext.Current, TypeReplacementsKey);
      }

      // Dictionary.Add throws if the same original type is pushed twice within one command.
      replacements.Add(originalType, newType);
    }

    public static IReadOnlyDictionary<FbdNode, FbdNode> GetReplacedNodes()
    {
      return TryGetResult<IReadOnlyDictionary<FbdNode, FbdNode>>(
        CommandContext.Current, ReplacedNodesKey);
    }

    public static void PushNodeChange(FbdNode originalNode, FbdNode newNode)
    {
      var replacements = TryGetResult<IDictionary<FbdNode, FbdNode>>(
        CommandContext.Current, ReplacedNodesKey);

      if (replacements == null)
      {
        SetResult(CommandContext.Current, ReplacedNodesKey, new Dictionary<FbdNode, FbdNode>());
        replacements = TryGetResult<IDictionary<FbdNode, FbdNode>>(
          CommandContext.Current, ReplacedNodesKey);
      }

      // As with types, pushing the same original node twice throws.
      replacements.Add(originalNode, newNode);
    }

    /// <summary>
    /// Stores a key exactly once. Null arguments throw ArgumentNullException and an existing key
    /// throws NotSupportedException. This is why the collections are filled in place after creation
    /// rather than stored again.
    /// </summary>
    static void SetResult<T>(CommandContext cc, object key, T result)
    {
      if (result == null || cc == null || key == null)
        throw new ArgumentNullException();

      var dictionary = GetDictionary(cc);

      if (dictionary.ContainsKey(key))
        throw new NotSupportedException();

      dictionary[key] = result;
    }

    /// <summary>
    /// Returns defaultResult when the key is missing. A stored value of an incompatible type makes
    /// the cast throw.
    /// </summary>
    static T TryGetResult<T>(CommandContext cc, object key, T defaultResult = default(T))
    {
      if (cc == null)
        throw new ArgumentNullException();

      var dictionary = GetDictionary(cc);

      if (dictionary.TryGetValue(key, out var result))
        return (T)result;

      return defaultResult;
    }

    /// <summary>
    /// One dictionary per command workspace, created on first access under the class name.
    /// </summary>
    static Dictionary<object, object> GetDictionary(CommandContext cc) => (Dictionary<object, object>)cc.Workspace.GetCreate(
        WorkspaceKey, () => new Dictionary<object, object>());
  }
}
