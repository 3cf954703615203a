using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Threading;
using RALROVO.SCADA.Backend;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.EventObject;
using RALROVO.SCADA.Shared.Kernel.EventObject;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Linq;
using RALROVO.SCADA.Modules.Schemas;

namespace RALROVO.SCADA.Modules.Schemas.Rights
{
	/// <summary>
	/// SchemaPermissionItem. 
	/// </summary>
	[SerializationGuid("317D8EEE-73F8-43E0-A612-AE45FD2385D8")]
	public class SchemaPermissionItem : Core.Access.Control.PermissionItem
	{
		/// <summary>
		/// The collection of all available permissions in System.
		/// </summary>
		public static readonly System.Collections.Generic.IList<Core.Access.Control.PermissionItem>
			AllAvailablePermissionItemPrototypes;

		/// <summary>
		/// The VIEW SchemaItem
		/// </summary>
		public static readonly SchemaPermissionItem ViewSchemaItem;
		/// <summary>
		/// The EDIT SchemaItem
		/// </summary>
		public static readonly SchemaPermissionItem EditSchemaItem;
		/// <summary>
		/// The DELETE SchemaItem
		/// </summary>
		public static readonly SchemaPermissionItem DeleteSchemaItem;

		/// <summary>
		/// SchemaPermission
		/// </summary>
		private SchemaPermission m_SchemaPermission;

