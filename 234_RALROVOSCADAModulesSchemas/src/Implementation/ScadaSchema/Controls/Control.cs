/*
 * Base for schema elements: each carries Id, Name, GadgetType, common properties, a parent link
 * and a lazily created list of schema actions. The virtual traversal methods forward to every
 * action and do nothing when the list is null; Container overrides them to also descend into
 * children. ReadFrom and WriteTo persist the same fields under fixed names. WriteTo skips empty
 * identity values, and ReadFrom restores them as string.Empty.
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Actions;
    using RALROVO.SCADA.Modules.Schemas.Occurrences;

    /// <summary>
    /// Base-class for gadgets (= elements of Schemas) in SCADA
    /// </summary>
    [SerializationGuidAttribute("E0B5C150-4D6B-4E6A-B114-18DE83ECC230")]
    public abstract class Control : IRalrovoSerializable
    {
        #region properties

        /// <summary>
        /// Starts as null and can be set only within this assembly; Container.AddChild assigns it.
        /// </summary>
        public Control Parent
        {
            get;
            internal set;
        }

        public CommonProperties CommonProperties
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string GadgetType
        {
            get;
            set;
        }
        #endregion

        #region members

        public const string TextGadgetId = "text";
        public const string ShapeGadgetId = "shape";
        public const string ReferenceAreaGadgetId = "referenceArea";
        public const string ValueIndicatorGadgetId = "valueIndicator";
        public const string ButtonGadgetId = "button";
        public const string PictureGadgetId = "picture";
        public const string ExtGadgetId = "ext";
        public const string MixGadgetId = "mix";
        public const string TpgGadgetId = "tpg";
        public const string LineGadgetId = "line";

        /// <summary>
        /// References to SchemaActions, that shall be run when gadget-state changes
        /// </summary>
        List<SchemaAction> m_Actions;

        #endregion

        #region constructors

        public Control()
            : base()
        {
            this.Parent = null;
        }

        #endregion

        #region public methods

        public IEnumerable<SchemaAction> Actions
        {
            get
            {
                return m_Actions.AsEnumerable();
            }
        }

        /// <summary>
        /// The list is created on first use, so a control that never had actions keeps m_Actions
        /// null; the traversals and WriteTo check for that null.
        /// </summary>
        public void AddAction(SchemaAction action)
        {
            if (null == action)
            {
                throw new ArgumentNullException("action");
            }

            if (null == m_Actions)
            {
                m_Actions = new List<SchemaAction>();
            }

            m_Actions.Add(action);

            // keinen Parent zuw.
        }


        #endregion

        #region virtual methods


        /// <summary>
        /// Give all DataPoint-PropertyReferences back
        /// o also references of child-gadgets
        /// </summary>
        /// <param name="result">object with all property references</param>
        internal virtual void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            // Only actions contribute here; Container calls this through base and then adds its
            // children's references.
            if (null != m_Actions)
            {
                foreach (SchemaAction action in m_Actions)
                {
                    action.GetDpPropertyReferences(result);
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty list; Container treats a null result from a child as
        /// contributing nothing.
        /// </summary>
        public virtual List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            return null;
        }

        public virtual void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            if (null != m_Actions)
            {
                foreach (SchemaAction action in m_Actions)
                {
                    action.GetUsedDataPoints(result);
                }
            }
        }

  
        /// <summary>
        /// Passes the inherited name and id to each action unchanged; this base version does not
        /// call SetControlIds, so only Container substitutes its own values.
        /// </summary>
        public virtual void FillDataOccurrences(DataOccurrencesRoot dor,
                                                          string lastParentControlName, string lastParentControlId)
        {
            if (null != m_Actions)
            {
                foreach (SchemaAction action in m_Actions)
                {
                    action.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
                }
            }
        }

        /// <summary>
        /// Each inherited value is replaced only when this control's value differs from
        /// string.Empty. For example, Name "Valve" with Id "" turns ("Pump", "A1") into ("Valve",
        /// "A1"). The ref parameters let the caller's copies change.
        /// </summary>
        internal void SetControlIds(ref string lastParentControlName,ref string lastParentControlId)
                                                        
        {
            if (this.Name != string.Empty)
            {
                lastParentControlName = Name;
            }

            if(this.Id != string.Empty)
            {
                lastParentControlId = this.Id;
            }
        }
        /// <summary>
        /// Overload without parent context: forwards to each action's single-argument overload.
        /// </summary>
        public virtual void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            if (null != m_Actions)
            {
                foreach (SchemaAction action in m_Actions)
                {
                    action.FillDataOccurrences(dor);
                }
            }
        }

        #endregion

        #region overrides IRalrovoSerializable

        public virtual string DefaultName
        {
            get
            {
                return "control";
            }
        }

        /// <summary>
        /// Looked up by the runtime type rather than Control, so each subclass is resolved
        /// separately.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Missing id, name or gt attributes become string.Empty. Read actions are appended to any
        /// already present rather than replacing them, and entries that are not SchemaAction are
        /// dropped.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            this.Id = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.scada.example/scada/schemas", "id", string.Empty));
            this.Name = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.scada.example/scada/schemas", "name", string.Empty));
            this.GadgetType = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.scada.example/scada/schemas", "gt", string.Empty));
            this.CommonProperties = reader.ReadObject<CommonProperties>("http://dev.scada.example/scada/schemas", CommonProperties.DefaultName);

            if (m_Actions == null)
            {
                m_Actions = new List<SchemaAction>();
            }

            IRalrovoSerializable[] readActions = reader.ReadListOfAbstractObjects("http://dev.scada.example/scada/schemas", "actions", "action");

            foreach (IRalrovoSerializable obj in readActions)
            {
                SchemaAction readAction = obj as SchemaAction;
                if (null != readAction)
                {
                    m_Actions.Add(readAction);
                }
            }
        }

        /// <summary>
        /// Omits each identity attribute when it is null or empty, CommonProperties when it equals
        /// CommonProperties.Empty, and the actions element when there are none. A control with none
        /// of these set writes nothing of its own.
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {
            if (false == string.IsNullOrEmpty(this.Id))
            {
                writer.WriteValueAsAttribute("http://dev.scada.example/scada/schemas", "id", this.Id);
            }

            if (false == string.IsNullOrEmpty(this.Name))
            {
                writer.WriteValueAsAttribute("http://dev.scada.example/scada/schemas", "name", this.Name);
            }

            if (false == string.IsNullOrEmpty(this.GadgetType))
            {
                writer.WriteValueAsAttribute("http://dev.scada.example/scada/schemas", "gt", this.GadgetType);
            }

            if (this.CommonProperties != CommonProperties.Empty)
            {
                writer.WriteObject("http://dev.scada.example/scada/schemas", CommonProperties.DefaultName, (IRalrovoSerializable)CommonProperties);
            }

            if ((m_Actions != null) && (m_Actions.Count > 0))
            {
                writer.WriteListOfAbstractObjects<SchemaAction>("http://dev.scada.example/scada/schemas", "actions", "action", m_Actions);
            }
        }

        #endregion
    }
}
