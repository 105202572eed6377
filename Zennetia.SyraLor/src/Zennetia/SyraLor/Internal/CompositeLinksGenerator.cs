namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Starts native composite-link generation (the engine creates the composite links and saves
    /// them for the GBFS file); all state lives on the native side.
    /// </summary>
    public static class CompositeLinksGenerator
    {
        public static void Generate()
        {
            NativeInterop.NativeRouting2.CreateCompositeLinksAndSaveForGBFS();
        }
    }
}
