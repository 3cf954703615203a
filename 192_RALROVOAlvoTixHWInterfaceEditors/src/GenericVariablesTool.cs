/*
 * Implements a device tool that holds no variables of its own and accepts any driver. It works off
 * the channel entry whose channel instance GUID matches the associated channel tool, and uses that
 * channel's data list. The host must set Channels and AssociatedChannelTool before calling
 * GetVariables or EditVariables; otherwise the channel lookup yields null. Editing opens a modal
 * form that gets the found channel info, the editors manager, the channel tool, the helper
 * delegates and this tool. Creating, replacing and dynamic tools all return null.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.Generic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
    using RALROVO.AlvoTix.Engine.Shared.Configuration;
    //---------------------------------------------------
    public class GenericVariablesTool : IDeviceTool
    {
        /// <summary>
        /// Fixed identifier returned by ToolGUID, so every instance reports the same tool type.
        /// </summary>
        public static readonly Guid GenericToolGUID = new Guid("3784738C-EE06-48b1-BCBA-8C0208B62A56");
        AlvoTixChannels m_channels = null;
        DriverEditorsManager m_driver_editors_manager;
        /// <summary>
        /// Public field that AssociatedChannelTool also reads and writes, so both refer to the same
        /// reference.
        /// </summary>
        public IChannelTool m_associated_channel_tool = null;

        public GenericVariablesTool()
        { }
        //---------------------------------------------------
        AlvoTixChannels.ChannelInfo GetChannelInfo()
        {
            // Returns null unless both the channel collection and the associated channel tool are
            // set. Otherwise it scans the channel entries in order and returns the first whose
            // channel instance GUID matches. Entries with no channel are skipped.
            if (m_channels != null && m_associated_channel_tool != null)
            {
                foreach (DictionaryEntry de in m_channels)
                {
                    AlvoTixChannels.ChannelInfo ch_info = de.Value as AlvoTixChannels.ChannelInfo;
                    if (ch_info.Channel != null && ch_info.Channel.InstanceGUID == m_associated_channel_tool.ChannelInstanceGUID)
                    {
                        return ch_info;
                    }
                }
            }
            return null;
        }
        //===================================================
        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return GenericToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "Generic variables generator"; }
        }

        public string DeviceManufacturer
        {
            get { return "JalmeDor"; }
        }

        public string DeviceName
        {
            get { return "Generic"; }
        }

        public IChannelTool AssociatedChannelTool
        {
            get
            {
                return m_associated_channel_tool;
            }
            set
            {
                m_associated_channel_tool = value;
            }
        }

        public AlvoTixChannels Channels
        {
            get
            {
                return m_channels;
            }
            set
            {
                m_channels = value;
            }
        }

        public DriverEditorsManager DriverEditorsManager
        {
            get
            {
                return m_driver_editors_manager;
            }
            set
            {
                m_driver_editors_manager = value;
            }
        }

        public ISpecialTool SpecialTool
        {
            get
            {
                return null;
            }
        }

        public bool HoldsVariables
        {
            get
            {
                return false;
            }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return true;//support any driver
        }

        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            return "Generic";
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return null;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // The channel info passed in may be null if no channel matched. The variables argument
            // and the dialog result are not used. The using block disposes the form once the modal
            // dialog closes.
            using (GenericVariablesEditorForm evef = new GenericVariablesEditorForm(GetChannelInfo(), m_driver_editors_manager, m_associated_channel_tool, helperEditMethods,this))
            {
                evef.ShowDialog();
                return;

            }
        }

        public CommunicationVariable[] GetVariables()
        {
            // Copies the matched channel's data list into an array. An empty data list returns
            // null, the same as when no channel matches, rather than an empty array.
            AlvoTixChannels.ChannelInfo ch_info = GetChannelInfo();
            if (ch_info != null)
            {
                List<CommunicationVariable> list = new List<CommunicationVariable>();
                foreach (CommunicationVariable cv in ch_info.DataList)
                {
                    list.Add(cv);
                }
                if (list.Count > 0)
                {
                    return list.ToArray();
                }
            }
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // The clone starts blank: channels, editors manager and channel tool are not copied,
            // so the caller must set them again before the clone can find its channel.
            GenericVariablesTool cln = new GenericVariablesTool();
            return cln;
        }

        public bool Obsolete
        {
            get { return false; }
        }

        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion
    }
}
