/*
 * Caches parsed Shark executable images by full file path, each in a node that watches its file
 * with a FileSystemWatcher. A node loads lazily: the first query reads the file through
 * FileAccessLock, parses the image and builds type and variable maps, or records the exception
 * instead. That result is kept until any watcher event drops it, and the next query then reloads.
 * The Try methods return false when the file is missing or the load failed, while GetLoadImage
 * throws the stored exception. A static lock guards the node dictionary, each node has its own
 * lock for its load state, and Clear disposes all watchers.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure.Service
{
    /// <summary>
    /// Static cache shared by every caller in the process, so one file is parsed once until it
    /// changes on disk.
    /// </summary>
    public static class ExternalImageCache
    {
        /// <summary>
        /// One cached file: it owns its watcher and the current LoadState, which is null before the
        /// first query and after each invalidation.
        /// </summary>
        private class CacheNode : IDisposable
        {
            private FileInfo m_FileInfo;

            private FileSystemWatcher m_Watcher;

            private LoadState m_LoadState;

            private LoadState m_PreviousState;

            public CacheNode(FileInfo imageFile)
            {
                m_FileInfo = imageFile;

                var wd = imageFile.Directory;
                // Watches only the image's own directory, with the exact file name as the filter,
                // so edits to sibling files leave this node alone. If that directory does not
                // exist, the FileSystemWatcher constructor throws and no node is cached.
                m_Watcher = new FileSystemWatcher(wd.FullName);
                m_Watcher.Filter = imageFile.Name;
                m_Watcher.IncludeSubdirectories = false;

                m_Watcher.Changed += OnChanged;
                m_Watcher.Renamed += OnRenamed;
                m_Watcher.Created += OnCreated;
                // A watcher error also invalidates, because file changes may have been lost when
                // it is raised.
                m_Watcher.Error += OnError;
                m_Watcher.Deleted += OnDeleted;
                // Events arrive on thread-pool threads, which is why InvalidateImage takes the
                // node lock.
                m_Watcher.EnableRaisingEvents = true;
            }

            private void OnDeleted(object sender, FileSystemEventArgs e)
            {
                InvalidateImage();
            }

            private void OnError(object sender, ErrorEventArgs e)
            {
                InvalidateImage();
            }

            private void OnCreated(object sender, FileSystemEventArgs e)
            {
                InvalidateImage();
            }

            private void OnRenamed(object sender, RenamedEventArgs e)
            {
                InvalidateImage();
            }

            private void OnChanged(object sender, FileSystemEventArgs e)
            {
                InvalidateImage();
            }

            public void Dispose()
            {
                // Reads the field once so unsubscribing and disposing act on one instance.
                // Afterwards the node no longer reacts to file changes, though any state it
                // already holds can still be read.
                var ws = m_Watcher;
                if (ws != null)
                {
                    ws.Changed -= OnChanged;
                    ws.Renamed -= OnRenamed;
                    ws.Created -= OnCreated;
                    ws.Error -= OnError;
                    ws.Deleted -= OnDeleted;
                    ws.EnableRaisingEvents = false;
                    ws.Dispose();
                }

                m_Watcher = null;
            }

            /// <summary>
            /// Setting m_LoadState to null makes the next GetCreateLoadState reload from disk. The
            /// replaced state is kept in m_PreviousState.
            /// </summary>
            private void InvalidateImage()
            {
                lock (m_Locker)
                {
                    m_PreviousState = m_LoadState;
                    m_LoadState = null;
                }
            }

            public SharkExecutableImage GetLoadImage()
            {
                var loadState = GetCreateLoadState();
                if (loadState.Image != null)
                {
                    return loadState.Image;
                }
                else
                {
                    throw loadState.LoadException;
                }
            }

            /// <summary>
            /// Double-checked locking: the unlocked read skips the lock once a state exists, and
            /// the second read under the lock stops two threads from both loading after an
            /// invalidation. Here m_Locker is the node's own field, not the static one.
            /// </summary>
            private LoadState GetCreateLoadState()
            {
                var loadstate = m_LoadState;
                if (loadstate == null)
                {
                    lock (m_Locker)
                    {
                        loadstate = m_LoadState;
                        if (loadstate == null)
                        {
                            m_LoadState = loadstate = LoadImage();
                        }
                    }
                }

                return loadstate;
            }

            /// <summary>
            /// Every failure is captured in loadException instead of propagating, whether it is an
            /// error from PerformActionSafe, a parse error, or a null stream reported as
            /// FileNotFoundException. As a result a failed load is cached too, until the watcher
            /// invalidates it.
            /// </summary>
            private LoadState LoadImage()
            {
                var fi = m_FileInfo;
                Exception loadException = null;
                SharkExecutableImage img = null;
                try
                {
                    FileAccessLock.PerformActionSafe(fi,
                        fs =>
                        {
                            if (fs != null)
                            {
                                try
                                {
                                    img = SharkExecutableImage.ReadFromStream(fs, true);
                                }
                                catch (Exception ex)
                                {
                                    loadException = ex;
                                }
                            }
                            else
                            {
                                loadException = new FileNotFoundException(GT.@_($"File not found"), fi.FullName);
                            }
                        });
                }
                catch (Exception ex)
                {
                    loadException = ex;
                }

                // Building the maps can also throw. Its exception then becomes the cached state
                // and the parsed image is discarded.
                if (img != null)
                {
                    try
                    {
                        return new LoadState(img);
                    }
                    catch (Exception ex)
                    {
                        loadException = ex;
                    }
                }

                return new LoadState(loadException);
            }

            private readonly object m_Locker = new object();

            /// <summary>
            /// Success means LoadException is null. The maps returned are the dictionaries built
            /// once at load, handed out through the read-only interface rather than copied.
            /// </summary>
            public bool TryGetTypes(out IReadOnlyDictionary<IIdentifier, DataTypeSection> typeDictionary, out Exception loadException)
            {
                var state = GetCreateLoadState();

                loadException = state.LoadException;
                if (loadException == null)
                {
                    typeDictionary = state.TypeMap;
                    return true;
                }
                else
                {
                    typeDictionary = null;
                    return false;
                }
            }

            public bool TryGetVariables(out IReadOnlyDictionary<IIdentifier, VariableSection> variableMap, out Exception loadException)
            {
                var state = GetCreateLoadState();

                loadException = state.LoadException;
                if (loadException == null)
                {
                    variableMap = state.VariableMap;
                    return true;
                }
                else
                {
                    variableMap = null;
                    return false;
                }
            }

            public bool TryGetImage(out SharkExecutableImage sharkExecutableImage, out Exception loadException)
            {
                var state = GetCreateLoadState();

                loadException = state.LoadException;
                if (loadException == null)
                {
                    sharkExecutableImage = state.Image;
                    return true;
                }
                else
                {
                    sharkExecutableImage = null;
                    return false;
                }
            }

            /// <summary>
            /// Состояние загрузки узла
            /// </summary>
            private class LoadState
            {
                /// <summary>
                /// Коллекция стандартных типов данных, определённых в рамках образа.
                /// </summary>
                public Dictionary<IIdentifier, DataTypeSection> TypeMap { get; private set; }

                /// <summary>
                /// Коллекция описаний переменных, определённых в рамках образа.
                /// </summary>
                public Dictionary<IIdentifier, VariableSection> VariableMap { get; private set; }

                /// <summary>
                /// Загруженный файл образа. При ошибке загрузки -&gt; null.
                /// </summary>
                public SharkExecutableImage Image { get; private set; }

                /// <summary>
                /// Эксепшен. При отсутствии эксепшена -&gt; null.
                /// </summary>
                public Exception LoadException { get; private set; }

                /// <summary>
                /// Both maps are built eagerly, so problems in sections surface at load time rather
                /// than on first query.
                /// </summary>
                public LoadState(SharkExecutableImage image)
                {
                    Image = image;
                    InitTypes(image);
                    InitVariables(image);
                }

                public void InitTypes(SharkExecutableImage image)
                {
                    var typeMap = new Dictionary<IIdentifier, DataTypeSection>();
                    if (image != null)
                    {
                        var sects = image.VmImageSection.ParsedImage.Sections.OfType<DataTypeSection>();
                        foreach (var sect in sects)
                        {
                            // Only non-internal type sections with a non-empty full name are
                            // indexed. Dictionary.Add throws on a repeated name, which turns the
                            // whole load into a failure.
                            if (!sect.IsInternal())
                            {
                                var fullName = sect.GetFullNameIdentifier();
                                if (!fullName.Equals(CanonicalIdentifier.Empty))
                                {
                                    typeMap.Add(fullName, sect);
                                }
                            }
                        }
                    }

                    TypeMap = typeMap;
                }

                public void InitVariables(SharkExecutableImage image)
                {
                    var varMap = new Dictionary<IIdentifier, VariableSection>();
                    if (image != null)
                    {
                        // Reads the Image property, which the constructor sets just before this
                        // call, so here it is the same object as the parameter.
                        var sects = Image.VmImageSection.ParsedImage.Variables;
                        foreach (var sect in sects)
                        {
                            var fullName = sect.GetFullNameIdentifier();
                            if (!fullName.Equals(CanonicalIdentifier.Empty))
                            {
                                varMap.Add(fullName, sect);
                            }
                        }
                    }

                    VariableMap = varMap;
                }

                /// <summary>
                /// Failure state: Image and both maps stay null, so callers check LoadException
                /// first.
                /// </summary>
                public LoadState(Exception exception)
                {
                    LoadException = exception;
                }
            }
        }

        /// <summary>
        /// Disposes every node's watcher and empties the cache under the static lock. Images handed
        /// out earlier stay usable, and later requests create new nodes and reload from disk.
        /// </summary>
        public static void Clear()
        {
            lock (m_Locker)
            {
                foreach (var node in m_Nodes.Values)
                {
                    node.Dispose();
                }

                m_Nodes.Clear();
            }
        }

        /// <summary>
        /// Returns false without throwing when the path is invalid, the file does not exist or the
        /// load failed. The load exception is discarded.
        /// </summary>
        public static bool TryGetImageTypes(string path, out IReadOnlyDictionary<IIdentifier, DataTypeSection> typeDictionary)
        {
            if (TryGetCreateNode(path, out var node))
            {
                return node.TryGetTypes(out typeDictionary, out var _);
            }
            else
            {
                typeDictionary = null;
                return false;
            }
        }

        public static bool TryGetImageVariables(string path, out IReadOnlyDictionary<IIdentifier, VariableSection> variableMap)
        {
            if (TryGetCreateNode(path, out var node))
            {
                return node.TryGetVariables(out variableMap, out var _);
            }
            else
            {
                variableMap = null;
                return false;
            }
        }

        public static bool TryGetImage(string path, out SharkExecutableImage sharkExecutableImage)
        {
            if (TryGetCreateNode(path, out var node))
            {
                return node.TryGetImage(out sharkExecutableImage, out var _);
            }
            else
            {
                sharkExecutableImage = null;
                return false;
            }
        }

        /// <summary>
        /// Unlike the Try methods, this does not check that the file exists. A missing file still
        /// gets a node whose load records the failure, and that failure is then thrown. Passing
        /// recreate true replaces any cached node and forces a fresh read.
        /// </summary>
        public static SharkExecutableImage GetLoadImage(string path, bool recreate = false)
        {
            FilePathHelpers.FixPath(ref path);
            return GetLoadImageImpl(new FileInfo(path), recreate);
        }

        /// <summary>
        /// Получить либо загрузить образ.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        /// <exception cref="Exception">В случае, если образ не найден или не может быть загружен (повреждён).</exception>
        public static SharkExecutableImage GetLoadImage(FileInfo fileInfo)
        {
            return GetLoadImageImpl(fileInfo);
        }

        /// <summary>
        /// Загружает образ.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="recreate">True - загрузит образ <u>вновь</u>, создаст узел.</param>
        /// <returns></returns>
        private static SharkExecutableImage GetLoadImageImpl(FileInfo fileInfo, bool recreate = false)
        {
            return GetCreateNode(fileInfo, recreate).GetLoadImage();
        }

        private static bool TryGetCreateNode(string path, out CacheNode node)
        {
            FilePathHelpers.FixPath(ref path);
            return TryGetCreateNode(new FileInfo(path), out node);
        }

        /// <summary>
        /// Refresh discards the attributes FileInfo has cached, so Exists reflects the disk now.
        /// ArgumentException and IOException, for example from a malformed path, become a false
        /// result.
        /// </summary>
        private static bool TryGetCreateNode(FileInfo fileInfo, out CacheNode node)
        {
            try
            {
                fileInfo.Refresh();
                if (fileInfo.Exists)
                {
                    node = GetCreateNode(fileInfo, false);
                    return true;
                }
            }
            catch (ArgumentException)
            {
                // ignore
            }
            catch (IOException)
            {
                // ignore
            }

            node = null;
            return false;
        }

        private static CacheNode GetCreateNode(string path, bool recreate = false)
        {
            FilePathHelpers.FixPath(ref path);
            return GetCreateNode(new FileInfo(path), recreate);
        }

        /// <summary>
        /// Keyed by FileInfo.FullName with the default ordinal comparer. Paths that normalize to
        /// the same full name share a node, but spellings that differ only in letter case get
        /// separate nodes.
        /// </summary>
        private static CacheNode GetCreateNode(FileInfo fileInfo, bool recreate)
        {
            var fpath = fileInfo.FullName;
            CacheNode node;
            lock (m_Locker)
            {
                // The non-short-circuit | still runs TryGetValue when recreate is true, so any
                // existing node is in node and can be disposed before replacement. Example: with
                // node A cached and recreate true, A is disposed, B is created and m_Nodes[fpath]
                // becomes B. With recreate false, Add is safe because the key was just found
                // missing.
                if (!m_Nodes.TryGetValue(fpath, out node) | recreate)
                {
                    if (recreate)
                    {
                        node?.Dispose();
                    }

                    node = new(fileInfo);
                    if (recreate)
                    {
                        m_Nodes[fpath] = node;
                    }
                    else
                    {
                        m_Nodes.Add(fpath, node);
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Every read and write of this dictionary happens under m_Locker.
        /// </summary>
        private static Dictionary<string, CacheNode> m_Nodes = new();

        private static readonly object m_Locker = new ();
    }
}
