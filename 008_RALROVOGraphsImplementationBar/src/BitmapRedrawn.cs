/*
 * Handler signature that receives the sending BarGraph and returns nothing.
 */
namespace RALROVO.Graphs.Implementation.Bar
{
    public delegate void BitmapRedrawn(BarGraph sender);
}
