/*
 * Describes one kind of data point table gadget: its display name, type id, icon and data point
 * type key, with the category taken from DpTableGadgetDefinitions. DpTableGadget.GadgetDefinition
 * finds a definition by comparing type ids.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public class DpTableGadgetDefinition : IHmiGadgetDefinition, IHmiGadgetExplorerItem
    {
        #region Properties.

        private string m_TypeId;
        private string m_Name;
        private Uri m_Icon;
        private string m_DataPointTypeKey;
        private Lazy<DpTableGadget> m_EmptyInstance;

        #endregion

        #region IHmiGadgetDefinition implementation

        public string Name => m_Name;

        public string Category => DpTableGadgetDefinitions.ScadaGadgetsCategory;

        public Uri Icon => m_Icon;

        public Type Type => typeof(DpTableGadget);

        public string TypeId => m_TypeId;

        /// <summary>
        /// Gets the data point type key of the gadget.
        /// </summary>
        public string DataPointTypeKey => m_DataPointTypeKey;

        public DpTableGadget EmptyInstance => m_EmptyInstance.Value;

        #endregion

        #region C-tors.

        public DpTableGadgetDefinition(string name, string typeId, Uri icon, string dataPointTypeKey)
        {
            m_Name = name;
            m_TypeId = typeId;
            m_Icon = icon;
            m_DataPointTypeKey = dataPointTypeKey;
            // Lazy defers building the template gadget until EmptyInstance is first read, so
            // constructing definitions in static fields does not touch ScadaGadgetManager.Current.
            // Lazy's default mode builds it once, even with concurrent readers.
            m_EmptyInstance = new Lazy<DpTableGadget>(CreateDefaultInstance);
        }

        #endregion

        /// <summary>
        /// Virtual, so a derived definition can supply its own template; the gadget gets this
        /// definition's type id before it is initialised.
        /// </summary>
        protected virtual DpTableGadget CreateDefaultInstance()
        {
            var gadget = new DpTableGadget(this.TypeId);
            ScadaGadgetManager.Current.InitDpTableGadget(gadget, null);
            return gadget;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
