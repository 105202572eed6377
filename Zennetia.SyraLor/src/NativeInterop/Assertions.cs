/*
 * Runs a caller-supplied failure action when a condition is false, through three overloads that
 * also accept message and detail text.
 */
namespace NativeInterop
{
    internal class Assertions
    {
        public Assertions()
        {
        }

        public delegate void FailureAction();

        /// <summary>
        /// The delegate is invoked only when condition is false; a true condition does nothing.
        /// </summary>
        public static void Assert(bool condition, FailureAction failureAction)
        {
            if (!condition) {
                failureAction();
            }
        }

        public static void Assert(bool condition, string message, FailureAction failureAction)
        {
            if (!condition) {
                failureAction();
            }
        }

        public static void Assert(bool condition, string message, string detail, FailureAction failureAction)
        {
            if (!condition) {
                failureAction();
            }
        }
    }
}
