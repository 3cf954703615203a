using System;

namespace WpfSetup.Model
{
    /// <summary>
    /// Object used for transfer of Setup Requirement for <see cref="ProductBase"/>
    /// </summary>
    public class RequirementVersion
    {
        /// <summary>
        /// Version of required piece of software
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Name of required piece of software
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Platform of required piece of software
        /// </summary>
        public Platform Platform { get; set; }

        /// <summary>
        /// By-product of valid resolver if pass, Setup can write something to registry
        /// </summary>
        public string RegistryKey { get; set; }

        /// <summary>
        /// By-product of valid resolver if pass, Setup can write something to registry
        /// </summary>
        public string RegistryPath { get; set; }

        /// <summary>
        /// Year when was this version launched, depends on Resolver
        /// </summary>
        public int ReleaseYear { get; set; }

        public RequirementVersion()
        { }

        public RequirementVersion(string name)
        {
            this.Name = name;
        }

        public RequirementVersion(string name, Version version, Platform platform = Platform.NotSpecified)
        {
            this.Name = name;
            this.Version = version;
            this.Platform = platform;
        }

        /// <summary>
        /// Only the name is shown, so two requirements that differ only by version or platform
        /// display the same.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Throws when Version is null, for example after the parameterless or name-only
        /// constructor.
        /// </summary>
        public string ToDetailedString()
        {
            return Name + " (" + Platform.ToString() + ") " + Version.ToString();
        }

    }
}
