/*
 * Writes a System.Drawing image either to a caller's stream or to a named file.
 */
using System.Drawing;
using System.IO;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public interface IImageFormatter
    {
        void SaveIntoStream(Image image, Stream outStream);
        void SaveIntoFile(Image image, string filename);
    }
}
