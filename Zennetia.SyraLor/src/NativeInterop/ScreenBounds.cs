/*
 * Eight ushort screen measures covering edges, size and offsets, each limited to 0 through 65535,
 * so no field can hold a negative position.
 */
namespace NativeInterop
{
    internal struct ScreenBounds
    {
        
        public ushort Left;
        
        public ushort Top;
        
        public ushort Right;
        
        public ushort Bottom;
        
        public ushort Width;
        
        public ushort Height;
        
        public ushort OffsetX;
        
        public ushort OffsetY;
    }
}
