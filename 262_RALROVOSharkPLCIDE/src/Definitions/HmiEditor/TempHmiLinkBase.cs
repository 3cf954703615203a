/*
 * Base for serializable HMI links that point at a target object and expose URL and path strings
 * derived from it. Subclasses supply the target, the URL, the path, the path prefix and the step
 * that runs after loading. The base caches the URL and path lazily and joins prefix and path into
 * FullPath. After ReadFrom the URL comes from the stored element instead of being computed, until
 * Invalidate rebuilds both caches.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	public abstract class TempHmiLinkBase<TTarget> : TempHmiLinkBase
		where TTarget: class
	{
		public abstract TTarget Target { get; }

        #region Overrides of TempHmiLinkBase
		public override object TargetObject
		{
			// Exposes the typed target through the untyped property that the base class uses.
			get { return Target; }
		}
        #endregion
	}

    public abstract class TempHmiLinkBase : IRalrovoSerializable, ICloneable
	{
        #region Ctor
        protected TempHmiLinkBase()
		{
			// The Lazy values defer the abstract Create calls until first read, so subclass code
			// is not called from this constructor.
			m_UrlString = new Lazy<string>(CreateUrlString);
			m_Path = new Lazy<string>(CreatePath);
		}

        #endregion

        #region Fields
        protected static readonly char[] NamespaceSeparator = new[] { '.' };

        protected static readonly char[] TrimEndCharacters = new[] { '/' };

		private Lazy<string> m_UrlString;
		private Lazy<string> m_Path;

        #endregion

        #region Properties
        public abstract object TargetObject { get; }

        public string UrlString
		{
			get { return m_UrlString.Value; }
		}

		public virtual string Path
		{
			get { return m_Path.Value; }
		}

		public virtual string FullPath
		{
			get
			{
				var prefix = GetFullPathPrefix();
				if (string.IsNullOrEmpty(prefix))
					return Path;
				if (string.IsNullOrEmpty(Path))
					return prefix;
				// For example, prefix "Plc" and Path "Main.Speed" give "Plc.Main.Speed"; if either
				// part is null or empty, only the other is returned.
				return prefix + "." + Path;
			}
		}

        #endregion

        #region Methods
		protected virtual void Invalidate()
		{
			// This also discards a URL loaded by ReadFrom, so the next read uses CreateUrlString.
			m_UrlString = new Lazy<string>(CreateUrlString);
			m_Path = new Lazy<string>(CreatePath);
		}

		public abstract IEnumerable<object> GetRefactorTriggers();

		protected abstract string CreatePath();
		protected abstract string GetFullPathPrefix();
		protected abstract string CreateUrlString();
		protected abstract void Deserialize();

		/// <summary>
		/// Gets the longest common prefix (word based) - returns the number of items from the beginning of
		/// both arrays that are equal.
		/// </summary>
		private static int LongestCommonPrefixLength(string[] a, string[] b)
		{
			if (a == null || b == null)
				return -1;
			int i = 0;
			for (int len = Math.Min(a.Length, b.Length); i < len; i++)
			{
				if (a[i] != b[i])
					break;
			}
			// For example, ["A","B","C"] and ["A","B","X"] give 2, and a null array on either side
			// gives -1.
			return i;
		}

		#endregion

        #region IRalrovoSerializable
		public string DefaultName
		{
			get { return GetType().Name; }
		}
		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}
		public virtual void ReadFrom(IReader reader)
		{
			var url = reader.ReadValueAsElement<string>("http://dev.vendor.example/shark-ide-2", "Url", null);
			// The stored URL replaces the computed one and is already in place when Deserialize
			// runs.
			m_UrlString = new Lazy<string>(() => url);
			Deserialize();
		}
		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement("http://dev.vendor.example/shark-ide-2", "Url", UrlString);
		}
		#endregion

		public override string ToString()
		{
			return UrlString;
		}
	    public object Clone()
	    {
	        // This is a shallow copy: the clone shares the cached Lazy instances with the original
	        // until either one calls Invalidate.
	        return MemberwiseClone();
	    }
        public virtual object TemplateTargetRef 
        {
            get { return null; }
        }
    }
}
