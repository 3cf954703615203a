/*
 * Serializable result holding a list of image strings; Add appends one at a time, and the list is
 * written and read under the images element with one img entry per string.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    [SerializationGuid("A657B476-0FA1-45B1-822D-7D92EF40F065")]
    public class GetProjectAllImagesResult : IRalrovoSerializable
    {
        public List<string> m_Images;


        public GetProjectAllImagesResult()
        {
            m_Images = new List<string>();
        }

        public void Add(string image)
        {
            m_Images.Add(image);
        }

        public string DefaultName
        {
            get { return "getProjectAllImagesResult"; }
        }
        /// <summary>
        /// When the reader returns no list, the current images are kept, which is normally the
        /// empty list from the constructor.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            IList<string> lst = reader.ReadListOfValues<string>(SchemasService.SchemNamespace, "images", "img");
            if (lst != null)
            {
                m_Images = new List<string>(lst);
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
        public void WriteTo(IWriter writer)
        {
            // A null list writes no images element at all.
            if (m_Images != null)
            {
                writer.WriteListOfValues<string>(SchemasService.SchemNamespace, "images", "img", m_Images);
            }
        }


    }
}