		/// <summary>
		/// Initializes static members of the <see cref="SchemaPermissionItem"/> class.
		/// </summary>
		static SchemaPermissionItem()
		{
			// The three shared items are created with allow set to false.
			ViewSchemaItem = new SchemaPermissionItem(SchemaPermission.View, false);
			EditSchemaItem = new SchemaPermissionItem(SchemaPermission.Edit, false);
			DeleteSchemaItem = new SchemaPermissionItem(SchemaPermission.Delete, false);

			AllAvailablePermissionItemPrototypes = new System.Collections.Generic.List<Core.Access.Control.PermissionItem>();

			// The prototype list holds clones, so the prototypes and the shared items are separate
			// instances.
			AllAvailablePermissionItemPrototypes.Add(ViewSchemaItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(EditSchemaItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(DeleteSchemaItem.DeepClone());
		}
        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaPermissionItem"/> class.
        /// </summary>
        public SchemaPermissionItem()
            : base(string.Empty, false)
        {
        }
		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaPermissionItem"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="allow">if set to <c>true</c> [allow].</param>
		public SchemaPermissionItem(string name, bool allow)
			: base(name, allow)
		{
			// An unrecognized name does not throw; the item falls back to
			// SchemaPermission.Nothing.
			SetSchemaPermission(name);
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaPermissionItem"/> class.
		/// </summary>
		/// <param name="SchemaPermission">The SchemaPermission.</param>
		/// <param name="allow">if set to <c>true</c> [allow].</param>
		public SchemaPermissionItem(SchemaPermission SchemaPermission, bool allow)
			: base(SchemaPermission.ToString(), allow)
		{
			m_SchemaPermission = SchemaPermission;
		}

		/// <summary>
		/// Sets the SchemaPermission.
		/// </summary>
		/// <param name="name">The name.</param>
		private void SetSchemaPermission(string name)
		{
			try
			{
				// Matching ignores case, and Enum.Parse also accepts numeric strings. A null,
				// empty or unknown name ends in the catch.
				m_SchemaPermission = (SchemaPermission)System.Enum.Parse(typeof(SchemaPermission), name, true);
			}
			catch
			{
				// The failure is traced as an error and not rethrown.
				m_SchemaPermission = SchemaPermission.Nothing;
				ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error,
					0, string.Format("Unknown SchemaPermission '{0}' ignored.", name));
			}
		}

		/// <summary>
		/// Equalses the but omitting allow flag.
		/// </summary>
		/// <param name="anotherItem">Another item.</param>
		/// <returns></returns>
		public override bool EqualsButOmittingAllowFlag(RALROVO.Core.Access.Control.PermissionItem anotherItem)
		{
			// Equality rests only on the parsed enum value: Name casing and Allow are ignored, and
			// items of any other type never match.
			SchemaPermissionItem anotherTypedItem = anotherItem as SchemaPermissionItem;
			return anotherTypedItem != null && m_SchemaPermission == anotherTypedItem.m_SchemaPermission;
		}

		/// <summary>
		/// Deeps the clone.
		/// </summary>
		/// <returns></returns>
		public override RALROVO.Core.Access.Control.PermissionItem DeepClone()
		{
			// The clone is rebuilt from the enum, so its Name is the enum's own spelling. An item
			// named "view" clones with Name "View", and an unknown name clones as "Nothing".
			return new SchemaPermissionItem(m_SchemaPermission, this.Allow);
		}

		#region ISerializable Members

		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public override System.Guid TypeId
		{
			// Uses the runtime type, so a subclass reports the guid from its own SerializationGuid
			// attribute.
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public override string DefaultName
		{
			get { return "SchemaPermissionItem"; }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			base.ReadFrom(reader);
			// Must run after base.ReadFrom, because the permission is derived from the Name read
			// there.
			SetSchemaPermission(Name);
		}

		#endregion

	}
}

namespace RALROVO.SCADA.Modules.Schemas.Occurrences
{
	#region class DataOccurrences
	/// <summary>
	/// Stream object to write the Occurrences to occurrenceViewer column.
	/// </summary>
	[SerializationGuid("3868A1DE-D54A-4C38-8987-70421253E6F8")]
	public class DataOccurrences : IRalrovoSerializable
	{
		/// <summary>
		/// Type of the Data.
		/// </summary>
		public OccurrenceDataType DataType;
		/// <summary>
		/// The ID of the data as Guid.
		/// </summary>
		[Obsolete("Use DataUri.")]
		public Guid DataId;
		/// <summary>
		/// Complete URL of the data than.
		/// </summary>
		public Uri DataUri;
		/// <summary>
		///	Schemas where it is used and controls list. 
		/// </summary>
		public List<IDataOccurrence> Occurrences;

		#region ISerializable Members

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "dataOccurrences"; }
		}
		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			// Missing attributes read as Guid.Empty, null and OccurrenceDataType.DataPoint.
			DataId = reader.ReadValueAsAttribute<Guid>("http://scada.example/scada/schemas", "dId", Guid.Empty);
			DataUri = reader.ReadValueAsAttribute<Uri>("http://scada.example/scada/schemas", "dUri", null);
			DataType = reader.ReadValueAsAttribute<OccurrenceDataType>("http://scada.example/scada/schemas", "dType", OccurrenceDataType.DataPoint);

			IList<IRalrovoSerializable> objList = reader.ReadListOfAbstractObjects("http://scada.example/scada/schemas",
				"dos", "do");

			// Occurrences is never null after reading; an absent list gives an empty one. Each
			// element must implement IDataOccurrence, or the cast throws InvalidCastException.
			Occurrences = new List<IDataOccurrence>();
			if (objList != null)
			{
				foreach (var o in objList)
				{
					Occurrences.Add((IDataOccurrence)o);
				}
			}
		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			// The obsolete DataId is still written alongside DataUri.
			writer.WriteValueAsAttribute<Guid>("http://scada.example/scada/schemas", "dId", DataId);
			writer.WriteValueAsAttribute<Uri>("http://scada.example/scada/schemas", "dUri", DataUri);
			writer.WriteValueAsAttribute<OccurrenceDataType>("http://scada.example/scada/schemas", "dType", DataType);

			// A null list writes no element, and reading that back gives an empty list, not null.
			if (Occurrences != null)
			{
				writer.WriteListOfAbstractObjects<IDataOccurrence>("http://scada.example/scada/schemas",
					"dos", "do", Occurrences);
			}
		}

		#endregion
	/// <summary>
	/// Defautl cobstructor of DataOccurrences.
	/// </summary>
		public DataOccurrences()
		{
		}
	}
	#endregion //class DataOccurrences

