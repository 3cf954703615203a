/*
 * Gathers a document's channel models into a list stored in its metadata under "channels". Collect
 * walks the configuration only when no stamped metadata is returned for that key, so repeated
 * calls reuse the stored list. Get reads that list and needs Collect to have run first; otherwise
 * GetMetadataFor returns null and reading Value throws.
 */
using System.Collections.Generic;
using RALROVO.Core.VisitorPattern;
using RALROVO.DataModel.VisitorPattern;


namespace RALROVO.AlarmServer.Messaging.DataModel.VisitorActions
{
    public class ChannelsVisitor : VisitorBase
    {
        private ConfigurationDocument m_Document;


        protected List<ChannelBaseModel> Metadata
        {
            get
            {
                // Looked up through the document on each access, so m_Document must be set before
                // traversal starts.
                return ChannelsVisitor.GetMetadataFor(m_Document).Value;
            }
        }


        private ChannelsVisitor()
            : base(true)
        {
        }

        static ConfigurationMetadata<List<ChannelBaseModel>> GetMetadataFor(
            ConfigurationDocument document)
        {
            return ConfigurationMetadataView.GetMetadataFor(document).
                GetStampedMetadata<List<ChannelBaseModel>>("channels");
        }

        public static void Collect(ConfigurationDocument document)
        {
            ConfigurationMetadata<List<ChannelBaseModel>> m =
                GetMetadataFor(document);
            if (m == null)
            {
                m = ConfigurationMetadataView.GetMetadataFor(document).
                        GetAddStampedMetadata<List<ChannelBaseModel>>("channels");

                ChannelsVisitor h = new ChannelsVisitor();
                h.m_Document = document;
                new SimpleTraverser(h).RunVisitorOn(h.m_Document.ConfigurationModel);
            }
        }

        public static IEnumerable<ChannelBaseModel> Get(ConfigurationDocument doc)
        {
            return GetMetadataFor(doc).Value;
        }

        public void OnVisited(ChannelBaseModel item)
        {
            Metadata.Add(item);
        }

        /// <summary>
        /// Reactions and bindings return false here, so the walk does not enter them.
        /// </summary>
        public bool OnVisiting(ReactionModel item)
        {
            return false;
        }

        public bool OnVisiting(BindingModel item)
        {
            return false;
        }
    }
}
