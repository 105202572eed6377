/*
 * Reserves a temporary file through Path.GetTempFileName, which creates it empty, and deletes it
 * on Dispose or, failing that, from the finalizer.
 */
namespace NativeInterop
{
    using System;
    using System.IO;
    using System.Security.Permissions;

    // Creates a temporary file that is deleted on disposal
    internal class TempFile : IDisposable
    {
        #region Filename

        internal readonly string Path = string.Empty;

        #endregion

        #region Construction/Finalisation

        internal TempFile()
        {
            Path = System.IO.Path.GetTempFileName();
        }

        ~TempFile()
        {
            DeleteFile(false);
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            DeleteFile(true);
            // After deletion the finalizer is suppressed; DeleteFile ignores its flag and checks
            // File.Exists, so repeat calls do nothing.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Cleanup

        public void DeleteFile(bool wasDisposed)
        {
            if (File.Exists(Path))
            {
                File.Delete(Path);
            }
        }

        #endregion
    }
}
