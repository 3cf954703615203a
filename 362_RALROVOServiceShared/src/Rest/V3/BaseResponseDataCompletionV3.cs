/*
 * Abstract response data with an optional Count; subclasses implement SetExpandedResult for a
 * partial result of a completion-data type.
 */
namespace RALROVO.Service.Shared.Rest.V3
{
    public abstract class BaseResponseDataCompletionV3 : BaseResponseDataV3
    {
        public int? Count { get; set; }

        public abstract void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult) where TRespDataV3 : BaseResponseDataCompletionV3, new();
    }
}
