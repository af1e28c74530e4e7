/*
 * Fills six tables for the scanning exclusions page, one query each through DB.ExecuteDataset,
 * replacing whatever tables the caller passed in. The four exclusion lists fold their per-server
 * rows into one row per target and keep one comment for it.
 */
using System;
using System.Data;
using LS;

namespace GARTATRO.WS.Exclude
{
    /// <summary>
    /// Loads the scanning exclusions: one row per excluded target (the tables hold one row per
    /// target and scanning server), and the scanning servers.
    /// </summary>
    public static class ScanningExclusions
    {
        public static void Load(object sender, EventArgs e, ref DataTable IpExclude, ref DataTable Donotscan, ref DataTable ExcludeDomain,
            ref DataTable ExcludeType, ref DataTable EventIgnore, ref DataTable Servers)
        {
            // GROUP BY merges a target's rows across scanning servers, and MAX(Comment) keeps the
            // greatest comment: for example, 'lab' and 'old' give 'old'.
            IpExclude = DB.ExecuteDataset("SELECT IPaddress, MAX(Comment) AS Comment FROM tsysIPExclude GROUP BY IPaddress ORDER BY IPaddress");
            Donotscan = DB.ExecuteDataset("SELECT AssetName, MAX(Comment) AS Comment FROM TsysDonotscan GROUP BY AssetName ORDER BY AssetName");
            ExcludeDomain = DB.ExecuteDataset("SELECT DomainName, MAX(Comment) AS Comment FROM tsysDomainExclude GROUP BY DomainName ORDER BY DomainName");
            ExcludeType = DB.ExecuteDataset("SELECT x.AssetType, t.AssetTypename, t.AssetTypeIcon16, MAX(x.Comment) AS Comment FROM tsysAssetTypeExclude x " +
                "INNER JOIN tsysAssetTypes t ON t.AssetType = x.AssetType GROUP BY x.AssetType, t.AssetTypename, t.AssetTypeIcon16 ORDER BY t.AssetTypename");
            // Event ignores are not grouped, so each row keeps its own IgnoreID.
            EventIgnore = DB.ExecuteDataset("SELECT IgnoreID, Sourcename, Eventcode, Comment FROM tsysEventIgnore ORDER BY Sourcename, Eventcode");
            Servers = DB.ExecuteDataset("SELECT Servername FROM tsysScanServers");
        }
    }
}
