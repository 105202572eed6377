/*
 * Generic event delegate passing the sender and a typed data payload.
 */
namespace Zalnetec.MapMatching
{
    public delegate void DataEventHandler<T>(object sender, T data);
}
