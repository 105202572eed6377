/*
 * Extends the base bug report with database identification, appending it as one line after the
 * base report's own text so handlers receive a single combined string.
 */
using System.Text;
using Zalnetec.Library.BugReports;

namespace zalnetec.awm.BugReports
{

    /// <summary>Ein Fehlerbericht für Prisatra awm.</summary>
    public class PrisatraBugReport : BugReport
    {

        #region -  auto properties  -
        public string Database { get; set; }
        public string DatabaseVersion { get; set; }
        #endregion


        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(base.ToString());
            // With both properties null, C# concatenation still yields a line containing only "/".
            sb.AppendLine(Database + "/" + DatabaseVersion);


            return sb.ToString();
        }
    }
}
