/*
 * Declares ContextualLink, a class whose only state is one private field holding a library element
 * reference for the link's type.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Serializable link with reference information
    /// </summary>
    public class ContextualLink
    {
#pragma warning disable 649

        /// <summary>
        /// The field has no initializer, so it keeps the default value of its type unless something
        /// assigns it.
        /// </summary>
        private LibraryElementReference m_TypeReference;
#pragma warning restore 649
    }
}
