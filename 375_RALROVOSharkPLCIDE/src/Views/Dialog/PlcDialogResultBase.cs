/*
 * Base dialog result: the project PLC item, how it was probed, and whether to reboot it when
 * finished.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class PlcDialogResultBase
    {
        public Item ItemPLC { get; set; }

        public PlcProbingMethod ProbeMethod { get; set; }

        public bool RebootPlcAfterFinish { get; set; }

    }
}
