/*
 * Builds bug reports by letting the base handler fill the common fields and copying them into a
 * database-aware report. It also sends finished report text through the application's admin
 * service under the current account's customer and user name.
 */
using Zalnetec.Library.BugReports;

namespace zalnetec.awm.BugReports
{

    /// <summary>Verwaltet das Handling von Fehlerberichten. Für Prisatra awm.</summary>
    public class PrisatraBugReportHandler : BugReportHandler
    {

        public override BugReport CreateBugReport(System.Exception exception)
        {
            var report = base.CreateBugReport(exception);
            var prisatraReport = new PrisatraBugReport
            {
                Application = report.Application,
                ApplicationVersion = report.ApplicationVersion,
                Exception = report.Exception,
                MachineName = report.MachineName,
                Time = report.Time,
                Title = report.Title,
                Username = report.Username
            };

            if (Impl.Instance.DatabaseAccess != null)
            {
                // Example: user "u", server "s" and database "d" give "u@s/d". Without database
                // access the Database property stays unset.
                prisatraReport.Database = $"{Impl.Instance.DatabaseAccess.Username}@{Impl.Instance.DatabaseAccess.Server}/{Impl.Instance.DatabaseAccess.Database}";
            }

            return prisatraReport;
        }

        public override void HandleBugReport(string report)
        {
            Impl.Instance.ZalnetecAdmin.SendErrorReport(Impl.Instance.Account.Customer, Impl.Instance.Account.Username, report);
        }
    }
}
