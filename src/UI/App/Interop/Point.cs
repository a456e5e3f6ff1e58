/*
 * Two integer coordinates; as a struct its default layout is sequential, X then Y.
 */
namespace Velretra.MireZo.UI.App.Interop
{
    public struct Point
    {
        public int X;
        public int Y;
    }
}
