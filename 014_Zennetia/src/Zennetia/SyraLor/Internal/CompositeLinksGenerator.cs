namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Starts native composite-link generation; all state lives on the native side.
    /// </summary>
    public static class CompositeLinksGenerator
    {
        public static void Generate()
        {
            NativeInterop.NativeRouting2.GenerateCompositeLinks();
        }
    }
}
