/*
 * Loads a packaged library, which is a zip archive, in two stages. LoadFrom reads the whole file
 * into memory, opens it as a read-only archive, reads the "dependencies" entry and sets the name,
 * paths and version. FinishLoading then parses the "module.bin" image against other libraries,
 * loads "metadata.smt" and copies the image into the modules folder. The memory stream and the
 * archive stay open for the object's life, so GetResource can read more entries later. Each stage
 * reports expected failures as trace messages and returns null instead of throwing.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public class Library
    {
        /// <summary>
        /// Holds the full file contents, so the archive reads from memory rather than from the file
        /// on disk.
        /// </summary>
        private Stream m_LibStream;
        private ZipArchive m_Zip;

        public string ModuleName { get; private set; }
        public IEnumerable<Compiler.STLib.Library> ModuleParts { get; private set; }
        public MetadataDocument Metadata { get; private set; }
        public IEnumerable<ModuleReference> Dependencies { get; private set; }
        public FileInfo Path { get; private set; }
        public Version Version { get; private set; }
        /// <summary>
        /// Where FinishLoading writes the raw module image. LoadFrom derives it from the file name
        /// with "slb" replaced by "bin", so Motors.slb becomes Motors.bin in the modules folder.
        /// </summary>
        public FileInfo ModuleVMImagePath { get; private set; }

        /// <summary>
        /// Returns an open stream for the named archive entry, which the caller then owns. A
        /// missing entry or a read error is traced and yields null. Needs the archive that LoadFrom
        /// creates.
        /// </summary>
        public Stream GetResource(string path)
        {
            try
            {
                return m_Zip.OpenEntryStream(path);
            }
            catch (InvalidOperationException)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Couldn't find resource in the library {0}, resource asked for: {1}"), Path.ToString(), path);
                return null;
            }
            catch (IOException)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("There was an error while accessing a resource in the library {0}, resource asked for: {1}"), Path.ToString(), path);
                return null;
            }
        }

        /// <summary>
        /// First loading stage. It returns null after a trace when the file can't be read or isn't
        /// a valid archive; other exception types propagate to the caller.
        /// </summary>
        internal static Library LoadFrom(FileInfo libfile)
        {
            var library = new Library();
            try
            {
                FileAccessLock.PerformActionSafe(libfile, fs =>
                {
                    // A null stream means the file could not be opened. FileNotFoundException is
                    // an IOException, so once it is rethrown it reaches the catch below and the
                    // method returns null.
                    if (fs == null)
                        throw new FileNotFoundException(string.Empty, libfile.FullName);
                    // Presizes the buffer to the file length. The stream is rewound after the copy
                    // so the archive reads it from the start.
                    MemoryStream libraryStream = new MemoryStream((int)fs.Length);
                    fs.CopyTo(libraryStream);
                    libraryStream.Position = 0;
                    library.m_LibStream = libraryStream;
                }, FileMode.Open, FileAccess.Read, FileShare.Read, onFinalFailureAction: (op, e) => { if (op == ExceptionHandlingOption.Throw) e.ThrowPreserved(); });
                var zip = library.m_Zip = new ZipArchive(library.m_LibStream, ZipArchiveMode.Read);

                IEnumerable<ModuleReference> references;
                // A missing or unreadable dependencies entry is not fatal: any exception here
                // leaves the library with an empty dependency list.
                try
                {
                    // ToArray reads the whole list before the using block disposes the entry
                    // stream.
                    using (var modulereferenceStream = zip.OpenEntryStream("dependencies"))
                        references = new RalrovoXmlSerializer(modulereferenceStream).ReadRoot<PersistentList<ModuleReference>>("http://shark-ide.example/shark-ide-2", "dependencies", "http://shark-ide.example/shark-ide-2", "module").ToArray();
                }
                catch (Exception)
                {
                    references = new ModuleReference[0];
                }

                library.Dependencies = references;
                // The name is the file name without ".slb", so Motors.slb gives Motors.
                // FinishLoading keeps only converted parts with exactly this name.
                library.ModuleName = libfile.Name.Replace(".slb", string.Empty);
                library.ModuleVMImagePath = PathNames.ModulesPath.GetFileInfo(libfile.Name.Replace("slb", "bin"));
                library.Path = libfile;
                // The version is fixed at 1.0; it is not read from the archive.
                library.Version = new Version(1, 0);
                return library;
            }
            catch (InvalidOperationException e)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load and parse the library {0}: {1}"), libfile.ToString(), e.Message);
                return null;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load and parse the library {0}: {1}"), libfile.ToString(), e.Message);
                return null;
            }
        }

        /// <summary>
        /// Second stage; it needs the archive opened by LoadFrom. searchLibs go to the image
        /// conversion together with the parsed image. Returns this on success, or null after
        /// tracing an InvalidOperationException or IOException, such as a missing entry; other
        /// exceptions propagate.
        /// </summary>
        internal Library FinishLoading(Compiler.STLib.Library[] searchLibs)
        {
            try
            {
                var binStream = BinaryDocument.CreateEmpty();
                using (var imageStream = m_Zip.OpenEntryStream("module.bin"))
                    binStream.LoadFrom(imageStream);

                var metaDocument = new MetadataDocument(null);
                using (var metadataStream = m_Zip.OpenEntryStream("metadata.smt"))
                    metaDocument.LoadFrom(metadataStream);

                var convertedLibs = ImageToLib.ConvertToLibrary(Image.Parse(binStream.Data), searchLibs);
                // The conversion can yield several libraries. Only those whose name equals
                // ModuleName become this module's parts.
                ModuleParts = convertedLibs.Where(lib => lib.Name == ModuleName).ToArray();
                this.Metadata = metaDocument;

                // The modules folder must exist before the image file is created in it.
                PathNames.ModulesPath.CreateDirectory();
                FileAccessLock.PerformActionSafe(ModuleVMImagePath, fs =>
                {
                    if (fs != null)
                    {
                        // The image entry is opened a second time because the first stream was
                        // consumed and disposed during parsing.
                        using (var binStreamEntry = m_Zip.GetEntry("module.bin").Open())
                            binStreamEntry.CopyStream(fs);
                        fs.Flush();
                    }
                }, FileMode.Create, FileAccess.Write, FileShare.None, onFinalFailureAction: (op, e) =>
                {
                    // Unlike in LoadFrom, a final failure to write the image is only traced here
                    // and not rethrown.
                    if (op == ExceptionHandlingOption.Throw)
                        CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load and parse the library {0}: {1}"), Path.ToString(), e.Message);
                });
                return this;
            }
            catch (InvalidOperationException e)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load and parse the library {0}: {1}"), Path.ToString(), e.Message);
            }
            catch (IOException e)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("Load"), GT._("Cannot load and parse the library {0}: {1}"), Path.ToString(), e.Message);
            }
            return null;
        }

        /// <summary>
        /// Instances come only from LoadFrom.
        /// </summary>
        private Library() { }
    }
}
