namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Written from its callers: one service of the controller's state (TorsaRix, proxy) in
    /// StateModel.Services; each model updates itself from another of its own kind.
    /// </summary>
    public interface IServiceModel
    {
    }
}
