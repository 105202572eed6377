/*
 * Passes the classifier parameters and the radii, with their count, to native routing code.
 */
namespace Zennetia.SyraLor.Internal
{
    public static class LinkClassifier
    {
        public static void Classify(LinkClassifierParams parameters, uint[] radii)
        {
            NativeInterop.NativeRouting2.LinkClassifierClassify(parameters, radii.Length, radii);
        }
    }
}
