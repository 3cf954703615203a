/*
 * Generic status reply holding a numeric status, a message and a trace id, written and parsed as
 * the keys status, message and trace_id.
 */
namespace RALROVO.Db.Server.Shared.RawApi
{
    public class StatusMessageResponse : RawMetadata
    {
        public int Status { get; set; }
        public string? Message { get; set; }
        public string? TraceId { get; set; }

        /// <summary>
        /// Base metadata is written before the status keys.
        /// </summary>
        internal override void WriteTo(WriteContext cx)
        {
            base.WriteTo(cx);

            cx.WriteKeyValue("status", Status);
            cx.WriteKeyValue("message", Message);
            cx.WriteKeyValue("trace_id", TraceId);
        }
        /// <summary>
        /// Status is parsed as an integer, while message and trace id are taken verbatim. Other
        /// keys go to the base class, which lets subclasses such as SaveDataResponse chain through
        /// this method.
        /// </summary>
        internal override void AssignMetadataValue(string key, string value, ReadContext cx)
        {
            if (key == "status")
            {
                Status = Helper.ReadInt(value);
            }
            else if (key == "message")
            {
                Message = value;
            }
            else if (key == "trace_id")
            {
                TraceId = value;
            }
            else
            {
                base.AssignMetadataValue(key, value, cx);
            }
        }
    }

}
