// Names the SCADA export's data-point parameters use and no part declares, written from their callers.
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    /// <summary>
    /// Creates the export parameters of one data-point table row (GenericDataPointExportParametersFactory: by the
    /// gadget's type id).
    /// </summary>
    public interface IDataPointExportParametersFactory
    {
        DataPointExportParameters CreateParameters(DpTableItem item, DpTableGadget gadget);
    }

    /// <summary>
    /// The SCADA type a data point is exported as; DataPointExportParameters carries it, no part reads a member of it.
    /// </summary>
    public class ScadaTypeDescription
    {
    }

    /// <summary>
    /// The rights a SCADA project's schema groups get when they are exported (SetRights: everyone reads and writes,
    /// or the project's default read and write groups).
    /// </summary>
    public enum DefaultScadaRights
    {
        EveryoneReadWrite,
        DefaultReadWriteGroups
    }
}
