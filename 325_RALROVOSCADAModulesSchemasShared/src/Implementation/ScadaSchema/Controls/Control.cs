/*
 * Serves as the abstract base for schema controls. It keeps an optional list of actions and hands
 * every data-point and occurrence query to each action in insertion order. It also persists the
 * shared identity fields through the IReader/IWriter serializer. WriteTo omits empty identity
 * fields, CommonProperties equal to CommonProperties.Empty, and an empty action list. ReadFrom
 * restores the same pieces with empty-string defaults, so a null Id or Name that is written out
 * comes back as an empty string. The shown subclass Dummy calls the base ReadFrom and WriteTo
 * first and then handles its own content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Actions;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("E0B5C150-4D6B-4E6A-B114-18DE83ECC230")]
    public abstract class Control : IRalrovoSerializable
    {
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
        /// Created lazily by AddAction or ReadFrom. While it is null, the data-point and occurrence
        /// methods do nothing and WriteTo writes no actions list.
        /// </summary>
        private List<SchemaAction> m_Actions;

        public Control Parent { get; internal set; }
        public CommonProperties CommonProperties { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string GadgetType { get; set; }

        /// <summary>
        /// Reading this before any action is added or read gives an empty sequence.
        /// </summary>
        public IEnumerable<SchemaAction> Actions
        {
            get { return m_Actions != null ? m_Actions.AsEnumerable() : Enumerable.Empty<SchemaAction>(); }
        }

        public Control()
        {
            Parent = null;
        }

        /// <summary>
        /// Actions are appended in call order, and duplicates are kept. That order is the order in
        /// which the query methods visit the actions and in which WriteTo writes them.
        /// </summary>
        public void AddAction(SchemaAction action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            if (m_Actions == null)
                m_Actions = new List<SchemaAction>();
            m_Actions.Add(action);
        }

        /// <summary>
        /// The base returns null, not an empty list, so a caller must handle null for any subclass
        /// that does not override this.
        /// </summary>
        public virtual List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            return null;
        }

        internal virtual void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            if (m_Actions != null)
            {
                foreach (var messageAction in m_Actions)
                {
                    messageAction.GetDpPropertyReferences(result);
                }
            }
        }

        public virtual void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            if (m_Actions != null)
            {
                foreach (var messageAction in m_Actions)
                {
                    messageAction.GetUsedDataPoints(result);
                }
            }
        }

        /// <summary>
        /// Passes the caller's control name and id unchanged to each action. The overload that
        /// takes only dor walks the same list.
        /// </summary>
        public virtual void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            if (m_Actions != null)
            {
                foreach (var messageAction in m_Actions)
                {
                    messageAction.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
                }
            }
        }

        /// <summary>
        /// Overwrites each ref argument with this control's Name or Id unless that value equals
        /// string.Empty. A caller that threads the pair through successive controls therefore keeps
        /// the most recent value that was not empty. For example, Name "pump" with Id "" changes
        /// only lastParentControlName.
        /// </summary>
        internal void SetControlIds(ref string lastParentControlName, ref string lastParentControlId)
        {
            if (Name != string.Empty)
                lastParentControlName = this.Name;

            if (Id != string.Empty)
                lastParentControlId = this.Id;
        }

        public virtual void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            if (m_Actions != null)
            {
                foreach (var messageAction in m_Actions)
                {
                    messageAction.FillDataOccurrences(dor);
                }
            }
        }

        public virtual string DefaultName
        {
            get { return "control"; }
        }

        public Guid TypeId
        {
            // The GUID comes from the SerializationGuid attribute on the runtime type, so each
            // subclass reports its own GUID rather than this base class's.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public virtual void ReadFrom(IReader reader)
        {
            // A missing id, name or gt attribute reads as string.Empty. Each value passes through
            // StringHelper.InternSafe before it is stored.
            this.Id = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "id", string.Empty));
            this.Name = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "name", string.Empty));
            this.GadgetType = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "gt", string.Empty));
            this.CommonProperties = reader.ReadObject<CommonProperties>("http://schemas.example/scada/schemas", this.CommonProperties.DefaultName);
            // Actions already in the list are kept, and read actions are appended after them. The
            // list exists after reading even when no actions element is present.
            if (m_Actions == null)
                m_Actions = new List<SchemaAction>();
            foreach (var action in reader.ReadListOfAbstractObjects("http://schemas.example/scada/schemas", "actions", "action"))
            {
                // Any read object that is not a SchemaAction is dropped without an error.
                var messageAction = action as SchemaAction;
                if (messageAction != null)
                    m_Actions.Add(messageAction);
            }
        }

        public virtual void WriteTo(IWriter writer)
        {
            if (!string.IsNullOrEmpty(Id))
                writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "id", Id);
            if (!string.IsNullOrEmpty(Name))
                writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "name", Name);
            if (!string.IsNullOrEmpty(GadgetType))
                writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "gt", GadgetType);
            // CommonProperties is written only when the != comparison against
            // CommonProperties.Empty holds.
            if (CommonProperties != ScadaSchema.Controls.CommonProperties.Empty)
                writer.WriteObject("http://schemas.example/scada/schemas", this.CommonProperties.DefaultName, CommonProperties);
            if ((m_Actions != null) && (m_Actions.Count > 0))
                writer.WriteListOfAbstractObjects("http://schemas.example/scada/schemas", "actions", "action", m_Actions);
        }
    }
}
