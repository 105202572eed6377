/*
 * Keeps images as PNG files under a root directory, named by a hash of each signature and grouped
 * into subdirectories by the hash's first two characters, and passes adds and misses on to
 * NextCache. A background thread started in the constructor competes for a named mutex. The thread
 * that gets it builds a CacheDirectoryWatcher, which totals the size of every file and then uses
 * file system events to keep that total, deleting the entries RemoveOldest returns whenever the
 * total passes the limit. The watcher lives until m_threadQuit is set by MaxSize or Dispose2, and
 * it reads the limit only when it is built.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using Zennetia.SyraLor;

namespace NativeInterop
{
    internal class DiskImageCache : ImageCacheBase
    {
        /// <summary>
        /// Byte limit handed to each new CacheDirectoryWatcher; a running watcher keeps the value
        /// it was built with.
        /// </summary>
        private long m_maxCacheSize;
        private readonly string m_directory;
        protected Thread watcherThread;
        /// <summary>
        /// Read by the polling loop in TryAcquireMutex; StopWatcherThread clears it so that a
        /// thread still waiting for the mutex gives up.
        /// </summary>
        protected bool running;
        #region Background Thread
        /// <summary>
        /// Signalled to end WaitForStop; RestartThread resets it so that the next thread blocks
        /// again.
        /// </summary>
        private ManualResetEvent m_threadQuit;
        private readonly string m_named_mutex;
        private bool m_disposed;
        #region Thread Management
        #region Constructor
        /// <summary>
        /// The default mutex name hashes the exact directory string, so two spellings of one path,
        /// such as relative and absolute, get separate names and separate watchers.
        /// </summary>
        internal DiskImageCache(long maxSize, string directory)
            : this(maxSize, directory, GeoStreamThread + "." + Hash(directory))
        {
        }

        internal DiskImageCache(long maxSize, string directory, string mutexName)
        {
            m_named_mutex = mutexName;
            m_directory = directory;
            // The directory must exist before the watcher's FileSystemWatcher is built on it,
            // because that constructor rejects a missing path.
            Directory.CreateDirectory(m_directory);
            m_maxCacheSize = maxSize;
            ThreadStart start = new ThreadStart(RunWatcher);
            // The quit event is created before the thread starts because WaitForStop waits on it.
            m_threadQuit = new ManualResetEvent(false);
            watcherThread = GBThread.CreateThread(start, null, "GeoStream Cache Watcher Thread", ThreadPriority.Normal);
            watcherThread.Start();
        }
        #endregion
        #region Background Thread
        private static readonly string GeoStreamThread = "Zennetia.GeoStream.CacheWatcher";
        /// <summary>
        /// This is the background thread.
        /// </summary>
        public void RunWatcher()
        {
            running = true;

            try
            {
                // The named mutex lets only one thread per name run a watcher at a time. Other
                // threads keep polling until they get it or are stopped. The default name is
                // taken from the directory, so caches in other directories are watched as well.
                Mutex exclusive = new Mutex(false, m_named_mutex);

                // TryAcquireMutex returns false only once running has been cleared, and then the
                // thread ends without building a watcher.
                if (TryAcquireMutex(exclusive))
                {
                    try
                    {
                        WaitForStop();
                    }
                    finally
                    {
                        exclusive.ReleaseMutex();
                    }
                }
            }
            catch
            {
                // Any exception, such as one from creating the mutex or building the watcher, ends
                // the thread and clears running.
                running = false;
            }
        }

        protected virtual void WaitForStop()
        {
            // Building the watcher walks the whole directory tree before the wait begins.
            CacheDirectoryWatcher w = new CacheDirectoryWatcher(m_directory, m_maxCacheSize);
            m_threadQuit.WaitOne();
            // Keeps w reachable up to this point, so its FileSystemWatcher and handlers stay alive
            // for the whole wait.
            GC.KeepAlive(w);
            w.Stop();
        }

        protected virtual bool TryAcquireMutex(Mutex waiting)
        {
            bool retval = false;
            // Polls in 10 ms steps so that a cleared running flag is noticed quickly; an abandoned
            // mutex is ignored and the next poll tries again.
            while (!retval && running)
            {
                try
                {
                    if (waiting.WaitOne(10))
                    {
                        retval = true;
                    }
                }
                catch (AbandonedMutexException)
                {
                }
            }
            return retval;
        }
        #endregion
        #endregion
        #endregion
        #region Caching

        /// <summary>
        /// Formats each byte of the SHA-1 digest as uppercase hex. Add and Get both call it, so a
        /// signature always maps to the same file name, and the first two characters of that name
        /// pick the subdirectory.
        /// </summary>
        private static string Hash(string computeThis)
        {
            byte[] hashThis;

            hashThis = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(computeThis));

            StringBuilder hashString = new StringBuilder(hashThis.Length * 2);
            for (int idx = 0; idx < hashThis.Length; idx++)
            {
                hashString.AppendFormat(CultureInfo.CurrentCulture, "{0:X}", hashThis[idx]);
            }

            return hashString.ToString();
        }

        public override void Add(string signature, Image image)
        {
            // A levels value of -1 is forwarded unchanged by the other overload, so each
            // DiskImageCache along the NextCache chain passes the image on.
            Add(signature, image, -1, TimeSpan.FromDays(1000));
        }

        public override void Add(string signature, Image image, int levels, TimeSpan expiry)
        {
            string hashed = Hash(signature);
            string dir = Path.Combine(m_directory, hashed.Substring(0, 2));
            string file = Path.Combine(dir, hashed);
            // When a file already exists for the signature, it is left as it is, and returning
            // here also means the image is not forwarded to NextCache.
            if (File.Exists(file))
            {
                return;
            }
            Directory.CreateDirectory(dir);
            // Locks the Image so that Save does not run while other code holding a lock on the
            // same object is using it.
            lock (image)
            {
                try
                {
                    using (FileStream fs = new FileStream(file, FileMode.Create))
                    {
                        try
                        {
                            image.Save(fs, ImageFormat.Png);
                        }
                        catch (Exception)
                        {
                            // A failed Save removes the file so that Get does not find a partly
                            // written PNG.
                            File.Delete(file);
                        }
                    }
                }
                catch (IOException)
                {
                    // Because we don't lock this file on write, it can't be guaranteed to have succeeded to write
                    // even if no exception is thrown. This is a performance tradeoff, locking access to the file
                    // will slow things down.
                    // As such there will be a race between the following and another thread trying to write... this 
                    // should be OK if we can guarantee that the last writer with the correct data fixes things up.
                    if (!File.Exists(file))
                    {
                        // The IOException is rethrown only when no file exists; if another writer
                        // created the file, this write is treated as done.
                        throw;
                    }
                }
            }
            if (levels != 0 && NextCache != null)
            {
                // Positive levels count down by one per cache: 2 sends 1 to the next cache, which
                // sends 0 onward, and the chain stops there; negative values pass on unchanged.
                NextCache.Add(signature, image, levels > 0 ? levels - 1 : levels, expiry);
            }

        }

        public override Image Get(string signature)
        {
            string hashed = Hash(signature);
            string file = Path.Combine(Path.Combine(m_directory, hashed.Substring(0, 2)), hashed);
            try
            {
                if (File.Exists(file))
                {
                    // Touching the creation time on each hit turns it into a last-use time, which
                    // the watcher sorts by when it maps the directory.
                    File.SetCreationTime(file, DateTime.Now);
                    Image image = null;
                    FileStream stream = null;
                    // FileShare.ReadWrite lets the read go ahead while another thread has the file
                    // open for writing.
                    stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    try
                    {
                        // Bitmap keeps the stream for its lifetime, so the decoded image is copied
                        // before the stream is closed in finally.
                        using (Bitmap decoded = new Bitmap(stream))
                        {
                            image = new Bitmap(decoded);
                        }
                    }
                    catch (ArgumentException)
                    {
                        stream.Close();
                        // A file that Bitmap cannot decode is deleted, and Get then returns null
                        // without asking NextCache.
                        File.Delete(file);
                    }
                    finally
                    {
                        stream.Close();
                    }
                    return image;
                }
            }
            catch (IOException)
            {
            }
            // A plain miss reaches this point, and so does an IOException while reading.
            if (NextCache != null)
            {
                Image image = NextCache.Get(signature);
                if (image != null)
                {
                    // Copies a hit from the next cache to disk; the default levels of Add also
                    // forward it to NextCache again.
                    Add(signature, image);
                }
                return image;
            }
            return null;
        }

        public override void Clear()
        {
            // Only subdirectories are deleted; Add writes every file into one, so any files
            // directly under the root are left.
            string[] dirs = Directory.GetDirectories(m_directory);

            foreach (string dir in dirs)
            {
                Directory.Delete(dir, true);
            }
        }

        #endregion
        public long MaxSize
        {
            get
            {
                return m_maxCacheSize;
            }
            set
            {
                m_maxCacheSize = value;
                // The watcher reads the limit when it is built, so changing it requires stopping
                // the watcher and starting a new one.
                RestartThread();
            }
        }

        private void RestartThread()
        {
            StopWatcherThread();
            // The event is reset only after Join, so the old thread has already seen it set and
            // the new thread will block on it.
            m_threadQuit.Reset();
            watcherThread = GBThread.CreateThread(new ThreadStart(RunWatcher), null, "GeoStream Cache Watcher Thread", ThreadPriority.Normal);
            watcherThread.Start();
        }

        private void StopWatcherThread()
        {
            // Clearing running stops a thread that is still polling for the mutex, and setting the
            // event wakes a thread that holds it; Join then waits for either one to finish.
            running = false;
            m_threadQuit.Set();
            watcherThread.Join();
        }

        protected override void Dispose2(bool disposing)
        {
            // Repeated calls return here, so the thread is stopped at most once.
            if (m_disposed)
            {
                return;
            }
            // The watcher thread is stopped only when disposing is true.
            if (disposing)
            {
                StopWatcherThread();
            }
            m_disposed = true;
            base.Dispose2(disposing);
        }

        /// <summary>
        /// Records one cached file. CompareTo orders entries by creation time, oldest first, for
        /// the Sort in the watcher's constructor.
        /// </summary>
        private class CacheFileEntry : IComparable
        {
            public readonly string FilePath;
            private DateTime m_Created;
            /// <summary>
            /// OnChanged updates Size in place when a tracked file grows or shrinks.
            /// </summary>
            public long Size;

            public CacheFileEntry(string file, DateTime created, long length)
            {
                m_Created = created;
                FilePath = file;
                Size = length;
            }

            public int CompareTo(object obj)
            {
                CacheFileEntry right = (CacheFileEntry)obj;
                return m_Created.CompareTo(right.m_Created);
            }
        }

        private class CacheDirectoryWatcher
        {
            private FileSystemWatcher watcher_;
            /// <summary>
            /// Non-null only while the constructor maps the directory; the handlers check it to
            /// tell mapping apart from normal running.
            /// </summary>
            private ArrayList m_FileCreationTime_;
            /// <summary>
            /// Running byte total of tracked files, compared with SizeLimit after each change.
            /// </summary>
            private long m_DirectorySize_;
            public readonly long SizeLimit;
            public readonly string DirectoryPath;
            /// <summary>
            /// Keyed by file name alone, without the directory, which works because Add names each
            /// file by its full hash. This object is also the lock for all shared state here.
            /// </summary>
            private ExpiringLruDictionary currentContents_ = new ExpiringLruDictionary();


            #region Cleanup Utility
            public CacheDirectoryWatcher(string directoryPath, long sizeLimit)
            {
                DirectoryPath = directoryPath;
                SizeLimit = sizeLimit;
                // Create a new FileSystemWatcher and set its properties.
                watcher_ = new FileSystemWatcher(DirectoryPath);
                // Events are enabled before mapping, so files written during the walk are still
                // recorded into the list through OnChanged.
                watcher_.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.CreationTime;

                // Add event handlers.
                watcher_.Deleted += new FileSystemEventHandler(OnDeleted);
                watcher_.Changed += new FileSystemEventHandler(OnChanged);

                watcher_.IncludeSubdirectories = true;
                // Begin watching.
                watcher_.EnableRaisingEvents = true;

                m_FileCreationTime_ = new ArrayList();
                MapDirectory(DirectoryPath);

                lock (currentContents_)
                {
                    // Sorting by creation time means that entries go into currentContents_ oldest
                    // first.
                    m_FileCreationTime_.Sort();

                    for (int idx = 0; idx < m_FileCreationTime_.Count; idx++)
                    {
                        try
                        {
                            currentContents_.Add(Path.GetFileName(((CacheFileEntry)
                                m_FileCreationTime_[idx]).FilePath), (CacheFileEntry)m_FileCreationTime_[idx]);
                        }
                        catch (ArgumentException)
                        {
                            // When Add throws ArgumentException for an entry, its bytes are taken
                            // back out so that the total counts only tracked entries.
                            m_DirectorySize_ -= ((CacheFileEntry)m_FileCreationTime_[idx]).Size;
                        }
                    }
                    // Clearing the list ends mapping mode; later events update currentContents_
                    // directly.
                    m_FileCreationTime_ = null;
                }
            }

            public void Stop()
            {
                // Events are turned off before disposing, so no new handler calls are raised.
                watcher_.EnableRaisingEvents = false;
                watcher_.Dispose();
            }

            /// <summary>
            /// Recursively adds every file below dir to the list and its length to the total. It
            /// takes the lock for each file because event handlers may run during the walk.
            /// </summary>
            private void MapDirectory(string dir)
            {
                string[] arrFiles = Directory.GetFiles(dir);

                foreach (string filename in arrFiles)
                {
                    FileInfo info = new FileInfo(filename);

                    lock (currentContents_)
                    {
                        m_FileCreationTime_.Add(new CacheFileEntry(filename, info.CreationTime, info.Length));
                        m_DirectorySize_ += info.Length;
                    }
                }

                string[] arrDirectories = Directory.GetDirectories(dir);

                foreach (string directory in arrDirectories)
                {
                    MapDirectory(directory);
                }
            }

            private void OnChanged(object source, FileSystemEventArgs f)
            {
                FileInfo info = new FileInfo(f.FullPath);

                string fileName = Path.GetFileName(f.FullPath);

                // Directory events are ignored; only files count toward the size.
                if ((info.Attributes & FileAttributes.Directory) != 0)
                {
                    return;
                }

                lock (currentContents_)
                {
                    CacheFileEntry dc;
                    // During mapping the file is only appended to the list and trimming is
                    // skipped; the file is sorted into currentContents_ with the rest at the end
                    // of the constructor.
                    if (m_FileCreationTime_ != null)
                    {
                        dc = new CacheFileEntry(f.FullPath, info.CreationTime, info.Length);
                        m_FileCreationTime_.Add(dc);
                        m_DirectorySize_ += info.Length;
                        return;
                    }

                    dc = (CacheFileEntry)currentContents_[fileName];

                    if (dc != null)
                    {
                        // For example, a tracked file recorded at 100 bytes that now has 150
                        // raises the total by 50.
                        m_DirectorySize_ = m_DirectorySize_ - dc.Size + info.Length;
                        dc.Size = info.Length;
                    }
                    else
                    {
                        dc = new CacheFileEntry(f.FullPath, info.CreationTime, info.Length);
                        currentContents_.Add(fileName, dc);

                        m_DirectorySize_ += info.Length;
                    }

                    // Trim the cache here.
                    int maxAttempts = 0;
                    bool failed = false;
                    // Takes entries from RemoveOldest until the total is within SizeLimit. A
                    // deleted file's size leaves the total, and each success resets the failure
                    // count.
                    while (m_DirectorySize_ > SizeLimit && !failed)
                    {
                        CacheFileEntry toDelete = (CacheFileEntry)currentContents_.RemoveOldest();
                        try
                        {
                            File.Delete(toDelete.FilePath);
                            m_DirectorySize_ -= toDelete.Size;
                            maxAttempts = 0;
                        }
                        catch (IOException e)
                        {
                            failed = !LogFailure(e, toDelete, ref maxAttempts);
                        }
                        catch (UnauthorizedAccessException e2)
                        {
                            failed = !LogFailure(e2, toDelete, ref maxAttempts);
                        }
                    }
                }
            }

            /// <summary>
            /// Puts the entry back so that it stays tracked and counts one more consecutive
            /// failure. Counts 1 to 4 return true and allow another try; the fifth returns false,
            /// which ends the trim loop.
            /// </summary>
            private bool LogFailure(Exception e, CacheFileEntry toDelete, ref int maxAttempts)
            {
                currentContents_.Add(Path.GetFileName(toDelete.FilePath), toDelete);
                ++maxAttempts;
                return maxAttempts < 5;
            }

            private void OnDeleted(object source, FileSystemEventArgs f)
            {
                string fileName = Path.GetFileName(f.FullPath);

                lock (currentContents_)
                {
                    // We also need to be aware of events sent while tracking the filesystem.
                    // As such, only process events after the initial tracking has completed
                    if (m_FileCreationTime_ == null)
                    {
                        // A name that is not found in currentContents_ leaves the total unchanged.
                        CacheFileEntry dc = (CacheFileEntry)currentContents_[fileName];
                        if (dc != null)
                        {
                            m_DirectorySize_ -= dc.Size;
                            currentContents_.Remove(fileName);
                        }
                    }
                }
            }
            #endregion
        }
    }
}
