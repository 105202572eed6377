using Zalnetec.Library.Data.Layers;
using System;

namespace zalnetec.awm.Transport.Trackings
{
    /// <summary>
    /// One entry of a tracking's log: who did what and when.
    /// </summary>
    public class TrackingLogMessage : LayerObject
    {
        Tracking tracking;
        DateTime time;
        string userAccount;
        string message;

        public TrackingLogMessage()
        {
        }

        public TrackingLogMessage(Tracking tracking, DateTime time, string userAccount, string message)
        {
            this.tracking = tracking;
            this.time = time;
            this.userAccount = userAccount;
            this.message = message;
        }

        public Tracking Tracking { get => tracking; set { SetDirty(tracking, value); tracking = value; OnPropertyChanged(); } }

        public DateTime Time { get => time; set { SetDirty(time, value); time = value; OnPropertyChanged(); } }

        public string UserAccount { get => userAccount; set { SetDirty(userAccount, value); userAccount = value; OnPropertyChanged(); } }

        public string Message { get => message; set { SetDirty(message, value); message = value; OnPropertyChanged(); } }

        public override string ToString()
        {
            return $"{Time:g} {UserAccount}: {Message}";
        }
    }
}
