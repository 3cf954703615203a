/*
 * Declares one Visit overload per model type: stations, domains, data points and RwGlobal.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    public interface IVisionModelVisitor
    {
        void Visit (Station station);
        void Visit (StationsDomain domain);
        void Visit (DataPoint dataPoint);
        void Visit (RwGlobal rwGlobal);
    }
}
