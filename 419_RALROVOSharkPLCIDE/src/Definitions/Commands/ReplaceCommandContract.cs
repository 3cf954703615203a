/*
 * Collects the state of a replace operation per command context: a one-way allow flag, an
 * accumulating list of target objects, and results keyed by their type. All of it lives in one
 * object-keyed dictionary stored in the context workspace. Public members read and write through
 * CommandContext.Current. The Rendezvous fields expose named Rendezvous objects obtained from
 * RC.Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;


namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class ReplaceCommandContract
  {
    #region WorkspaceKey
    private const string WorkspaceKey = "ReplaceCommandContract.Targets";

    private static readonly object DefaultKey = new object();
    private static readonly IEnumerable<object> DefaultTargets = new object[ 0 ];


    #endregion WorkspaceKey

    #region Allow

    public static void DenyOperation()
    {
      // Writes only while still allowed, because SetResult refuses a second write to the same key;
      // once denied, the flag stays false for the rest of the context.
      if( IsOperationAllowed() )
      { SetResult( CommandContext.Current, "allow", false ); }
    }

    /// <summary>
    /// With no entry stored, the operation counts as allowed.
    /// </summary>
    public static bool IsOperationAllowed()
    { return TryGetResult( CommandContext.Current, "allow", true ); }

    #endregion Allow

    #region Targets

    public static IEnumerable<object> GetTargets()
    { return TryGetResult( CommandContext.Current, "ci", DefaultTargets ); }

    public static void SetTargets( IEnumerable<object> ci )
    {
      // ToArray copies the incoming sequence at call time, so later changes to the caller's
      // sequence do not alter the stored targets.
      SetOrMergeResult( CommandContext.Current, "ci", ci.ToArray() );
    }

    public static void SetTargets( object ci )
    {
      SetOrMergeResult( CommandContext.Current, "ci", new []{ci} );
    }

    #endregion Targets

    #region Generic

    /// <summary>
    /// The key is typeof(T), so each type holds at most one value, separate from the string keys
    /// used above.
    /// </summary>
    public static void SetResult<T>( T result )
    { SetResult( CommandContext.Current, typeof( T ), result ); }

    public static T TryGetResult<T>( T defaultResult = default(T) )
    { return TryGetResult( CommandContext.Current, typeof( T ), defaultResult ); }

    /// <summary>
    /// Appends instead of replacing: SetTargets(a) followed by SetTargets(new[]{ b, c }) leaves a,
    /// b, c under "ci". The merge uses Concat, so the stored value becomes a deferred sequence that
    /// is read anew on each enumeration.
    /// </summary>
    private static void SetOrMergeResult( CommandContext cc, object key, Object[] result )
    {
      if( result == null || cc == null || key == null ) throw new ArgumentNullException();

      var dict = GetDictionary(cc);

      object oldResult = null;
      if (dict.TryGetValue(key, out oldResult))
      {
        oldResult = ((IEnumerable<object>) oldResult).Concat(result);
      }
      else
      {
        oldResult = result;
      }

      dict[key] = oldResult;
    }

    /// <summary>
    /// Write-once: a second write to the same key throws NotSupportedException even when the value
    /// is equal. Unlike the merge path, a null result is accepted.
    /// </summary>
    private static void SetResult<T>( CommandContext cc, object key, T result )
    {
      if( cc == null || key == null ) throw new ArgumentNullException();

      Dictionary<object, object> dict = GetDictionary( cc );

      if( dict.ContainsKey( key ) )
      { throw new NotSupportedException(); }

      dict[ key ] = result;
    }

    private static T TryGetResult<T>( CommandContext cc, object key, T defaultResult = default(T))
    {
      if( cc == null ) { throw new ArgumentNullException(); }

      object result;

      if (GetDictionary(cc).TryGetValue(key, out result))
      {
        // The stored object is cast to T, so reading with a type other than the one written throws
        // InvalidCastException.
        return (T) result;
      }

      return defaultResult;
    }

    private static Dictionary<object, object> GetDictionary( CommandContext cc )
    { return (Dictionary<object, object>)cc.Workspace.GetCreate( WorkspaceKey, () => new Dictionary<object, object>() ); }

    #endregion Generic

    #region Rendezvous

    public static readonly Rendezvous DialogUserInput = RC.Get( "DialogUserInput" );

    public static readonly Rendezvous UserInputFinished = RC.Get( "UserInputFinished" );

    public static readonly Rendezvous TargetsDetermined = RC.Get( "TargetsDetermined" );

    public static readonly Rendezvous ResultsDetermined = RC.Get( "ResultsDetermined" );

    public static readonly Rendezvous OperationChecked = RC.Get( "OperationChecked" );

    public static readonly Rendezvous OperationPerformed = RC.Get( "OperationPerformed" );

    public static readonly Rendezvous OperationFinalized = RC.Get( "OperationFinalized" );

    #endregion Rendezvous
  }
}
