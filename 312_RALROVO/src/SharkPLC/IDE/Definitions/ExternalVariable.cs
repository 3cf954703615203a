/*
 * Defines two device variable links, one wrapping a VariableModelLink and one wrapping an
 * ExternalVariableLink. Each is built from an item reference or a document item plus its inner
 * link. Their Clone methods deep-copy the inner link and fall back to a bare DeviceLink when no
 * inner link of the right type results.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [SerializationGuid("5351C76E-6E63-483D-A552-EFA40E70DA29")]
    public class PlcVariableLink : DeviceVariableLink<VariableModelLink>
    {
        public PlcVariableLink(ItemReference reference, VariableModelLink link) : base(reference, link)
        {

        }

        public PlcVariableLink(ApplicationModel.Infrastructure.Document.Item item, VariableModelLink link) : base(item, link)
        {

        }

        public PlcVariableLink()
        { }
        /// <summary>
        /// Returns a PlcVariableLink only when the inner link exists and its Clone yields a
        /// VariableModelLink. Otherwise the result keeps just the ItemReference, so callers must
        /// not assume the returned type.
        /// </summary>
        public override object Clone()
        {
            VariableModelLink clonedInnerLink = InnerLink;
            if (clonedInnerLink != null)
                clonedInnerLink = clonedInnerLink.Clone() as VariableModelLink;

            if (clonedInnerLink == null)
                return new DeviceLink(ItemReference);

            return new PlcVariableLink(ItemReference, clonedInnerLink);
        }
    }
    [SerializationGuid("DFEC89FE-E650-4E9C-8774-75E4C036C0F1")]
    public class DataSourceVariableLink : DeviceVariableLink<ExternalVariableLink>
    {
        public DataSourceVariableLink(ItemReference reference, ExternalVariableLink link) : base(reference, link)
        {

        }

        public DataSourceVariableLink(ApplicationModel.Infrastructure.Document.Item item, ExternalVariableLink link) : base(item, link)
        {

        }

        public DataSourceVariableLink()
        { }
        /// <summary>
        /// Follows the same rule as the PLC link: a missing inner link, or a clone that is not an
        /// ExternalVariableLink, degrades to a DeviceLink holding only the ItemReference.
        /// </summary>
        public override object Clone()
        {
            ExternalVariableLink clonedInnerLink = InnerLink;
            if (clonedInnerLink != null)
                clonedInnerLink = clonedInnerLink.Clone() as ExternalVariableLink;

            if (clonedInnerLink == null)
                return new DeviceLink(ItemReference);

            return new DataSourceVariableLink(ItemReference, clonedInnerLink);
        }
    }

}
