using System;
using System.Threading;

namespace Zalnetec.Library.Controllers
{
    /// <summary>
    /// Definiert eine Generelle Schnittstelle um Benachritigungen, Abbruch-Events, Completions und Änderungsprozentinformationen nach außen hin zu melden.
    /// </summary>
    public abstract class Verbose
    {
        /// <summary>
        /// When true, every event is raised on a thread-pool thread. Handlers may then run in any
        /// order and at the same time as the caller.
        /// </summary>
        private bool asynchronously;
        public Verbose(bool asynchronously = false)
        {
            this.asynchronously = asynchronously;
        }

        /// <summary>
        /// Wird ausgelöst wenn der UseCase eine Meldung zutage legen will
        /// </summary>
        public event DataEventHandler<string> MessageAnnounced;
        private string previousMessage = "";
        protected virtual void OnMessageAnnounced(string message)
        {
            // A message equal to previousMessage is dropped.
            if (message == previousMessage)
                return;

            if (MessageAnnounced != null)
            {
                if (asynchronously)
                {
                    Verbose sender = this;
                    DataEventHandler<string> handler = MessageAnnounced;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, message));
                }
                else
                    MessageAnnounced(this, message);
            }
        }

        /// <summary>
        /// Has the handler signature, so a nested Verbose can be chained with
        /// child.MessageAnnounced += ForwardMessageAnnounced.
        /// </summary>
        protected void ForwardMessageAnnounced(object sender, string args)
        {
            OnMessageAnnounced(args);
        }

        protected virtual void OnMessageAnnounced(string format, params object[] values)
        {
            // format follows string.Format rules; a placeholder index beyond values throws
            // FormatException.
            OnMessageAnnounced(string.Format(format, values));
        }

        /// <summary>
        /// Wird ausgelöst wenn der Fortschritt des UseCases sich geändert hatte (Schritt: 1%)
        /// </summary>
        public event DataEventHandler<int> ProgressChanged;
        /// <summary>
        /// Starts at -1 so that the first computed progress, 0% included, is always raised.
        /// </summary>
        private int previousProgress = -1;

        /// <summary>
        /// .Schreibt in den <see cref="ProgressChanged"/> Event den neuen Fortschritt
        /// </summary>
        /// <param name="percent">Die Prozentzahl</param>
        protected void OnProgressChanged(int percent)
        {
            // Raises every value and never updates previousProgress, so the throttled overload is
            // not affected.
            if (ProgressChanged != null)
            {
                if (asynchronously)
                {
                    Verbose sender = this;
                    DataEventHandler<int> handler = ProgressChanged;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, percent));
                }
                else
                    ProgressChanged(this, percent);
            }
        }

        /// <summary>
        /// .Schreibt in den <see cref="ProgressChanged"/> Event den neuen Fortschritt (Aktuell/Total)
        /// </summary>
        /// <param name="current">Die aktuelle Verarbeitungsstufe</param>
        /// <param name="total">Das Ende der Verarbeitung</param>
        /// <param name="onlyRaiseWhenPercentageChanged">[OPTIONAL] - Standard: true - Der Prozentzähler wird nur hochgezählt wenn sich prozentweise etwas verändert hat</param>
        protected void OnProgressChanged(int current, int total, bool onlyRaiseWhenPercentageChanged = true)
        {
            // Example: 37 of 120 gives 30.83, which becomes 30.
            int newProgress = GetProgress(current, total);

            // With throttling on, a value equal to the last raised percentage is skipped.
            if (newProgress == previousProgress && onlyRaiseWhenPercentageChanged)
                return;

            if (ProgressChanged != null)
            {
                if (asynchronously)
                {
                    Verbose sender = this;
                    DataEventHandler<int> handler = ProgressChanged;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, newProgress));
                }
                else
                    ProgressChanged(this, newProgress);
                // Updated only when a handler was raised, so values computed while no handler is
                // attached are not remembered.
                previousProgress = newProgress;
            }
        }

        /// <summary>
        /// Rechnet aus, wie viel Prozent das aktuelle von dem Ganzen ausmacht
        /// </summary>
        /// <param name="current">Das aktuelle</param>
        /// <param name="total">Das Ganze</param>
        /// <returns>Der Prozentsatz 0 bis 100</returns>
        public static int GetProgress(int current, int total)
        {
            // Truncates toward zero. total must be above zero, and current above total gives more
            // than 100.
            return (int)((double)current / total * 100);
        }

        /// <summary>
        /// Lets a nested Verbose forward progress with child.ProgressChanged +=
        /// ForwardProgressChanged.
        /// </summary>
        protected void ForwardProgressChanged(object sender, int args)
        {
            OnProgressChanged(args);
        }

        /// <summary>
        /// Wird ausgelöst wenn der UseCase abgebrochen wird
        /// </summary>
        public event DataEventHandler<Exception> Aborted;
        protected void OnAborted(Exception ex)
        {
            if (Aborted != null)
            {
                if (asynchronously)
                {
                    Verbose sender = this;
                    DataEventHandler<Exception> handler = Aborted;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, ex));
                }
                else
                    Aborted(this, ex);
            }
        }

        /// <summary>
        /// Wird ausgelöst wenn der UseCase fertig ist
        /// </summary>
        public event DataEventHandler<string> Finished;
        protected void OnFinished(string message)
        {
            if (Finished != null)
            {
                if (asynchronously)
                {
                    Verbose sender = this;
                    DataEventHandler<string> handler = Finished;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, message));
                }
                else
                    Finished(this, message);
            }
        }

        protected void OnFinished(string format, params object[] values)
        {
            OnFinished(string.Format(format, values));
        }
    }
}
