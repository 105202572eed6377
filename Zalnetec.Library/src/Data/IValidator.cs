/*
 * Checks one item of type T; Validate returns nothing.
 */
namespace Zalnetec.Library.Data
{
    public interface IValidator<T>
    {
        void Validate(T item);
    }
}
