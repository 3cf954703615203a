/*
 * A dialog for editing message templates. The static constructor builds a token dictionary that
 * maps each name to a parser type or a text delegate, adds hint texts and insertable snippets, and
 * loads a fallback server configuration from embedded XML. Every change to Text reparses the
 * template and renders a preview against a sample context. The two-argument constructor rebuilds
 * static alarm-point lists from the named tree under a source path and picks a random "active"
 * subset, which the delegate tokens read. These lists are static, so all editor instances share
 * them and the latest two-argument construction decides their contents.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RALROVO.AlarmServer.Messaging.MessageTemplate;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Xml;
using System.IO;
using System.Xml;
using RALROVO.Core.Extensions;
using System.Windows.Input;
using System.Linq;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
	public partial class MessageTemplateEditor : RALROVO.Controls.Wpf.IconlessWindow
	{
		#region Static data
		/// <summary>
		/// Maps a token name to the hint shown when that name is selected. The static constructor
		/// replaces this initial empty instance.
		/// </summary>
		static Dictionary<string, string> m_Token2HelpDict = new Dictionary<string, string>();
		/// <summary>
		/// The parser configuration used by every preview, assigned once in the static constructor.
		/// </summary>
		static MessageTemplateParser<MyTemplateContext>.TokenDictionary m_TokenDictionary;
		/// <summary>
		/// When the selected name has an entry here, the insert command pastes this snippet instead
		/// of a bare token.
		/// </summary>
		static Dictionary<string, string> m_TemplatesDictionary;
		/// <summary>
		/// Used only when the current configuration document has no alarm server settings.
		/// </summary>
		static readonly ServerConfiguration m_DefaultConfig;
		readonly static string m_DefaultTreeId = "SCADA";
		readonly static string m_DefaultSourcePath = @"/DISP_SITE_1/STATION_A/";
		/// <summary>
		/// Overwritten by each two-argument construction. The source.path token returns
		/// m_SourcePath as it stands.
		/// </summary>
		static string m_TreeId = "SCADA";
		static string m_SourcePath = @"/DISP_SITE_1/STATION_A/";
		/// <summary>
		/// All three are cleared and refilled by InitializeTemplateEnvironment: the full tree path
		/// of each source point, the source points, and the random active subset.
		/// </summary>
		internal static Dictionary<AlarmPoint, string> m_Ap2PathMap = new Dictionary<AlarmPoint, string>();
		internal static List<AlarmPoint> m_SourceAps = new List<AlarmPoint>();
		internal static List<AlarmPoint> m_ActivePoints = new List<AlarmPoint>();

		public IEnumerable<string> ReplTok
		{
			get
			{
				// Offers the union of parser token names and snippet keys, sorted, with a name
				// that is in both lists shown once (for example "clip" or "ap.meta").
				return m_TokenDictionary.ReplacementTokens.Union(m_TemplatesDictionary.Keys).OrderBy(s => s);
			}
		}
		#endregion

		#region Dependency properties and such
		public static readonly DependencyProperty TextProperty
			= DependencyProperty.Register("Text", typeof(string), typeof(MessageTemplateEditor), new UIPropertyMetadata(string.Empty, OnTextChanged));

		/// <summary>
		/// Builds a new parser for the new text and renders it with a fresh MyTemplateContext. Any
		/// exception from parsing or rendering is caught and replaced by a fixed message, so a
		/// half-typed template cannot crash the dialog.
		/// </summary>
		static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var s = (MessageTemplateEditor)o;
			try
			{
				MessageTemplateParser<MyTemplateContext> mp = new MessageTemplateParser<MyTemplateContext>(m_TokenDictionary, 
					(string)e.NewValue);
				var c = new MyTemplateContext();
				s.TemplatePreview = mp.ToString(c);
			}catch(Exception)
			{
				s.TemplatePreview = "Can't generate preview due to some internal error";
			}
		}
		/// <summary>
		/// Line and Column hold the zero-based caret position and are updated by SelectionChanged.
		/// </summary>
		public static readonly DependencyProperty LineProperty
			= DependencyProperty.Register("Line", typeof(int), typeof(MessageTemplateEditor), new UIPropertyMetadata(0));
		public static readonly DependencyProperty ColumnProperty
			= DependencyProperty.Register("Column", typeof(int), typeof(MessageTemplateEditor), new UIPropertyMetadata(0));
		public static readonly DependencyProperty TemplatePreviewProperty
			= DependencyProperty.Register("TemplatePreview", typeof(string), typeof(MessageTemplateEditor), new UIPropertyMetadata(""));
		public static readonly DependencyProperty SelectedReplacementProperty
			= DependencyProperty.Register("SelectedReplacement", typeof(string), typeof(MessageTemplateEditor), new UIPropertyMetadata(string.Empty, OnSelectedReplacementChanged));

		/// <summary>
		/// Names with no hint entry, such as "limit" or the snippet key "ap-all", get placeholder
		/// text.
		/// </summary>
		private static void OnSelectedReplacementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var s = (MessageTemplateEditor)o;
			string help;
			if (!m_Token2HelpDict.TryGetValue((string)e.NewValue, out help))
				help = "TODO:";
			s.SelectedReplacementHelp = help;
		}

		public static readonly DependencyProperty SelectedReplacementHelpProperty
			= DependencyProperty.Register("SelectedReplacementHelp", typeof(string), typeof(MessageTemplateEditor), new UIPropertyMetadata(string.Empty));


		public string Text
		{
			get
			{
				return (string)base.GetValue(TextProperty);
			}
			set
			{
				base.SetValue(TextProperty, value);
			}
		}
		public int Line
		{
			get
			{
				return (int)base.GetValue(LineProperty);
			}
			set
			{
				base.SetValue(LineProperty, value);
			}
		}

		public int Column
		{
			get
			{
				return (int)base.GetValue(ColumnProperty);
			}
			set
			{
				base.SetValue(ColumnProperty, value);
			}
		}


		public string TemplatePreview
		{
			get
			{
				return (string)base.GetValue(TemplatePreviewProperty);
			}
			set
			{
				base.SetValue(TemplatePreviewProperty, value);
			}
		}

		public string SelectedReplacement
		{
			get
			{
				return (string)base.GetValue(SelectedReplacementProperty);
			}
			set
			{
				base.SetValue(SelectedReplacementProperty, value);
			}
		}

		public string SelectedReplacementHelp
		{
			get
			{
				return (string)base.GetValue(SelectedReplacementHelpProperty);
			}
			set
			{
				base.SetValue(SelectedReplacementHelpProperty, value);
			}
		}

		#endregion

		#region Construction & Initialization
		static MessageTemplateEditor()
		{
			// Only some names have hints; "comm", "limit" and the pathpart/pathmember tokens have
			// none.
			m_Token2HelpDict = new Dictionary<string, string>
			{
				{"ap", Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintAp},
				{"clip",Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintClip},
				{"filter.count",Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintFilterCount},
				{"source.count",Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintSourceCount},
				{"source.ackid", Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintSourceAckid},
				{"source.path", Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintSourcePath},
				{"ap.id", Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApId},
				{"ap.ackid", Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApAckId},
				{"ap.spath",Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApSpath},
				{"ap.path", (Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApPath)},
				{"ap.genericstate", (Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApGenState)},
				{"ap.timestamp", (Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApTimestamp) },
				{"ap.log", (Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintApLog)},
				{"ap.meta", (Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintMetadata)},
				{"ap.metamatch", (Messaging.DataModel.Resources.ControlResources.DialogMsgTEditHintMetadataMatch)}
			};
			// Each value is inserted verbatim at the caret by the insert-template command. The
			// placeholder parts are meant to be overwritten by the user.
			m_TemplatesDictionary = new Dictionary<string, string>
			{
				{"clip", "{clip@ clip-size # /*inner-content*/ }"},
				{"meta", "{meta@ CommonPrefix | PathRest | SkippedCount#}"},
				{"ap-old", "{ap@ new # /*inner-content, per-ap templates*/ }"},
				{"ap-new", "{ap@ new # /*inner-content, per-ap templates*/ }"},
				{"ap-all", "{ap# /*inner-content, per-ap templates*/ }"},
				{"ap-all-metamatch", "{ap#{ap.metamatch@ metadata-key=value # /*inner-content, per-ap templates*/ }}"},
				{"limit", "{limit@ count # /*inner-content, per-ap templates*/ }"},
				{"ap.pathpart", "{ap.pathpart@ count #}"},
				{"ap.meta", "{ap.meta@ metadata-key #}"},
				{"ap.metamatch", "{ap.meta@ metadata-key=value #/*inner-content, per-ap templates*/}"}
			};

			// Each name maps either to a parser type that handles that token or to a delegate that
			// takes the context and a sequence of alarm points and returns text.
			MessageTemplateParser<MyTemplateContext>.TokenDictionary td = new MessageTemplateParser<MyTemplateContext>.TokenDictionary();
			//Message templates
			td.Add("ap", typeof(ApMessageTemplateParser<MyTemplateContext>));
			td.Add("limit", typeof(LimitApMessageTemplateParser<MyTemplateContext>));
			td.Add("clip", typeof(ClipMessageTemplateParser<MyTemplateContext>));
			td.Add("meta", typeof(MetaMessageTemplateParser<MyTemplateContext>));
			td.Add("comm", typeof(ExtractCommonMessageTemplateParser<MyTemplateContext>));

			//Aggregate properties
			td.Add("filter.count", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return m_ActivePoints.Count.ToString(); });
			// The aggregate tokens ignore both arguments and read the static lists, so their
			// output reflects the last InitializeTemplateEnvironment. source.ackid returns a fixed
			// sample value.
			td.Add("source.count", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return m_SourceAps.Count.ToString(); });
			td.Add("source.ackid", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return "s1"; });
			td.Add("source.path", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return m_SourcePath; });

			//Alarm point properties
			td.Add("ap.id", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return (z.Count() > 0) ? z.First().Id : string.Empty; });
			td.Add("ap.ackid", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return "1"; });
			// Per-point tokens read only the first point of the sequence and return an empty
			// string when it is empty. ap.path also needs that point to be a key of m_Ap2PathMap,
			// otherwise the indexer throws KeyNotFoundException, which the preview handler turns
			// into its error message.
			td.Add("ap.spath", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return (z.Count() > 0) ? z.First().Path : string.Empty; });
			td.Add("ap.path", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return (z.Count() > 0) ? m_Ap2PathMap[z.First()] : string.Empty; });
			td.Add("ap.pathpart", typeof(PathPartTemplateParser<MyTemplateContext>));
			td.Add("ap.pathpartrev", typeof(PathPartRevTemplateParser<MyTemplateContext>));
			td.Add("ap.pathmember", typeof(PathMemberTemplateParser<MyTemplateContext>));
			td.Add("ap.pathmemberrev", typeof(PathMemberRevTemplateParser<MyTemplateContext>));
			td.Add("ap.meta", typeof(MetadataTemplateParser<MyTemplateContext>));
			td.Add("ap.metamatch", typeof(MetadataMatchTemplateParser<MyTemplateContext>));

			td.Add("ap.genericstate", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return (z.Count() > 0) ? z.First().CurrentRecord.GenericState.ToLocalizedString(null, null) : string.Empty; });
			td.Add("ap.timestamp", (MyTemplateContext x, IEnumerable<AlarmPoint> z) =>
			{
				if (z.Count() == 0)
					return string.Empty;
				var ar = z.First().CurrentRecord;
				// The record's tick count is taken as UTC regardless of its original kind, then
				// converted to local time and formatted with the current culture's default
				// pattern.
				System.DateTime ct = new System.DateTime(ar.ClientChangeTime.Ticks, System.DateTimeKind.Utc);
				System.DateTime ctLocal = ct.ToLocalTime();
				return ctLocal.ToString();
			});
			td.Add("ap.log", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => { return (z.Count() > 0) ? z.First().CurrentRecord.LogLine:string.Empty; });

			//Other
			td.Add("curlybrace.open", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => "{");
			// These two tokens write literal brace characters into the output.
			td.Add("curlybrace.close", (MyTemplateContext x, IEnumerable<AlarmPoint> z) => "}");


			m_TokenDictionary = td;
			using (TextReader t = new StringReader(RALROVO.AlarmServer.Messaging.DataModel.Resources.TemplateEditorResources.alarm_points_and_trees))
			using (XmlReader r = XmlReader.Create(t))
			{
				RalrovoXmlSerializer xds = new RalrovoXmlSerializer(r,null);
				// Reads the "alarmServer" root element in the given namespace as a
				// ServerConfiguration. This is the only assignment of the readonly fallback.
				m_DefaultConfig = xds.ReadRoot<ServerConfiguration>("http://dev.jalmedor.eu/server/alarms-events1.0", "alarmServer");
			}



		}
		private void CommandBinding_GenerateDefaultExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var caretIndex = this.tbEditor.CaretIndex;
			Text = Text.Substring(0, tbEditor.CaretIndex) + string.Empty + Text.Substring(tbEditor.CaretIndex, Text.Length - tbEditor.CaretIndex);
			tbEditor.CaretIndex = caretIndex;
		}

		/// <summary>
		/// Splices either the selected snippet or "{name#}" into the text at the caret, then moves
		/// the caret forward by skip + 3. For the token "ap.id", skip is 5 and the inserted
		/// "{ap.id#}" is 8 characters long, so the caret lands just after the closing brace. The
		/// caret index is saved first because assigning Text replaces the whole string.
		/// </summary>
		private void CommandBinding_InsertTemplateExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var caretIndex = this.tbEditor.CaretIndex;
			int skip = 0;
			var sb = new System.Text.StringBuilder();
			sb.Append(Text.Substring(0, tbEditor.CaretIndex));
			if (m_TemplatesDictionary.ContainsKey(SelectedReplacement))
			{
				//insert template
				skip = m_TemplatesDictionary[SelectedReplacement].Length;
				sb.Append(m_TemplatesDictionary[SelectedReplacement]);
			}
			else
			{
				//insert token
				skip = SelectedReplacement.Length;
				sb.Append("{");
				sb.Append(SelectedReplacement);
				sb.Append("#}");
			}

			sb.Append(Text.Substring(tbEditor.CaretIndex, Text.Length - tbEditor.CaretIndex));
			Text = sb.ToString();
			tbEditor.CaretIndex = caretIndex + skip + 3;
		}


		#endregion
		#region Events
		/// <summary>
		/// Setting DialogResult closes a window that was opened with ShowDialog and hands the value
		/// back to the caller.
		/// </summary>
		void btOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		void OnCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// SelectedReplacement is set to the first sorted name before InitializeComponent, and its
		/// change callback fills in the hint. This constructor does not rebuild the point lists, so
		/// whatever the last two-argument construction left there stays.
		/// </summary>
		public MessageTemplateEditor()
		{
			SelectedReplacement = ReplTok.First();
			InitializeComponent();
			Text = "";
			// Selection changes from text boxes inside the window bubble up to this handler, which
			// keeps Line and Column current.
			AddHandler(TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(SelectionChanged));
		}
		public MessageTemplateEditor(string treeid, string path)
			: this()
		{
			// A null tree id or path falls back to the defaults. The point lists are rebuilt only
			// in this constructor, after the parameterless one has run.
			m_TreeId = treeid ?? m_DefaultTreeId;
			m_SourcePath = path ?? m_DefaultSourcePath;
			this.InitializeTemplateEnvironment();
		}

		private void SelectionChanged(object sender, RoutedEventArgs e)
		{
			Line = tbEditor.GetLineIndexFromCharacterIndex(tbEditor.CaretIndex);
			// The column is the caret's offset from the first character of its line. A caret at
			// index 12 on a line that starts at index 10 gives column 2.
			Column = tbEditor.CaretIndex - tbEditor.GetCharacterIndexFromLineIndex(Line);
		}

		/// <summary>
		/// If the source path resolves to a single non-folder node, that point alone is the source.
		/// Otherwise every non-folder descendant of the subnodes under the path is collected.
		/// </summary>
		private void InitializeTemplateEnvironment()
		{

			m_SourceAps.Clear();
			m_Ap2PathMap.Clear();
			m_ActivePoints.Clear();

			var settings = RALROVO.AlarmServer.Messaging.DataModel.ConfigurationDocument.Current.AlarmServerConfiguration;
			if (settings == null)
				settings = m_DefaultConfig;

			RALROVO.Core.Access.Tree.PermissionItemTree<AlarmPointTreeItem> selectedTree = null;
			// The first tree whose Name equals m_TreeId is used. If none matches, all three lists
			// stay empty.
			foreach (RALROVO.Core.Access.Tree.PermissionItemTree<RALROVO.AlarmServer.Shared.Data.AlarmPointTreeItem> it in settings.AlarmTrees.Items)
			{
				if (it.Name == m_TreeId)
				{
					selectedTree = it;
					break;
				}
			}
			if (selectedTree != null)
			{
				var n = selectedTree.GetPathNode(m_SourcePath, (AlarmPointTreeItem x) => { return x.Path; });
				// The else branch runs both when the path does not resolve (n is null) and when it
				// resolves to a folder.
				if (n!=null && (!n.Item.IsFolder))
				{
					m_SourceAps.Add(n.Item.AlarmPoint);
					m_Ap2PathMap[n.Item.AlarmPoint] = n.GetFullPath((AlarmPointTreeItem x) => { return x.Path; });
				}else{
					foreach (var item in selectedTree.GetPathSubNodes(m_SourcePath, (AlarmPointTreeItem x) => { return x.Path; }))
					{
						RALROVO.Core.Collections.Tree.TreeHelper.ForEach(item, (TreeNode<AlarmPointTreeItem> x) =>
						{
							// The ContainsKey check keeps each point in m_SourceAps only once,
							// even when more than one subnode reaches it.
							if (!x.Item.IsFolder && !m_Ap2PathMap.ContainsKey(x.Item.AlarmPoint))
							{
								m_SourceAps.Add(x.Item.AlarmPoint);
								m_Ap2PathMap[x.Item.AlarmPoint] = x.GetFullPath((AlarmPointTreeItem z) => { return z.Path; });
							}
						});

					}
				}
			}

			//generate random here
			var rn = new Random();
			// Next(100) returns 0–99 and only 0–9 pass the test, so each point is picked with a
			// 10% chance. With 50 source points, about 5 become active on average.
			foreach(var ap in m_SourceAps)
			{
				if (10 > rn.Next(100))
					m_ActivePoints.Add(ap);
			}
			// If the draw picks nothing, the first ten source points become active, or all of them
			// if there are fewer. filter.count is therefore nonzero whenever any source point
			// exists.
			if (m_ActivePoints.Count == 0 && m_SourceAps.Count > 0)
			{
				m_ActivePoints.AddRange(m_SourceAps.Take(10));
			}

		}
		#endregion
	}

}
