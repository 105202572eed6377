/*
 * Holds one failure report and renders it as text: user@machine, application/version, a blank
 * line, title and time, another blank line, the log if any, then the exception's full details.
 */
using System;
using System.Text;
using Zalnetec.Library.Extensions;

namespace Zalnetec.Library.BugReports
{
    public class BugReport
    {
        public string Username { get; set; }
        public string MachineName { get; set; }
        public string Application { get; set; }
        public string ApplicationVersion { get; set; }
        public DateTime Time { get; set; }
        public string Title { get; set; }
        public Exception Exception { get; set; }
        public string Log { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Username + "@" + MachineName);
            sb.AppendLine(Application + "/" + ApplicationVersion);
            sb.AppendLine();
            sb.AppendLine(Title);
            // Day.month.year and 24-hour time, to the second.
            sb.AppendLine(Time.ToString("dd.MM.yyyy HH:mm:ss"));
            sb.AppendLine();

            // A null or empty log adds no line at all.
            if (!String.IsNullOrEmpty(Log))
            {
                sb.AppendLine(Log);
            }

            sb.AppendLine(Exception.GetFullExceptionDetails());

            return sb.ToString();
        }
    }
}
