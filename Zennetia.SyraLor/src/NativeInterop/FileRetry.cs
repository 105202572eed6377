using System;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    static class FileRetry
    {
        /// <summary>
        /// Call a function that could cause an <see cref="System.IO.IOException"/>, ie it is trying to access a file.
        /// </summary>
        /// <param name="func">The function to call.</param>
        /// <param name="failureEvent">Callback for each failure, will pass the exception as a parameter.  Callback can throw an exception
        /// in order to abort, otherwise it will retry, max retry attempts = 10, max time waiting between attempts = 500</param>
        public static void Retry(Action func, Action<System.IO.IOException> failureEvent, Action<System.IO.IOException, Int32> finalFailureEvent)
        {
            Execute(func, failureEvent, finalFailureEvent);
        }

        /// <summary>
        /// Call a function that could cause an <see cref="System.IO.IOException"/>, ie it is trying to access a file.
        /// </summary>
        /// <param name="func">The function to call.</param>
        /// <param name="failureEvent">Callback for each failure, will pass the exception as a parameter.  Callback can throw an exception
        /// in order to abort, otherwise it will retry, max retry attempts = 10, max time waiting between attempts = 500</param>
        public static void Retry2(Action func, Action<System.IO.IOException> failureEvent, Action<System.IO.IOException, Int32> finalFailureEvent)
        {
            Execute(func, failureEvent, finalFailureEvent);
        }

        /// <summary>
        /// Call a function that could cause an <see cref="System.IO.IOException"/>, ie it is trying to access a file.
        /// </summary>
        /// <param name="func">The function to call.</param>
        /// <param name="failureEvent">Callback for each failure, will pass the exception as a parameter.  Callback can throw an exception
        /// in order to abort, otherwise it will retry, max retry attempts = 10, max time waiting between attempts = 500</param>
        public static T Retry<T>(Function<T> func, Action<System.IO.IOException> failureEvent, Action<System.IO.IOException, Int32> finalFailureEvent)
        {
            return Execute<T>(func, failureEvent, finalFailureEvent);
        }

        private static void Execute(Action operation, Action<System.IO.IOException> failureEvent, Action<System.IO.IOException, Int32> finalFailureEvent)
        {
            // The void form maps onto the generic one, returning null as a placeholder result.
            Execute<Object>(() => { operation(); return null; }, failureEvent, finalFailureEvent);
        }

        /// <summary>
        /// Tries func up to 10 times, catching only IOException. Waits are 5, 25, 125, then 500 ms,
        /// about 3.7 s in all. A throw from failureEvent ends the retries at once.
        /// </summary>
        private static T Execute<T>(Function<T> func, Action<System.IO.IOException> failureEvent, Action<System.IO.IOException, Int32> finalFailureEvent)
        {
            System.IO.IOException lastException = null;
            for (var current = 1; current <= 10; current++)
            {
                try
                {
                    return func();
                }
                catch (System.IO.IOException ex)
                {
                    lastException = ex;
                    if (failureEvent != null)
                        failureEvent(ex);
                    var waitTime = Math.Min(500, (Int32)Math.Pow(5, current));
                    Thread.Sleep(waitTime);
                }
            }
            // After the tenth failure the last exception is passed with the count 10, and
            // default(T) is returned, so callers cannot tell it apart from a real default result.
            if (finalFailureEvent != null)
                finalFailureEvent(lastException, 10);
            return default(T);
        }

        public static void AppendAllText(string path, FileMode destinationMode, Encoding encoding, string contents)
        {
            // The buffer is one larger than the text length, so an empty string still gives a
            // buffer size of 1; zero would be rejected.
            int bufferSize = contents.Length + 1;

            // Only AppendData rights are asked for, so writes land at the end of the file;
            // FileShare.Write lets other writers keep the file open too.
            using (var file = new FileStream(path, destinationMode, FileSystemRights.AppendData, FileShare.Write, bufferSize, FileOptions.None))
            {
                using (var writer = new StreamWriter(file, encoding))
                {
                    writer.Write(contents);
                    writer.Flush();
                }
            }
        }

        public static void AppendAllText(string path, FileMode destinationMode, string contents)
        {
            // Encoding.Default is the system ANSI code page, so the bytes written depend on the
            // machine's settings.
            AppendAllText(path, destinationMode, Encoding.Default, contents);
        }
    }
}
