/*
 * Contract supplying the source context for a commissioning session.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    public interface ICommissioningSessionSource
    {
        SourceContext GetSourceContext();
    }
}
