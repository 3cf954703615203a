namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
    /// <summary>
    /// (written from its caller, the data block's default byte order): a byte order is the int whose
    /// decimal digits are the 1-based byte positions, as ConversionUtils.Reorder reads it and the block's
    /// byte-order editor checks it; only the order the block names.
    /// </summary>
    public enum ByteOrderEnum
    {
        Order_4321 = 4321,
    }
}
