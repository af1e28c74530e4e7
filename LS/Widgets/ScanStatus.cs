using System;
using System.Data;
using System.IO;
using System.Linq;

namespace LS.Widgets
{
    /// <summary>
    /// The scan status widget: whether the scanning servers report, the disk of the database files,
    /// the scan queue, and whether any asset has been scanned yet.
    /// </summary>
    public static class ScanStatus
    {
        /// <summary>
        /// A server that has not reported for this many minutes is down.
        /// </summary>
        private const int ReportMinutes = 10;

        public static void Load(object sender, EventArgs e, ref bool Serverdown, ref long Totalsize, ref long Used, ref long Free, ref long Barsize,
            ref string Barcolor, ref DataTable DsScanqueue, ref bool AssetRecommedation, ref bool ShowSizeWarning)
        {
            Serverdown = DB.ExecuteDataset("SELECT Servername FROM tsysScanServers WHERE Lastreport >= NOW() - INTERVAL @minutes MINUTE",
                DB.NewDBParameter("@minutes", ReportMinutes)).Rows.Count == 0;

            // The disk that holds the database files, in MB: the drive whose root is the longest start
            // of the database server's data folder.
            string datadir = DB.ExecuteDataset("SELECT @@datadir AS datadir").Rows[0]["datadir"].ToString();
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && datadir.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
            if (drive != null && drive.TotalSize > 0)
            {
                Totalsize = drive.TotalSize / 1048576;
                Free = drive.TotalFreeSpace / 1048576;
                Used = Totalsize - Free;
                Barsize = Used * 100 / Totalsize;
                ShowSizeWarning = Free * 10 < Totalsize;
                if (ShowSizeWarning)
                    Barcolor = "diskred";
            }

            DsScanqueue = DB.ExecuteDataset("SELECT Target, Servername, Queued FROM tsysScanQueue ORDER BY Queued");
            AssetRecommedation = DB.ExecuteDataset("SELECT AssetID FROM tblAssets WHERE Lastseen IS NOT NULL LIMIT 1").Rows.Count == 0;
        }
    }
}
