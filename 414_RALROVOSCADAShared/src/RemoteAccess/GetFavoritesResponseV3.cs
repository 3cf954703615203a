namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;
    using System.Collections.Generic;

    /// <summary>
    /// Rest response for getFavorites action.
    /// </summary>
    public class GetFavoritesResponseV3 : BaseResponseDataCompletionV3
    {
        /// <summary>
        /// The list of items returned. Each item is a dictionary defined by the caller in a request.
        /// </summary>
        public List<Dictionary<string, string>> Items;

        /// <inheritdoc />
        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            // Parts of any other response type are ignored without error.
            if (partResult is GetFavoritesResponseV3 typedPartResult)
            {
                // Items stays null until a part brings items, so a merge of parts that have no
                // items leaves it null.
                if (typedPartResult.Items != null)
                {
                    if (Items == null)
                    {
                        Items = new List<Dictionary<string, string>>();
                    }

                    this.Items.AddRange(typedPartResult.Items);
                }

                
                // count is implemented as Sum of parts
                if (this.Count == null)
                {
                    // Once any part of this type is merged, Count is never null again, even when
                    // every part reports null; for example, parts 3, null and 4 give a Count of 7.
                    this.Count = 0;
                }
                
                if (typedPartResult.Count != null)
                {
                    this.Count = this.Count + typedPartResult.Count;
                }
            }
        }
    }
}
