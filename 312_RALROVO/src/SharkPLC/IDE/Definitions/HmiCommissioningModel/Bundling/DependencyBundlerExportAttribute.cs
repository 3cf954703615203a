/*
 * Exports a class as an IDependencyBundler and exposes the item type keys it handles as MEF
 * metadata, which BundlingManager reads to build its lookup.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class DependencyBundlerExportAttribute : ExportAttribute, IDependencyBundlerMetadata
    {
        public DependencyBundlerExportAttribute(params string[] supportedItemKeys)
            : base(typeof(IDependencyBundler))
        {
            SupportedItemKeys = supportedItemKeys;
        }

        public string[] SupportedItemKeys { get; }
    }
}
