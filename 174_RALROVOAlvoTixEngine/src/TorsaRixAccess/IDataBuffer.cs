/*
 * Declares a contract for saving value lists, fetching lists to send, and reporting whether a send
 * succeeded.
 */
namespace RALROVO.AlvoTix.Engine.TorsaRixAccess
{
    interface IDataBuffer
    {
        int MaxBufferSize { get; set; }

        ValueItemsList GetDataToSend();
        void SaveData(ValueItemsList valuesToSave);
        void DataSentResponse(bool success);
    }
}
