/*
 * Exports the marked class, property or field through MEF under the contract name "hwprototype",
 * with an optional contract type. AllowMultiple lets one member carry several exports.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    [MetadataAttribute, AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class HwPrototypeAttribute : ExportAttribute
    {
        public HwPrototypeAttribute() : base("hwprototype") { }

        public HwPrototypeAttribute(Type type) : base("hwprototype", type) { }
    }
}
