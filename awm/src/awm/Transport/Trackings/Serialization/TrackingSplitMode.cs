/*
 * Tracking split options, numbered 0 to 5. TakeAll is 0 and so the default.
 */
using zalnetec.awm.Waste.Management;
using System.Security.RightsManagement;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public enum TrackingSplitMode
    {
        TakeAll = 0,
        TakeMainDateOnly = 1,
        TakeOldestOnly = 2,
        TakeNewestOnly = 3,
        SplitAndImportAll = 4,
        SplitAndSearchMatches = 5
    }
}
