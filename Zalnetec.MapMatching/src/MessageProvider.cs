/*
 * Base for classes that report work through four events: messages, progress, abort and finish.
 * Each raiser calls handlers on the calling thread, or queues one ThreadPool work item per raise
 * when constructed with asynchronously true. In that case handlers run on other threads with no
 * order kept between raises. OnMessageAnnounced and the two-argument OnProgressChanged drop a
 * value equal to the last one delivered. The Forward methods match the handler signature, so a
 * derived class can relay another provider's events by subscribing them.
 */
using System;
using System.Threading;
using Zalnetec.MapMatching.Domain;

namespace Zalnetec.MapMatching
{
    public abstract class MessageProvider
    {
        private bool asynchronously = false;
        private string previousMessage = string.Empty;
        private int previousProgress = -1;

        public MessageProvider(bool asynchronously = false)
        {
            this.asynchronously = asynchronously;
        }

        public event DataEventHandler<string> MessageAnnounced;
        protected virtual void OnMessageAnnounced(string message)
        {
            // The comparison is with the last message delivered. previousMessage is updated only
            // when a handler was attached, so a message raised with no subscribers is not
            // remembered.
            if (message == previousMessage)
            {
                return;
            }

            if (MessageAnnounced != null)
            {
                if (asynchronously)
                {
                    MessageProvider sender = this;
                    // The handler delegate is read when the work item is queued, not when it runs.
                    DataEventHandler<string> handler = MessageAnnounced;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, message));
                }
                else
                {
                    MessageAnnounced(this, message);
                }
                previousMessage = message;
            }
        }

        protected void ForwardMessageAnnounced(object sender, string args)
        {
            OnMessageAnnounced(args);
        }

        /// <summary>
        /// string.Format throws FormatException when the format string does not match the values.
        /// </summary>
        protected virtual void OnMessageAnnounced(string format, params object[] values)
        {
            OnMessageAnnounced(string.Format(format, values));
        }

        public event DataEventHandler<int> ProgressChanged;
        /// <summary>
        /// Raises every value with no duplicate check and leaves previousProgress unchanged.
        /// </summary>
        protected void OnProgressChanged(int percent)
        {
            if (ProgressChanged != null)
            {
                if (asynchronously)
                {
                    MessageProvider sender = this;
                    DataEventHandler<int> handler = ProgressChanged;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, percent));
                }
                else
                {
                    ProgressChanged(this, percent);
                }
            }
        }

        protected void OnProgressChanged(int current, int total)
        {
            int newProgress = GetProgress(current, total);
            // previousProgress starts at -1, so the first computed value, 0 included, is raised
            // when a handler is attached.
            if (newProgress == previousProgress)
            {
                return;
            }
            if (ProgressChanged != null)
            {
                if (asynchronously)
                {
                    MessageProvider sender = this;
                    DataEventHandler<int> handler = ProgressChanged;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, newProgress));
                }
                else
                {
                    ProgressChanged(this, newProgress);
                }
                previousProgress = newProgress;
            }
        }

        public static int GetProgress(int current, int total)
        {
            // Truncates toward zero: current 3 of total 8 gives 0.375 × 100 = 37.5, returned as
            // 37. The division is done in double, so a total of zero raises no
            // DivideByZeroException.
            return (int)(1.0 * current / total * 100);
        }

        protected void ForwardProgressChanged(object sender, int args)
        {
            // Relays through the one-argument overload, so relayed progress skips the duplicate
            // check.
            OnProgressChanged(args);
        }

        public event DataEventHandler<Exception> Aborted;
        /// <summary>
        /// Abort and finish events carry no duplicate check.
        /// </summary>
        protected void OnAborted(Exception ex)
        {
            if (Aborted != null)
            {
                if (asynchronously)
                {
                    MessageProvider sender = this;
                    DataEventHandler<Exception> handler = Aborted;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, ex));
                }
                else
                {
                    Aborted(this, ex);
                }
            }
        }

        public event DataEventHandler<string> Finished;
        protected void OnFinished(string message)
        {
            if (Finished != null)
            {
                if (asynchronously)
                {
                    MessageProvider sender = this;
                    DataEventHandler<string> handler = Finished;
                    ThreadPool.QueueUserWorkItem(_ => handler(sender, message));
                }
                else
                {
                    Finished(this, message);
                }
            }
        }

        protected void OnFinished(string format, params object[] values)
        {
            OnFinished(string.Format(format, values));
        }
    }
}
