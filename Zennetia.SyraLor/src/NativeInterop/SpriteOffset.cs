/*
 * Marks where a named sprite sits in a combined sheet, as the pixel position of its top-left
 * corner.
 */
namespace NativeInterop
{
    internal struct SpriteOffset
    {
        public string Name;
        public int X;
        public int Y;

        public SpriteOffset(string name, int x, int y)
        {
            Name = name;
            X = x;
            Y = y;
        }
    }
}
