using System;
using System.Collections.Generic;
using System.Threading;
using NativeInterop;
using Zennetia.SyraLor.Diagnostics;

namespace Zennetia.SyraLor.Navigation.Announcements
{
    /// <summary>
    /// Speaks navigation instructions. Announcements are queued as play items and played one after
    /// the other on the announcer's own thread, so navigation never waits for the sound.
    /// </summary>
    public abstract class Announcer : IAnnouncer
    {
        /// <summary>Distance in metres from which an instruction is told as an upcoming one.</summary>
        internal const int UpcomingThreshold = 1000;

        /// <summary>An announcement waiting to be played.</summary>
        public class PlayItem
        {
            internal LazyString Text = LazyString.Empty;

            /// <summary>Folder of the sound files; empty for the announcer's own.</summary>
            public string PlayPath = string.Empty;

            /// <summary>Set while the item waits in the queue.</summary>
            public bool Scheduled { get; internal set; }

            public override string ToString()
            {
                return Text.ToString();
            }
        }

        /// <summary>Raised when a sound of an item begins and ends (item, sound name).</summary>
        public event Action<PlayItem, string> BeginSound;
        public event Action<PlayItem, string> EndSound;

        private readonly Queue<PlayItem> queue = new Queue<PlayItem>();
        private readonly Thread thread;
        private readonly bool printFiles;
        private bool disposed;
        private bool playing;

        protected Announcer(string threadName, bool printFiles)
        {
            this.printFiles = printFiles;
            BellEnabled = true;
            Units = UnitSystem.Metric;
            thread = new Thread(Run) { Name = threadName, IsBackground = true };
            thread.Start();
        }

        /// <summary>The phrases announcements are built from.</summary>
        internal AnnouncerBase AnnouncementSet { get; set; }

        public UnitSystem Units { get; set; }

        public bool BellEnabled { get; set; }

        public abstract ushort Volume { get; set; }

        /// <summary>True while an announcement waits or plays.</summary>
        public bool IsAnnouncementScheduled
        {
            get
            {
                lock (queue)
                    return playing || queue.Count > 0;
            }
        }

        /// <summary>Plays one item; called on the announcer's thread.</summary>
        protected abstract void PlaySyncImpl(PlayItem item);

        public virtual void Bell()
        {
            Play(new PlayItem { Text = AnnouncementSet.GetPrefixText() });
        }

        public virtual void Click()
        {
            Play(new PlayItem { Text = AnnouncementSet.GetSuffixText() });
        }

        public void SayMovement(NavigationEvent firstEvent, NavigationEvent secondEvent)
        {
            SayMovement(firstEvent, secondEvent, false);
        }

        /// <summary>
        /// Announces a movement, and the one after it when there is one. Unless forced, nothing is
        /// said while another announcement is still waiting.
        /// </summary>
        public void SayMovement(NavigationEvent firstEvent, NavigationEvent secondEvent, bool force)
        {
            if (firstEvent == null || (!force && IsAnnouncementScheduled))
                return;
            PlayItem item = secondEvent == null
                ? AnnouncementSet.CreatePlayItemFromText(firstEvent, true, UpcomingThreshold, Units)
                : AnnouncementSet.CreatePlayItem(firstEvent, true, secondEvent, false, UpcomingThreshold, Units);
            Play(item);
        }

        public void SayArrival(NavigationEvent arrivalEvent)
        {
            if (arrivalEvent == null)
                return;
            Play(AnnouncementSet.CreatePlayItemFromText(arrivalEvent, false, UpcomingThreshold, Units));
        }

        /// <summary>Queues an item to be played.</summary>
        public void Play(PlayItem item)
        {
            if (item == null || disposed)
                return;
            lock (queue)
            {
                item.Scheduled = true;
                queue.Enqueue(item);
                Monitor.Pulse(queue);
            }
        }

        protected void RaiseBeginSound(PlayItem item, string sound)
        {
            if (printFiles)
                Log.Debug("Announcer begins {0}", sound);
            Action<PlayItem, string> handler = BeginSound;
            if (handler != null)
                handler(item, sound);
        }

        protected void RaiseEndSound(PlayItem item, string sound)
        {
            Action<PlayItem, string> handler = EndSound;
            if (handler != null)
                handler(item, sound);
        }

        private void Run()
        {
            while (true)
            {
                PlayItem item;
                lock (queue)
                {
                    playing = false;
                    while (queue.Count == 0 && !disposed)
                        Monitor.Wait(queue);
                    if (disposed)
                        return;
                    item = queue.Dequeue();
                    playing = true;
                }
                try
                {
                    PlaySyncImpl(item);
                }
                catch (Exception e)
                {
                    Log.Warn("Announcement failed: {0}", e.Message);
                }
                finally
                {
                    lock (item)
                        item.Scheduled = false;
                }
            }
        }

        public void Dispose()
        {
            lock (queue)
            {
                disposed = true;
                queue.Clear();
                Monitor.PulseAll(queue);
            }
        }
    }
}
