using System;

namespace zalnetec.awm.Data
{
    /// <summary>
    /// Dieser Zeiteitinterwall definiert den Anfangsund Endpunkt der Zeitintervalls für das Ladeevent.
    /// </summary>
    [Serializable]
    public class TimeWindow : IComparable<TimeWindow>
    {
        private DayTime begin;
        private DayTime end;
        
        /// <summary>
        /// Erstellt eine neue Instanz des Typs Zeitwindow.
        /// </summary>
        public TimeWindow()
        {
            // Type keeps the enum's default value here.
            Begin = new DayTime();
            End = new DayTime();
        }

        /// <summary>
        /// Erstellt eine neue Instanz des Typs Zeitwindow mit den gegebenen Minuten
        /// </summary>
        public TimeWindow(int beginMinutes, int endMinutes, TimeWindowType type)
        {
            this.begin = new DayTime(beginMinutes);
            this.end = new DayTime(endMinutes);
            this.type = type;
        }

        /// <summary>
        /// Kopiert das Zeitfenster
        /// </summary>
        public TimeWindow(TimeWindow timeWindow)
        {
            this.Begin = timeWindow.Begin;
            this.End = timeWindow.End;
            this.Type = timeWindow.Type;
        }

        /// <summary>
        /// Gibt den Beginn der Ladezeiten an.
        /// </summary>
        public DayTime Begin
        {
            get { return begin; }
            set { begin = value; }
        }

        /// <summary>
        /// Gibt das Ende des Ladezeitenzeitraums an.
        /// </summary>
        public DayTime End
        {
            get { return end; }
            set { end = value; }
        }

        /// <summary>
        /// Gibt an ob der Zeitraum ein Ausschluss oder ein einschluss Zeitraum ist.
        /// </summary>
        public TimeWindowType Type
        {
            get { return type; }
            set { type = value; }
        }

        private TimeWindowType type;

        /// <summary>
        /// Holt die Minutendifferenz von Beginn und Ende
        /// </summary>
        public double TotalMinutes()
        {
            // The result is negative when End lies before Begin. For example, 480 to 600 gives
            // 120, and 1380 to 60 gives -1320.
            return End.TotalMinutes - Begin.TotalMinutes;
        }


        /// <summary>
        /// Validiert das Zeitfenster
        /// </summary>
        public void Validate()
        {
            // Only checks that Begin and End are present, so a window whose End precedes Begin
            // still passes.
            if (Begin == null)
                throw new Zalnetec.Library.ValidationException("Es wurde kein Beginn für das Zeitfenster angegeben", "Begin");

            if (End == null)
                throw new Zalnetec.Library.ValidationException("Es wurde kein Ende für das Zeitfenster angegeben", "End");
        }


        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Begin.ToString(), '⇒', End.ToString());
        }

        /// <summary>
        /// Orders by Begin alone. Windows with equal Begin compare as 0 even if their End differs,
        /// although Equals tells them apart. A null other throws.
        /// </summary>
        public int CompareTo(TimeWindow other)
        {
            if (this.Begin.TotalMinutes < other.Begin.TotalMinutes)
                return -1;
            else if (this.Begin.TotalMinutes > other.Begin.TotalMinutes)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Compares Begin and End only and ignores Type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TimeWindow))
                return false;
            return (obj as TimeWindow).Begin.Equals(this.Begin) && (obj as TimeWindow).End.Equals(this.End);
        }
    }
}
