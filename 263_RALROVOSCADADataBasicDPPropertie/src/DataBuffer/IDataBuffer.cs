/*
 * Declares a size-limited buffer that saves items, hands them out and receives a result for each
 * hand-out.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.DataBuffer
{
    internal interface IDataBuffer<T>
    {
        int MaxBufferSize { get; set; }

        T GetData();
        bool SaveData(T dataToSave);

        void TreatGetDataResponse(bool success);
    }
}
