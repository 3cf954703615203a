/*
 * Collects the version-check answers of several partial responses into one. Each part's items are
 * appended and its Count is summed in.
 */
namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;

    using System.Collections.Generic;

    /// <summary>
    /// Response for remote action getNewVersionInfo.
    /// </summary>
    public class GetNewVersionInfoResponseV3 : BaseResponseDataCompletionV3
    {
        /// <summary>
        /// List of returned items.
        /// </summary>
        public List<GetNewVersionInfoResponseV3Item> ItemList { get; set; }

        /// <inheritdoc cref="BaseResponseDataCompletionV3"/>
        public GetNewVersionInfoResponseV3()
        {
            // Starting with an empty list lets SetExpandedResult append parts without a null
            // check.
            this.ItemList = new List<GetNewVersionInfoResponseV3Item>();
        }

        /// <inheritdoc />
        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            if (partResult is GetNewVersionInfoResponseV3 typedResult)
            {
                this.ItemList.AddRange(typedResult.ItemList);

                // Count is a sum of parts. A null total starts at 0 once a part of this type
                // arrives. Example: total null, part Count 3 gives 3. A part with a null Count
                // adds nothing. Parts of other types are ignored.
                if (this.Count == null)
                {
                    this.Count = 0;
                }

                if (partResult.Count != null)
                {
                    this.Count = this.Count + partResult.Count;
                }
            }
        }
    }
}
