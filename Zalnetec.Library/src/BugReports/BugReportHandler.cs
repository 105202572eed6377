/*
 * Builds a BugReport from an exception using the current user, machine, entry assembly name and
 * version and local time, then writes reports as text to the error log. Each step is virtual, so a
 * subclass can change the title, the format or where reports go.
 */
using System;
using System.Reflection;
using Zalnetec.Library.Logging;

namespace Zalnetec.Library.BugReports
{
    public class BugReportHandler
    {
        public virtual void HandleBugReport(BugReport report)
        {
            // Routes through the string overload, so a subclass overriding only that one also gets
            // object reports.
            HandleBugReport(report.ToString());
        }

        public virtual void HandleBugReport(string report)
        {
            this.GetLogger().Error(report.ToString());
        }

        public virtual BugReport CreateBugReport(Exception exception)
        {
            return new BugReport()
            {
                Username = Environment.UserName,
                MachineName = Environment.MachineName,
                Title = "UseCase",
                Time = DateTime.Now,
                Application = Assembly.GetEntryAssembly().GetName().Name,
                ApplicationVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                Exception = exception
            };
        }
    }
}
