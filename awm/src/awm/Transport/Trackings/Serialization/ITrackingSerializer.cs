/*
 * Reads a Tracking from the file with the given name.
 */
namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public interface ITrackingSerializer
    {
        Tracking Read(string filename);
    }
}
