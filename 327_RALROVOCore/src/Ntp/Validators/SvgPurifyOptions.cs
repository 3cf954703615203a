/*
 * Settings for SVG purification: namespace reset, comment and CDATA removal, and white-list and
 * black-list filtering of elements and attributes, all enabled by default, plus extra name sets
 * the caller can fill.
 */
using System.Collections.Generic;

namespace RALROVO.Core.Ntp.Validators
{
    public class SvgPurifyOptions
    {
        public bool ResetNamespaces;
        public string MainNamespace;
        public bool RemoveComments;
        public bool RemoveCData;
        public bool RemoveElementsByWhiteList;
        public bool RemoveAttributesByWhiteList;
        public bool RemoveElementsByBlackList;
        public bool RemoveAttributesByBlackList;
        /// <summary>
        /// Only the set references are readonly, so callers add names to these sets rather than
        /// replacing them.
        /// </summary>
        public readonly HashSet<string> ExtraElementsWhiteList;
        public readonly HashSet<string> ExtraAttributesWhiteList;
        public readonly HashSet<string> ExtraElementsBlackList;
        public readonly HashSet<string> ExtraAttributesBlackList;

        public SvgPurifyOptions()
        {
            ResetNamespaces = true;
            RemoveComments = true;
            RemoveCData = true;
            // The standard SVG namespace URI is the default main namespace.
            MainNamespace = "http://www.w3.org/2000/svg";
            RemoveElementsByWhiteList = true;
            RemoveAttributesByWhiteList = true;
            RemoveElementsByBlackList = true;
            RemoveAttributesByBlackList = true;
            ExtraElementsWhiteList = new HashSet<string>();
            ExtraAttributesWhiteList = new HashSet<string>();
            ExtraElementsBlackList = new HashSet<string>();
            ExtraAttributesBlackList = new HashSet<string>();
        }
    }
}
