/*
 * Bundles what an export of one datapoint needs: the deploy parameters, an offset and length, and
 * the datapoint item. A Modbus variant adds a starting register, a variable type and a data type
 * section.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class BaseExportParams
    {
        public DeployTaskParameters DeployParams;
        public uint Offset;
        public uint Length;
        public Item Datapoint;

        public BaseExportParams(DeployTaskParameters deployParams, uint offset, uint length, Item datapoint)
        {
            DeployParams = deployParams;
            Offset = offset;
            Length = length;
            Datapoint = datapoint;
        }
    }

    class ModbusExporterParams : BaseExportParams
    {
        public uint StartingRegister;
        public ModbusVariableType VarType;
        public DataTypeSection TypeSection;
        /// <summary>
        /// The type section comes second in the argument list but is kept in this class; the base
        /// constructor stores only the four shared values: deploy parameters, offset, length and
        /// datapoint.
        /// </summary>
        public ModbusExporterParams(DeployTaskParameters deployParams, DataTypeSection typeSection, uint offset, uint length, Item datapoint, uint startingRegister, ModbusVariableType varType) :
            base(deployParams, offset, length, datapoint)
        {
            StartingRegister = startingRegister;
            VarType = varType;
            TypeSection = typeSection;
        }
    }
}
