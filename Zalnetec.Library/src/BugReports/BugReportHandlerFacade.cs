/*
 * Holds one process-wide BugReportHandler, a plain one by default, which callers can swap for a
 * subclass.
 */
namespace Zalnetec.Library.BugReports
{
    public static class BugReportHandlerFacade
    {
        static BugReportHandlerFacade()
        {
            BugReportHandler = new BugReportHandler();
        }

        public static BugReportHandler BugReportHandler { get; set; }
    }
}
