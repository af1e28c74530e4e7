/*
 * Builds the request's user from REMOTE_USER: the tblWebUsers row gives the date format and role,
 * the role's rows give the permission names, and htblagents decides agent status. The result is
 * cached in HttpContext.Items under "LS.User" for the rest of the request. Create adds a missing
 * user row, drops that cache and reads again. The Check methods redirect to noaccess.aspx when a
 * permission or agent status is lacking.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace LS
{
    /// <summary>
    /// The signed-in web user (the name in REMOTE_USER), with the permissions of their web role.
    /// </summary>
    public class User
    {
        public string Username = "";
        public bool HasRole;
        public string DateFormatTime = "dd/MM/yyyy HH:mm";
        private bool agent;
        /// <summary>
        /// Matching is case-insensitive, so a stored 'login' matches Enums.Permission.Login.
        /// </summary>
        private readonly HashSet<string> permissions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The user of this request, read once a request.
        /// </summary>
        public static User Current()
        {
            HttpContext ctx = HttpContext.Current;
            User user = ctx.Items["LS.User"] as User;
            if (user != null)
                return user;

            user = new User();
            user.Username = ctx.Request.ServerVariables["REMOTE_USER"] ?? "";
            DataTable dt = DB.ExecuteDataset("SELECT RoleID, DateFormatTime FROM tblWebUsers WHERE Username = @username",
                DB.NewDBParameter("@username", user.Username));
            if (dt.Rows.Count > 0)
            {
                user.DateFormatTime = dt.Rows[0]["DateFormatTime"].ToString();
                // A null RoleID leaves HasRole false, and since RoleID = NULL matches no row, the
                // permission set stays empty.
                user.HasRole = dt.Rows[0]["RoleID"] != DBNull.Value;
                foreach (DataRow row in DB.ExecuteDataset("SELECT Permission FROM tsysWebRolePermissions WHERE RoleID = @roleid",
                    DB.NewDBParameter("@roleid", dt.Rows[0]["RoleID"])).Rows)
                    user.permissions.Add(row["Permission"].ToString());
            }
            // Agent status is read even for names without a tblWebUsers row.
            user.agent = DB.ExecuteDataset("SELECT agentid FROM htblagents WHERE Username = @username AND Active = 1",
                DB.NewDBParameter("@username", user.Username)).Rows.Count > 0;
            ctx.Items["LS.User"] = user;
            return user;
        }

        /// <summary>
        /// Current(), after adding the user's row when the name is new; the very first user becomes
        /// administrator.
        /// </summary>
        public static User Create()
        {
            string name = HttpContext.Current.Request.ServerVariables["REMOTE_USER"] ?? "";
            if (name != "" && DB.ExecuteDataset("SELECT WebUserID FROM tblWebUsers WHERE Username = @username",
                DB.NewDBParameter("@username", name)).Rows.Count == 0)
            {
                // The role is chosen in one statement: while tblWebUsers is still empty the new
                // user becomes Administrator, and otherwise RoleID stays NULL.
                DB.ExecuteNonQuery("INSERT INTO tblWebUsers (Username, RoleID) SELECT @username, " +
                    "CASE WHEN EXISTS (SELECT 1 FROM tblWebUsers) THEN NULL ELSE (SELECT RoleID FROM tsysWebRoles WHERE Rolename = 'Administrator') END",
                    DB.NewDBParameter("@username", name));
                // A user cached earlier in this request lacks the new row; removing it makes
                // Current read again.
                HttpContext.Current.Items.Remove("LS.User");
            }
            return Current();
        }

        public bool IsInRole(Enums.Permission permission)
        {
            return permissions.Contains(permission.ToString());
        }

        /// <summary>
        /// An active helpdesk agent.
        /// </summary>
        public bool IsAgent()
        {
            return agent;
        }

        public void CheckRoleRedirect(Enums.Permission permission)
        {
            if (!IsInRole(permission))
                Refuse(WebUser.GetPermissionDescription(permission));
        }

        public void CheckAgentRedirect()
        {
            if (!IsAgent())
                Refuse("Agent Permissions");
        }

        internal static void Refuse(string permissions)
        {
            // For example, a missing Configuration permission redirects to
            // noaccess.aspx?failed=1&permissions=Configuration.
            HttpContext.Current.Response.Redirect(General.PathPrefix() + "noaccess.aspx?failed=1" +
                (permissions == null ? "" : "&permissions=" + HttpUtility.UrlEncode(permissions)));
        }
    }
}
