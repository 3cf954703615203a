/*
 * Caches an external source's executable image, together with the type and variable sections
 * parsed from it, keyed by full-name identifier. TryCreate succeeds only when the source's image
 * path resolves to an existing file, and it then starts a FileSystemWatcher on that one file. Any
 * change, rename, creation, deletion or watcher error clears the cached image and maps. The next
 * TryGetTypes, TryGetVariables or TryGetImage call reloads through LoadImage, which also rebuilds
 * both maps. Load failures are kept and returned through the out parameter instead of being
 * thrown, and Dispose detaches and releases the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.ImageParser;
using SolutionModel = RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Infrastructure.Service
    {
    internal class ExternalImageCacheItem : IDisposable
        {
        private SharkExecutableImage m_Image;
        /// <summary>
        /// Both maps start empty, are replaced whole by InitTypes and InitVariables, and are set to
        /// null by InvalidateImage.
        /// </summary>
        private Dictionary<IIdentifier, DataTypeSection> m_TypeMap = new Dictionary<IIdentifier, DataTypeSection>();
        private Dictionary<IIdentifier, VariableSection> m_VariableMap = new Dictionary<IIdentifier, VariableSection>();
        /// <summary>
        /// Exception from the last LoadImage; null means that load did not fail.
        /// </summary>
        private Exception m_LoadException;
        private Item m_ExternalSource;
        private FileSystemWatcher m_Watcher;
        /// <summary>
        /// Taken by the reset done from watcher events, which a FileSystemWatcher raises on
        /// thread-pool threads.
        /// </summary>
        private readonly object m_Locker = new object();

        /// <summary>
        /// Private so instances come only from TryCreate, which sets the source and starts the
        /// watcher.
        /// </summary>
        private ExternalImageCacheItem() { }

        public static bool TryCreate(Item externalSource, out ExternalImageCacheItem cacheNode)
            {
            cacheNode = null;
            FileInfo imageFile;

            if(TryGetExecutableImageFileInfo(externalSource, out imageFile))
                {
                cacheNode = new ExternalImageCacheItem();
                cacheNode.m_ExternalSource = externalSource;
                cacheNode.InitWatcher(imageFile);

                return true;
                }

            return false;
            }

        private void InitWatcher(FileInfo imageFile)
            {
            // Watches the file's directory, narrowed to this one file name by Filter;
            // EnableRaisingEvents is set last, after every handler is attached.
            m_Watcher = new FileSystemWatcher(imageFile.Directory.FullName);
            m_Watcher.Filter = imageFile.Name;
            m_Watcher.IncludeSubdirectories = false;
            m_Watcher.Changed += OnChanged;
            m_Watcher.Renamed += OnRenamed;
            m_Watcher.Created += OnCreated;
            m_Watcher.Error += OnError;
            m_Watcher.Deleted += OnDeleted;
            m_Watcher.EnableRaisingEvents = true;
            }

        public void InitTypes(SharkExecutableImage image)
            {
            // A new dictionary is filled and then assigned in one step, so readers see either the
            // old map or the complete new one; a null image yields an empty map.
            var typeMap = new Dictionary<IIdentifier, DataTypeSection>();
            if(image != null)
                {
                foreach(var type in image.VmImageSection.ParsedImage.Sections.OfType<DataTypeSection>())
                    {
                    // Internal types and types whose full name equals CanonicalIdentifier.Empty
                    // are kept out of the map.
                    if(type.IsInternal()) continue;

                    var fullNameId = type.GetFullNameIdentifier();
                    if(fullNameId.Equals(CanonicalIdentifier.Empty)) continue;

                    // Add throws ArgumentException on a duplicate full name; LoadImage calls this
                    // after its try block, so that exception reaches the TryGet caller.
                    typeMap.Add(fullNameId, type);
                    }
                }

            m_TypeMap = typeMap;
            }

        public void InitVariables(SharkExecutableImage image)
            {
            var variableMap = new Dictionary<IIdentifier, VariableSection>();
            if(image != null)
                {
                foreach(var var in image.VmImageSection.ParsedImage.Variables)
                    {
                    var fullNameId = var.GetFullNameIdentifier();
                    if(fullNameId.Equals(CanonicalIdentifier.Empty)) continue;

                    // Same duplicate-key behaviour as in InitTypes.
                    variableMap.Add(fullNameId, var);
                    }
                }

            m_VariableMap = variableMap;
            }

        #region Watcher events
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

        /// <summary>
        /// Clearing m_Image is what makes the next TryGet call reload; the maps are cleared too, so
        /// old ones are not handed out.
        /// </summary>
        private void InvalidateImage()
            {
            lock(m_Locker)
                {
                m_Image = null;
                m_TypeMap = null;
                m_VariableMap = null;
                }
            }
        #endregion

        private void LoadImage()
            {
            // Both are reset first, so an earlier image or error never outlives a new load
            // attempt.
            m_Image = null;
            m_LoadException = null;

            FileInfo imageFile;
            // When the path no longer resolves, neither an image nor an exception is set; the
            // TryGet methods then answer from whatever maps remain, which are null after an
            // invalidation.
            if(TryGetExecutableImageFileInfo(m_ExternalSource, out imageFile))
                {
                if(imageFile.Exists)
                    {
                    try
                        {
                        // Any exception that escapes the read is stored in m_LoadException rather
                        // than thrown.
                        imageFile.PerformActionSafe(fs =>
                                { m_Image = SharkExecutableImage.ReadFromStream(fs, true); });
                        }
                    catch(Exception e)
                        {
                        m_LoadException = e;
                        }
                    }
                else
                    {
                    m_LoadException = new FileNotFoundException("EXS file not found", imageFile.FullName);
                    }
                }

            // Maps are rebuilt only from an image that was read, variables before types.
            if(m_Image != null)
                {
                InitVariables(m_Image);
                InitTypes(m_Image);
                }
            }

        private static bool TryGetExecutableImageFileInfo(Item externalSource, out FileInfo executableImageFileInfo)
            {
            executableImageFileInfo = null;
            // The configured path is tried first as given, after FixPath; FileInfo resolves a
            // relative path against the process's current directory.
            var exsPath = SolutionModel.DataSourceProperties.ExecutableImagePath.Get(externalSource);
            if(string.IsNullOrWhiteSpace(exsPath)) return false;

            FilePathHelpers.FixPath(ref exsPath);
            executableImageFileInfo = new FileInfo(exsPath);

            if(!executableImageFileInfo.Exists)
                {
                // Only when that file is missing and the source has a solution ancestor is the
                // path retried under the solution's definition directory; Path.Combine returns an
                // absolute exsPath unchanged.
                var solutionItem = externalSource.ParentsFirstOrDefault("solution");
                if(solutionItem != null)
                    {
                    exsPath = SolutionModel.DataSourceProperties.ExecutableImagePath.Get(externalSource);

                    // Получить директорию для хранения дефиниций - тут хранятся все тым и все экземпляры без привязок
                    var definitionDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(solutionItem);

                    // Склеить путь и заменить имя файла на EXS импорта
                    var combinePath = Path.Combine(definitionDir, exsPath);

                    executableImageFileInfo = new FileInfo(combinePath);
                    }
                }

            // True only when the last candidate file exists; the FileInfo is still returned when
            // it does not.
            return executableImageFileInfo.Exists;
            }

        public bool TryGetTypes(out IReadOnlyDictionary<IIdentifier, DataTypeSection> typeDictionary, out Exception loadException)
            {
            // Lazy load: a null image, whether from a new item, an invalidation or a failed load,
            // triggers a fresh read on each call.
            if(m_Image == null) LoadImage();

            loadException = m_LoadException;
            typeDictionary = m_TypeMap;

            // Success needs no load error and a non-null map; an image with no public types still
            // succeeds with an empty map.
            return m_LoadException == null && m_TypeMap != null;
            }

        public bool TryGetVariables(out IReadOnlyDictionary<IIdentifier, VariableSection> variableMap, out Exception loadException)
            {
            if(m_Image == null) LoadImage();

            loadException = m_LoadException;
            variableMap = m_VariableMap;

            return m_LoadException == null && m_VariableMap != null;
            }

        public bool TryGetImage(out SharkExecutableImage sharkExecutableImage, out Exception loadException)
            {
            if(m_Image == null) LoadImage();

            loadException = m_LoadException;
            sharkExecutableImage = m_Image;

            return m_LoadException == null && m_Image != null;
            }

        #region IDisposable Members

        public void Dispose()
            {
            // Handlers are removed and raising is stopped before disposal; clearing m_Watcher
            // makes a second Dispose do nothing.
            var watcher = m_Watcher;
            if(watcher != null)
                {
                watcher.Changed -= OnChanged;
                watcher.Renamed -= OnRenamed;
                watcher.Created -= OnCreated;
                watcher.Error -= OnError;
                watcher.Deleted -= OnDeleted;
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                }

            m_Watcher = null;
            }
        #endregion
        }
    }
