/*
 * Lets the user pick a data endpoint device of the command's channel and stores it in
 * Result.Endpoint. The endpoint list is built lazily on the first read of Endpoints. The first
 * entry is preselected, and through the Selected setter this also sets HasResult. The dialog can
 * always be closed.
 */
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DriverCommandCommissioningEndpointDialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        private ItemView[] m_Endpoints;
        private ItemView m_Selected;

        private string m_ErrorMessage;
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public bool CanClose { get {
            return m_CanClose;
        } }

        public ItemView[] Endpoints
        {
            get
            {
                if (m_Endpoints == null)
                {
                    // Keeps only children that are device items with the Data role, ordered by
                    // name and wrapped for display. An empty channel yields an empty array;
                    // Selected then becomes null, so HasResult is false.
                    m_Endpoints = Result.ItemChannel.Children
                        .Cast<object>()
                        .WhereIsItem("device")
                        .Where(x => DeviceProperties.DeviceRoleProperty.Get(x) == DeviceRole.Data)
                        .OrderBy(x => SharkPLC.IDE.Definitions.ItemProperties.NameProperty.Get(x))
                        .Select(x => new ItemView(Definitions.SolutionModel.ItemReference.Create(x as RALROVO.ApplicationModel.Infrastructure.Document.Item)))
                        .ToArray();

                    Selected = m_Endpoints.FirstOrDefault();
                }

                return m_Endpoints;
            }
        }

        public ItemView Selected
        {
            get { return m_Selected; }
            set
            {
                DoPropertyChange(ref m_Selected, nameof(Selected), value);

                if (m_Selected != null) {
                    HasResult = true;
                    Result.Endpoint = m_Selected.WrappedItem.Element;
                }
                else {
                    // Clearing the selection leaves Result.Endpoint at its last value; only
                    // HasResult goes false.
                    HasResult = false;
                }
            }
        }


        public DriverCommandCommissioningEndpointDialog(DriverCommandCommissioningResult result)
        {
            Result = result;
        }

        private bool m_CanClose = true;
    }
}
