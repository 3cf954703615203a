/*
 * Pairs an unsigned unit code with its text; ToString prints both with the invariant culture as
 * Code:n, UnitText:text.
 */
namespace RALROVO.Bacnet.Ede
{
    public class UnitTextItem
    {
        public uint Code { get; set; }

        public string UnitText { get; set; }

        public UnitTextItem(uint code, string unitText)
        {
            this.Code = code;
            this.UnitText = unitText;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Code:{0}, UnitText:{1}", this.Code, this.UnitText);
        }
    }
}