	#region class DataOccurrencesRoot
	/// <summary>
	/// Root Stream object wich hold undeground DataOccurrences.
	/// </summary>
	[SerializationGuid("1256BFB9-0B28-4CD3-A4CF-7DEB276FB494")]
	public class DataOccurrencesRoot : IRalrovoSerializable, RALROVO.SCADA.Shared.RemoteAccess.INextOffsetResponse
	{
		private Guid m_ActualSchemaGuid = Guid.Empty;
		private string m_ActualSchemaName = string.Empty;
		private DateTime m_SaveTime;
		/// <summary>
		/// List of DataOccurrences.
		/// </summary>
		public List<DataOccurrences> DataOccurrencesList;

		/// <summary>
		/// Gets or sets the next offset.
		/// </summary>
		/// <value>
		/// The next offset.
		/// </value>
		public int NextOffset
		{
			get { return m_NextOffset; }
			set { m_NextOffset = value; }
		}
		private int m_NextOffset;
		///	<summary>.
		///	<para>
		///	Gets or sets the Server's time of the data version returned.
		///	</para>
		///	</summary>
		public DateTime ServerTime
		{
			get
			{
				return m_ServerTime;
			}
			set
			{
				m_ServerTime = value;
			}
		}

		private DateTime m_ServerTime;

		/// <summary>
		/// Gets or sets the state of the server.
		///	</summary>	
		public string ServerState
		{
			get { return m_ServerState; }
			set { m_ServerState = value; }
		}
		private string m_ServerState;
		/// <summary>
		/// Occurrences of the dataId.
		/// </summary>
		/// <param name="dataId">The data unique identifier.</param>
		/// <returns></returns>
		public DataOccurrencesRoot GetDataOccurrencesForId(Guid dataId)
		{
			return new DataOccurrencesRoot();
		}

		/// <summary>
		/// Adds the data occurrence for a textual data identifier; not supported.
		/// </summary>
		/// <param name="dataId"></param>
		/// <param name="type"></param>
		/// <param name="schemaId"></param>
		/// <param name="schemaName"></param>
		/// <param name="controlName"></param>
		/// <param name="controlId"></param>
		public void AddDataOccurrence(string dataId, OccurrenceDataType type, System.Guid schemaId, string schemaName, string controlName, string controlId)
		{
			throw new System.NotImplementedException("AddDataOccurence for string dataId is not implemented");
		}

		/// <summary>
		/// Adds the data data occurrence to list of dataoccurrences.
		/// </summary>
		/// <param name="dataId">Occurrence ID.</param>
		/// <param name="type">Type.</param>
		/// <param name="controlName">Name of the control.</param>
		/// <param name="controlId">The control identifier.</param>
		public void AddDataOccurrence(System.Guid dataId, OccurrenceDataType type, string controlName, string controlId)
		{
			// Uses the schema set by SetActualSchemaGuid. Before that call, or after
			// ClearActualSchemaGuid, entries go under Guid.Empty with an empty name.
			AddDataOccurrence(dataId, type, this.m_ActualSchemaGuid, this.m_ActualSchemaName, controlName, controlId);
		}

