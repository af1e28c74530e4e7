/*
 * Counts the scanning credentials and groups the credential-to-target mappings by target name,
 * returning both as one tuple.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LS.Models;

namespace LS.CF
{
    public static class CredentialsMappings
    {
        /// <summary>
        /// Item1: the number of scanning credentials; Item2: each target with credentials mapped to it,
        /// by its display name.
        /// </summary>
        public static void Load(object sender, EventArgs e, ref Tuple<int, Dictionary<string, CredentialMapping>> CredentialMappings)
        {
            // COUNT(*) returns exactly one row, even for an empty table, so Rows[0] exists.
            int count = Convert.ToInt32(DB.ExecuteDataset("SELECT COUNT(*) AS Total FROM tsysCredentials").Rows[0]["Total"]);
            Dictionary<string, CredentialMapping> mappings = new Dictionary<string, CredentialMapping>();
            DataTable dt = DB.ExecuteDataset("SELECT t.TargetName, t.TargetType, c.CredName FROM tsysCredentialMappings m " +
                "INNER JOIN tsysCredentialTargets t ON t.TargetID = m.TargetID INNER JOIN tsysCredentials c ON c.CredID = m.CredID " +
                "ORDER BY t.TargetName, m.OrderNr");
            // Rows arrive ordered by target and then OrderNr, so each list is built in trial
            // order. A target's first row creates its entry and sets its type.
            foreach (DataRow row in dt.Rows)
            {
                string name = row["TargetName"].ToString();
                if (!mappings.ContainsKey(name))
                    mappings.Add(name, new CredentialMapping { Type = row["TargetType"].ToString() });
                mappings[name].Credentials.Add(row["CredName"].ToString());
            }
            CredentialMappings = Tuple.Create(count, mappings);
        }
    }
}
