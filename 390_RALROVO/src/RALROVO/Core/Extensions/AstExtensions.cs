/*
 * Extension methods on STNode compiler tree nodes, most of which keep per-node state in the node's
 * metadata, stored by type or under string keys. GetReuseInfo works bottom-up to decide whether a
 * node can be taken over from an older tree. It caches the answer on the node and links the old
 * node back to the new one. The scope and dependency helpers pass straight through to ScopeRules
 * and DependencyAnalysis, and DescendantsAndSelf walks a subtree in pre-order without recursion.
 */
using Antlr.Runtime.Tree;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Extensions
{
  public static class AstExtensions
  {
    internal static ReuseInfo GetReuseInfo(this STNode node)
    {
      var reuseMetadata = node.TryGetMetadata<ReuseInfo>();
      if (reuseMetadata == null)
      {
        // Folding starts from an optimistic seed, and children ignored in the ReuseCheck phase
        // take no part. A node with no eligible children keeps OldNode null here, so the check
        // below turns Reuse false: such a node is reused only if ReuseInfo was attached to it
        // beforehand.
        reuseMetadata = node.Children
          .Where(n => !n.IsIgnored(CompilationPhases.ReuseCheck))
          .Select(n => GetReuseInfo(n))
          .Aggregate(
            new ReuseInfo() { Reuse = true, ChildrenReused = true },
            (ReuseInfo result, ReuseInfo a) =>
            {
              result.Reuse &= a.Reuse;
              result.ChildrenReused = a.Reuse ? result.ChildrenReused : false;
              // The candidate is the parent of the first child's old node whose token Type matches
              // this node's; once set, later children cannot replace it.
              result.OldNode = result.OldNode ?? (a.OldNode != null && a.OldNode.Parent.Type == node.Type ?
                a.OldNode.Parent as STNode :  // the old tree gets reused when the children are reused, therefore the parent of child node we have reused is the node we will reuse in res
                null);
              return result;
            }
          );
        // Reuse also needs a candidate of the same CLR type, not just the same token Type.
        reuseMetadata.Reuse = reuseMetadata.Reuse && reuseMetadata.OldNode != null && reuseMetadata.OldNode.GetType() == node.GetType();
        node.SetMetadata(reuseMetadata);
        if (reuseMetadata.OldNode != null)
        {
          reuseMetadata.OldNode.SetMetadata<STNode>("newnode", node);
        }
      }

      // Freshly aggregated info always has this set by the seed, so only info attached elsewhere
      // without a value lands here; the result can only lower Reuse.
      if (reuseMetadata.ChildrenReused == null)
      {
        reuseMetadata.ChildrenReused = node.Children.All(n => n.IsIgnored(CompilationPhases.ReuseCheck) || GetReuseInfo(n).Reuse);
        reuseMetadata.Reuse &= reuseMetadata.ChildrenReused.Value;
      }
      return reuseMetadata;
    }

    #region Scope Rules
    public static IEnumerable<LibraryElement> GetIntroducingScopes(this STNode node)
    {
      return ScopeRules.GetIntroducingScopes(node);
    }

    public static IEnumerable<LibraryElement> GetNearestBlockScopes(this STNode node)
    {
      return ScopeRules.GetNearestBlockScopes(node);
    }

    public static IEnumerable<LibraryElement> GetParentBlockScopes(this STNode node)
    {
      return ScopeRules.GetParentBlockScopes(node);
    }

    public static LibraryElement GetIntroducedScope(this STNode node)
    {
      return ScopeRules.GetIntroducedScope(node);
    }

    public static IEnumerable<LibraryElement> GetIntroducedScopes(this STNode node)
    {
      return ScopeRules.GetIntroducedScopes(node);
    }
    #endregion

    #region Dependency Analysis
    public static DependencyMetadata GetDependencies(CompilationUnitNode node)
    {
      return DependencyAnalysis.GetDependencies(node);
    }

    /// <summary>
    /// The node is marked first; if recursive, every descendant is marked depth-first, so a whole
    /// subtree can be skipped in the given phases.
    /// </summary>
    public static void SetIgnoreIn(this STNode node, CompilationPhases phases, bool recursive)
    {
      node.SetIgnoreIn(phases);
      if (recursive)
      {
        foreach (var child in node.Children)
        {
          SetIgnoreIn(child, phases, recursive);
        }
      }
    }
    #endregion

    #region Debugger Stuff
    public static STNodeDebuggerView GetDebuggerView(this STNode node)
    {
      return new STNodeDebuggerView(node);
    }

    public static STNodeReuseInfoDebuggerView GetReuseInfoDebuggerView(this STNode node)
    {
      return new STNodeReuseInfoDebuggerView(node);
    }
    #endregion "Debugger Stuff"

    #region Internal Extensions for use by the compiler

    public static IEnumerable<STNode> TryGetGeneratedList(this STNode node)
    {
      return node.TryGetMetadata<IEnumerable<STNode>>("generated.list");
    }

    public static void SetGeneratedList(this STNode node, IEnumerable<STNode> value)
    {
      node.SetMetadata("generated.list", value);
    }

    public static void ResetGeneratedList(this STNode node)
    {
      node.SetMetadata<object>("generated.list", null);
    }

    public static IList<Action> TryGetTransformations(this STNode node)
    {
      return node.TryGetMetadata<IList<Action>>("transformations");
    }

    /// <summary>
    /// On first use an empty list is stored on the node, so actions appended by callers are visible
    /// to later TryGetTransformations calls until ResetTransformations clears the slot.
    /// </summary>
    public static IList<Action> GetCreateTransformations(this STNode node)
    {
      var transformations = node.TryGetTransformations();
      if (transformations == null)
      {
        node.SetMetadata("transformations", transformations = new List<Action>());
      }
      return transformations;
    }

    public static void ResetTransformations(this STNode node)
    {
      node.SetMetadata<object>("transformations", null);
    }

    public static void SetEmitsType(this TypeSpecNode node)
    {
      node.SetMetadata("emittype");
    }

    public static bool EmitsType(this TypeSpecNode node)
    {
      // A type spec directly under a TypeLED emits its type even without the flag, and
      // ResetEmitsType cannot turn that case off.
      return node.Parent is TypeLED || node.HasMetadata("emittype");
    }

    internal static void ResetEmitsType(this TypeSpecNode node)
    {
      node.RemoveMetadata("emittype");
    }
    #endregion "Internal Extensions for use by the compiler"

    #region Traversal Extensions
    /// <summary>
    /// Pre-order, with each parent before its children and siblings left to right. For example, a
    /// root with children A and B, where B has child C, yields root, A, B, C. Children that are not
    /// STNode are skipped together with their subtrees.
    /// </summary>
    public static IEnumerable<STNode> DescendantsAndSelf(this STNode node)
    {
      if (node.ChildCount == 0)
      {
        yield return node;
        yield break;
      }
      // nodeStack holds the path from the start node down to the current node. Each matching
      // traversalState entry is the index of the next child to visit, and the parameter node is
      // reused as the cursor.
      Stack<STNode> nodeStack = new Stack<STNode>(10);
      Stack<int> traversalState = new Stack<int>(10);
      int index = 0;
      nodeStack.Push(node);
      traversalState.Push(0);
      yield return node;
      while (nodeStack.Count > 0)
      {
        // Pops every node whose children are all visited; once the stack is empty the loop below
        // finds no child left and the walk ends.
        while (nodeStack.Count > 0 && (node = nodeStack.Peek()).ChildCount <= (index = traversalState.Peek()))
        {
          nodeStack.Pop();
          traversalState.Pop();
        }
        while (index < node.ChildCount)
        {
          var child = ((BaseTree)node).Children[index++] as STNode;
          traversalState.Pop();
          traversalState.Push(index);
          if (child == null)
          {
            continue;
          }
          if (child.ChildCount == 0)
          {
            yield return child;
          }
          else
          {
            nodeStack.Push(child);
            traversalState.Push(0);
            yield return child;
            // Breaking here descends into the new child on the next pass, resuming this node later
            // at the index saved above.
            break;
          }
        }
      }
    }
    #endregion "Traversal Extensions"
  }
}
