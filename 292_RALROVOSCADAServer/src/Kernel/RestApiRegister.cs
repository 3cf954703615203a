/*
 * Maps REST paths to handler delegates. Registration joins the path segments with '/' into a key.
 * It stores the handler in one of three case-insensitive dictionaries: synchronous POST,
 * asynchronous POST or asynchronous GET. At dispatch, the same kind of key is taken from the
 * operation context and looked up. The POST lookup checks both POST dictionaries, because a path
 * may hold a handler in either one or in both.
 */
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Shared.Plugins.Modules;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Server.Kernel
{
  internal class RestApiRegister : IRestApiRegister
  {
    private KernelImplementation m_Kernel;
    
    /// <summary>
    /// Segments may not contain slashes, backslashes or spaces, so each segment maps to exactly one
    /// level of the joined path.
    /// </summary>
    private static readonly char[] InvalidPathChars = new char[] {'/', '\\', ' '};

    //Update GetPostRestApiExecutors after adding new sync or async type
    private Dictionary<string, Tuple<PostRestSyncApiExecutorDelegate, bool>> m_PostRestSyncApiExecutors;

    /// <summary>
    /// The bool stored with each POST handler is the createCompressedResponseIfPossible flag given
    /// at registration.
    /// </summary>
    private Dictionary<string, Tuple<PostRestAsyncApiExecutorDelegate, bool>> m_PostRestAsyncApiExecutors;

    //Update GetGetRestApiExecutors after adding new sync or async type
    private Dictionary<string, Tuple<GetRestAsyncApiExecutorDelegate, CompressionAllowedDelegate>> m_GetRestAsyncApiExecutors;

    public RestApiRegister(KernelImplementation kernel)
    {
      m_Kernel = kernel;
      
      m_PostRestSyncApiExecutors = new Dictionary<string, Tuple<PostRestSyncApiExecutorDelegate, bool>>(StringComparer.OrdinalIgnoreCase);
      m_PostRestAsyncApiExecutors = new Dictionary<string, Tuple<PostRestAsyncApiExecutorDelegate, bool>>(StringComparer.OrdinalIgnoreCase);

      // OrdinalIgnoreCase makes "Project/Values" and "project/values" resolve to the same handler.
      m_GetRestAsyncApiExecutors = new Dictionary<string, Tuple<GetRestAsyncApiExecutorDelegate, CompressionAllowedDelegate>>(
        StringComparer.OrdinalIgnoreCase);
    }

    private static string GetPathString(string[] path)
    {
      if (path == null || path.Length == 0)
        throw new ArgumentException("Path cannot be null or empty.");
      return CreatePathFromUrlSegments(path);
    }

    #region IRestApiRegister Members

    public void RegisterPostRestSyncApi(string[] path, PostRestSyncApiExecutorDelegate executor,
      bool createCompressedResponseIfPossible)
    {
      string pathString = GetPathString(path);
      // Registering the same path again replaces the earlier handler without error.
      m_PostRestSyncApiExecutors[pathString] = new Tuple<PostRestSyncApiExecutorDelegate, bool>(
        executor, createCompressedResponseIfPossible);
    }
    
    public void RegisterPostRestAsyncApi(string[] path, PostRestAsyncApiExecutorDelegate executor,
      bool createCompressedResponseIfPossible)
    {
      string pathString = GetPathString(path);
      m_PostRestAsyncApiExecutors[pathString] = new Tuple<PostRestAsyncApiExecutorDelegate, bool>(
        executor, createCompressedResponseIfPossible);
    }

    public void RegisterGetRestAsyncApi(string[] path, GetRestAsyncApiExecutorDelegate executor,
      CompressionAllowedDelegate compressionAllowed)
    {
      string pathString = GetPathString(path);
      // GET handlers store a delegate that decides on compression, instead of a fixed flag.
      m_GetRestAsyncApiExecutors[pathString] =
        new Tuple<GetRestAsyncApiExecutorDelegate, CompressionAllowedDelegate>(executor, compressionAllowed);
    }
    
    #endregion IRestApiRegister Members

    /// <summary>
    /// Example: { "api", "values" } becomes "api/values", while { "api", "my values" } throws
    /// ArgumentException because of the space.
    /// </summary>
    private static string CreatePathFromUrlSegments(IList<string> path)
    {
      StringBuilder pathString = new StringBuilder();
      for (int i = 0; i < path.Count; i++)
      {
        if (path[i].IndexOfAny(InvalidPathChars) >= 0)
          throw new ArgumentException("Path contains invalid chars.");
        if (i > 0)
          pathString.Append('/');
        pathString.Append(path[i]);
      }
      return pathString.ToString();
    }

    /// <summary>
    /// Keys for incoming requests come from WebServerUtilities.GetRelativePath rather than from
    /// segment joining. Lookups match only when it yields the same '/'-joined form.
    /// </summary>
    private static string CreatePathFromUrlSegments(OperationContext context)
    {
      return WebServerUtilities.GetRelativePath(context, 1);
    }

    //Update GetPostRestApiExecutors after adding new sync or async type
    internal void GetPostRestApiExecutors(OperationContext context,
      out Tuple<PostRestSyncApiExecutorDelegate, bool> syncExecutor, out Tuple<PostRestAsyncApiExecutorDelegate, bool> asyncExecutor)
    {
      string path = CreatePathFromUrlSegments(context);
      // TryGetValue leaves an out value null when the path is not registered, so the caller gets
      // null for each missing kind.
      m_PostRestSyncApiExecutors.TryGetValue(path, out syncExecutor);
      m_PostRestAsyncApiExecutors.TryGetValue(path, out asyncExecutor);
    }

    //Update GetGetRestApiExecutors after adding new sync or async type
    internal void GetGetRestApiExecutors(OperationContext context,
      out Tuple<GetRestAsyncApiExecutorDelegate, CompressionAllowedDelegate> asyncExecutor)
    {
      string path = CreatePathFromUrlSegments(context);
      m_GetRestAsyncApiExecutors.TryGetValue(path, out asyncExecutor);
    }
  }
}
