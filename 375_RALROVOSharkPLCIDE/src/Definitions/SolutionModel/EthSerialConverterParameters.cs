/*
 * Declares EthSerialConverterParameters, a sealed Parameters type with no members of its own, so
 * all of its behaviour comes from the base.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class EthSerialConverterParameters : Parameters
    {
    }

}
