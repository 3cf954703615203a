/*
 * This relay module has only one digital type, OpenClose, valued 0.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public enum CaldelioRelayS45DDCvxDigitalType
    {
        OpenClose,
    }
}
