/*
 * Supplies eight WPF routed commands for the editor's menus and bindings, each built lazily the
 * first time its property is read. Every getter uses the same double-checked pattern on one shared
 * lock object, so later reads return the stored instance without locking. All callers get the same
 * command object, which WPF command bindings need because they match commands by reference.
 */
using System.Windows.Input;

namespace RALROVO.AlarmServer.Messaging.Editor
{
    public static class Commands
	{
		public static RoutedUICommand OpenTest
		{
			get
			{
				// The unlocked check lets every read after the first skip the lock entirely.
				if (m_OpenTest == null)
				{
					lock (m_SyncRoot)
					{
						// Checked again inside the lock because another thread may have created
						// the command while this one waited, which would otherwise leave two
						// different instances.
						if (m_OpenTest == null)
						{
							// The first argument is the display text shown in menus, the second is
							// the command name, and the owner type registers it under Commands.
							m_OpenTest = new RoutedUICommand("Open test config", "OpenTest", typeof(Commands));
						}
					}
				}
				return m_OpenTest;
			}
		}

		public static RoutedUICommand DownloadAlarmServerConfig
		{
			get
			{
				if (m_DownloadAlarmServerConfig == null)
				{
					lock (m_SyncRoot)
					{
						if (m_DownloadAlarmServerConfig == null)
						{
							m_DownloadAlarmServerConfig = new RoutedUICommand("Download alarm server config", "DownloadAlarmServerConfig", typeof(Commands));
						}
					}
				}
				return m_DownloadAlarmServerConfig;
			}
		}

		public static RoutedUICommand DownloadMessageClientConfig
		{
			get
			{
				if (m_DownloadMessageClientConfig == null)
				{
					lock (m_SyncRoot)
					{
						if (m_DownloadMessageClientConfig == null)
						{
							m_DownloadMessageClientConfig = new RoutedUICommand("Download message client config", "DownloadMessageClientConfig", typeof(Commands));
						}
					}
				}
				return m_DownloadMessageClientConfig;
			}
		}

		public static RoutedUICommand UploadMessageClientConfig
		{
			get
			{
				if (m_UploadMessageClientConfig == null)
				{
					lock (m_SyncRoot)
					{
						if (m_UploadMessageClientConfig == null)
						{
							m_UploadMessageClientConfig = new RoutedUICommand("Upload message client config", "UploadMessageClientConfig", typeof(Commands));
						}
					}
				}
				return m_UploadMessageClientConfig;
			}
		}

		public static RoutedUICommand SaveAsRemote
		{
			get
			{
				if (m_SaveAsRemote == null)
				{
					lock (m_SyncRoot)
					{
						if (m_SaveAsRemote == null)
						{
							m_SaveAsRemote = new RoutedUICommand("Save as remote", "SaveAsRemote", typeof(Commands));
						}
					}
				}
				return m_SaveAsRemote;
			}
		}

		public static RoutedUICommand NewRemote
		{
			get
			{
				if (m_NewRemote == null)
				{
					lock (m_SyncRoot)
					{
						if (m_NewRemote == null)
						{
							m_NewRemote = new RoutedUICommand("New remote", "NewRemote", typeof(Commands));
						}
					}
				}
				return m_NewRemote;
			}
		}

		public static RoutedUICommand OpenRemote
		{
			get
			{
				if (m_OpenRemote == null)
				{
					lock (m_SyncRoot)
					{
						if (m_OpenRemote == null)
						{
							m_OpenRemote = new RoutedUICommand("Open remote", "OpenRemote", typeof(Commands));
						}
					}
				}
				return m_OpenRemote;
			}
		}

		public static RoutedUICommand Exit
		{
			get
			{
				if (m_Exit == null)
				{
					lock (m_SyncRoot)
					{
						if (m_Exit == null)
						{
							m_Exit = new RoutedUICommand("Exit", "Exit", typeof(Commands));
						}
					}
				}
				return m_Exit;
			}
		}

		/// <summary>
		/// One lock guards every property, so first-time creation of different commands also waits
		/// on each other; this is harmless because each command is created at most once.
		/// </summary>
		private static object m_SyncRoot = new object();
		/// <summary>
		/// Null means not yet created; nothing resets these fields, so each is assigned at most
		/// once by its getter.
		/// </summary>
		private static RoutedUICommand m_OpenTest = null;
		private static RoutedUICommand m_DownloadAlarmServerConfig = null;
		private static RoutedUICommand m_DownloadMessageClientConfig = null;
		private static RoutedUICommand m_UploadMessageClientConfig = null;
		private static RoutedUICommand m_SaveAsRemote = null;
		private static RoutedUICommand m_NewRemote = null;
		private static RoutedUICommand m_OpenRemote = null;
		private static RoutedUICommand m_Exit = null;
	}
}
