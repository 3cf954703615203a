/*
 * Response listing items with a Changed flag, which can absorb partial responses into one.
 */
using RALROVO.Core2.Rest;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class GetNewVersionInfoResponseV3 : BaseResponseDataCompletionV3
    {

        public List<GetNewVersionInfoResponseV3Item> ItemList { get; set; }

        public GetNewVersionInfoResponseV3()
        {
            ItemList = new List<GetNewVersionInfoResponseV3Item>();
        }

        /// <summary>
        /// Appends the part's items and sums the counts. Count becomes 0 on the first merge and
        /// then adds the part's Count when it has one: null plus 5 gives 5, and a later part with
        /// no Count leaves 5. Parts of another type are ignored.
        /// </summary>
        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            var result = partResult as GetNewVersionInfoResponseV3;
            if (result != null)
            {
                ItemList.AddRange(result.ItemList);
                if (!Count.HasValue)
                {
                    Count = 0;
                }
                if (partResult.Count.HasValue)
                {
                    Count = Count + partResult.Count;
                }
            }
        }
    }

    public class GetNewVersionInfoResponseV3Item : GetNewVersionInfoItemBase
    {
        public Boolean Changed;
    }

}
