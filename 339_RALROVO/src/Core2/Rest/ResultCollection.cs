using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Result collection.
    /// </summary>
    /// <typeparam name="TData">Type of the data.</typeparam>
    public class ResultCollection<TData> : EmptyDataV3
    {
        /// <summary>
        /// Serialized as "results"; the private setter still lets Json.NET assign it during
        /// deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "results")]
        public List<ContextedResult<TData>> m_ContextedResults { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ResultCollection()
        {
            m_ContextedResults = new List<ContextedResult<TData>>();
        }
        /// <summary>
        /// Adds given data, context and result to the collection.
        /// </summary>
        /// <param name="data">The item data.</param>
        /// <param name="context">The item context.</param>
        /// <param name="result">The item result.</param>
        public void AddItem(TData data, IItemContext context, ResultV3 result)
        {
            // The context object itself is not stored, only its identificator; a null context
            // throws here.
            m_ContextedResults.Add(new ContextedResult<TData> { Context = context.GetIdentificator(), Data = data, Result = result });
        }

        /// <summary>
        /// Builds the response from this collection.
        /// </summary>
        /// <returns>The result.</returns>
        public GlobalResponseV3<ResultCollection<TData>> BuildResponse()
        {
            // Unlike the non-generic collection, successes are kept, because each item carries
            // data.
            return new GlobalResponseV3<ResultCollection<TData>>(ResultCollectionHelper.CreateMainResult<ContextedResult<TData>>(m_ContextedResults), this);

        }
    }

    /// <summary>
    /// Result collection.
    /// </summary>
    public class ResultCollection : EmptyDataV3
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "results")]
        public List<ContextedResult> m_ContextedResults { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ResultCollection()
        {
            m_ContextedResults = new List<ContextedResult>();
        }
        /// <summary>
        /// Adds given context and result to the collection.
        /// </summary>
        /// <param name="context">The item context.</param>
        /// <param name="result">The item result.</param>
        public void AddItem(IItemContext context, ResultV3 result)
        {
            m_ContextedResults.Add(new ContextedResult { Context = context.GetIdentificator(), Result = result});
        }

        /// <summary>
        /// Builds the response from this collection.
        /// </summary>
        /// <returns>The result.</returns>
        public GlobalResponseV3<ResultCollection> BuildResponse()
        {
            // The main result is computed before filtering, so its counts include items that
            // succeeded.
            ResultV3 mainResult = ResultCollectionHelper.CreateMainResult<ContextedResult>(m_ContextedResults);

            //filter succeeded results, its useless to response successes
            m_ContextedResults = m_ContextedResults.Where(o => o?.Result?.Code != (int)V3BaseResultCode.Ok).ToList();

            return new GlobalResponseV3<ResultCollection>(mainResult, this);
        }
    }

    /// <summary>
    /// Extension methods for result collection type.
    /// </summary>
    static class ResultCollectionHelper
    {
        /// <summary>
        /// Creates the main result of the collection as an aggregation of result within the collection.
        /// </summary>
        /// <param name="contextedResults">Results data.</param>
        /// <returns>Main result.</returns>
        public static ResultV3 CreateMainResult<T>(List<T> contextedResults) where T : ContextedResult
        {
            int okCount = 0;
            int errorCount = 0;
            if (contextedResults != null)
            {
                foreach (var ctxedResult in contextedResults)
                {
                    // A null item or null result compares unequal to Ok and is counted as an
                    // error.
                    if (ctxedResult?.Result?.Code == (int)V3BaseResultCode.Ok)
                    {
                        ++okCount;
                    }
                    else
                    {
                        ++errorCount; //even when ctxedResult or ctxedResult.Result is null should be was error
                    }
                }
            }


            // Empty or null input has no errors, so it gives Ok with count 0; 3 ok and 1 failed
            // gives PartialErrors; 0 ok and 2 failed gives MultipleErrors.
            V3BaseResultCode result = errorCount == 0 ? V3BaseResultCode.Ok : okCount > 0 ? V3BaseResultCode.PartialErrors : V3BaseResultCode.MultipleErrors;

            string desc = null;
            switch (result)
            {
                case V3BaseResultCode.Ok:
                    desc = desc = $"All items (count: {okCount}) succeeded.";
                    break;
                case V3BaseResultCode.MultipleErrors:
                    desc = $"All items (count: {errorCount}) failed.";
                    break;
                case V3BaseResultCode.PartialErrors:
                    desc = $"{okCount} items succeeded. {errorCount} items failed.";
                    break;
            }

            // For example: "PartialErrors - 3 items succeeded. 1 items failed."
            return new ResultV3(result, $"{result} - {desc}");
        }
    }

    /// <summary>
    /// Result collection.
    /// </summary>
    /// <typeparam name="TData">Type of the data.</typeparam>
    public class ContextedResult<TData> : ContextedResult
    {
       

        /// <summary>
        /// Content of a multidata response item
        /// </summary>
        public TData Data { get; set; }
    }
    /// <summary>
    /// Result collection.
    /// </summary>
    public class ContextedResult
    {

        /// <summary>
        /// Scope of the command - especially the ProjectId and residentName/carrierName
        /// </summary>
        public object Context { get; set; }


        /// <summary>
        /// Unique result of the command for given context
        /// </summary>
        public ResultV3 Result { get; set; }
    }
}
