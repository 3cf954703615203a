namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;

    /// <summary>
    /// Rest response for ModifyFavorites action.
    /// </summary>
    public class ModifyFavoritesResponseV3 : BaseResponseDataCompletionV3
    {
        /// <summary>
        /// Gets/Sets the number of items that were added to favorites.
        /// </summary>
        public int AddedCount { get; set; }

        /// <summary>
        /// Gets/Sets the number of items that were removed from favorites.
        /// </summary>
        public int RemovedCount { get; set; }

        /// <summary>
        /// Gets/Sets the number of items that were not added because they already exist.
        /// </summary>
        public int NotAddedDuplicatesCount { get; set; }

        /// <summary>
        /// Gets/Sets the number of items that were not added because of ambiguity.
        /// </summary>
        public int NotAddedAmbiguousCount { get; set; }

        /// <summary>
        /// Gets/Sets the number of items that were not added because of insufficient rights.
        /// </summary>
        public int NotAddedInsufficientRightsCount { get; set; }
        
        /// <summary>
        /// Gets/Sets the number of items that were not removed because they do not exist.
        /// </summary>
        public int NotRemovedNotExistsCount { get; set; }

        /// <summary>
        /// Gets/Sets the number of items that were not removed because of ambiguity.
        /// </summary>
        public int NotRemovedAmbiguousCount { get; set; }

        /// <summary>
        /// Gets/Sets the number of items that were not removed because of insufficient rights.
        /// </summary>
        public int NotRemovedInsufficientRightsCount { get; set; }

        /// <inheritdoc />
        public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
        {
            // Every counter is summed across parts; for example, AddedCount values of 2 and 5
            // merged into a fresh response give 7. Parts of another type are ignored.
            if (partResult is ModifyFavoritesResponseV3 typedPartResult)
            {
                this.AddedCount += typedPartResult.AddedCount;
                this.RemovedCount += typedPartResult.RemovedCount;

                this.NotAddedDuplicatesCount += typedPartResult.NotAddedDuplicatesCount;
                this.NotAddedAmbiguousCount += typedPartResult.NotAddedAmbiguousCount;
                this.NotAddedInsufficientRightsCount += typedPartResult.NotAddedInsufficientRightsCount;

                this.NotRemovedNotExistsCount += typedPartResult.NotRemovedNotExistsCount;
                this.NotRemovedAmbiguousCount += typedPartResult.NotRemovedAmbiguousCount;
                this.NotRemovedInsufficientRightsCount += typedPartResult.NotRemovedInsufficientRightsCount;
            }
        }

    }
}
