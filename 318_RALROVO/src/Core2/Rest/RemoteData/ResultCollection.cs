/*
 * Gathers the per-item results of a batch call and turns them into a single V3 response whose main
 * result summarizes how many items succeeded. Callers add items one by one, each tagged with the
 * identifier taken from its context, then call BuildResponse; the helper counts Ok codes against
 * everything else to pick the overall code. The generic collection also carries each item's data
 * and returns every entry, while the non-generic one returns only the entries that did not
 * succeed.
 */
namespace RALROVO.Core2.Rest.RemoteData
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents generic response data (V3 API) containing results of multiple items inside with corresponding item&#39;s identification information.
    /// </summary>
    /// <typeparam name="TData">Types of interested data which are part of an item&#39;s result.</typeparam>
    public class ResultCollection<TData> : BaseResponseDataV3
    {
        /// <summary>
        /// Serialized under the name results; the setter is private, so only this class replaces
        /// the list.
        /// </summary>
        [JsonProperty(PropertyName = "results")]
        public List<ContextedResult<TData>> m_ContextedResults { get; private set; }

        public ResultCollection()
        {
            m_ContextedResults = new List<ContextedResult<TData>>();
        }

        public void AddItem(TData data, IItemContext context, /*not sungleton */ ResultV3 result)
        {
            // The context object itself is not kept, only the value GetIdentificator returns for
            // it.
            m_ContextedResults.Add(new ContextedResult<TData> { Context = context.GetIdentificator(), Data = data, Result = result });
        }

        public ResponseV3<ResultCollection<TData>> BuildResponse()
        {
            var mainResult = ResultCollectionHelper.CreateMainResult(m_ContextedResults);

            return new ResponseV3<ResultCollection<TData>>(mainResult, this);
        }
    }

    public class ResultCollection : BaseResponseDataV3
    {
        [JsonProperty(PropertyName = "results")]
        public List<ContextedResult> m_ContextedResults { get; private set; }

        public ResultCollection()
        {
            m_ContextedResults = new List<ContextedResult>();
        }

        public void AddItem(IItemContext context, /*not sungleton */ ResultV3 result)
        {
            m_ContextedResults.Add(new ContextedResult { Context = context.GetIdentificator(), Result = result });
        }

        public ResponseV3<ResultCollection> BuildResponse()
        {
            // The summary must be computed before the filter below; if the filter ran first, the
            // succeeded count would always be zero.
            ResultV3 mainResult = ResultCollectionHelper.CreateMainResult(m_ContextedResults);

            //Cut of the successful results to not flood the network
            m_ContextedResults = m_ContextedResults.Where(o => o.Result?.Code != (int)V3BaseResultCode.Ok).ToList();

            return new ResponseV3<ResultCollection>(mainResult, this);
        }
    }

    internal static class ResultCollectionHelper
    {
        /// <summary>
        /// A null list gives zero counts on both sides, and so an Ok summary with count 0.
        /// </summary>
        public static ResultV3 CreateMainResult<T>(List<T> contextedResults) where T : ContextedResult
        {
            int successResult = 0, failedResult = 0;
            if (contextedResults != null)
            {
                for (int i = 0; i < contextedResults.Count; i++)
                {
                    var contextedResult = (ContextedResult)contextedResults[i];

                    // A null entry, an entry without a Result, or any code other than Ok counts as
                    // failed.
                    if (contextedResult?.Result?.Code == (int)V3BaseResultCode.Ok)
                    {
                        successResult++;
                    }
                    else
                    {
                        failedResult++;
                    }
                }
            }

            //Decide guts
            V3BaseResultCode mainCode = failedResult == 0 ? V3BaseResultCode.Ok : (successResult > 0 ? V3BaseResultCode.PartialErrors : V3BaseResultCode.MultipleErrors);

            // The code is Ok when nothing failed, PartialErrors when both counts are positive, and
            // MultipleErrors when every item failed; e.g. 3 ok and 1 failed gives PartialErrors
            // with "3 items succeeded. 1 items failed."
            string desc = null;
            switch (mainCode)
            {
                case V3BaseResultCode.Ok:
                    desc = desc = string.Format("All items (count: {0}) succeeded.", successResult);
                    break;

                case V3BaseResultCode.MultipleErrors:
                    desc = string.Format("All items (count: {0}) failed.", failedResult);
                    break;

                case V3BaseResultCode.PartialErrors:
                    desc = string.Format("{0} items succeeded. {1} items failed.", successResult, failedResult);
                    break;
            }

            // The message is prefixed with the enum name, e.g. "MultipleErrors - All items (count:
            // 2) failed."
            return new ResultV3(mainCode, string.Format("{0} - {1}", mainCode, desc));
        }
    }

    public class ContextedResult<TData> : ContextedResult
    {
        public TData Data { get; set; }
    }

    /// <summary>
    /// Context holds the item's identifier and Result holds that item's own outcome; the generic
    /// subclass adds the item's data.
    /// </summary>
    public class ContextedResult
    {
        public object Context { get; set; }
        public ResultV3 Result { get; set; }
    }
}
