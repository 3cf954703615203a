using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;

using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

using RALROVO.SharkPLC.IDE.Definitions.FbdSCADA;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdSCADA
{
}
