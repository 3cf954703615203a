/*
 * Provides deploy pipeline steps as static task methods, each tagged with a Task attribute that
 * names its deploy stage alongside other stage names. GenerateRCExportFile walks the libraries of
 * the involved projects and the controller and collects variable entries. It writes them as
 * semicolon-separated .vlist files in two encodings, adding extra columns from the metadata
 * extensions returned by the two pre-generate stage methods. AddControllerEndpoints resolves each
 * TCP controller's host and replaces its "deploy" endpoint. The Emit helpers report messages under
 * a category built from EmitPrefixText and the controller name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.STLib.Expressions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.Compiler.Operators.Unary;
using RALROVO.SharkPLC.Compiler.STLib.Declarations;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Net;
using RALROVO.Interop;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using SolutionModel;
    using ImageParser;
    using static Environment;

    public static partial class DeployTask
    {

        #region Implementation

        /// <summary>
        /// Runs at the ".Finished" stage of the multi-controller deploy, saving every deployed
        /// controller and then announcing the outcome.
        /// </summary>
        [Task(DeployControllersTask + ".Finished", DeployControllersTask + ".SetupImage")]
        private static void DeployManyAllFinishedImpl(BuildAndDeploy.DeployControllersParameters param)
        {
            // Builds one save bundle over the controllers of all deploy parameter sets, in the
            // order of param.DeployParams.
            var saveFilesTask = SaveTask.Bundle.Build<TaskBundleParameters, RALROVO.ApplicationModel.Infrastructure.Void, Item[]>
            (
                param.CancellationToken,
                param.DeployParams.Select(x => x.Controller).ToArray()
            );

            // Registers the save bundle with the parent bundle before starting it; Join then
            // blocks this task until saving ends.
            TaskInstance.Current.ParentBundle.TrackOtherBundle(saveFilesTask);
            saveFilesTask.Start();
            saveFilesTask.Join();

            // Any result other than Success counts as an error here, so a failed or unsuccessful
            // save marks the whole deploy as failed.
            param.ContainsError = saveFilesTask.OperationResult != TaskOperationResult.Success;

            // The event carries the inverse of ContainsError, so listeners receive true only when
            // the save succeeded.
            BuildEvents.DeployFinishedEvent.Publish(!param.ContainsError);
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses of these types are not recognised; unknown
        /// types give an empty string, unlike the section overload below, which gives "simple".
        /// </summary>
        public static string GetTypeFamily(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            var typeOfType = type.GetType();
            if (typeOfType == typeof(StructureType))
                return "struct";
            if (typeOfType == typeof(FunctionBlockType))
                return "fb";
            if (typeOfType == typeof(ArrayType))
                return "array";
            return "";
        }

        /// <summary>
        /// Section counterpart of the type overload: struct, FB and array sections map to their
        /// family names, and every other section kind falls back to "simple".
        /// </summary>
        public static string GetTypeFamily(DataTypeSection type)
        {
            var typeOfType = type.GetType();
            if (typeOfType == typeof(StructSection))
                return "struct";
            if (typeOfType == typeof(FBSection))
                return "fb";
            if (typeOfType == typeof(ArraySection))
                return "array";
            return "simple";
        }

        /// <summary>
        /// Starts from the type's escaped canonical full name; enumerations are reported as
        /// "$udint$", and subranges take the name of their integral base type.
        /// </summary>
        public static string GetTypeCompatibleForVision(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            var typeName = type.FullNameIdentifier.CanonicalForm.EscapedValue;
            if (type.GetType() == typeof(EnumeratedType))
                typeName = "$udint$";
            if (type.GetType() == typeof(SubrangeType))
                typeName = ((SubrangeType)type).IntegralType.FullNameIdentifier.CanonicalForm.EscapedValue;
            return typeName;
        }

        /// <summary>
        /// The subrange base name is lowercased before matching, so "UInt16" and "uint16" both
        /// become "$uint$"; a base name not in the list leaves the section's own escaped full name.
        /// </summary>
        public static string GetTypeCompatibleForVision(DataTypeSection type)
        {
            var typeName = type.StFullNameEscaped();
            if (type.GetType() == typeof(EnumSection))
                typeName = "$udint$";
            if (type.GetType() == typeof(SubrangeSection))
            {
                switch (((SubrangeSection)type).Type.StName().ToLowerInvariant())
                {
                    case "uint8":
                        typeName = "$usint$";
                        break;
                    case "sint8":
                        typeName = "$sint$";
                        break;
                    case "uint16":
                        typeName = "$uint$";
                        break;
                    case "sint16":
                        typeName = "$int$";
                        break;
                    case "uint32":
                        typeName = "$udint$";
                        break;
                    case "sint32":
                        typeName = "$dint$";
                        break;
                    case "uint64":
                        typeName = "$ulint$";
                        break;
                    case "sint64":
                        typeName = "$lint$";
                        break;
                }
            }
            return typeName;
        }

        #region Vlist file

        /// <summary>
        /// Shares its stage name with GenerateMetadataExtensions; it contributes a VlistExtension
        /// built with 0.
        /// </summary>
        [Task(DeployPreGenerateRcExportFile, true, DeployRecompileCode, DeployPostSetupImage)]
        private static VlistExtension GeneratePreRCExportFile(BuildAndDeploy.DeployTaskParameters param)
            => (new VlistExtension(0));


        /// <summary>
        /// Returns every extension registered in param.MetadataExtensions, in the dictionary's
        /// enumeration order; final column order is set later by sorting.
        /// </summary>
        [Task(DeployPreGenerateRcExportFile, true, DeployRecompileCode, DeployPostSetupImage)]
        private static VlistExtension[] GenerateMetadataExtensions(BuildAndDeploy.DeployTaskParameters param)
        {
            return param.MetadataExtensions.Values.ToArray();
        }

        /// <summary>
        /// Consumes the outputs of the earlier stages: the involved projects with their tables, and
        /// all vlist extensions to turn into extra columns.
        /// </summary>
        [Task(DeployExports, true, DeploySerializeProjectCollection, DeployPreGenerateRcExportFile)]
        private static void GenerateRCExportFile
        (
            BuildAndDeploy.DeployTaskParameters param,
            IEnumerable<Tuple<object, CompoundTable>> projectsInvolved,
            IEnumerable<VlistExtension> extensionForVlist
        )
        {
            // we cant generate right vlist file if there is compilation error, so we will skip this
            if (param.ContainsError)
            {
                return;
            }

            // Also updates the task's visible status through EmitPhase.
            EmitPhase(param.Controller, GT.@_("Generating RC export file"));

            // The persistent id map and the section map are handed to the extractor, which uses
            // them while building each VlistItem.
            var idMap = CompilationProperties.PersistentVariableIdMapProperty.Get(param.Controller);
            var sectionMap = CompilationProperties.SectionMapProperty.Get(param.Controller);

            var vlistItems = new List<VlistItem>();

            // Only tuples whose first element is an Item contribute libraries, taken from the
            // module parts of their type manager; the controller's own modules are appended after
            // them.
            IEnumerable<Library> libraries = projectsInvolved.Where(i => (i.Item1 is Item))
                    .SelectMany(i => CompilationProperties.TypeManagerProperty.Get(i.Item1).ModulesParts, (i, library) => library);
            libraries = libraries.Concat(CompilationProperties.ModuleProperty.Get(param.Controller).Select(clib => clib)).ToArray();

            // The comparer cache stays open only for the traversal, so structural type comparisons
            // made during extraction share one cache that is released afterwards.
            using (TypeStructuralEqualityComparer.Cache())
            {
                foreach (var library in libraries)
                {
                    // Each library is walked from its default namespace down through Children; the
                    // extractor appends to vlistItems in visit order, which becomes the row order
                    // of the file.
                    new SimpleTraverser(new LibraryVariablesListExtractor(vlistItems, idMap,
                        sectionMap, true), o => ((LibraryElement)o).Children).RunOn(library.DefaultNamespace); 
                }
            }
            

            #region construct file name and metadata extensions            

            var fi = CompilationProperties.CompilationDirectoryProperty.Get(param.Controller);

            var itemName = ItemProperties.NameProperty.Get(param.Controller);
            var itemId= ItemProperties.IdProperty.Get(param.Controller);

            // Replaces every invalid file-name character with "_", so a controller named "Line
            // A/B" yields "Line A_B".
            var filePath =
                Path.GetInvalidFileNameChars()
                    .Aggregate(itemName, (current, c) => current.Replace(c.ToString(), "_"));

            
            // The item id is appended to keep files of controllers with the same name apart, e.g.
            // name "Press" with id 12 gives "Press_12" in the compilation directory.
            var finalPath = Path.Combine(fi.ToString(), $"{filePath}_{itemId}");

            var finalExtensions = extensionForVlist.ToArray();

            // sort extensions

            MetadataPropertyExportHelpers.GetMetadataProperties();
            // Sorting fixes the column order; the same sorted array is used for the header and for
            // every row, so values line up with their keys.
            Array.Sort(finalExtensions, m_VlistExtensionComparer);

            // construct title line

            var sb = new StringBuilder("#ver:1.0\n" + "Project;Name;Type;CommUid;Offset;Length;ParentTypeFamily");
            // Each extension adds one header column per key, placed after the seven fixed columns
            // in sorted extension order.
            foreach (var extension in finalExtensions)
                foreach (var key in extension.Keys)
                {
                    sb.Append(";");
                    sb.Append(key);
                }

            var header = sb.ToString();

            #endregion

            #region encode output file

            // Both output files share the base path: "<base>.vlist" and "<base>_utf8.vlist".
            var tmpName = $"{finalPath}.vlist";

            var utf8File = finalPath + "_utf8.vlist";

            // Writes the same content twice: the true pass produces the UTF-8 file and the false
            // pass the windows-1250 file.
            foreach (var realFlag in new[] {true, false})
            {
                var partialName = realFlag ? utf8File : tmpName;

                using (var sw = new StreamWriter(partialName, append: false,
                    realFlag ? Encoding.GetEncoding("utf-8") : Encoding.GetEncoding("windows-1250")))
                {
                    sw.WriteLine(header);

                    // A single name buffer is reused for all items in a pass; FormatName may
                    // replace it with a larger array through the ref parameter.
                    char[] buff = new char[64];
                    foreach (var vi in vlistItems)
                    {
                        // Items whose Name is not a compound identifier produce no row at all.
                        if(vi.Name is ICompoundIdentifier ci)
                        {
                            // Only the first "final" characters are written, because the reused
                            // buffer may still hold characters left from a longer earlier name.
                            var final = FormatName(ci, ref buff);
                            sw.Write(vi.Module);
                            sw.Write(';');                        
                            sw.Write(buff, 0, final);
                            sw.Write(';');
                            sw.Write( vi.DataType);
                            sw.Write(';');
                            sw.Write(vi.CommUid);
                            sw.Write(';');
                            sw.Write(vi.Offset);
                            sw.Write(';');
                            sw.Write(vi.Length);
                            sw.Write(';');
                            sw.Write(vi.ParentTypeFamily);

                            // For each extension in sorted order, the item's stored values are
                            // appended; when the extension has no entry for the name, one empty
                            // field per key is written instead, e.g. keys A and B give ";;".
                            foreach (var unused in finalExtensions)
                            {
                                if (unused.Values.TryGetValue(vi.Name, out var values))
                                {
                                    for (int i = 0; i < values.Length; i++)
                                    {
                                        sw.Write(';');
                                        sw.Write(values[i]);
                                    }
                                } else
                                {
                                    for (int i = 0; i < unused.Keys.Count; i++)
                                        sw.Write(';');
                                }
                            }

                            sw.WriteLine();
                        }
                    }
                }
            }

            #endregion

        }

        /// <summary>
        /// Renders a compound identifier into the buffer and returns the number of characters
        /// written. Identifiers are written in value form. Array operators are wrapped as ".$" +
        /// operator + "$", and other operators are written directly. Compounds of any other kind
        /// add nothing.
        /// </summary>
        static int FormatName(ICompoundIdentifier ident, ref char[] nameBuff)
        {
            var compounds = ident.Compounds;
            int off = 0;
            for (int i = 0; i < compounds.Length; i++)
            {
                switch (compounds[i])
                {
                    // Makes room before writing, because WriteTo fills the span starting at the
                    // current offset.
                    case IIdentifier id: EnsureBuffer(ref nameBuff, off, id.Measure(IdentifierRenderType.Value));
                        off += id.WriteTo(IdentifierRenderType.Value, true, nameBuff.AsSpan(off));
                        break;
                    case ICompoundOperator op:
                        switch (op)
                        {
                            case ArrayOperator ai:
                                // Reserves the operator's measured length plus 3 for the '.', '$'
                                // and '$' wrappers; an operator measuring 4 therefore advances off
                                // by 7.
                                EnsureBuffer(ref nameBuff, off, op.Measure(IdentifierRenderType.Value) + 3);
                                nameBuff[off++] = '.';
                                nameBuff[off++] = '$';
                                off += op.WriteTo(IdentifierRenderType.Value, nameBuff.AsSpan(off));
                                nameBuff[off++] = '$';
                                break;
                            default: 
                                EnsureBuffer(ref nameBuff, off, op.Measure(IdentifierRenderType.Value) + 3);
                                off += op.WriteTo(IdentifierRenderType.Value, nameBuff.AsSpan(off));
                                break;                        
                        }
                        break;
                }
            }
            return off;
        }

        /// <summary>
        /// Grows the buffer only when offset + len exceeds its length, e.g. length 64, offset 60,
        /// len 10 needs 70. Array.Resize keeps the characters already written, and the new size
        /// comes from GetNextArrayCapacity.
        /// </summary>
        private static void EnsureBuffer(ref char[] nameBuff, int offset, int len)
        {
            if (nameBuff.Length < len + offset)
                Array.Resize(ref nameBuff,
                    ArrayUtils.GetNextArrayCapacity(nameBuff.Length, offset + len));
        }


        #endregion

        #region Emit function

        /// <summary>
        /// A null items array is replaced by m_Empty; the category is EmitPrefixText with the
        /// controller name as argument 0, and msg is always run through string.Format with the
        /// given parameters.
        /// </summary>
        public static void EmitError(Item controller, Item[] items, string msg, params object[] parameters)
        {
            CommonTaskHelpers.EmitError(new CommonTraceEntryContent
            {
                Item = controller,
                SubItems = items ?? m_Empty,
                Category = string.Format(EmitPrefixText, controller.GetName()),
                Message = string.Format(msg, parameters),
            }, SharkIdeInfTraceTags.DeployEngine);
        }

        /// <summary>
        /// Same as the plain error overload, but also carries the column and line the message
        /// points to.
        /// </summary>
        public static void EmitError(Item controller, Item[] items, int column, int line, string msg, params object[] parameters)
        {
            CommonTaskHelpers.EmitError(new CommonTraceEntryContent
            {
                Item = controller,
                SubItems = items ?? m_Empty,
                Category = string.Format(EmitPrefixText, controller.GetName()),
                Message = string.Format(msg, parameters),
                Column = column,
                Line = line,
            }, SharkIdeInfTraceTags.DeployEngine);
        }

        /// <summary>
        /// Warning counterpart of EmitError, with the same category and formatting rules.
        /// </summary>
        public static void EmitWarning(Item controller, Item[] items, string msg, params object[] parameters)
        {
            CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent
            {
                Item = controller,
                SubItems = items ?? m_Empty,
                Category = string.Format(EmitPrefixText, controller.GetName()),
                Message = string.Format(msg, parameters),
            }, SharkIdeInfTraceTags.DeployEngine);
        }

        /// <summary>
        /// Info counterpart of EmitError, with the same category and formatting rules.
        /// </summary>
        public static void EmitInfo(Item controller, Item[] items, string msg, params object[] parameters)
        {
            CommonTaskHelpers.EmitInfo(new CommonTraceEntryContent
            {
                Item = controller,
                SubItems = items ?? m_Empty,
                Category = string.Format(EmitPrefixText, controller.GetName()),
                Message = string.Format(msg, parameters),
            }, SharkIdeInfTraceTags.DeployEngine);
        }

        /// <summary>
        /// Trace entries take no item list; each parameter is converted with ToString before being
        /// passed on.
        /// </summary>
        public static void EmitTrace(Item controller, string msg, params object[] parameters)
        {
            CommonTaskHelpers.EmitTrace(
                SharkIdeInfTraceTags.DeployEngine,
                string.Format(EmitPrefixText, controller.GetName()),
                msg, parameters.Select(x => x.ToString()).ToArray());
        }

        /// <summary>
        /// Sets the task status to the prefix text followed by ": " and the phase name, where
        /// EmitPrefixText receives the controller name as {0}. It then traces "&lt;phase&gt;...".
        /// </summary>
        public static void EmitPhase(Item controller, string phasename)
        {
            TaskInstance.Current.OperationStatus = string.Format(EmitPrefixText + ": {1}", controller.GetName(), phasename);
            EmitTrace(controller, "{0}...", phasename);
        }
        #endregion




        #endregion

        /// <summary>
        /// Rebuilds the "deploy" endpoint for every controller in the global lookup, not only
        /// param.Controller; it is skipped entirely after earlier errors.
        /// </summary>
        [Task(DeployPrepareHwGeneration, DeployRecompileCode)]
        public static void AddControllerEndpoints(BuildAndDeploy.DeployTaskParameters param)
        {
            if (param.ContainsError)
            {
                return;
            }

            Item[] controllers = null;
            // The lookup is read through the UI context with Send, which runs synchronously, so
            // controllers is filled before the loop below.
            GlobalContext.UIContext.Send(
                state =>
                {
                    controllers = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>()
                        .ToArray();
                }, null);

            foreach (var controller in controllers)
            {
                var connectionParametersGroup = ControllerProperties.ConnectionParamsGroup.Get(controller);
                var connectionParameters =
                    ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParametersGroup);
                // Only controllers with connection type "Tcp" are touched; any other type keeps
                // its existing endpoints.
                if (ConnectionParametersGroup.ConnectionTypeProperty.Get(connectionParametersGroup) == "Tcp")
                {
                    var tcpAddress = IPAddress.Loopback;

                    // Resolution order: "localhost" maps to loopback, a literal address is parsed
                    // directly, and anything else goes through DNS. IPAddress.None marks a failed
                    // resolution.
                    var host = ConnectionProperties.Host.Get(connectionParameters);
                    if (host == "localhost")
                        tcpAddress = IPAddress.Loopback;
                    else if (!IPAddress.TryParse(host, out tcpAddress))
                    {
                        try // try to resolve hostname from dns
                        {
                            var hostEntry = Dns.GetHostEntry(host);
                            if (hostEntry.AddressList.Length > 0)
                            {
                                // The first DNS address is used, and a warning records which
                                // address was chosen.
                                tcpAddress = hostEntry.AddressList[0];
                                EmitWarning(controller, new[] {controller},
                                    SH.Format(GT.@_("Deploy IP address resolved to {0} for deploy endpoint"), tcpAddress.ToString()));
                            }
                            else
                            {
                                EmitError(controller, new Item[0],
                                    SH.Format(GT.@_("No available IP address for hostname {0} for endpoint 'Deploy'"), host));
                                tcpAddress = IPAddress.None;
                            }
                        }
                        catch (Exception ex)
                        {
                            EmitError(controller, new Item[0],
                                SH.Format(GT.@_("Failed to resolve hostname {0} for endpoint 'Deploy'"), host));
                            tcpAddress = IPAddress.None;
                        }
                    }

                    var endpoints = ControllerProperties.EndPoints.Get(controller);
                    // Removing first means a host that cannot be resolved leaves the controller
                    // with no deploy endpoint instead of a stale one.
                    endpoints.RemoveEndpoint("deploy"); // remove previously serialized endpoint
                    if (tcpAddress != IPAddress.None)
                    {
                        var tcpPort = ConnectionProperties.TcpPort.Get(connectionParameters);
                        try
                        {
                            // IPEndPoint rejects ports outside 0 to 65535 with an exception, which
                            // is reported below as an invalid host or port.
                            var endpoint = new ControllerIpEndpoint(new IPEndPoint(tcpAddress, tcpPort),
                                ConnectionProperties.SslEnabled.Get(connectionParameters),
                                ConnectionProperties.CertificateValidation.Get(connectionParameters));

                            endpoints.SetEndpoint("deploy", endpoint);
                        }
                        catch (Exception ex)
                        {
                            EmitError(controller, new Item[0],
                                SH.Format(GT.@_("Invalid hostname {0} or port {1} for endpoint 'Deploy'"), host,
                                    tcpPort));
                        }
                    }
                }

            }

            // Reports Success even when resolution errors were emitted for some controllers; those
            // surface only as error entries.
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
        }
	        
        /// <summary>
        /// Completes its stage by marking success without other work.
        /// </summary>
        [Task(DeployHwGeneration, DeployPrepareHwGeneration)]
        public static void HwGenerationTaskImpl(BuildAndDeploy.DeployTaskParameters param)
        {
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
        }

        /// <summary>
        /// Closes the hardware generation stage by marking success without other work.
        /// </summary>
        [Task(DeployHwGenerationFinished, DeployHwGeneration)]
        public static void PostHwGenerationTaskImpl(BuildAndDeploy.DeployTaskParameters param)
        {
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
        }
    }
}