		/// <summary>
		/// Adds the data occurrence.
		/// </summary>
		/// <param name="dataId">The data unique identifier.</param>
		/// <param name="type">The type.</param>
		/// <param name="schemaId">The schema unique identifier.</param>
		/// <param name="schemaName">Name of the schema.</param>
		/// <param name="controlName">Name of the control.</param>
		/// <param name="controlId">The control identifier.</param>
		public void AddDataOccurrence(System.Guid dataId, OccurrenceDataType type, System.Guid schemaId,
			string schemaName, string controlName, string controlId)
		{
			if (DataOccurrencesList == null)
				DataOccurrencesList = new List<DataOccurrences>();

			DataOccurrences dataO;
			IDataOccurrence schemaO;

			// Entries are keyed by data id together with type, so the same id under two types
			// gives two entries. All three lookups here are linear searches.
			if ((dataO = DataOccurrencesList.Find(n => n.DataId == dataId && n.DataType == type)) == null)
			{
				dataO = new DataOccurrences()
				{
					DataId = dataId,
					DataType = type,
					Occurrences = new List<IDataOccurrence>()
				};

				DataOccurrencesList.Add(dataO);
			}

			// Every element of Occurrences must be a SchemaDataOccurrence; any other
			// IDataOccurrence makes this cast throw InvalidCastException.
			if ((schemaO = dataO.Occurrences.Find(n => ((SchemaDataOccurrence)n).DataId == dataId && ((SchemaDataOccurrence)n).SchemaId == schemaId)) == null)
			{
				schemaO = new SchemaDataOccurrence()
				{
					SchemaId = schemaId,
					SchemaName = schemaName,
					DataId = dataId,
					ControlOccurrences = new List<ControlDataOccurrence>()
				};

				dataO.Occurrences.Add(schemaO);
			}

			// A control is recorded once per schema for a given id and type. The pair of control
			// id and control name decides whether it is already there.
			if ((schemaO as SchemaDataOccurrence).ControlOccurrences.Find(n => n.ControlId == controlId && n.ControlName == controlName) == null)
			{
				(schemaO as SchemaDataOccurrence).ControlOccurrences.Add(new ControlDataOccurrence()
				{
					ControlId = controlId,
					ControlName = controlName,
					DataId = dataId
				});
			}
		}
		#region ISerializable Members

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "dataOccurrencesRoot"; }
		}
		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			// m_SaveTime is only stored. NextOffset, ServerTime and ServerState are not in the
			// stream, and reading leaves them untouched.
			m_SaveTime = reader.ReadValueAsAttribute<DateTime>("http://scada.example/scada/schemas", "saveTime", DateTime.MinValue);

			IList<DataOccurrences> objList = reader.ReadListOfObjects<DataOccurrences>("http://scada.example/scada/schemas",
				"dataOccurrencesList", "doli");

			// An absent list leaves DataOccurrencesList null.
			if (objList != null)
				DataOccurrencesList = new List<DataOccurrences>(objList);
			else
				DataOccurrencesList = null;
		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			// The stored time is the moment of writing, not the value read into m_SaveTime.
			writer.WriteValueAsAttribute<DateTime>("http://scada.example/scada/schemas", "saveTime", DateTime.UtcNow);

			if (DataOccurrencesList != null)
			{
				int dpRestrictionCount;

				// A "dpCount" serialization parameter restricts the output to the listed ids;
				// without it, every entry is written.
				if (writer.SerializationParameters.TryGetData<int>("dpCount", out dpRestrictionCount))
				{
					List<DataOccurrences> tmp = new List<DataOccurrences>(dpRestrictionCount);

					foreach (DataOccurrences dos in this.DataOccurrencesList)
					{
						// The filter compares DataId only, so entries of every type for a listed
						// id are written. With dpCount 0 or below, zeroMeansYes lets every entry
						// through.
						if (IncludesDataId(writer.SerializationParameters, dos.DataId, true))
							tmp.Add(dos);
					}
					writer.WriteListOfObjects<DataOccurrences>("http://scada.example/scada/schemas",
						"dataOccurrencesList", "doli", tmp);
				}
				else
					writer.WriteListOfObjects<DataOccurrences>("http://scada.example/scada/schemas",
						"dataOccurrencesList", "doli", DataOccurrencesList);
			}
		}

		/// <summary>
		/// Includeses the data identifier.
		/// </summary>
		/// <param name="serParams">The ser parameters.</param>
		/// <param name="id">The unique identifier.</param>
		/// <param name="zeroMeansYes">if set to <c>true</c> [zero means yes].</param>
		/// <returns></returns>
		private static bool IncludesDataId(SerializationParameters serParams, Guid id, bool zeroMeansYes)
		{
			// Ids are passed as parameters "dp0" up to "dp" + (count - 1). For example, dpCount 2
			// with dp0 = A and dp1 = B matches only A and B.
			int count = serParams.GetData<int>("dpCount", 0);

			if (count > 0)
			{
				for (int n = 0; n < count; n++)
				{
					try
					{
						// A missing or unreadable "dpN" entry is skipped, and the search goes on
						// with the next index.
						if (serParams.GetData<Guid>("dp" + n, Guid.Empty) == id)
							return true;
					} catch { }
				}
			}
			else if (zeroMeansYes)
				return true;

			return false;
		}

		#endregion

		/// <summary>
		/// Sets the actual schema unique identifier.
		/// </summary>
		/// <param name="id">The unique identifier.</param>
		/// <param name="name">The name.</param>
		internal void SetActualSchemaGuid(Guid id, string name)
		{
			this.m_ActualSchemaGuid = id;
			this.m_ActualSchemaName = name;
		}

		/// <summary>
		/// Clears the actual schema unique identifier.
		/// </summary>
		internal void ClearActualSchemaGuid()
		{
			this.m_ActualSchemaGuid = Guid.Empty;
			this.m_ActualSchemaName = string.Empty;
		}
		/// <summary>
		/// Default constructor of DataOccurrencesRoot.
		/// </summary>
		public DataOccurrencesRoot()
		{
			return;
		}

	}

	#endregion //class DataOccurrencesRoot

	#region class SchemaDataOccurrence
	/// <summary>
	/// Occurrences of variables in schemas.
	/// </summary>
	[SerializationGuid("133B5815-2D48-4284-BE99-ADE7F1369612")]
	public class SchemaDataOccurrence : IRalrovoSerializable, IDataOccurrence
	{
		/// <summary>
		/// Default constructor of SchemaDataOccurrence.
		/// </summary>
		public SchemaDataOccurrence()
		{
			return;
		}
		/// <summary>
		/// ID of the schema where it's declared.
		/// </summary>
		public Guid SchemaId;
		/// <summary>
		/// Name of the schema where it's declared.
		/// </summary>
		public string SchemaName;

		/// <summary>
		/// URL of the schema where it's delcared.
		/// </summary>
		public Uri SchemaUri;

		/// <summary>
		/// List of occurrences in one schema.
		/// </summary>
		public List<ControlDataOccurrence> ControlOccurrences;

		#region ISerializable Members

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "schemaDataOccurrence"; }
		}
		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			SchemaId = reader.ReadValueAsAttribute<Guid>("http://scada.example/scada/schemas", "sId", Guid.Empty);
			SchemaName = reader.ReadValueAsAttribute<string>("http://scada.example/scada/schemas", "sName", string.Empty);
			try
			{
				// If reading the URI fails, the exception is swallowed and SchemaUri keeps its
				// previous value, which is null for a new instance.
				SchemaUri = reader.ReadValueAsAttribute<Uri>("http://scada.example/scada/schemas", "sUri", null);
			}
			catch { }

			IList<ControlDataOccurrence> objList = reader.ReadListOfObjects<ControlDataOccurrence>(
				"http://scada.example/scada/schemas", "cdos", "cdo");

			// ControlOccurrences stays null when the stream holds no list.
			if (objList != null)
			{
				this.ControlOccurrences = new List<ControlDataOccurrence>(objList);
			}

		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>("http://scada.example/scada/schemas", "sId", SchemaId);
			writer.WriteValueAsAttribute<string>("http://scada.example/scada/schemas", "sName", SchemaName);
			// The URI attribute is written only when set.
			if (SchemaUri != null)
				writer.WriteValueAsAttribute<Uri>("http://scada.example/scada/schemas", "sUri", SchemaUri);

			if (ControlOccurrences != null)
			{
				writer.WriteListOfObjects<ControlDataOccurrence>("http://scada.example/scada/schemas",
					"cdos", "cdo", ControlOccurrences);
			}
		}

		#endregion

		#region IDataOccurrence Members
		/// <summary>
		/// DataId is not part of the stream; after reading it stays Guid.Empty.
		/// </summary>
		private Guid m_DataId;

		/// <summary>
		/// ID of the occurrence.
		/// </summary>
		public Guid DataId
		{
			get
			{
				return m_DataId;
			}
			set
			{
				m_DataId = value;
			}
		}

		#endregion
	}
	#endregion //class SchemaDataOccurrence

	#region class ControlDataOccurrence
	/// <summary>
	/// Occurrence of variables in controls.
	/// </summary>
	[SerializationGuid("385828A6-493B-4999-A143-5C31116FAD98")]
	public class ControlDataOccurrence : IRalrovoSerializable, IDataOccurrence
	{
		/// <summary>
		///	Default constructor of ControlDataOccurrence.
		/// </summary>
		public ControlDataOccurrence()
		{
			return;
		}
		/// <summary>
		/// ID of the control.
		/// </summary>
		public string ControlId;
		/// <summary>
		/// Name of the control.
		/// </summary>
		public string ControlName;
		#region IDataOccurrence Members
		/// <summary>
		/// DataId is not part of the stream; after reading it stays Guid.Empty.
		/// </summary>
		private Guid m_DataId;

		/// <summary>
		/// ID of variable.
		/// </summary>
		public Guid DataId
		{
			get
			{
				return m_DataId;
			}
			set
			{
				m_DataId = value;
			}
		}

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "controlDataOccurrence"; }
		}
		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			ControlId = reader.ReadValueAsAttribute<string>("http://scada.example/scada/schemas", "cId", string.Empty);
			ControlName = reader.ReadValueAsAttribute<string>("http://scada.example/scada/schemas", "cName", string.Empty);

		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>("http://scada.example/scada/schemas", "cId", ControlId);
			writer.WriteValueAsAttribute<string>("http://scada.example/scada/schemas", "cName", ControlName);
		}

		#endregion
	}
	#endregion //class ControlDataOccurrence
}

