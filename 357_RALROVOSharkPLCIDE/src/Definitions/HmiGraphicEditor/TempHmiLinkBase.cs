/*
 * Base for HMI link objects whose URL string and path are computed on first use by subclass
 * factories and kept until Invalidate resets them. Loading stores the Url element as the URL
 * string and then calls Deserialize so the subclass can rebuild its state; saving writes UrlString
 * back. The generic form adds a typed Target that also serves as TargetObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using Def = RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public abstract class TempHmiLinkBase : IRalrovoSerializable, ICloneable
	{
		private Lazy<string> m_UrlString;
		private Lazy<string> m_Path;

		public abstract object TargetObject { get; }
		public abstract IEnumerable<object> GetRefactorTriggers();
		protected abstract string CreatePath();
		protected abstract string GetFullPathPrefix();
		protected abstract string CreateUrlString();
		protected abstract void Deserialize();


		public string UrlString { get { return m_UrlString.Value; } }
		public virtual string Path { get { return m_Path.Value; } }

		protected virtual void Invalidate()
		{
			// Fresh Lazy instances drop the cached values, so the next UrlString or Path read
			// calls the factories again.
			m_UrlString = new Lazy<string>(CreateUrlString);
			m_Path = new Lazy<string>(CreatePath);
		}

		/// <summary>
		/// Example: prefix "Plc" and Path "Main.x" give "Plc.Main.x"; if either is empty the other
		/// is returned alone.
		/// </summary>
		public virtual string FullPath
		{
			get
			{
				string prefix = GetFullPathPrefix();
				if (string.IsNullOrEmpty(prefix)) return Path;
				if (string.IsNullOrEmpty(Path)) return prefix;
				return prefix + '.' + Path;
			}
		}

		protected static readonly char[] NamespaceSeparator = new char[] { '.' };
		protected static readonly char[] TrimEndCharacters = new char[] {'/'}; 
		private static int LongestCommonPrefixLength(string[] a, string[] b)
		{
			if (a == null || b == null) return -1;
			int i = 0;
			for (int end = Math.Min(a.Length, b.Length); i < end; ++i) if (a[i] != b[i]) break;
			return i;
		}
		/// <summary>
		/// Only delegates are wrapped here, so the abstract factories run on first access, after
		/// the subclass constructor has finished.
		/// </summary>
		protected TempHmiLinkBase()
		{
			m_UrlString = new Lazy<string>(CreateUrlString);
			m_Path = new Lazy<string>(CreatePath);
		}

		public string DefaultName { get { return GetType().Name; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }


		public virtual void ReadFrom(IReader reader)
		{
			var urlContent = reader.ReadValueAsElement<string>("http://schemas.example/shark-ide-2", "Url", null);
			// The loaded text replaces the factory for UrlString until Invalidate is called; Path
			// is not reset here.
			m_UrlString = new Lazy<string>(() => urlContent);
			Deserialize();
		}
		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement("http://schemas.example/shark-ide-2", "Url", UrlString);
		}

		public override string ToString()
		{
			return UrlString;
		}

		/// <summary>
		/// A shallow copy: the clone shares the same Lazy objects, and their cached values, until
		/// either side calls Invalidate.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		public virtual object TemplateTargetRef { get { return null; } }
	}

	public abstract class TempHmiLinkBase<TTarget> : TempHmiLinkBase where TTarget : class
	{
		public abstract TTarget Target { get; }

		public override object TargetObject => Target;
	}
}
