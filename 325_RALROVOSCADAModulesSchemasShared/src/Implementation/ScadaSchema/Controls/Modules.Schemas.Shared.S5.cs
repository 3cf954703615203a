/*
 * Serves as the base for controls that own an ordered list of child controls, attaching each child
 * through AddChild so its Parent points back to the container. The data-point queries, occurrence
 * filling and serialization run the base control's work first where they call it, then walk the
 * children in list order. Nested containers are therefore traversed depth first. ReadFrom rebuilds
 * the children from the Children element, and WriteTo writes them back in the same order.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    public abstract class Container : Control
    {
        #region inner data
        /// <summary>
        /// Created empty in the constructor and only assigned there, so it is never null; Children
        /// exposes it as IEnumerable.
        /// </summary>
        private List<Control> m_Children;
        #endregion

        #region properties
        public IEnumerable<Control> Children
        {
            get { return m_Children; }
        }
        #endregion

        #region ctor
        public Container()
        {
            this.m_Children = new List<Control>();
        }
        #endregion

        #region methods

        /// <summary>
        /// Dodaje kontrolu u grafiku.
        /// </summary>
        public void AddChild(Control control)
        {
            if (control == null)
            {
                throw new System.ArgumentNullException("control");
            }

            this.m_Children.Add(control);

            // Parent is set after the add so the child points back to this container; adding the
            // same control twice puts it in the list twice.
            control.Parent = this;
        }

        /// <summary>
        /// The result is built from the children alone: each child's list is appended in order and
        /// a null list is skipped. A container with no children returns an empty list, never null.
        /// </summary>
        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            List<Tuple<Guid, string[]>> data = new List<Tuple<Guid, string[]>>();
            foreach (RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Control child in this.m_Children)
            {
                List<Tuple<Guid, string[]>> dp = child.GetDpPropertyReferencesForProject(projectId);
                if (dp != null)
                    data.AddRange(dp);
            }

            return data;
        }
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);
            foreach (RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Control child in this.m_Children)
            {
                child.GetUsedDataPoints(result);
            }
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);
            foreach (RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Control child in this.m_Children)
            {
                child.GetDpPropertyReferences(result);
            }
        }

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);
            foreach (RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Control child in this.m_Children)
            {
                child.FillDataOccurrences(dor);
            }
        }

        public override void FillDataOccurrences(RALROVO.SCADA.Modules.Schemas.Shared.Occurrences.DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            // SetControlIds can change the name and id through ref, and the updated values are
            // what the base and every child receive, so descendants see whatever this container
            // set rather than what its caller passed.
            SetControlIds(ref lastParentControlName, ref lastParentControlId);
            base.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            foreach (RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Control child in this.m_Children)
            {
                child.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            }
        }
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Items that are not a Control are dropped without error. The rest go through AddChild
            // so their Parent is set, and they are appended after any children already present.
            foreach (IRalrovoSerializable controlObj in reader.ReadListOfAbstractObjects(SchemaConstants.NS, SchemaConstants.ElementNames.Children, SchemaConstants.AttributeNames.Control))
            {
                var control = controlObj as RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls.Control;
                if (control != null)
                    this.AddChild(control);
            }
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteListOfAbstractObjects<Control>(SchemaConstants.NS, SchemaConstants.ElementNames.Children,
                SchemaConstants.AttributeNames.Control, this.m_Children);
        }
        #endregion
    }


}
