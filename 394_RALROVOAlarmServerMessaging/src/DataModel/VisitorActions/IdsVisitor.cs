/*
 * Counts how many channels, bindings and reactions in a document use each Id, storing the counts
 * as metadata under "eng_contextid_" plus a context string. Each context has its own cached
 * dictionary, yet every context counts the same node kinds. CollectUsedIds fills the dictionary
 * only when none is stamped for the key, and GetIdsCountForDocument needs it to have run for that
 * context first.
 */
using System.Collections.Generic;
using RALROVO.Core.VisitorPattern;
using RALROVO.DataModel.VisitorPattern;


namespace RALROVO.AlarmServer.Messaging.DataModel.VisitorActions
{
    public class IdsVisitor : VisitorBase
    {
        private ConfigurationDocument m_Document;
        private string m_Key;

        protected Dictionary<string, int> Metadata
        {
            get
            {
                return IdsVisitor.
                    GetMetadataFor(m_Document, m_Key).Value;
            }
        }

        private IdsVisitor()
            : base(true)
        {
        }

        static ConfigurationMetadata<Dictionary<string, int>> GetMetadataFor(
            ConfigurationDocument document, string key)
        {
            return ConfigurationMetadataView.GetMetadataFor(document).
                GetStampedMetadata<Dictionary<string, int>>(key);
        }

        /// <summary>
        /// Example: context "x" gives the key "eng_contextid_x"; two reactions with Id "R1" and a
        /// channel with Id "R1" store R1 = 3.
        /// </summary>
        public static void CollectUsedIds(ConfigurationDocument document, string context)
        {

            ConfigurationMetadata<Dictionary<string, int>> m =
                GetMetadataFor(document, "eng_contextid_" + context);
            if (m == null)
            {
                m = ConfigurationMetadataView.GetMetadataFor(document).
                        GetAddStampedMetadata<Dictionary<string, int>>("eng_contextid_" + context);

                IdsVisitor h = new IdsVisitor()
                {
                    m_Document = document,
                    m_Key = "eng_contextid_" + context
                };
                new SimpleTraverser(h).RunVisitorOn(h.m_Document.ConfigurationModel);
            }
        }

        public static int GetIdsCountForDocument(ConfigurationDocument doc, string context, string id)
        {
            Dictionary<string, int> met = GetMetadataFor(doc, "eng_contextid_" + context).Value;

            return GetIdCountFor(met, id);
        }

        /// <summary>
        /// An id that was never seen counts as 0 instead of throwing.
        /// </summary>
        static int GetIdCountFor(Dictionary<string, int> met, string key)
        {
            int i = 0;
            if (met.ContainsKey(key))
            {
                i = met[key];
            }
            return i;
        }

        /// <summary>
        /// Each visited node adds one to its Id's count; a null Id throws ArgumentNullException
        /// from the dictionary.
        /// </summary>
        public void OnVisited(ChannelBaseModel item)
        {
            int i = GetIdCountFor(Metadata, item.Id);
            i++;
            Metadata[item.Id] = i;
        }

        public void OnVisited(BindingModel item)
        {
            int i = GetIdCountFor(Metadata, item.Id);
            i++;
            Metadata[item.Id] = i;
        }

        public void OnVisited(ReactionModel item)
        {
            int i = GetIdCountFor(Metadata, item.Id);
            i++;
            Metadata[item.Id] = i;
        }
    }
}
