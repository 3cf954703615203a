/*
 * Holds an ordered list of child controls and extends each Control traversal to them, so a
 * schema's controls form a tree. The data-point, property-reference and occurrence walks first run
 * this container's own actions through base, then recurse into every child in list order. Results
 * from all children accumulate into the single result object that is passed down.
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using System;
    using System.Collections.Generic;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;
    using RALROVO.SCADA.Modules.Schemas.Occurrences;

    public abstract class Container : Control
    {
        #region members

        /// <summary>
        /// Created empty in the constructor and never reassigned, so Children and every traversal
        /// can iterate it without a null check.
        /// </summary>
        List<Control> m_Children;

        #endregion

        #region properties

        public IEnumerable<Control> Children
        {
            get
            {
                return m_Children;
            }
        }

        #endregion

        #region constructors

        public Container()
            : base()
        {
            m_Children = new List<Control>();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Null is rejected before anything changes; adding the same control twice appends it
        /// twice, and the child's Parent is set only after it is in the list.
        /// </summary>
        public void AddChild(Control control)
        {
            if (null == control)
            {
                throw new ArgumentNullException("control");
            }

            m_Children.Add(control);
            control.Parent = this;
        }

        #endregion

        #region overrides IPpSchemaGadget

        /// <summary>
        /// Does not call base, which returns null. It concatenates each child's list and skips
        /// children that return null, so with no children the result is an empty list, never null.
        /// </summary>
        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            List<Tuple<Guid, string[]>> _list = new List<Tuple<Guid, string[]>>();

            foreach (Control child in m_Children)
            {
                List<Tuple<Guid, string[]>> child_list = child.GetDpPropertyReferencesForProject(projectId);

                if (child_list != null)
                {
                    _list.AddRange(child_list);
                }
            }

            return _list;
        }

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            base.GetUsedDataPoints(result);

            foreach (Control child in m_Children)
            {
                child.GetUsedDataPoints(result);
            }
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            base.GetDpPropertyReferences(result);

            foreach (Control child in m_Children)
            {
                child.GetDpPropertyReferences(result);
            }
        }
        #endregion

        #region overrides IReferenceChecker

        public override void FillDataOccurrences(DataOccurrencesRoot dor)
        {
            base.FillDataOccurrences(dor);

            foreach(Control child in m_Children)
            {
                child.FillDataOccurrences(dor);
            }

        }

        /// <summary>
        /// The name and id parameters are this method's own copies. SetControlIds overwrites them
        /// with this container's non-empty Name and Id, and those values go to base and to every
        /// child. For example, incoming ("Area", "A1") with Name "Pump" and an empty Id passes on
        /// ("Pump", "A1"), while the caller's variables stay unchanged.
        /// </summary>
        public override void FillDataOccurrences(DataOccurrencesRoot dor, string lastParentControlName, string lastParentControlId)
        {
            this.SetControlIds(ref lastParentControlName, ref lastParentControlId);

            base.FillDataOccurrences(dor,lastParentControlName,lastParentControlId);

            foreach (Control child in m_Children)
            {
                child.FillDataOccurrences(dor, lastParentControlName, lastParentControlId);
            }
        }


        #endregion

        #region overrides IRalrovoSerializable

        /// <summary>
        /// Reads base fields and actions first, then appends each deserialized "children" entry
        /// that is a Control and drops entries of any other type.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            IRalrovoSerializable[] childObjects = reader.ReadListOfAbstractObjects("http://dev.scada.example/scada/schemas", "children", "control");
            foreach (IRalrovoSerializable obj in childObjects)
            {
                Control control = obj as Control;
                if (control != null)
                {
                    m_Children.Add(control);
                }
            }
        }

        /// <summary>
        /// Children are written after everything base writes, the same order ReadFrom consumes
        /// them.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteListOfAbstractObjects<Control>("http://dev.scada.example/scada/schemas", "children", "control", m_Children);
        }
        #endregion
    }
}
