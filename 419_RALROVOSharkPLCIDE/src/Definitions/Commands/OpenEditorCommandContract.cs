/*
 * Stores and looks up editor view models per command context, keyed by arbitrary objects, in a
 * dictionary kept in the context's workspace under one string key. The public members go through
 * CommandContext.Current, so they only see values written within the same command context.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class OpenEditorCommandContract
  {
    #region WorkspaceKey
    private const string WorkspaceKey = "OpenEditorCommandContract.Editor";

    private static readonly object DefaultKey = new object();

    #endregion WorkspaceKey

    #region Editor

    public static IViewModel TryGetEditor( object key )
    {
      return TryGetResult<IViewModel>( CommandContext.Current, key );
    }

    public static IEnumerable<KeyValuePair<object, IViewModel>> TryGetResults()
    {
      return TryGetResults( CommandContext.Current );
    }

    public static IEnumerable<KeyValuePair<object, IViewModel>> TryGetResults( CommandContext cc )
    {
      if( cc == null ) throw new ArgumentNullException();

      return GetDictionary<IViewModel>( cc, null );
    }

    public static void SetEditor( object key, IViewModel result )
    {
      SetResult( CommandContext.Current, key, result );
    }

    #endregion Editor

    #region Generic

    /// <summary>
    /// Falls back to defaultResult when the key is absent; a null context raises
    /// ArgumentNullException rather than returning the default.
    /// </summary>
    private static T TryGetResult<T>( CommandContext cc, object key, T defaultResult = default(T))
    {
      if( cc == null ) throw new ArgumentNullException();

      T result;

      if( GetDictionary<T>( cc, defaultResult ).TryGetValue( key, out result ) )
      {
        return result;
      }

      return defaultResult;
    }

    private static void SetResult<T>( CommandContext cc, object key, T result )
    {
      if( result == null || cc == null || key == null ) throw new ArgumentNullException();

      Dictionary<object, T> dict = GetDictionary( cc, result );

      T oldResult;
      // A key may be written again only with an equal value, as judged by
      // EqualityComparer<T>.Default. Storing a different editor under an existing key throws
      // NotSupportedException, so the first editor registered for a key stays.
      if( dict.TryGetValue( key, out oldResult ) && !EqualityComparer<T>.Default.Equals( oldResult, result ) ) throw new NotSupportedException();

      dict[ key ] = result;
    }

    /// <summary>
    /// The result argument only lets the compiler infer T; its value is not read.
    /// </summary>
    private static Dictionary<object, T> GetDictionary<T>( CommandContext cc, T result )
    {
      return (Dictionary<object, T>)cc.Workspace.GetCreate( WorkspaceKey, () => new Dictionary<object, T>() );
    }
    #endregion Generic
  }

}
