using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Context holder for style context
    /// </summary>
    public class ContextHolder
    {
        /// <summary>
        /// The context ID
        /// </summary>
        public Guid ContextId { get; set; }
    }

    /// <summary>
    /// A tuple which describes a value and its logical ID
    /// </summary>
    public struct ResultingLink
    {
        /// <summary>
        /// Gets or sets the logical ID of the link
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the link object
        /// </summary>
        public HmiLinkBase Link { get; set; }
    }
}
