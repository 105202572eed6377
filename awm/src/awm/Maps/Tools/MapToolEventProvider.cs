/*
 * Provides the events a map tool uses to report back: text messages, errors, completion with an
 * optional result, and requests to redraw the map. Each raiser checks for subscribers first, so
 * raising an event with none attached does nothing.
 */
using Zalnetec.Library.Controllers;
using System;

namespace zalnetec.awm.Maps.Tools
{
    public abstract class MapToolEventProvider
    {
        public event DataEventHandler<string> Message;

        public void OnMessage(string message)
        {
            if (Message != null)
                Message(this, message);
        }

        protected void OnMessage(string format, params object[] values)
        {
            // string.Format throws if the format refers to more values than are given.
            OnMessage(string.Format(format, values));
        }

        public event DataEventHandler<Exception> Error;

        protected void OnError(Exception ex)
        {
            if (Error != null)
                Error(this, ex);
        }

        protected void OnError(string message)
        {
            // Plain messages are wrapped in an Exception so that Error subscribers handle only one
            // type.
            OnError(new Exception(message));
        }

        protected void OnError(string format, params object[] values)
        {
            OnError(new Exception(string.Format(format, values)));
        }

        public event DataEventHandler<object> Finished;

        protected void OnFinished(object o)
        {
            if (Finished != null)
                Finished(this, o);
        }

        protected void OnFinished()
        {
            // Completion without a result passes null.
            OnFinished(null);
        }

        public event Action UpdateMap;

        protected void OnUpdateMap()
        {
            if (UpdateMap != null)
                UpdateMap();
        }
    }
}
