using System;
using System.Threading;

namespace Zalnetec.Library.Controllers
{
    /// <summary>
    /// Stellt einen geplanten Timer zur Verfügung
    /// </summary>
    public class ScheduledTask : IDisposable
    {
        private Timer timer;

        private ScheduledTask()
        {

        }

        /// <summary>
        /// Erstellt einen Timer mit dem Abstand <paramref name="iteration"/> und dem Startpunkt in der Tageszeit im <paramref name="timeOfDay"/>.
        /// </summary>
        /// <param name="timeOfDay">Die Tageszeit, zu der der Timer zum ersten Mal auslöst</param>
        /// <param name="iteration">Das ist das Interval dass der Timer alle Iterationen Schritte das Elapsed-Event feuert...</param>
        public static ScheduledTask Create(TimeSpan timeOfDay, TimeSpan iteration)
        {
            ScheduledTask task = new ScheduledTask();
            // The first tick comes at the next occurrence of timeOfDay, then once per iteration.
            // Both values are cast to int milliseconds, so each must stay below about 24.8 days.
            // The callback runs on a thread-pool thread.
            task.timer = new Timer(TimerCallbackImplementation, task, (int)GetDurationTill(timeOfDay).TotalMilliseconds, (int)iteration.TotalMilliseconds);

            return task;
        }

        private static void TimerCallbackImplementation(object sender)
        {
            (sender as ScheduledTask).OnElapsed();
        }

        /// <summary>
        /// Löst den Event aus wenn der Timer bei ein weiteres mal abgelaufen ist
        /// </summary>
        public event EventHandler Elapsed;
        protected void OnElapsed()
        {
            if (Elapsed != null)
                Elapsed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gibt die gesamten Zeitdauer an bis zu dem Zeitpunkt
        /// </summary>
        /// <param name="timeOfDay">Der Ziel-Zeitpunkt</param>
        public static TimeSpan GetDurationTill(TimeSpan timeOfDay)
        {
            // Uses local time. Example: now 22:00, target 06:00 gives 24h - 22h + 6h = 8h. A
            // target equal to now counts as passed and waits a full day.
            TimeSpan now = DateTime.Now.TimeOfDay;
            if (timeOfDay > now)
                return timeOfDay - now;
            else
                return new TimeSpan(24, 0, 0) - now + timeOfDay;
        }

        public void Dispose()
        {
            // Stops further ticks; Elapsed handlers stay attached.
            timer.Dispose();
        }
    }
}
