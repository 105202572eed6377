using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Creation information for drilldown-based geocoding
    /// </summary>
    [Unobfuscated]
    internal static class DrillDownGeocoderSchema
    {
        #region dataInfo
        /// <summary>
        /// Insert the current SVN revision stamp
        /// </summary>
        internal static readonly string InsertRevisionData = "INSERT INTO datainfo (name,value) VALUES ('Revision','$Revision: 16901 $')";
        /// <summary>
        /// The SVN constant itself
        /// </summary>
        internal static readonly string RevisionString = "$Revision: 16901 $";
        #endregion

        /// <summary>
        /// Creates a datainfo table
        /// </summary>
        internal static readonly string CreateDataInfoTable = "CREATE TABLE datainfo (name TEXT, value TEXT)"; 

        /// <summary>
        /// Creates a regioninfo table
        /// </summary>
        internal static readonly string CreateRegionInfoTable = "CREATE TABLE IF NOT EXISTS regioninfo (id INTEGER PRIMARY KEY, name TEXT, regiontype INTEGER, displayname TEXT)";

        /// <summary>
        /// Creates a regionlevelinfo table
        /// </summary>
        internal static readonly string CreateRegionLevelTable = "CREATE TABLE IF NOT EXISTS regionlevelinfo (id INTEGER PRIMARY KEY|$ ,region# INTEGER||$ ,subregion# INTEGER|)";

        /// <summary>
        /// Creates a boundingboxes table
        /// </summary>
        internal static readonly string CreateBoundingBoxTable = "CREATE TABLE IF NOT EXISTS boundingboxes (regionid INTEGER, latlon1 INTEGER, latlon2 INTEGER)";

        /// <summary>
        /// Creates a rlidtofakezip table
        /// </summary>
        internal static readonly string CreateRLToFakeZipTable = "CREATE TABLE IF NOT EXISTS rlidtofakezip (fakezip INTEGER PRIMARY KEY, rlid INTEGER)";

        /// <summary>
        /// Creates a rlidnearbyfakezip table
        /// </summary>
        internal static readonly string CreateRLNeighbouringFakeZipTable = "CREATE TABLE IF NOT EXISTS rlidnearbyfakezip (rlid INTEGER, fakezip INTEGER)";

        /// <summary>
        /// Creates a pclocations table
        /// </summary>
        internal static readonly string CreatePostcodeLocations = "CREATE TABLE IF NOT EXISTS pclocations (prefix TEXT, location INTEGER)";

        /// <summary>
        /// Creates a pctofakezip table
        /// </summary>
        internal static readonly string CreatePCFakeZipTable = "CREATE TABLE IF NOT EXISTS pctofakezip (fakezip INTEGER PRIMARY KEY, prefix TEXT)";

        /// <summary>
        /// Inserts into a datainfo table
        /// </summary>
        internal static readonly string InsertData = "INSERT INTO datainfo (name,value) VALUES (@name,@value)";

        /// <summary>
        /// Selects from a datainfo table
        /// </summary>
        internal static readonly string SelectData = "SELECT value FROM datainfo WHERE name = @name";

        /// <summary>
        /// Inserts into a regioninfo table
        /// </summary>
        internal static readonly string InsertRegionInfo = "INSERT INTO regioninfo (id, name, regiontype, displayname) VALUES (@id,@name,@regiontype,@displayname)";

        /// <summary>
        /// Selects 'id' from regioninfo table
        /// </summary>
        internal static readonly string SelectIDFromRegionInfo = "SELECT id FROM regioninfo WHERE name = @name";

        /// <summary>
        /// Inserts into a regionlevelinfo table
        /// </summary>
        internal static readonly string InsertRegionLevelInfo = "INSERT INTO regionlevelinfo (id, region0|$, region#||$, subregion#|) VALUES (@id, @region0|$,@region#||$,@subregion#|)";

        /// <summary>
        /// Selects 'id' from regionlevelinfo table by the rest of the fields
        /// </summary>
        internal static readonly string SelectIDFromRegionLevelInfo = "SELECT id FROM regionlevelinfo WHERE |$region# = @region#| |$AND region# = @region# | |$AND subregion# = @subregion# | ";

        /// <summary>
        /// Indexes the regionlevelinfo table
        /// </summary>
        internal static readonly string IndexRegionLevelInfo = "CREATE INDEX idx_regionlevelinfo ON regionlevelinfo (|$region#||$, region#||$, subregion#|)";

        /// <summary>
        /// Returns info from the regionlevelinfo table by the 'id'
        /// </summary>
        internal static readonly string SelectRegionLevelInfoByRegion = "SELECT region0|$, region#| FROM regionlevelinfo WHERE |$region#| = @id |$AND region# = @state|";

        /// <summary>
        /// Returns info from the regioninfo table by the 'region#' / 'id' field
        /// </summary>
        internal static readonly string SelectRegionInfoFromRegionLevelID = "SELECT DISTINCT ri.id, ri.regiontype, ri.name FROM regioninfo AS ri INNER JOIN regionlevelinfo AS rli ON |$rli.region#| = ri.id WHERE ri.regiontype = @regiontype |$ AND rli.region# = @region#| ORDER BY ri.name";

        /// <summary>
        /// Returns info from the regioninfo table by the 'region#' / 'id' field
        /// </summary>
        internal static readonly string SelectRegionInfoFromRegionLevelIDDisplayName = "SELECT DISTINCT ri.id, ri.regiontype, ri.displayname FROM regioninfo AS ri INNER JOIN regionlevelinfo AS rli ON |$rli.region#| = ri.id WHERE ri.regiontype = @regiontype |$ AND rli.region# = @region#| ORDER BY ri.name";

        /// <summary>
        /// Returns info from the regioninfo table by the 'id'
        /// </summary>
        /// <remarks>
        /// <para>
        /// The '@rid' field is indexed
        /// </para>
        /// </remarks>
        internal static readonly string SelectRegionNameAndTypeFromID = "SELECT name,regiontype FROM regioninfo WHERE id = @rid";

        /// <summary>
        /// Returns all rows from the regioninfo table
        /// </summary>
        internal static readonly string SelectAllRegionIDs = "SELECT id FROM regioninfo";

        /// <summary>
        /// Returns info from regioninfo by the specified name (to be not-<b>less</b> than),
        /// and second name (to be <b>less</b> than), given valid region levels
        /// </summary>
        internal static readonly string SelectRegionInfoByRegionLevelAndSearch = "SELECT DISTINCT ri.id, ri.regiontype, ri.name|$, rli.region#| FROM regionlevelinfo rli CROSS JOIN regioninfo ri WHERE ri.name >= @rname AND ri.name < @rname2 |$ AND rli.region# = @region#| AND |$rli.region#| = ri.id";

        /// <summary>
        /// Returns info from the regioninfo table by the 'id'
        /// </summary>
        /// <remarks>
        /// <para>
        /// The '@rid' field is indexed
        /// </para>
        /// </remarks>
        internal static readonly string SelectRegionInfoByID = " SELECT ri.id, ri.regiontype, ri.name FROM regioninfo ri WHERE ri.id = @rid";

        /// <summary>
        /// Returns info from the regioninfo table by the 'id'
        /// </summary>
        /// <remarks>
        /// <para>
        /// The '@rid' field is indexed
        /// </para>
        /// </remarks>
        internal static readonly string SelectRegionInfoByIDWithDisplayname = " SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri WHERE ri.id = @rid";

        /// <summary>
        /// Returns info from regioninfo by the specified name (to be not-<b>less</b> than),
        /// and second name (to be <b>less</b> than), given valid region levels
        /// </summary>
        internal static readonly string SelectRegionInfoByRegionLevelAndSearchDisplayName = "SELECT DISTINCT ri.id, ri.regiontype, ri.displayname|$, rli.region#| FROM regionlevelinfo rli CROSS JOIN regioninfo ri WHERE ri.name >= @rname AND ri.name < @rname2 |$ AND rli.region# = @region#| AND |$rli.region#| = ri.id";

        /// <summary>
        /// Returns info from the regioninfo table corresponding to the specified name
        /// </summary>
        internal static readonly string SelectRegionDisplayNameByName = "SELECT DISTINCT displayname FROM regioninfo WHERE name = @rname";

        /// <summary>
        /// Inserts into the boundingboxes table
        /// </summary>
        internal static readonly string InsertBoundingBox = "INSERT INTO boundingboxes (regionid, latlon1, latlon2) VALUES (@rid,@latlon1,@latlon2)";

        /// <summary>
        /// Indexes the boundingboxes table
        /// </summary>
        internal static readonly string IndexBoundingBoxes = "CREATE INDEX idx_boundingboxes ON boundingboxes(regionid)";

        /// <summary>
        /// Selects from the boundingboxes table for the specified region
        /// </summary>
        internal static readonly string SelectRegionLocation = "SELECT latlon1, latlon2 FROM boundingboxes WHERE regionid = @rid";

        /// <summary>
        /// Inserts info into the pclocations table
        /// </summary>
        internal static readonly string InsertPostcodeLocation = "INSERT INTO pclocations (prefix, location) VALUES (@prefix,@location)";

        /// <summary>
        /// Selects 'location' from the pclocations table
        /// </summary>
        internal static readonly string SelectLocationFromPostcode = "SELECT pcl.location FROM pclocations pcl WHERE pcl.prefix = @prefix";

        /// <summary>
        /// Inserts into the rlidtofakezip table
        /// </summary>
        internal static readonly string InsertRLIDAndFakeZip = "INSERT INTO rlidtofakezip (fakezip, rlid) VALUES (@fakezip,@rlid) ";

        /// <summary>
        /// Inserts into the rlidnearbyfakezip table
        /// </summary>
        internal static readonly string InsertRLNeighbouringFakeZip = "INSERT INTO rlidnearbyfakezip (rlid, fakezip) VALUES (@rlid,@fakezip) ";


        /// <summary>
        /// Inserts into the pctofakezip table
        /// </summary>
        internal static readonly string InsertPCFakeZip = "INSERT INTO pctofakezip (fakezip, prefix) VALUES (@fakezip,@prefix) ";

        /// <summary>
        /// Indexes the prefixes in the pctofakezip table
        /// </summary>
        internal static readonly string IndexPrefixesOnFakeZips = "CREATE INDEX idx_fakezipprefix ON pctofakezip (prefix)";

        /// <summary>
        /// Indexes the rlids in the rlidtofakezip table
        /// </summary>
        internal static readonly string IndexRLIDOnFakeZips = "CREATE INDEX idx_fakeziprlid ON rlidtofakezip (rlid)";

        /// <summary>
        /// Indexes the rlids in the rlidnearbyfakezip table
        /// </summary>
        internal static readonly string IndexRLIDOnNeighbouringFakeZips = "CREATE INDEX idx_neighbouringfakeziprlid ON rlidnearbyfakezip (rlid)";

        /// <summary>
        /// Selects 'fakezip' from the pctofakezip table for the specified prefix
        /// </summary>
        internal static readonly string SelectFakeZipsFromPostcode = "SELECT fakezip FROM pctofakezip WHERE prefix = @prefix";

        /// <summary>
        /// Selects 'fakezip' from the rlidtofakezip table for the specified 'id' field from the regionlevelinfo
        /// </summary>
        internal static readonly string SelectFakeZipsFromRLID = "SELECT fakezip FROM rlidtofakezip WHERE rlid = @rlid ";

        /// <summary>
        /// Selects 'fakezip' from the rlidnearbyfakezip table for the specified 'id' field from the regionlevelinfo
        /// </summary>
        internal static readonly string SelectNeighbouringFakeZipsFromRLID = "SELECT fakezip FROM rlidnearbyfakezip WHERE rlid = @rlid";

        /// <summary>
        /// Finds the number of postcodes with the specified prefix
        /// </summary>
        internal static readonly string CountPostcodes = "SELECT COUNT(fakezip) FROM pctofakezip WHERE prefix = @prefix LIMIT 1";

        /// <summary>
        /// Returns the original sql used to create regioninfo
        /// </summary>
        internal static readonly string GetRegionInfoSQL = "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = 'regioninfo'";

        /// <summary>
        /// Returns the explain output for the specified query
        /// </summary>
        internal static readonly string ExplainQuery = "EXPLAIN @query";

        /// <summary>
        /// Compacts the database
        /// </summary>
        internal static readonly string Vacuum = "VACUUM";

        /// <summary>
        /// Returns the fakezips listed as nearby for a region's hierarchy row, minus those mapped
        /// directly to that same row. Both subqueries are scalar, so SQLite compares against only
        /// the first regionlevelinfo row the inner select finds. If no row matches, the subquery
        /// yields NULL, and "rlid = NULL" then matches nothing, so the result is empty. If the
        /// region has no direct fakezips, the NOT IN list is empty and every nearby fakezip is
        /// kept. The |$region#| segment has to expand to the same column in both subqueries, or the
        /// exclusion refers to a different row than the selection.
        /// </summary>
        internal static readonly string SelectNeighbouringFakezipFromRegion =
"SELECT DISTINCT rf.fakezip FROM rlidnearbyfakezip rf  WHERE rf.rlid = (select id from regionlevelinfo rl where |$region#| = @id) and rf.fakezip not in (SELECT rff.fakezip FROM rlidtofakezip rff WHERE rff.rlid = (select id from regionlevelinfo rl where |$region#| = @id))";
        /// <summary>
        /// Unlike the region variant, this one joins instead of using a scalar subquery, so every
        /// regionlevelinfo row for the subregion contributes. Nothing is excluded here: fakezips
        /// also mapped directly to the subregion stay in the result. DISTINCT removes repeats that
        /// come from several matching rows.
        /// </summary>
        internal static readonly string SelectNeighbouringFakezipFromSubregion =
" SELECT DISTINCT rf.fakezip FROM rlidnearbyfakezip rf INNER JOIN regionlevelinfo rli ON rli.id = rf.rlid WHERE rli.|$subregion#| = @id";
        /// <summary>
        /// A region can appear in many regionlevelinfo rows, one for each subregion beneath it, so
        /// the same fakezip can be reached more than once. DISTINCT keeps each fakezip once.
        /// </summary>
        internal static readonly string SelectFakezipFromRegion =
" SELECT DISTINCT rf.fakezip FROM rlidtofakezip rf INNER JOIN regionlevelinfo rli ON rli.id = rf.rlid WHERE rli.|$region#| = @id";
        /// <summary>
        /// Same as the region form, but it filters on the subregion column for the chosen level.
        /// DISTINCT is needed because of the join fan-out.
        /// </summary>
        internal static readonly string SelectFakezipFromSubregion =
" SELECT DISTINCT rf.fakezip FROM rlidtofakezip rf INNER JOIN regionlevelinfo rli ON rli.id = rf.rlid WHERE rli.|$subregion#| = @id";
        internal static readonly string SelectRegionsAtLevel =
" SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri INNER JOIN regionlevelinfo rli ON ri.id = rli.|$region#| WHERE ri.name >= @rname AND ri.name < @rname2|$ AND rli.region# = @region#| ORDER BY ri.name";
        /// <summary>
        /// This is the subregion form of the prefix search. The two optional filters narrow it to a
        /// parent region and to a subregion on the chosen level. A space comes before the last
        /// segment, so the SQL stays valid whether or not the middle segment is switched on.
        /// </summary>
        internal static readonly string SelectSubregionsAtLevel =
" SELECT ri.id, ri.regiontype, ri.displayname FROM regionlevelinfo rli INNER JOIN regioninfo ri ON ri.id = rli.|$subregion#| WHERE ri.name >= @rname AND ri.name < @rname2|$ AND rli.region# = @region#| |$ AND rli.subregion# = @subregion#| ORDER BY ri.name";
        /// <summary>
        /// "1=1" gives the optional segments something to follow, so each segment can begin with
        /// AND whether it is switched on or not. With every segment off, this lists all regions
        /// that appear in the hierarchy, with repeats for each row they appear in.
        /// </summary>
        internal static readonly string SelectRegionsAtLevelStringless =
" SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri INNER JOIN regionlevelinfo rli ON ri.id = rli.|$region#| WHERE 1=1 |$ AND rli.region# = @region#| ORDER BY ri.name";
        /// <summary>
        /// This is the subregion counterpart of the unfiltered listing. Rows repeat once for each
        /// matching hierarchy row, because there is no DISTINCT.
        /// </summary>
        internal static readonly string SelectSubregionsAtLevelStringless =
" SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri INNER JOIN regionlevelinfo rli ON ri.id = rli.|$subregion#| WHERE 1=1 |$ AND rli.region# = @region#| |$ AND rli.subregion# = @subregion#| ORDER BY ri.name";
        /// <summary>
        /// This matches the name exactly, using the stored name and not the displayname. Because
        /// the match is on name while displayname is returned, different regions with the same name
        /// all come back.
        /// </summary>
        internal static readonly string SelectExactRegionsAtLevel =
" SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri INNER JOIN regionlevelinfo rli ON ri.id = rli.|$region#| WHERE ri.name = @rname |$ AND rli.region# = @region#| ORDER BY ri.name";
        /// <summary>
        /// This is the exact-name match on the subregion column. The parent filters narrow it in
        /// the same way as in the prefix search.
        /// </summary>
        internal static readonly string SelectExactSubregionsAtLevel =
" SELECT ri.id, ri.regiontype, ri.displayname FROM regioninfo ri INNER JOIN regionlevelinfo rli ON ri.id = rli.|$subregion#| WHERE ri.name = @rname |$ AND rli.region# = @region#| |$ AND rli.subregion# = @subregion#| ORDER BY ri.name";
        /// <summary>
        /// The segment in the SELECT list and the one in the WHERE clause must expand to the same
        /// level. DISTINCT folds the many hierarchy rows that share a region into a single result.
        /// </summary>
        internal static readonly string SelectParentIdOfRegion =
" SELECT DISTINCT |$region#| FROM regionlevelinfo WHERE |$region#| = @id";
        /// <summary>
        /// The two segments in the SELECT list have no comma between them. Exactly one of them has
        /// to be switched on, so that the query returns a single column: either region0 or the
        /// subregion of the chosen level. If both are on, the column names run together.
        /// </summary>
        internal static readonly string SelectParentIdOfSubregion =
" SELECT DISTINCT |$region0||$subregion#| FROM regionlevelinfo WHERE |$subregion#| = @id";
    }
}
