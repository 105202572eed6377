/*
 * Marks a type that exposes a read-only integer Id.
 */
namespace Zalnetec.Library.Data
{
    public interface ICachable
    {
        int Id { get; }
    }
}
