using System;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace LS
{
    public static class General
    {
        /// <summary>
        /// The application's root path, ending in a slash.
        /// </summary>
        public static string PathPrefix()
        {
            return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/";
        }

        /// <summary>
        /// Sends a name that is neither a web user with a role nor an agent to noaccess.aspx.
        /// </summary>
        public static void CheckWebsiteAccess()
        {
            User user = User.Current();
            if (!user.HasRole && !user.IsAgent())
                User.Refuse(null);
        }

        /// <summary>
        /// The configured action path (web.config setting ActionPath).
        /// </summary>
        public static string ActionPath()
        {
            return ConfigurationManager.AppSettings["ActionPath"] ?? "";
        }

        /// <summary>
        /// The relative path of parts inside folder.
        /// </summary>
        public static string CombinePath(string folder, string[] parts)
        {
            return Path.Combine(new[] { folder }.Concat(parts).ToArray());
        }

        public static string GetImageContentType(Image image)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(c => c.FormatID == image.RawFormat.Guid);
            return codec == null ? "application/octet-stream" : codec.MimeType;
        }

        /// <summary>
        /// The picture of a user (type 1, by domain and name or by UPN) or an asset (type 2, by id),
        /// scaled to size pixels, as a PNG data URI (raw: the base64 alone); a drawn default where none
        /// is stored.
        /// </summary>
        public static string GetThumbnail(int type, int size, int id, string userdomain, string username, string upn, bool raw)
        {
            DataTable dt = type == 2
                ? DB.ExecuteDataset("SELECT Picture FROM tblAssetCustom WHERE AssetID = @id AND Picture IS NOT NULL", DB.NewDBParameter("@id", id))
                : DB.ExecuteDataset("SELECT Thumbnailphoto AS Picture FROM tblADusers WHERE Thumbnailphoto IS NOT NULL AND ((Userdomain = @userdomain AND Username = @username) OR (@upn <> '' AND UserPrincipalName = @upn))",
                    DB.NewDBParameter("@userdomain", userdomain), DB.NewDBParameter("@username", username), DB.NewDBParameter("@upn", upn));

            using (Bitmap thumbnail = new Bitmap(size, size))
            {
                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    g.Clear(Color.White);
                    if (dt.Rows.Count > 0)
                    {
                        using (MemoryStream ms = new MemoryStream((byte[])dt.Rows[0]["Picture"]))
                        using (Image picture = Image.FromStream(ms))
                        {
                            float scale = Math.Min((float)size / picture.Width, (float)size / picture.Height);
                            int width = (int)(picture.Width * scale), height = (int)(picture.Height * scale);
                            g.DrawImage(picture, (size - width) / 2, (size - height) / 2, width, height);
                        }
                    }
                    else
                    {
                        using (Brush brush = new SolidBrush(Color.LightGray))
                        {
                            g.FillEllipse(brush, size / 3, size / 8, size / 3, size / 3);
                            g.FillEllipse(brush, size / 6, size / 2, size * 2 / 3, size * 2 / 3);
                        }
                    }
                }
                using (MemoryStream png = new MemoryStream())
                {
                    thumbnail.Save(png, ImageFormat.Png);
                    string base64 = Convert.ToBase64String(png.ToArray());
                    return raw ? base64 : "data:image/png;base64," + base64;
                }
            }
        }

        /// <summary>
        /// The asset action's command with its placeholders replaced by the asset's values
        /// (urlEncode: each value URL-encoded).
        /// </summary>
        public static string Getaction(string action, string computer, string domain, string username, string userdomain, string serialnumber,
            string ipaddress, string fqdn, string scanserver, string mac, string dnsname, string assettype, string actionpath, string assetid, bool urlEncode)
        {
            return Fill(action, urlEncode, "computer", computer, "domain", domain, "username", username, "userdomain", userdomain,
                "serialnumber", serialnumber, "ipaddress", ipaddress, "fqdn", fqdn, "scanserver", scanserver, "mac", mac,
                "dnsname", dnsname, "assettype", assettype, "actionpath", actionpath, "assetid", assetid);
        }

        /// <summary>
        /// The user action's command with its placeholders replaced by the user's values.
        /// </summary>
        public static string Getuseraction(string action, string username, string userdomain, string displayname, string telephone, string fax,
            string mobile, string email, string ou, string dn, string actionpath)
        {
            return Fill(action, false, "username", username, "userdomain", userdomain, "displayname", displayname, "telephone", telephone,
                "fax", fax, "mobile", mobile, "email", email, "ou", ou, "dn", dn, "actionpath", actionpath);
        }

        private static string Fill(string action, bool urlEncode, params string[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                string value = urlEncode ? HttpUtility.UrlEncode(namesAndValues[i + 1]) : namesAndValues[i + 1];
                action = Regex.Replace(action, Regex.Escape("{" + namesAndValues[i] + "}"), value.Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
            return action;
        }
    }
}
