/*
 * Gathers per-item results, each tagged with its context identifier, and turns them into one
 * response whose main result sums up how many items succeeded. Items are added with AddItem;
 * BuildResponse then computes the summary through ResultCollectionHelper and wraps the collection
 * with it. The generic form also carries each item's data. The non-generic form drops succeeded
 * items from its list after summing up, so its response lists only failures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Неточно определена, коллекция może být poznačkována i pro libovolný objekt (ne jen ESMO!!!) 
    /// </summary>
    /// <typeparam name="TData"></typeparam>
    public class ResultCollection<TData> : BaseResponseDataV3
    {
        [JsonPropertyName("results")] 
        public List<ContextedResult<TData>> m_ContextedResults { get; private set; }

        public ResultCollection() : base()
        {
            m_ContextedResults = new List<ContextedResult<TData>>();
        }

        /// <summary>
        /// The context's identifier is stored, not the context itself, so context must not be null.
        /// </summary>
        public void AddItem(TData data, IItemContext context, ResultV3 result)
        {
            m_ContextedResults.Add(new ContextedResult<TData>() { Context = context.GetIdentificator(), Data = data, Result = result });
        }

        /// <summary>
        /// Construct response
        /// </summary>    
        public ResponseV3<ResultCollection<TData>> BuildResponse()
        {
            var mainResult = ResultCollectionHelper.CreateMainResult(m_ContextedResults);
            return new ResponseV3<ResultCollection<TData>>(mainResult, this);
        }
    }

    /// <summary>
    /// Collection of results for multiple itmes
    /// </summary>
    public class ResultCollection : BaseResponseDataV3
    {
        [JsonPropertyName("results")]
        public List<ContextedResult> m_ContextedResults { get; private set; }

        public ResultCollection() : base()
        {
            m_ContextedResults = new List<ContextedResult>();
        }

        /// <summary>
        /// Add result to collection manually
        /// </summary>            
        public void AddItem(IItemContext context, ResultV3 result)
        {
            m_ContextedResults.Add(new ContextedResult() { Context = context.GetIdentificator(), Result = result });
        }
        
        /// <summary>
        /// Construct response
        /// </summary>        
        public ResponseV3<ResultCollection> BuildResponse()
        {            
            var mainResult = ResultCollectionHelper.CreateMainResult(m_ContextedResults);
            // Filtering runs after the main result is built, so its counts still include the
            // succeeded items; an item with a null Result is kept.
            m_ContextedResults = m_ContextedResults.Where(o => o.Result?.Code != (int)V3BaseResultCode.Ok).ToList();
            return new ResponseV3<ResultCollection>(mainResult, this);
        }
    }

    internal static class ResultCollectionHelper
    {        
        /// <summary>
        /// Counts items by code: "total" counts items whose code is Ok and "ok" counts the rest,
        /// including items with a null Result. If no item falls outside Ok the code is Ok, a mix
        /// gives PartialErrors, and no Ok item gives MultipleErrors.
        /// </summary>
        public static ResultV3 CreateMainResult<T>(List<T> contextedResults) where T : ContextedResult
        {
            int total = 0;
            int ok = 0;
            if (contextedResults != null)
            {
                for (int i = 0; i < contextedResults.Count; i++)
                {
                    var ci = contextedResults[i] as ContextedResult;
                    if (ci?.Result?.Code == (int)V3BaseResultCode.Ok)
                    {
                        total++;
                    }
                    else
                    {
                        ok++;
                    }
                }
            }

            // Example: three items, two Ok and one failed, give total 2 and ok 1, so PartialErrors
            // with "2 items succeeded. 1 items failed."; a null or empty list gives Ok with count
            // 0.
            V3BaseResultCode mainResultCode = ok == 0 ?
                V3BaseResultCode.Ok
                : total > 0 ?
                    V3BaseResultCode.PartialErrors :
                    V3BaseResultCode.MultipleErrors;

            string mainMessage = null;
            switch (mainResultCode)
            {
                case V3BaseResultCode.Ok:
                    mainMessage = $"All items (count: {total}) succeeded.";
                    break;
                case V3BaseResultCode.MultipleErrors:
                    mainMessage = $"All items (count: {ok}) failed.";
                    break;
                case V3BaseResultCode.PartialErrors:
                    mainMessage = $"{total} items succeeded. {ok} items failed.";
                    break;
            }

            // The message starts with the code's name, e.g. "Ok - All items (count: 5) succeeded."
            return new ResultV3(mainResultCode, $"{mainResultCode} - {mainMessage}");
        }
    }

    public class ContextedResult<TData> : ContextedResult
    {        
        public TData Data { get; set; }        
    }

    /// <summary>
    /// Value + result with error/none state
    /// </summary>    
    public class ContextedResult
    {
        public object Context { get; set; }
        public ResultV3 Result { get; set; }
    }
}