namespace RALROVO.SCADA.Modules.Schemas
{
	/// <summary>
	/// Schema for transmitting to client. Only some values are transmitted in conjunction with schema.
	/// </summary>
	[SerializationGuid("590AFEEE-5ACD-403A-AB93-C8BD63699EB0")]
	public class Schema : IRalrovoSerializable, IComparable
	{
		private Guid m_Id;
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public Guid Id
		{
			get { return m_Id; }
		}
		private string m_Name;
		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get { return m_Name; }
		}

		///<summary>
		///  Renames.
		///</summary>
		///<param name="newName">The new name.</param>
		public void Rename(string newName)
		{
			// Only the name changes; Id stays the identity used by CompareTo.
			m_Name = newName;
		}

        /// <summary>
        /// Empty Consturctor
        /// </summary>
        public Schema() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="Schema"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        public Schema(Guid id, string name)
		{
			m_Id = id;
			m_Name = name;
		}

		#region ISerializable Members

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "schema"; }
		}
		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			m_Id = reader.ReadValueAsAttribute<Guid>("http://scada.example/scada/schemas", "id", Guid.Empty);
			m_Name = reader.ReadValueAsAttribute<string>("http://scada.example/scada/schemas", "name", string.Empty);

			// A schema without an id is rejected after both attributes have been read.
			if (m_Id == Guid.Empty)
				throw new System.ArgumentException("Project.ReadFrom(): invalid project's id.");
		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>("http://scada.example/scada/schemas", "id", m_Id);
			writer.WriteValueAsAttribute<string>("http://scada.example/scada/schemas", "name", m_Name);
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Compares to.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Ordering is by Id alone; null or any non-Schema object sorts before this one.
			Schema c = obj as Schema;
			if (c != null)
				return m_Id.CompareTo(c.m_Id);

			return 1;
		}

		#endregion

	}

	#region class TaggableSchemaItem
	/// <summary>
	/// Taggable wrapper of a schema.
	/// </summary>
	[SerializationGuid("F97D2196-6D2C-4D9D-A933-F000A3278557")]
	public class TaggableSchemaItem : TaggableItem, IRalrovoSerializable
	{
		private Schema m_Schema;

		/// <summary>
		/// Gets the wrapped schema.
		/// </summary>
		internal Schema Schema
		{
			get { return m_Schema; }
		}

		/// <summary>
		/// Default constructor needed for serialization.
		/// </summary>
		public TaggableSchemaItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TaggableSchemaItem"/> class.
		/// </summary>
		/// <param name="schema">The schema.</param>
		public TaggableSchemaItem(Schema schema)
		{
			m_Schema = schema;
		}

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		public override string DefaultName
		{
			get { return "schemaItem"; }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void ReadFrom(IReader reader)
		{
			// The read order mirrors WriteTo: the schema first, then the base data.
			m_Schema = reader.ReadObject<Schema>("http://scada.example/scada/schemas", "schema");
			base.ReadFrom(reader);
		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void WriteTo(IWriter writer)
		{
			writer.WriteObject("http://scada.example/scada/schemas", "schema", m_Schema);
			base.WriteTo(writer);
		}

		/// <summary>
		/// Gets the object the permissions are checked on.
		/// </summary>
		public override object ObjectWithPermission
		{
			// Permission checks apply to the wrapped Schema rather than to this wrapper.
			get { return m_Schema; }
		}

		/// <summary>
		/// Returns the name of the schema.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("{0}", m_Schema.Name);
		}
	}
	#endregion

	#region class SetSchemaResult 
	/// <summary>
	/// The results of setting schema
	/// </summary>
	[SerializationGuid("5D9388B0-2825-4ECD-859B-85BA2AA701B8")]
	public class SetSchemaResult : IRalrovoSerializable
	{
		/// <summary>
		/// Non-existing schema files on server
		/// </summary>
		private HashSet<string> m_ExistFiles;

		/// <summary>
		/// Initializes a new instance of the <see cref="SetSchemaResult"/> class.
		/// </summary>
		public SetSchemaResult()
		{
			// A set, so adding the same file name twice keeps one entry. Writing follows the set's
			// enumeration order.
			m_ExistFiles = new HashSet<string>();
		}

		/// <summary>
		/// Adds a new filename to the files collection
		/// </summary>
		/// <param name="item">The name of the file.</param>
		public void Add(string item)
		{
			m_ExistFiles.Add(item);
		}

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "setSchemaResult"; }
		}

		/// <summary>
		/// Reads from.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			IList<string> list = reader.ReadListOfValues<string>("http://scada.example/scada/schemas", "existFiles", "f");

			// Without a list in the stream, the current set is kept, which is empty after the
			// constructor.
			if (list != null)
				m_ExistFiles = new HashSet<string>(list);
		}

		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Writes to.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			if (m_ExistFiles != null)
				writer.WriteListOfValues<string>("http://scada.example/scada/schemas", "existFiles", "f", m_ExistFiles);
		}
	}
	#endregion

	#region class GetProjectAllImagesResult 
	/// <summary>
	/// Record about all images on server
	/// </summary>
	[SerializationGuid("A657B476-0FA1-45B1-822D-7D92EF40F065")]
	public class GetProjectAllImagesResult : IRalrovoSerializable
	{
		/// <summary>
		/// The list of the images filenames
		/// </summary>
		public List<string> m_Images;

		/// <summary>
		/// Initializes a new instance of the <see cref="GetProjectAllImagesResult"/> class.
		/// </summary>
		public GetProjectAllImagesResult()
		{
			m_Images = new List<string>();
		}

		/// <summary>
		/// Adds the image to list.
		/// </summary>
		/// <param name="image">The image.</param>
		public void Add(string image)
		{
			m_Images.Add(image);
		}

		/// <summary>
		/// Gets the name of the default.
		/// </summary>
		/// <value>
		/// The name of the default.
		/// </value>
		public string DefaultName
		{
			get { return "getProjectAllImagesResult"; }
		}

		/// <summary>
		/// Reads from the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadFrom(IReader reader)
		{
			IList<string> list = reader.ReadListOfValues<string>("http://scada.example/scada/schemas", "images", "img");

			// Without a list in the stream, the current list is kept, which is empty after the
			// constructor.
			if (list != null)
				m_Images = new List<string>(list);
		}

		/// <summary>
		/// Gets the type identifier.
		/// </summary>
		/// <value>
		/// The type identifier.
		/// </value>
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Writes to the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteTo(IWriter writer)
		{
			if (m_Images != null)
				writer.WriteListOfValues<string>("http://scada.example/scada/schemas", "images", "img", m_Images);
		}
	}
	#endregion

	#region class GetSchemaValuesResult
	/// <summary>
	/// Class for a result from first step reading the values.
	/// </summary>
	[SerializationGuid("DE8BD188-BCC4-4217-9BA4-5E5FD1313BB7")]
	public class GetSchemaValuesResult : IRalrovoSerializable, Shared.RemoteAccess.IDataVersion
	{
		private string m_DataVersion;
		private List<ProjectDataPointValues> m_ProjectDpValues;
		private int m_NextOffset;
		private DateTime m_ServerTime;

		/// <summary>
		/// Server time.
		/// </summary>
		public DateTime ServerTime
		{
			get { return m_ServerTime; }
		}

		#region IDataVersion Members

		/// <summary>
		/// Data version on server.
		/// </summary>
		public string DataVersion
		{
			get
			{
				return m_DataVersion;
			}
			set
			{
				m_DataVersion = value;
			}
		}
		#endregion

		/// <summary>
		/// List of projects datapoints values.
		/// </summary>
		public List<ProjectDataPointValues> ProjectDpValues
		{
			get { return m_ProjectDpValues; }
		}

		/// <summary>
		/// Next offset of the data in logicaž order.
		/// </summary>
		public int NextOffset
		{
			get { return m_NextOffset; }
			set { m_NextOffset = value; }
		}

		/// <summary>
		/// Default constructor needed for serialization.
		/// </summary>
		public GetSchemaValuesResult()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GetSchemaValuesResult"/> class.
		/// </summary>
		/// <param name="dataVersion"></param>
		/// <param name="serverTime"></param>
		public GetSchemaValuesResult(string dataVersion, DateTime serverTime)
		{
			// Only this constructor creates ProjectDpValues. After the parameterless one it stays
			// null unless ReadFrom finds a list.
			m_DataVersion = dataVersion;
			m_ServerTime = serverTime;
			m_ProjectDpValues = new List<ProjectDataPointValues>(capacity: 20);
		}

		#region ISerializable Members

		public string DefaultName
		{
			get { return "getSchemaValuesResult"; }
		}

		public void ReadFrom(IReader reader)
		{
			// The defaults match those in WriteTo, so a value equal to its default comes back
			// unchanged. A null DataVersion comes back as an empty string.
			m_DataVersion = reader.ReadValueAsAttribute<string>("http://scada.example/scada/datapoints", "dataVersion", String.Empty);
			m_NextOffset = reader.ReadValueAsAttribute<int>("http://scada.example/scada/datapoints", "nextOffset", 0);
			m_ServerTime = reader.ReadValueAsAttribute<DateTime>("http://scada.example/scada/datapoints", "serverTime", Core.Time.DateTimeHelper.UtcMin);

			IList<ProjectDataPointValues> projectData = reader.ReadListOfObjects<ProjectDataPointValues>(
				"http://scada.example/scada/datapoints", "projects", "p");

			if (projectData != null)
				m_ProjectDpValues = new List<ProjectDataPointValues>(projectData);
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			// This type uses the datapoints namespace, unlike the schema types, and reader and
			// writer must agree on it.
			writer.WriteValueAsAttribute<string>("http://scada.example/scada/datapoints", "dataVersion", m_DataVersion ?? String.Empty, String.Empty);
			// -1, which marks that all entries have been examined, is distinct from the default 0.
			writer.WriteValueAsAttribute<int>("http://scada.example/scada/datapoints", "nextOffset", m_NextOffset, 0);
			writer.WriteValueAsAttribute<DateTime>("http://scada.example/scada/datapoints", "serverTime", m_ServerTime, Core.Time.DateTimeHelper.UtcMin);

			if (m_ProjectDpValues != null)
				writer.WriteListOfObjects<ProjectDataPointValues>("http://scada.example/scada/datapoints", "projects", "p", m_ProjectDpValues);
		}

		#endregion
	}
	#endregion
}
