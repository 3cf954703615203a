/*
 * Loads hardware device prototype definitions from two library directories when the manager is
 * constructed, and exposes them as two sequences: factory prototypes and compound prototypes. The
 * constructor scans the built-in library and then the generic one. It reads "*.hw" files in
 * parallel and "*.chw" files one by one, and a file whose load throws is written to the trace log.
 * A directory that does not exist is created instead of scanned. AddPrototype adds prototypes to
 * the in-memory list and saves each one under the generic library. Current resolves one shared
 * instance from the composition container on first use.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Compression;
using static RALROVO.Core.Utility.FileAccessLock;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	[Export, HwPrototype(typeof(IEnumerable<FactoryPrototype>)), HwPrototype(typeof(IEnumerable<CompoundDevicePrototype>))]
	public class PersistentPrototypeManager: IEnumerable<FactoryPrototype>, IEnumerable<CompoundDevicePrototype>
	{
		/// <summary>
		/// Every read and write in this class uses this XML namespace with the root element name
		/// "template", so saved files and loaders must agree on both.
		/// </summary>
		private const string PrototypeNamespace = "http://dev.vendor.example/shark-ide-2";

		public static PersistentPrototypeManager Current
		{
			get
			{
				return m_Current.Value;
			}
		}

		/// <summary>
		/// Lazy builds the value on the first access to Current, and by default only one thread
		/// runs the factory; FirstOrDefault yields null if the container holds no export.
		/// </summary>
		private static Lazy<PersistentPrototypeManager> m_Current = new Lazy<PersistentPrototypeManager>(() => GlobalContext.Container.GetExportedValues<PersistentPrototypeManager>().FirstOrDefault());

		public DirectoryInfo Directory { get; private set; }

		/// <summary>
		/// Filled by the constructor and by AddPrototype, and enumerated directly without copying
		/// or locking.
		/// </summary>
		private readonly List<FactoryPrototype> m_Items = new List<FactoryPrototype>();
		private readonly List<CompoundDevicePrototype> m_CompoundPrototypes = new List<CompoundDevicePrototype>();
		private static RalrovoTraceSource m_Trace = TraceManager.Get(typeof(PersistentPrototypeManager), "hwlib", "modeldeclaration", "debug");

		public PersistentPrototypeManager()
		{
			// The built-in library is loaded first with isUserCustom false, then the generic
			// library with true, so m_Items lists built-in prototypes before user ones.
			GetItemsOrCreatePath(PathNames.HwLibrariesPath, false);
			GetItemsOrCreatePath(PathNames.GenericHwLibrariesPath, true);
		}
		private void GetItemsOrCreatePath(DirectoryInfo directoryInfo, bool isUserCustom)
		{
			if (directoryInfo.Exists)
			{
				var files = directoryInfo.GetFiles("*.hw", SearchOption.AllDirectories);
				var prototypes = new FactoryPrototype[files.Length];
				// Each iteration writes only its own array slot, so no lock is needed and file
				// order is kept; passing doFullLoad false gives the shallow read.
				Parallel.For(0, files.Length, i => { prototypes[i] = LoadFactoryPrototypeFromFile(files[i], isUserCustom, false); });
				// Slots stay null when a file failed or gave no stream, and they are dropped here.
				m_Items.AddRange(prototypes.Where(x => x != null));

				var compounds = directoryInfo.GetFiles("*.chw", SearchOption.AllDirectories);
				m_CompoundPrototypes.AddRange(compounds.Select(x => LoadCompoundPrototypeFromFile(x)).Where(x => x != null));
			}
			else
				FileAccessLock.CreateDirectory(directoryInfo, null, null);
		}
		/// <summary>
		/// This callback is passed to PerformActionSafe; for Throw it rethrows with the original
		/// stack so the catch blocks below log the error, and for any other option it returns
		/// without rethrowing.
		/// </summary>
		private static void RethrowOnFailure(ExceptionHandlingOption op, Exception e)
		{
			if (op == ExceptionHandlingOption.Throw)
				ExceptionExtensions.ThrowPreserved(e);
		}
		private CompoundDevicePrototype LoadCompoundPrototypeFromFile(FileInfo fi)
		{
			CompoundDevicePrototype proto = null;
			try
			{
				FileAccessLock.PerformActionSafe(fi, fs =>
				{
					// With no stream the prototype stays null and the caller filters it out.
					if(fs != null)
					{
						var serializer = new RalrovoXmlSerializer(fs);
						proto = serializer.ReadRoot<CompoundDevicePrototype>(PrototypeNamespace, "template");
					}
				}, FileMode.Open, FileAccess.Read, FileShare.Read, null, RethrowOnFailure);
			}
			catch(Exception ex)
			{
				m_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PersistentPrototypeManager: can't load a compound hw device definition from the file {0}:\n{1}", fi.FullName, ex.ToString());
				CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("HW library error"), GT._("Can't load a compound hw device definition from the file {0}:\n{1}"), fi.FullName, ex.ToString());
			}
			return proto;
		}
		/// <summary>
		/// With doFullLoad false, ReadRoot gets an extra true argument and the file's full path is
		/// stored in PrototypeSourcePathForFullLoad; with true, an empty string is stored there.
		/// </summary>
		public FactoryPrototype LoadFactoryPrototypeFromFile(FileInfo fi, bool isUserCustom, bool doFullLoad)
		{
			FactoryPrototype proto = null;
			try
			{
				FileAccessLock.PerformActionSafe(fi, fs =>
				{
					if(fs != null)
					{
						var serializer = new RalrovoXmlSerializer(fs);
						if (doFullLoad)
							proto = serializer.ReadRoot<FactoryPrototype>(PrototypeNamespace, "template");
						else
							proto = serializer.ReadRoot<FactoryPrototype>(PrototypeNamespace, "template", true);
						// Both attached properties are set only after a successful read, on the
						// prototype that was just read.
						DevicePrototypeProperties.IsUserPrototypeProperty.Set(proto, isUserCustom);
						DevicePrototypeProperties.PrototypeSourcePathForFullLoad.Set(proto, doFullLoad ? string.Empty : fi.FullName);
					}
				}, FileMode.Open, FileAccess.Read, FileShare.Read, null, RethrowOnFailure);
			}
			catch(Exception ex)
			{
				m_Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PersistentPrototypeManager: can't load a hw device definition from the file {0}:\n{1}", fi.FullName, ex.ToString());
				CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT._("HW library error"), GT._("Can't load a hw device definition from the file {0}:\n{1}"), fi.FullName, ex.ToString());
			}
			return proto;
		}
		/// <summary>
		/// All prototypes are added to the list before any file is written, so if a write throws,
		/// the later prototypes stay in memory but are not saved.
		/// </summary>
		public void AddPrototype(params FactoryPrototype[] prototypes)
		{
			m_Items.AddRange(prototypes);
            foreach (var p in prototypes)
            {
				var name = DevicePrototypeProperties.GetPrototypeSaveName(p);
				var protocolId = DevicePrototypeProperties.ProtocolIdForFactoryPrototypeProperty.Get(p);

				// Example: protocol id "modbus" and save name "Pump" give
				// GenericHwLibrariesPath/modbus/Pump.hw; CreateSubdirectory ensures that folder
				// exists, and Create overwrites any existing file of that name.
				var fileName = Path.Combine(PathNames.GenericHwLibrariesPath.FullName, protocolId, name + ".hw");
				PathNames.GenericHwLibrariesPath.CreateSubdirectory(protocolId);

				using (var file = new FileInfo(fileName).Create())
				{
					var serializer = new RalrovoXmlSerializer(file);
					serializer.WriteRoot(PrototypeNamespace, "template", p);
                }
			}
		}
		public IEnumerator<FactoryPrototype> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
		/// <summary>
		/// The non-generic enumerator yields the factory prototypes, not the compound ones.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>
		/// Explicit implementation, so callers must view the manager as
		/// IEnumerable&lt;CompoundDevicePrototype&gt; to enumerate compound prototypes.
		/// </summary>
		IEnumerator<CompoundDevicePrototype> IEnumerable<CompoundDevicePrototype>.GetEnumerator()
		{
			return m_CompoundPrototypes.GetEnumerator();
		}
	}
}
