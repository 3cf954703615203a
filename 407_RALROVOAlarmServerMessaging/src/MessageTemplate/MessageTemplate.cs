using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.MessageTemplate {
	/// <summary>Applies subordinate formatting on each alarm point.</summary>
	public class ApMessageTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		private string m_Parameter = string.Empty;

		public ApMessageTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
		}
		public ApMessageTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			m_Parameter = param;
		}

		public override string ToString(T context) {
			var sb = new StringBuilder();
			/* decide what alarm points to list */
			IEnumerable<AlarmPoint> targets = context.Actual;
			// Any parameter other than "new" or "old" lists the current points.
			switch (m_Parameter) {
				case "new":
					targets = context.Added;
					break;
				case "old":
					targets = context.Removed;
					break;
			}
			/* fetch subordinate values for all of the points */
			foreach (var ap in targets) {
				// Each point gets a child context holding only itself, so nested tokens that read
				// Actual.First see one point per pass; Added and Removed come from the parent.
				var subCtx = context.CreateChild<T>(null, null, GetSingle(ap));
				foreach (object part in this.Parts) {
					if (part is MessageTemplateParser<T>) { sb.Append(((MessageTemplateParser<T>)part).ToString(subCtx)); }
					else { sb.Append(part.ToString()); }
				}
			}
			return sb.ToString();
		}

		private IEnumerable<AlarmPoint> GetSingle(AlarmPoint ap) {
			yield return ap;
		}
	}

	/// <summary>Clips output.</summary>
	public class ClipMessageTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		private int m_Size;

		public int Size {
			get { return m_Size; }
			private set { m_Size = value; }
		}

		public ClipMessageTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
			this.Size = int.MaxValue;
		}
		public ClipMessageTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			// A parameter that is missing or not an integer means no clipping.
			if (!int.TryParse(param, out m_Size))
				this.Size = int.MaxValue;
		}

		public override string ToString(T context) {
			var sb = new StringBuilder();
			foreach (object part in this.Parts) {
				if (part is MessageTemplateParser<T>) { sb.Append(((MessageTemplateParser<T>)part).ToString(context)); }
				else { sb.Append(part.ToString()); }
			}
			// Truncates after the whole output is built; a negative Size makes ToString throw.
			return sb.ToString(0, Math.Min(this.Size, sb.Length));
		}
	}

	/// <summary>Match on a specified metadata value.</summary>
	public class MetadataMatchTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		public string Key { get; private set; }
		public string Value { get; private set; }

		public MetadataMatchTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
			Key = string.Empty;
			Value = string.Empty;
		}
		public MetadataMatchTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			// Without '=', Key and Value are both the whole parameter; with several '=', the
			// middle sections are ignored.
			var sections = (param ?? string.Empty).Split(new[] { '=' });
			Key = sections[0];
			Value = sections.Last();
		}

		public override string ToString(T context) {
			// Only the first point is checked, so this is meant to run inside an ap token where
			// each context has exactly one point.
			var alarmPoint = context.Actual.FirstOrDefault();
			/* Parent is the AP token. If the metadata doesn't exist, return an empty string. */
			if (alarmPoint != null
				&& alarmPoint.Metadata[Key] != null
				&& string.Equals(alarmPoint.Metadata[Key].Value, Value, StringComparison.InvariantCultureIgnoreCase))
			{
				return base.ToString(context);
			} else {
				return string.Empty;
			}
		}
	}

	/// <summary>Gets the value of a metadata property.</summary>
	public class MetadataTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		public string Key {
			get;
			private set;
		}

		public MetadataTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
			Key = string.Empty;
		}
		public MetadataTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			Key = param ?? string.Empty;
		}

		public override string ToString(T context) {
			var alarmPoint = context.Actual.FirstOrDefault();
			/* Parent is the AP token. If there is no alarm point, return an empty string. */
			if (alarmPoint != null) {
				if (alarmPoint.Metadata[Key] != null) {
					return alarmPoint.Metadata[Key].Value;
				} else {
					// A missing key produces visible placeholder text rather than an empty string.
					return string.Format("'{0} not found'", Key);
				}
			} else {
				return string.Empty;
			}
		}
	}

	/// <summary>Limits the subordinate templates processing to a specified count.</summary>
	public class LimitApMessageTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		public LimitApMessageTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
			m_Parameter = int.MaxValue;
		}
		public LimitApMessageTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			// A parameter that is missing or not an integer means no limit.
			if (!int.TryParse(param, out m_Parameter))
				m_Parameter = int.MaxValue;
		}

		private int m_Parameter;

		public override string ToString(T context) {
			var sb = new StringBuilder();
			var subCtx = ((MessageTemplateContext)context).CreateChild<T>(
				context.Added.Take(m_Parameter), context.Removed.Take(m_Parameter), context.Actual.Take(m_Parameter));
			// The nested templates can read "SkippedCount", e.g. 7 points with a limit of 5 gives
			// "2".
			subCtx.StoreMeta("SkippedCount", Math.Max(context.Actual.Count() - m_Parameter, 0).ToString());
			foreach (var part in this.Parts) {
				if (part is MessageTemplateParser<T>) { sb.Append(((MessageTemplateParser<T>)part).ToString(subCtx)); }
				else { sb.Append(part.ToString()); }
			}
			return sb.ToString();
		}
	}

	/// <summary>Internal builder for functions (not derived from MessageTemplateParser&lt;T&gt;).</summary>
	internal class DelegateMessageTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		private Func<T, IEnumerable<AlarmPoint>, string> m_Dlg;

		public DelegateMessageTemplateParser(Func<T, IEnumerable<AlarmPoint>, string> dlg)
			: base(null, "") {
			m_Dlg = dlg;
		}

		public override string ToString(T context) {
			return m_Dlg(context, context.Actual);
		}
	}

	/// <summary>Develops the common prefix of alarm point paths.</summary>
	public class ExtractCommonMessageTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		public ExtractCommonMessageTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
		}
		public ExtractCommonMessageTemplateParser(TokenDictionary dict, string template, string param)
			: base(dict, template) {
		}

		/// <summary>Calculates common prefix amongst all the alarm points in the alarm point context under evaluation through the GetPointPath function.</summary>
		/// <param name="context">The message template context.</param>
		public override string ToString(T context) {
			var prefix = string.Empty;
			var paths = new List<string[]>();
			// Only the first minLength segments are compared, so indexing stays in bounds for the
			// shortest path.
			int minLength = int.MaxValue;
			for (int i = 0, j = context.Actual.Count(); i < j; i++) {
				var path = context.GetPointPath(context.Actual.ElementAt(i)).Split('/');
				paths.Add(path);
				minLength = minLength < path.Length ? minLength : path.Length;
			}
			if (paths.Count == 0)
				return base.ToString(context);
			// With one point there is no prefix to share, so the whole path becomes PathRest and
			// CommonPrefix is left unset.
			if (paths.Count == 1) {
				foreach (var ap in context.Actual) {
					string pathBack = context.GetPointPath(ap);
					context.StoreMeta("PathRest", ap, pathBack);
				}
				return base.ToString(context);
			}
			var prefixSize = 0;
			var prefixBits = new List<string>();
			for (int i = 0; i < minLength; i++) {
				bool common = true;
				for (int j = 0, n = paths.Count; j < n; j++) {
					// Each path is compared with the one before it, so a segment counts as common
					// only if all paths agree on it.
					if (j != 0 && paths[j][i] != paths[j - 1][i]) {
						common = false;
						break;
					}
				}
				if (!common)
					break;
				prefixSize++;
				prefixBits.Add(paths[0][i]);
			}
			// If we have an empty prefix (prefixSize == 0) then we just ignore it, treating it as null and carry on.
			if (prefixSize > 0) {
				// The prefix is rebuilt by joining the shared segments with "/", so a leading "/"
				// is kept. For example, "/a/b/x" and "/a/b/y" give prefix "/a/b" and rests "/x" and
				// "/y".
				prefix = string.Join("/", prefixBits);
				foreach (var ap in context.Actual) {
					string pathBack = context.GetPointPath(ap).Substring(prefix.Length);
					context.StoreMeta("CommonPrefix", ap, prefix);
					context.StoreMeta("PathRest", ap, pathBack);
				}
			}
			return base.ToString(context);
		}
	}

	/// <summary>Context for carrying information between tokens.</summary>
	public abstract class MessageTemplateContext {
		/// <summary>
		/// Metadata keyed by name and then by alarm point; both stores are created only on first
		/// write.
		/// </summary>
		private Dictionary<string, Dictionary<AlarmPoint, string>> m_ApContextInfo;
		private Dictionary<string, string> m_ContextInfo;
		private IEnumerable<AlarmPoint> m_Added;
		private IEnumerable<AlarmPoint> m_Removed;
		private IEnumerable<AlarmPoint> m_Actual;

		/// <summary>The path of the alarm point.</summary>
		public abstract string GetPointPath(AlarmPoint ap);

		/// <summary>Specifies the parent context, if any.</summary>
		public MessageTemplateContext ParentContext { get; private set; }

		/// <summary>Provides Dictionary-back store for context metadata connected directly to alarm points.</summary>
		public Dictionary<string, Dictionary<AlarmPoint, string>> ApContextInfo {
			get {
				if (m_ApContextInfo == null)
					m_ApContextInfo = new Dictionary<string, Dictionary<AlarmPoint, string>>();
				return m_ApContextInfo;
			}
		}

		/// <summary>Provides Dictionary-backed store for context metadata.</summary>
		public Dictionary<string, string> ContextInfo {
			get {
				if (m_ContextInfo == null)
					m_ContextInfo = new Dictionary<string, string>();
				return m_ContextInfo;
			}
		}

		/// <summary>Stores context metadata.</summary>
		public void StoreMeta(string key, string value) {
			this.ContextInfo[key] = value;
		}

		/// <summary>Stores context metadata connected directly to an alarm point.</summary>
		public void StoreMeta(string key, AlarmPoint ap, string value) {
			Dictionary<AlarmPoint, string> apInfo;
			if (!this.ApContextInfo.TryGetValue(key, out apInfo)) {
				apInfo = new Dictionary<AlarmPoint, string>();
				this.ApContextInfo[key] = apInfo;
			}
			apInfo[ap] = value;
		}

		/// <summary>Load context metadata, looking across parent contexts, if needed.</summary>
		public string LoadMeta(string key) {
			string value = null;
			if (m_ContextInfo != null)
				this.ContextInfo.TryGetValue(key, out value);
			// A missing value falls back to the parent chain, so a child's value overrides the
			// parent's for the same key.
			if (value == null && this.ParentContext != null)
				value = this.ParentContext.LoadMeta(key);
			return value;
		}

		/// <summary>Load context metadata connected to an alarm point, looking across parent contexts, if needed.</summary>
		public string LoadMeta(string key, AlarmPoint ap) {
			string value = null;
			Dictionary<AlarmPoint, string> apInfo;
			if (m_ApContextInfo != null && this.ApContextInfo.TryGetValue(key, out apInfo))
				apInfo.TryGetValue(ap, out value);
			if (value == null && this.ParentContext != null)
				value = this.ParentContext.LoadMeta(key, ap);
			return value;
		}

		/// <summary>Specifies the set of alarm points being added, looking across contexts, if needed.</summary>
		public IEnumerable<AlarmPoint> Added {
			// A root context with no own value and no parent throws here, so root contexts have to
			// set all three sets.
			get { return m_Added ?? this.ParentContext.Added; }
			protected set { m_Added = value; }
		}

		/// <summary>Specifies the set of alarm points being removed, looking across contexts, if needed.</summary>
		public IEnumerable<AlarmPoint> Removed {
			get { return m_Removed ?? this.ParentContext.Removed; }
			protected set { m_Removed = value; }
		}

		/// <summary>Specifies the current of alarm points, looking across contexts, if needed.</summary>
		public IEnumerable<AlarmPoint> Actual {
			get { return m_Actual ?? this.ParentContext.Actual; }
			protected set { m_Actual = value; }
		}

		/// <summary>Returns a sub-context for processing a sub-set of a message template.</summary>
		public T CreateChild<T>(
			IEnumerable<AlarmPoint> added = null,
			IEnumerable<AlarmPoint> removed = null,
			IEnumerable<AlarmPoint> actual = null
			) where T : MessageTemplateContext, new() {
			// T is created with new(), so contexts can't receive constructor state and need their
			// data copied or read through ParentContext.
			T child = new T();
			child.ParentContext = this;
			// Null arguments inherit the parent's sets, so a child is never left with a null set
			// that needs a lookup up the chain.
			child.Added = added ?? this.Added;
			child.Removed = removed ?? this.Removed;
			child.Actual = actual ?? this.Actual;
			return child;
		}
	}

	public class MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		/// <summary>
		/// Each match is either plain text or a "{name@params#child}" token; the balancing groups
		/// let the child hold nested braces. The "#" is required, so tokens without it are not
		/// matched and are dropped.
		/// </summary>
		private static Regex m_ExprEx = new Regex(@"
					(?<text>[^{}]+) | 
					(?'open'\{) (?<pattr> (?<pattrval>[^{}@]+) (\@(?<pattrparams>[^{}@]*))?
						\# (?<pattrchild>([^{}]* ((?'open1'\{)[^{}]*)* ((?'close1-open1'\})[^{}]*)*)*) 
					) (?'close-open'\})", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);	// Includes groups

		private string m_Template;
		/* Actual parser objects that the template and parameters are being implemented with */
		private IList<object> m_Parts;

		/// <summary>The template string.</summary>
		public string Template {
			get { return m_Template; }
			private set { m_Template = value; }
		}

		/// <summary>The parsed message template.</summary>
		protected IList<object> Parts {
			get { return m_Parts; }
			private set { m_Parts = value; }
		}

		/// <summary>Inject custom tokens into the message template.</summary>
		public sealed class TokenDictionary : IEnumerable<object> {
			private readonly Dictionary<string, Type> m_TokenToBuilder = new Dictionary<string, Type>();
			private readonly Dictionary<string, Func<T, IEnumerable<AlarmPoint>, string>> m_TokenToDelegate =
				new Dictionary<string, Func<T, IEnumerable<AlarmPoint>, string>>();

			/// <summary>Add a token and a new-able parser to the template.</summary>
			public void Add(string token, Type type) { m_TokenToBuilder.Add(token, type); }
			/// <summary>Add a token and a function that returns a series of strings for each alarm point.</summary>
			public void Add(string token, Func<T, IEnumerable<AlarmPoint>, string> dlg) { m_TokenToDelegate.Add(token, dlg); }

			/// <summary>Retrieve the function for a token.</summary>
			public bool TryGetValue(string token, out Func<T, IEnumerable<AlarmPoint>, string> dlg) { return m_TokenToDelegate.TryGetValue(token, out dlg); }
			/// <summary>Retrieve the parser for a token.</summary>
			public bool TryGetValue(string token, out Type parser) { return m_TokenToBuilder.TryGetValue(token, out parser); }

			/// <summary>Get the list of current implemented tokens.</summary>
			public IEnumerable<string> ReplacementTokens { get { return m_TokenToBuilder.Keys.Union(m_TokenToDelegate.Keys); } }

			public IEnumerator<object> GetEnumerator() {
				foreach (var kvp in m_TokenToBuilder)
					yield return kvp.Value;
				foreach (var kvp in m_TokenToDelegate)
					yield return kvp.Value;
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
		};

		/// <summary>Load a template string.</summary>
		public MessageTemplateParser(TokenDictionary dict, string template) {
			this.Parts = new List<object>();
			this.Template = template;
			if (template != null && template != "") {
				for (Match m = m_ExprEx.Match(template); m.Success; m = m.NextMatch()) {
					if (m.Groups["text"].Success) {
						this.Parts.Add(m.Groups["text"].Value);
					} else if (m.Groups["pattr"].Success) {
						Type parser;
						// Token names are lowercased before lookup, so dictionary keys must be
						// lowercase. Parser types are tried before delegates.
						if (dict.TryGetValue(m.Groups["pattrval"].Value.ToLower(), out parser)) {
							if (!m.Groups["pattrparams"].Success) {
								if (m.Groups["pattrchild"].Success)
									this.Parts.Add(Activator.CreateInstance(parser, dict, m.Groups["pattrchild"].Value));
								else this.Parts.Add(Activator.CreateInstance(parser, dict, string.Empty));
							} else {
								if (m.Groups["pattrchild"].Success)
									this.Parts.Add(Activator.CreateInstance(parser, dict, m.Groups["pattrchild"].Value, m.Groups["pattrparams"].Value.Trim()));
								else this.Parts.Add(Activator.CreateInstance(parser, dict, string.Empty, m.Groups["pattrparams"].Value.Trim()));
							}
						} else {
							Func<T, IEnumerable<AlarmPoint>, string> dlg;
							// Unknown token names are skipped without output.
							if (dict.TryGetValue(m.Groups["pattrval"].Value.ToLower(), out dlg))
								this.Parts.Add(new DelegateMessageTemplateParser<T>(dlg));
						}
					}
				}
			}
		}

		/// <summary>Evaluate against a context.</summary>
		public virtual string ToString(T context) {
			var sb = new StringBuilder();
			/* Default builder - simple string concatenation of all items. */
			foreach (object part in this.Parts) {
				if (part is MessageTemplateParser<T>) { sb.Append(((MessageTemplateParser<T>)part).ToString(context)); } else { sb.Append(part.ToString()); }
			}
			return sb.ToString();
		}
	}

	/// <summary>Match against a metadata value.</summary>
	public class MetaMessageTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		private string m_metadataName;

		public string MetadataName {
			get { return m_metadataName; }
			private set { m_metadataName = value; }
		}

		public MetaMessageTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
		}
		public MetaMessageTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			this.MetadataName = param;
		}

		/// <summary>Look for metadata, checking global, then alarmpoint, then parent tokens for meta-data, if possible.</summary>
		public override string ToString(T context) {
			string metaValue = string.Empty;
			// Without a parameter this token produces nothing.
			if (MetadataName == null)
				return metaValue;
			foreach (var ap in context.Actual) {
				// Only the first point is looked at. A value found there gets the nested template
				// output appended; otherwise the context-wide key is used.
				metaValue = context.LoadMeta(this.MetadataName, ap);
				if (metaValue == null)
					break;
				metaValue += base.ToString(context);
				break;
			}
			if (metaValue == null) {
				metaValue = context.LoadMeta(this.MetadataName);
			}
			return metaValue ?? string.Empty;
		}
	}

	/// <summary>Take a specified item from the only path available.</summary>
	public class PathMemberTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		private int m_Size;

		public int Size {
			get { return m_Size; }
			private set { m_Size = value; }
		}

		public PathMemberTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
		}
		public PathMemberTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			// A parameter that can't be parsed makes Size int.MaxValue, so the result is empty.
			if (!int.TryParse(param, out m_Size))
				Size = int.MaxValue;
		}

		public override string ToString(T context) {
			// First throws when there are no points. Index 0 is the empty segment before a leading
			// "/".
			return (context.GetPointPath(context.Actual.First()).Split('/')
				.ElementAtOrDefault(this.Size) ?? string.Empty).ToString();
		}
	}

	/// <summary>Take a specified item from the only path available, counted from the end.</summary>
	public class PathMemberRevTemplateParser<T> : MessageTemplateParser<T> where T : MessageTemplateContext, new() {
		private int m_Size;

		public int Size {
			get { return m_Size; }
			private set { m_Size = value; }
		}

		public PathMemberRevTemplateParser(TokenDictionary dict, string template) : base(dict, template) {
		}
		public PathMemberRevTemplateParser(TokenDictionary dict, string template, string param) : base(dict, template) {
			if (!int.TryParse(param, out m_Size))
				Size = int.MaxValue;
		}

		public override string ToString(T context) {
			return ((context.GetPointPath(context.Actual.First()).Split('/').AsEnumerable()
				.Reverse().ElementAtOrDefault(this.Size)) ?? string.Empty).ToString();
		}
	}
}
