/*
 * Collects a document's reaction models, leaving out reaction references, into a list stored as
 * metadata under "reactions". Collect traverses only when that metadata is not already returned,
 * and GetReactions reads the stored list, which exists only after Collect has run. OnVisiting
 * returns false for reactions, channels and bindings, so the walk does not enter their subtrees.
 */
using System.Collections.Generic;
using RALROVO.Core.VisitorPattern;
using RALROVO.DataModel.VisitorPattern;


namespace RALROVO.AlarmServer.Messaging.DataModel.VisitorActions
{
    public class ReactionsVisitor : VisitorBase
    {
        private ConfigurationDocument m_Document;


        protected List<ReactionModel> Metadata
        {
            get
            {
                // m_Document must be set before traversal, since every add goes through the
                // document's metadata.
                return ReactionsVisitor.GetMetadataFor(this.m_Document).Value;
            }
        }

        private ReactionsVisitor()
            : base(true)
        {
        }

        static ConfigurationMetadata<List<ReactionModel>> GetMetadataFor(
            ConfigurationDocument document)
        {
            return ConfigurationMetadataView.GetMetadataFor(document).
                GetStampedMetadata<List<ReactionModel>>("reactions");
        }

        public static void Collect(ConfigurationDocument document)
        {
            ConfigurationMetadata<List<ReactionModel>> m = GetMetadataFor(document);
            if (m == null)
            {
                m = ConfigurationMetadataView.GetMetadataFor(document).
                        GetAddStampedMetadata<List<ReactionModel>>("reactions");

                ReactionsVisitor h = new ReactionsVisitor();
                h.m_Document = document;
                new SimpleTraverser(h).RunVisitorOn(h.m_Document.ConfigurationModel);
            }
        }

        public static IEnumerable<ReactionModel> GetReactions(ConfigurationDocument doc)
        {
            return GetMetadataFor(doc).Value;
        }


        /// <summary>
        /// Null items are ignored, and ReactionReferenceModel instances are left out of the list.
        /// </summary>
        public void OnVisited(ReactionModel item)
        {
            if(item != null)
            {
                if(item is ReactionReferenceModel == false)
                Metadata.Add(item);
            }
            
        }

        public bool OnVisiting(ReactionModel item)
        {
            return false;
        }

        public bool OnVisiting(ChannelBaseModel item)
        {
            return false;
        }

        public bool OnVisiting(BindingModel item)
        {
            return false;
        }
    }
}
