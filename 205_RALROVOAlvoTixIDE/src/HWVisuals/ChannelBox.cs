using System;
using System.Collections;
using System.Xml;
using STDConfig = RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.AlvoTix.IDE.HWVisuals
{
	/// <summary>
	/// A communication channel of the project's hardware (the counterpart of DeviceBox): the
	/// channel tool that edits it, tied to the project's channel of the same instance GUID.
	/// </summary>
	public class ChannelBox
	{
		private RALROVO.AlvoTix.IDE.Automation.IIDEAutomation m_ide_automation;
		private IChannelTool m_channel_tool;
		private STDConfig.AlvoTixSettings m_settings;
		private ChannelEditorsManager m_channel_editors_manager;
		private HWVisualEditor m_parent_editor;

		public ChannelBox(RALROVO.AlvoTix.IDE.Automation.IIDEAutomation ide_automation, IChannelTool channel_tool,
			STDConfig.AlvoTixSettings settings, ChannelEditorsManager channel_editors_manager, HWVisualEditor parent_editor)
		{
			m_ide_automation = ide_automation;
			m_channel_tool = channel_tool;
			m_settings = settings;
			m_channel_editors_manager = channel_editors_manager;
			m_parent_editor = parent_editor;
		}

		public IChannelTool ChannelTool
		{
			get { return m_channel_tool; }
		}

		/// <summary>The project's channel this box stands for; null when it has none.</summary>
		public STDConfig.AlvoTixChannels.ChannelInfo GetChannelInfo()
		{
			if (m_channel_tool != null && m_settings != null && m_settings.Channels != null)
				foreach (DictionaryEntry entry in m_settings.Channels)
				{
					STDConfig.AlvoTixChannels.ChannelInfo info = entry.Value as STDConfig.AlvoTixChannels.ChannelInfo;
					if (info != null && info.Channel.InstanceGUID == m_channel_tool.ChannelInstanceGUID)
						return info;
				}
			return null;
		}

		/// <summary>The text of the box's tree node: the channel's name, else the tool's default name.</summary>
		public string InitText()
		{
			STDConfig.AlvoTixChannels.ChannelInfo info = GetChannelInfo();
			if (info != null && !String.IsNullOrEmpty(info.Channel.Name))
				return info.Channel.Name;
			return m_channel_tool != null ? m_channel_tool.DefaultName : "";
		}

		public bool SaveToXML(XmlTextWriter p_writer)
		{
			p_writer.WriteStartElement("ChannelInstanceGUID");
			p_writer.WriteString(m_channel_tool.ChannelInstanceGUID.ToString());
			p_writer.WriteEndElement();
			return true;
		}

		public bool LoadFromXML(XmlNode p_node)
		{
			if (p_node == null)
				return false;
			foreach (XmlNode node in p_node.ChildNodes)
				if (node.Name == "ChannelInstanceGUID" && m_channel_tool != null)
					m_channel_tool.ChannelInstanceGUID = new Guid(node.InnerText);
			return true;
		}

		public override string ToString()
		{
			return InitText();
		}
	}
}
