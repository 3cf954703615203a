/*
 * Link target choice named after the HTML target keywords; an unset field defaults to _blank.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public enum OpenUrlTarget
    {
        _blank,
        _self,
        _parent,
        _top
    }
}
