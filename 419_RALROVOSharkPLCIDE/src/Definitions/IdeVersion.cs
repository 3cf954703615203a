namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    using RALROVO.Core.Persistence.Serialization;

    using Microsoft.Deployment.WindowsInstaller;

    /// <summary>
    /// The IDE version a solution was saved with, or of an installed or running IDE (written
    /// from its callers: the launcher 252, <see cref="IdeVersionValidator"/>, the solution's
    /// <c>IdeVersionProperty</c> set on save, the solution fixes that compare revisions). A solution
    /// stores it under its <c>IdeVersionProperty</c> element as the attributes product, version and
    /// revision; a solution without it is "not set". An IDE's version is its program file's product
    /// name and product version, whose trailing number is the revision. The installed IDEs are the
    /// Windows Installer products named "Zalnofen IDE…" or "Caldelio IDE…" (the names its messages
    /// give); the installed-product query is Windows only (msi.dll).
    /// </summary>
    public class IdeVersion : IRalrovoSerializable, IEquatable<IdeVersion>
    {
        private const string Namespace = "http://dev.jalmedor.eu/shark-ide-2";
        private const string SolutionElementName = "IdeVersionProperty";
        private const string IdeExeFileName = "CaldelioIDE.exe"; // the shell 301's assembly (352's resource analyzer names it CaldelioIDE)
        private static readonly string[] IdeProductNames = { "Zalnofen IDE", "Caldelio IDE" };

        public string ProductName { get; private set; }
        public string VersionNumber { get; private set; }
        public string RevisionNumber { get; private set; }

        public IdeVersion()
        {
        }

        public IdeVersion(string productName, string versionNumber, string revisionNumber)
        {
            ProductName = productName;
            VersionNumber = versionNumber;
            RevisionNumber = revisionNumber;
        }

        public bool IsSet => !String.IsNullOrEmpty(VersionNumber) || !String.IsNullOrEmpty(RevisionNumber);

        /// <summary>The revision as a number; 0 when it is not set or not numeric.</summary>
        public int RevisionNumberAsInt => int.TryParse(RevisionNumber, out int revision) ? revision : 0;

        public string DisplayName => IsSet ? $"{ProductName} {VersionNumber}".Trim() : String.Empty;

        /// <summary>
        /// (375's network solution fix asks for the 2.x versions): the version number's dot-separated parts,
        /// false when it has none or one is no number.
        /// </summary>
        public bool GetProductVersionParts(out int[] parts)
        {
            parts = null;
            if (String.IsNullOrEmpty(VersionNumber))
                return false;
            var split = VersionNumber.Split('.');
            var values = new int[split.Length];
            for (int i = 0; i < split.Length; i++)
                if (!int.TryParse(split[i], out values[i]))
                    return false;
            parts = values;
            return true;
        }

        public static IdeVersion GetVersion_CurrentIde()
        {
            return GetVersion_IdeExeFile((Assembly.GetEntryAssembly() ?? typeof(IdeVersion).Assembly).Location);
        }

        public static IdeVersion GetVersion_IdeExeFile(string ideFile)
        {
            if (String.IsNullOrEmpty(ideFile) || !File.Exists(ideFile)) return new IdeVersion();
            var info = FileVersionInfo.GetVersionInfo(ideFile);
            var revision = info.ProductVersion == null ? null : Regex.Match(info.ProductVersion, @"(\d+)\D*$").Groups[1].Value;
            return new IdeVersion(info.ProductName, info.ProductVersion, revision);
        }

        public static IdeVersion GetVersion_SsnFile(string fileName)
        {
            return GetVersion_SsnFileXDocument(XDocument.Load(fileName));
        }

        public static IdeVersion GetVersion_SsnFileXDocument(XDocument solutionDocument)
        {
            var element = solutionDocument.Descendants().FirstOrDefault(x => x.Name.LocalName == SolutionElementName);
            if (element == null) return new IdeVersion();
            Func<string, string> attribute = name => element.Attributes().FirstOrDefault(x => x.Name.LocalName == name)?.Value;
            return new IdeVersion(attribute("product"), attribute("version"), attribute("revision"));
        }

        public static IEnumerable<ProductInstallation> GetInstalledIDE()
        {
            return ProductInstallation.AllProducts
                .Where(x => x.ProductName != null && IdeProductNames.Any(name => x.ProductName.StartsWith(name, StringComparison.OrdinalIgnoreCase)))
                .ToArray();
        }

        /// <summary>The newest installed ER1 edition, or null.</summary>
        public static ProductInstallation GetNewestER1Ide()
        {
            return GetInstalledIDE()
                .Where(x => x.ProductName.IndexOf("ER1", StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(x => x.ProductVersion)
                .FirstOrDefault();
        }

        public static FileInfo GetInstallationExeFile(ProductInstallation installation)
        {
            if (installation == null || String.IsNullOrEmpty(installation.InstallLocation)) return null;
            return new FileInfo(Path.Combine(installation.InstallLocation, IdeExeFileName));
        }

        /// <summary>The installed IDE whose program is of this version, or null.</summary>
        public ProductInstallation GetVersionInstallation()
        {
            return GetInstalledIDE().FirstOrDefault(x =>
            {
                var exe = GetInstallationExeFile(x);
                return exe != null && exe.Exists && Equals(GetVersion_IdeExeFile(exe.FullName));
            });
        }

        public bool Equals(IdeVersion other)
        {
            return other != null && other.IsSet == IsSet
                && String.Equals(VersionNumber, other.VersionNumber)
                && String.Equals(RevisionNumber, other.RevisionNumber);
        }

        public override bool Equals(object obj) => Equals(obj as IdeVersion);

        public override int GetHashCode() => (VersionNumber ?? String.Empty).GetHashCode() ^ (RevisionNumber ?? String.Empty).GetHashCode();

        public override string ToString() => DisplayName;

        #region IRalrovoSerializable

        public string DefaultName => "IdeVersion";

        public Guid TypeId => new Guid("6C7C0E51-3E5B-4C0F-9E0B-5B7B1E7A2D41");

        public void ReadFrom(IReader reader)
        {
            ProductName = reader.ReadValueAsAttribute<string>(Namespace, "product", null);
            VersionNumber = reader.ReadValueAsAttribute<string>(Namespace, "version", null);
            RevisionNumber = reader.ReadValueAsAttribute<string>(Namespace, "revision", null);
        }

        public void WriteTo(IWriter writer)
        {
            if (ProductName != null) writer.WriteValueAsAttribute<string>(Namespace, "product", ProductName);
            if (VersionNumber != null) writer.WriteValueAsAttribute<string>(Namespace, "version", VersionNumber);
            if (RevisionNumber != null) writer.WriteValueAsAttribute<string>(Namespace, "revision", RevisionNumber);
        }

        #endregion
    }
}
