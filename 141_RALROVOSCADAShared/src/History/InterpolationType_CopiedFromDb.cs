namespace RALROVO.SCADA.Shared.History
{
	/// <summary>
	/// Specifies the interpolation method of valise time series.
	/// <br />
	/// The enum is mapped to external storage with the caller's code: <c>scada/value_property/history</c> method.
	/// </summary>
    public enum InterpolationType_CopiedFromDb
	{
        /// <summary>
        /// None interpolation
        /// </summary>
        None,
        /// <summary>
        /// Clean up the border with default field if necessary, no interolation for the interior period
        /// </summary>
        MissingBorderDefaultInnerDefault,
        /// <summary>
        /// Clean up the border with default field if necessary, linear interpolation if necessary the interior period
        /// </summary>
        MissingBorderDefaultInnerInterpolate,
        /// <summary>
        /// Linear interpolation for border and for the interior period
        /// </summary>
        MissingBorderInterpolateInnerInterpolate,
        /// <summary>
        /// If border has not correct data the whole aggregation value is null, no interpolation of interior period
        /// </summary>
        MissingBorderOmittedInnerOmitted,
        /// <summary>
        /// Copy the border values, no interpolation for the interior period
        /// </summary>
        MissingBorderCopyInnerCopy
	}
}
