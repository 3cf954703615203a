/*
 * Declares the buffer contract FileDataBuffer implements: size limit, read, save and read
 * acknowledgement.
 */
namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.DataBuffer
{
    internal interface IDataBuffer<T>
    {
        int MaxBufferSize { get; set; }
        T GetData();
        bool SaveData(T dataToSave);
        void TreatGetDataResponse(bool success);
    }

}
