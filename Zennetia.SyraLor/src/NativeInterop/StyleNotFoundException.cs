/*
 * Defines an internal exception that carries a message and, optionally, the exception that caused
 * it.
 */
namespace NativeInterop
{
    internal class StyleNotFoundException : System.Exception
    {
        internal StyleNotFoundException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes the cause to the base class so it is kept as InnerException.
        /// </summary>
        internal StyleNotFoundException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
