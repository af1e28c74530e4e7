/*
 * Serves a few AJAX actions that return JSON, and rewrites the HTML of helpdesk notes, footers,
 * templates, email templates and knowledge base articles so that `<img src>` URLs become `cid:`
 * content ids. Image bytes are stored on disk and in htblfiles, deduplicated by SHA-1, and linked
 * through per-text attachment tables. ProccessHtmlTicketInlineAndImages runs
 * ProccessHtmlTicketInlineForAC first. That call turns data: URIs and template-file images into
 * cid keys with their bytes, through HtmlAttachemntSrc. ProccessHtmlTicketInline then maps URLs
 * that point back at this server onto existing attachment rows. HtmlAttachemntSrcOther persists
 * collected images and uploads through addinlinetodb, and the two conversion routines migrate
 * stored knowledge base articles. All of this shares HttpContext.Current, the DB helper and the
 * helpdesk file folders.
 */
namespace GARTATRO.WS
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Xml;
    using HtmlParserSharp;
    using GARTATRO.WS.Exclude;
    using Microsoft.Win32;
    using Vereyon.Web;
	using Exceptions;
    using LS;
    
    /// <summary>
    /// Static helpers only, with no fields. Every method reads the current HTTP request and the
    /// database through the DB helper, so they run inside a web request.
    /// </summary>
    public class GlobalActions
    {
        /// <summary>
        /// Dispatches on the request's "action" value and writes at most one JSON reply. An action
        /// that matches no case writes nothing at all. The "action" value must be present, because
        /// it is lowercased before it is compared.
        /// </summary>
        public static void Load(object sender, System.EventArgs e)
        {
            HttpContext context = HttpContext.Current;

            // Lowercasing makes the match case-insensitive, so "GetThumbnail" and "getthumbnail"
            // reach the same branch.
            switch (context.Request["action"].ToLower())
            {
                case "jserror":
                    ErrorLogging.WriteJSError();
                    break;
                case "getthumbnail":
                    GetThumbnail(context);
                    break;
                case "getaction":
                    Getaction(context);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes a JsReturnObject as JSON whose Emsg holds the thumbnail result. On any exception,
        /// including a non-numeric type, size or id, only Error is set and Emsg stays unassigned.
        /// </summary>
        private static void GetThumbnail(HttpContext context)
        {
            JsReturnObject rtrn = new JsReturnObject();
            try
            {
                // Missing parameters fall back to type 1, size 50, id -2 and empty strings. For
                // example, a request carrying only id=7 calls General.GetThumbnail(1, 50, 7, "",
                // "", "", false).
                rtrn.Emsg = General.GetThumbnail(int.Parse(context.Request["type"] ?? "1"), int.Parse(context.Request["size"] ?? "50"), 
                    int.Parse(context.Request["id"] ?? "-2"), context.Request["userdomain"] ?? "", context.Request["username"] ?? "", context.Request["upn"] ?? "", false);
            }
            catch
            {
                // The exception is discarded without logging, so the client only sees the Error
                // flag.
                rtrn.Error = true;
            }
            // Written whether or not the lookup failed, so the client always gets a JSON body.
            context.Response.Write(rtrn.GetJson());
        }

        /// <summary>
        /// Resolves a configured action command for an asset (methodid 1) or an AD user (methodid
        /// 2) after a permission check, and returns it in Emsg. Any other methodid leaves Emsg
        /// unset with Error false. CustomException messages go back to the client verbatim, while
        /// other errors are logged and replaced by a generic text.
        /// </summary>
        private static void Getaction(HttpContext context)
        {
            DataTable dt;
            JsReturnObject jsreturnobj = new JsReturnObject();

            try
            {
                // All three ids are parsed up front, so methodid 2 requests still need a numeric
                // assetid even though that branch never uses it. A missing or non-numeric value
                // throws and is reported through the generic message.
                int methodid = int.Parse(context.Request["methodid"]);
                int actionid = int.Parse(context.Request["actionid"]);
                int assetid = int.Parse(context.Request["assetid"]);
                string userdomain = context.Request["userdomain"];
                string username = context.Request["username"];
                
                // Asset actions: the action row comes from tsysactions and its placeholders are
                // filled from the asset's inventory columns.
                if (methodid == 1)
                {
                    // Only enabled actions are found; a disabled action gives the same "Action not
                    // found." result as an unknown id.
                    dt = DB.ExecuteDataset("SELECT ActionID, Action, Advanced FROM tsysactions WHERE (enabled = 1) AND ActionID = @actionid",
                        DB.NewDBParameter("@actionid", actionid));
                    if (dt.Rows.Count == 0) throw new GARTATRO.Exceptions.CustomException("Action not found.");
                    // The Advanced flag decides which permission applies. A basic action needs
                    // BasicActions and an advanced one needs AdvancedActions, and because the two
                    // tests use opposite flag values only one of them can throw.
                    if (!Utils.FixDbNull<bool>(dt.Rows[0]["Advanced"]) && !User.Current().IsInRole(Enums.Permission.BasicActions))
                        throw new GARTATRO.Exceptions.CustomException("You don't have permission to perform basic actions.");
                    if (Utils.FixDbNull<bool>(dt.Rows[0]["Advanced"]) && !User.Current().IsInRole(Enums.Permission.AdvancedActions))
                        throw new GARTATRO.Exceptions.CustomException("You don't have permission to perform advanced actions.");

                    // The inner join with tblAssetCustom means an asset that has no custom row is
                    // reported as "Asset not found." even when tblAssets holds it.
                    DataTable dtasset = DB.ExecuteDataset(@"SELECT tblAssets.Assetname, tblAssets.Domain, tblAssets.Username, tblAssets.Userdomain, tblAssetCustom.Serialnumber, 
                                                        tblAssets.IPAddress, tblAssets.FQDN, tblAssets.Scanserver, tblAssets.Mac, tblAssetCustom.DNSName, tblAssets.Assettype
                                                        FROM tblAssets INNER JOIN tblAssetCustom ON tblAssets.AssetID = tblAssetCustom.AssetID WHERE tblAssets.AssetID = @assetid",
                       DB.NewDBParameter("@assetid", assetid));
                    if (dtasset.Rows.Count == 0) throw new GARTATRO.Exceptions.CustomException("Asset not found.");

                    // Each column is passed as a string, and DBNull converts to "" through
                    // ToString, so empty database fields arrive as empty strings. The asset id is
                    // appended as text after the action path.
                    jsreturnobj.Emsg = General.Getaction(dt.Rows[0]["Action"].ToString(), dtasset.Rows[0]["Assetname"].ToString(), dtasset.Rows[0]["Domain"].ToString(), 
                        dtasset.Rows[0]["Username"].ToString(), dtasset.Rows[0]["Userdomain"].ToString(), dtasset.Rows[0]["Serialnumber"].ToString(), 
                        dtasset.Rows[0]["IPAddress"].ToString(), dtasset.Rows[0]["FQDN"].ToString(), dtasset.Rows[0]["Scanserver"].ToString(), dtasset.Rows[0]["Mac"].ToString(), 
                        dtasset.Rows[0]["DNSName"].ToString(), dtasset.Rows[0]["Assettype"].ToString(), General.ActionPath(), assetid.ToString(), false);
                }
                else if (methodid == 2)
                {
                    // User actions: the same lookup and permission rules, but the action comes
                    // from tsysuseractions.
                    dt = DB.ExecuteDataset("SELECT ActionID, Action, Advanced FROM tsysuseractions WHERE (enabled = 1) AND ActionID = @actionid",
                        DB.NewDBParameter("@actionid", actionid));
                    if (dt.Rows.Count == 0) throw new GARTATRO.Exceptions.CustomException("Action not found.");
                    if (!Utils.FixDbNull<bool>(dt.Rows[0]["Advanced"]) && !User.Current().IsInRole(Enums.Permission.BasicActions))
                        throw new GARTATRO.Exceptions.CustomException("You don't have permission to perform basic actions.");
                    if (Utils.FixDbNull<bool>(dt.Rows[0]["Advanced"]) && !User.Current().IsInRole(Enums.Permission.AdvancedActions))
                        throw new GARTATRO.Exceptions.CustomException("You don't have permission to perform advanced actions.");

                    // The user is matched on both domain and username taken straight from the
                    // request.
                    DataTable userdt = DB.ExecuteDataset(@"SELECT Username, Userdomain, Displayname, Telephone, Fax, Mobile, Email, OU, Name FROM tblADusers 
                                                            WHERE Userdomain = @userdomain AND Username = @username",
                        DB.NewDBParameter("@userdomain", userdomain), DB.NewDBParameter("@username", username));
                    if (userdt.Rows.Count == 0) throw new GARTATRO.Exceptions.CustomException("User not found.");

                    // The distinguished name is built as "CN=" + Name with commas escaped + "," +
                    // OU. For example, Name "Doe, John" and OU "OU=Staff,DC=corp" give "CN=Doe\,
                    // John,OU=Staff,DC=corp".
                    jsreturnobj.Emsg = General.Getuseraction(dt.Rows[0]["Action"].ToString(), userdt.Rows[0]["Username"].ToString(), userdt.Rows[0]["Userdomain"].ToString(),
                        userdt.Rows[0]["Displayname"].ToString(), userdt.Rows[0]["Telephone"].ToString(), userdt.Rows[0]["Fax"].ToString(), userdt.Rows[0]["Mobile"].ToString(),
                        userdt.Rows[0]["Email"].ToString(), userdt.Rows[0]["OU"].ToString(), "CN=" + userdt.Rows[0]["Name"].ToString().Replace(",", "\\,") + "," + userdt.Rows[0]["OU"],
                         General.ActionPath());
                }
            }
            catch (System.Exception ex)
            {
                jsreturnobj.Error = true;
                // The comparison is on the exact type, so a subclass of CustomException would be
                // logged and masked like any unexpected error.
                if (ex.GetType() != typeof(CustomException))
                {
                    ErrorLogging.LogToFile(ex, "");
                    // Internal details stay in the log file; the client only sees this fixed text.
                    jsreturnobj.Emsg = "An error occurred while fetching the required action parameters.";
                }
                else
                    jsreturnobj.Emsg = ex.Message;
            }
            // Always written, so success and failure both answer with one JSON object.
            context.Response.Write(jsreturnobj.GetJson());
        }

        #region internal static void ProccessHtmlTicketInline(ref string htmlTxt, Enums.TextType textType, int textId)
        /// <summary>
        /// Checks for inline images and sets the images sources. The image tag attribute src should be replaced with: src="cid:5"
        /// </summary>
        /// <param name="htmlTxt">String referenced</param>
        /// <param name="textType">Type of text</param>
        /// <param name="textId">If not new saved then specify the current text id</param>
        internal static void ProccessHtmlTicketInline(ref string htmlTxt, Enums.TextType textType, int textId)
        {
            // Rewrites image src URLs that point back at this application into "cid:<contentid>"
            // by looking up attachment rows, and runs one branch per text type. Each scan keeps a
            // read position (endindex) and builds the output in temps, copying unmatched text
            // through. When a scan ends, the input string is replaced by the rebuilt one.
            int index; int endindex;
            string value;
            string[] sboundaries;
            string temps;
            DataTable imagedt;

            HttpContext ctx = HttpContext.Current;
            // Ensures the helpdesk and template folders exist before anything else; it throws a
            // CustomException if they cannot be created.
            CheckTicketDirectoryExist();
            temps = "";
            endindex = 0;
            // Knowledge base text is only rewritten once the article is saved (textId > 0),
            // because attachment rows are keyed by that id.
            if (textType == Enums.TextType.Knowledgebase)
            {
                if (textId > 0)
                {
                    // Scheme, host and port of the current request, so absolute URLs produced by
                    // this server can be recognised.
                    string filedirectory = ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/Knowledgebase/";
                    // The same attachment URL can appear absolute, bare or rooted, with "&" or
                    // HTML-escaped "&amp;". Because the search string is `src="` followed by the
                    // boundary, each variant only matches srcs that begin exactly with it.
                    string[] boundaries = new string[] { filedirectory + "KnowledgebasePageActions.aspx?action=getattachment&amp;fileuid=",
                                    "KnowledgebasePageActions.aspx?action=getattachment&amp;fileuid=",
                                    "KnowledgebasePageActions.aspx?action=getattachment&fileuid=",
                                    "/Knowledgebase/KnowledgebasePageActions.aspx?action=getattachment&amp;fileuid=",
                                    "/Knowledgebase/KnowledgebasePageActions.aspx?action=getattachment&fileuid="};
                    foreach (string tempbd in boundaries)
                    {
                        temps = "";
                        endindex = 0;
                        string fileuid = "";
                        // Holds the content ids already assigned to the current file uid, so that
                        // repeated images of one file take different attachment rows. It is
                        // cleared whenever a match's uid differs from the previous match's uid.
                        List<string> kbDTUsedCIDs = new List<string>();

                        // Searches the unread tail, so index is relative to endindex until it is
                        // converted below.
                        while ((index = htmlTxt.Substring(endindex, htmlTxt.Length - endindex).IndexOf("src=\"" + tempbd, StringComparison.InvariantCulture)) > -1)
                        {
                            // posinsert is the absolute position of `src="`; index is moved past
                            // those 5 characters and the boundary to where the uid starts. For
                            // example, `src="` at 100 with a 60-character boundary gives posinsert
                            // 100 and a uid starting at 165.
                            int posinsert = index + endindex; index = index + endindex + tempbd.Length + 5;
                            // The closing quote is searched from 15 characters into the uid, so
                            // the uid is assumed to be at least that long and to contain no quote.
                            int endsrc = htmlTxt.Substring(index + 15).IndexOf('\"') + index + 15;
                            int indexfirstamp = htmlTxt.Substring(index + 15).IndexOf('&') + index + 15;
                            // The uid is the text from its start up to the first '&' found past
                            // that 15-character offset, which is normally the separator before the
                            // next query parameter.
                            string fileuid_temp = htmlTxt.Substring(index, indexfirstamp - index);

                            if (fileuid_temp != fileuid)
                            {
                                fileuid = fileuid_temp;
                                kbDTUsedCIDs.Clear();
                            }

                            // && binds tighter than ||. A value that starts with '&' or is longer
                            // than 50 characters is not taken as a uid, and the text is copied
                            // through unchanged.
                            if (fileuid_temp.Length > 0 && fileuid_temp[0] == '&'
                                || fileuid_temp.Length > 50)
                            {
                                // Copies up to the end of the boundary only, so the scan resumes
                                // inside this src and will not match the same `src="` again.
                                temps += htmlTxt.Substring(endindex, posinsert + 5 - endindex + tempbd.Length);
                                endindex = posinsert + 5 + tempbd.Length;
                            }
                            else
                            {
                                // @p1 is the uid and @p2 the article id; one @cidN parameter is
                                // added for each content id already used, for the NOT IN list.
                                List<IDbDataParameter> kbParameters = new List<IDbDataParameter>() { DB.NewDBParameter("@p1", fileuid_temp), DB.NewDBParameter("@p2", textId) };
                                List<string> kbUsedCIDNames = new List<string>();
                                for (int c = 0; c < kbDTUsedCIDs.Count; c++)
                                {
                                    kbUsedCIDNames.Add("@cid" + c);
                                    kbParameters.Add(DB.NewDBParameter("@cid" + c, kbDTUsedCIDs[c]));
                                }
                                string kbUsedCIDsJoin = String.Join(",", kbUsedCIDNames);
                                // With nothing used yet the list would be empty, so NOT IN ('')
                                // keeps the SQL valid while excluding nothing real.
                                if (string.IsNullOrEmpty(kbUsedCIDsJoin))
                                    kbUsedCIDsJoin = "''";

                                // Takes the first attachment of this article for this file that
                                // has not been handed out yet in the current run of the same uid.
                                imagedt = DB.ExecuteDataset("SELECT htblknowledgebaseattachments.contentid FROM htblknowledgebaseattachments INNER JOIN htblfiles ON htblknowledgebaseattachments.fileid = htblfiles.fileid WHERE htblfiles.uid=@p1 AND htblknowledgebaseattachments.kbid = @p2 AND htblknowledgebaseattachments.contentid NOT IN (" + kbUsedCIDsJoin + ")",
                                    kbParameters.ToArray());
                                if (imagedt.Rows.Count > 0)
                                {
                                    temps = temps + htmlTxt.Substring(endindex, posinsert + 5 - endindex) + "cid:" + imagedt.Rows[0]["contentid"].ToString() + "\"";
                                    // Resumes after the original closing quote, so the old query
                                    // string is dropped.
                                    endindex = endsrc + 1;
                                    // Records the id so the next occurrence of the same uid picks
                                    // a different row.
                                    kbDTUsedCIDs.Add(imagedt.Rows[0]["contentid"].ToString());
                                }
                                else
                                {
                                    // With no matching row the URL is left intact and scanning
                                    // resumes just after the boundary.
                                    temps = temps + htmlTxt.Substring(endindex, posinsert + 5 - endindex + tempbd.Length);
                                    endindex = posinsert + 5 + tempbd.Length;
                                }
                            }
                        }
                        // The rebuilt text replaces htmlTxt, so the next boundary variant scans
                        // the already rewritten string.
                        temps = temps + htmlTxt.Substring(endindex, htmlTxt.Length - endindex);
                        htmlTxt = temps;
                    }

                    // Second knowledge base pass: images that still point at helpdesk note
                    // attachments get their attachment rows copied into the article's attachment
                    // table.
                    sboundaries = new string[] {General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getattachement&fileuid=",
                                    General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getattachement&amp;fileuid=",
                                    "HelpdeskActions.aspx?action=getattachement&amp;fileuid=",
                                    "HelpdeskActions.aspx?action=getattachement&fileuid="};
                    // Index of the current boundary; for the first entry only, the uid is ended by
                    // "&amp;" instead of a bare '&'.
                    int boundarynr=0;
                    foreach (string boundary in sboundaries)
                    {
                        temps = "";
                        endindex = 0;
                        while ((index = htmlTxt.Substring(endindex, htmlTxt.Length - endindex).IndexOf("src=\"" + boundary)) > -1)
                        {
                            int posinsert = index + endindex; index = index + endindex + boundary.Length + 5;
                            int endsrc = htmlTxt.Substring(index + 15).IndexOf('\"') + index + 15;
                            int indexfirstamp = htmlTxt.Substring(index + 15).IndexOf(boundarynr == 0 ? "&amp;" : "&", StringComparison.InvariantCulture) + index + 15;
                            value = htmlTxt.Substring(index, indexfirstamp - index);
                            if (value.Length > 0 && value[0] == '&' || value.Length > 50)
                            {
                                temps += htmlTxt.Substring(endindex, posinsert + 5 - endindex + boundary.Length);
                                endindex = posinsert + 5 + boundary.Length;
                            }
                            else
                            {
                                // Skips the uid plus nine characters, the length of "&amp;nid=",
                                // and takes the rest up to the closing quote as the note id.
                                string nid = htmlTxt.Substring((index + value.Length + 8 + 1), (endsrc - (index + value.Length + 8 + 1)));
                                // Finds the note attachment that matches both the file uid and the
                                // note id.
                                imagedt = DB.ExecuteDataset("SELECT htblattachements.filename, htblattachements.contentid, htblattachements.fileid, htblattachements.mediatype FROM htblattachements INNER JOIN htblfiles ON htblfiles.fileid = htblattachements.fileid WHERE htblfiles.uid = @p1 AND htblattachements.noteid = @p2",
                                    DB.NewDBParameter("@p1", value), DB.NewDBParameter("@p2", nid));
                                if (imagedt.Rows.Count > 0)
                                {
                                    // Copies the note attachment's file, content id, media type
                                    // and name onto the article. Once rewritten to cid: the src no
                                    // longer matches a boundary, so a later run does not copy it
                                    // again.
                                    DB.ExecuteDataset("INSERT INTO htblknowledgebaseattachments(kbid,fileid,contentid,mediatype,filename) VALUES(@kbid,@fileid,@contentid,@mediatype,@filename)",
                                        DB.NewDBParameter("@kbid", textId), DB.NewDBParameter("@fileid", imagedt.Rows[0]["fileid"]), DB.NewDBParameter("@contentid", imagedt.Rows[0]["contentid"]),
                                        DB.NewDBParameter("@mediatype", imagedt.Rows[0]["mediatype"]), DB.NewDBParameter("@filename", imagedt.Rows[0]["filename"]));

                                    // The article now uses the same content id as the source note
                                    // attachment.
                                    temps = temps + htmlTxt.Substring(endindex, posinsert + 5 - endindex) + "cid:" + imagedt.Rows[0]["contentid"].ToString() + "\"";
                                    endindex = endsrc + 1;
                                }
                                else
                                {
                                    temps = temps + htmlTxt.Substring(endindex, posinsert + 5 - endindex + boundary.Length);
                                    endindex = posinsert + 5 + boundary.Length;
                                }
                            }
                        }
                        temps = temps + htmlTxt.Substring(endindex, htmlTxt.Length - endindex);
                        htmlTxt = temps;
                        boundarynr++;
                    }
                }
            }

            // The remaining branches work on this copy, which is written back to htmlTxt at the
            // end; for knowledge base text it already holds the rewritten version.
            string filebackup = htmlTxt;
            if (textType == Enums.TextType.HelpdeskNote)
            {
                // A textId of -2 skips the rewrite for notes.
                if (textId != -2)
                {
                    string filedirectory = ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/helpdesk/";
                    // The absolute form is rooted at "/helpdesk/" on this host; the other two are
                    // bare relative links in "&amp;" and "&" forms.
                    string[] boundaries = new string[] { filedirectory +
                                    "HelpdeskActions.aspx?action=getattachement&amp;fileuid=",
                                    "HelpdeskActions.aspx?action=getattachement&amp;fileuid=",
                                    "HelpdeskActions.aspx?action=getattachement&fileuid=",};
                    foreach (string tempbd in boundaries)
                    {
                        temps = "";
                        endindex = 0;

                        while ((index = filebackup.Substring(endindex, filebackup.Length - endindex).IndexOf("src=\"" + tempbd, StringComparison.InvariantCulture)) > -1)
                        {
                            int posinsert = index + endindex; index = index + endindex + tempbd.Length + 5;
                            int endsrc = filebackup.Substring(index + 15).IndexOf('\"') + index + 15;
                            int indexfirstamp = filebackup.Substring(index + 15).IndexOf('&') + index + 15;
                            value = filebackup.Substring(index, indexfirstamp - index);
                            if (value.Length > 0 && value[0] == '&' || value.Length > 50)
                            {
                                temps += filebackup.Substring(endindex, posinsert + 5 - endindex + tempbd.Length);
                                endindex = posinsert + 5 + tempbd.Length;
                            }
                            else
                            {
                                // Unlike the knowledge base pass there is no exclusion list here,
                                // so repeated images of one uid all map to the first matching
                                // content id of this note.
                                imagedt = DB.ExecuteDataset("SELECT htblattachements.contentid FROM htblattachements INNER JOIN htblfiles ON htblattachements.fileid = htblfiles.fileid WHERE htblfiles.uid=@p1 AND htblattachements.noteid = @p2",
                                    DB.NewDBParameter("@p1", value), DB.NewDBParameter("@p2", textId));
                                if (imagedt.Rows.Count > 0)
                                {
                                    temps = temps + filebackup.Substring(endindex, posinsert + 5 - endindex) + "cid:" + imagedt.Rows[0]["contentid"].ToString() + "\"";
                                    endindex = endsrc + 1;
                                }
                                else
                                {
                                    temps = temps + filebackup.Substring(endindex, posinsert + 5 - endindex + tempbd.Length);
                                    endindex = posinsert + 5 + tempbd.Length;
                                }
                            }
                        }
                        temps = temps + filebackup.Substring(endindex, filebackup.Length - endindex);
                        filebackup = temps;
                    }
                }
            }
            else if (textType == Enums.TextType.Footer)
            {
                // Starts a DELETE of this user's footer attachments. Each attachment still
                // referenced appends " AND contentid <> @contentidN", so only unreferenced rows
                // are removed when it runs after the scan.
                string useratt = "DELETE FROM htblfooterattachements WHERE userid = " + textId;
                List<IDbDataParameter> userattParameters = new List<IDbDataParameter>();
                // Six footer URL variants: prefixed, absolute and "../../" relative, each in
                // "&amp;" and "&" forms.
                string[] footerboundaries = new string[] {
                    General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&amp;fileuid=",
                    General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&fileuid=",
                    ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&amp;fileuid=",
                    ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&fileuid=",
                    "../../helpdesk/HelpdeskActions.aspx?action=getfooterattachement&amp;fileuid=",
                    "../../helpdesk/HelpdeskActions.aspx?action=getfooterattachement&fileuid="};
                foreach (string tempfooterbd in footerboundaries)
                {
                    temps = "";
                    endindex = 0;

                    while ((index = filebackup.Substring(endindex, filebackup.Length - endindex).IndexOf("src=\"" + tempfooterbd, StringComparison.InvariantCulture)) > -1)
                    {
                        int posinsert = index + endindex; index = index + endindex + tempfooterbd.Length + 5;
                        int endsrc = filebackup.Substring(index + 15).IndexOf('\"') + index + 15;
                        // For footers the uid runs all the way to the closing quote rather than to
                        // the first '&', and the match is limited to rows owned by this user.
                        imagedt = DB.ExecuteDataset("SELECT htblfooterattachements.contentid FROM htblfooterattachements INNER JOIN htblfiles ON htblfooterattachements.fileid = htblfiles.fileid WHERE htblfiles.uid=@p1 AND htblfooterattachements.userid = @p2",
                            DB.NewDBParameter("@p1", filebackup.Substring(index, endsrc - index)), DB.NewDBParameter("@p2", textId));
                        // Starts empty so the content id choice below sees zero rows when this
                        // lookup is skipped.
                        DataTable notusedimgdt = new DataTable();
                        if (imagedt.Rows.Count > 0)
                        {
                            // Parameter names are numbered by list size, giving @contentid0,
                            // @contentid1 and so on, unique across all boundaries.
                            useratt = useratt + " AND contentid <> @contentid" + userattParameters.Count;
                            userattParameters.Add(DB.NewDBParameter("@contentid" + userattParameters.Count, imagedt.Rows[0]["contentid"].ToString()));
                        }
                        else
                        {
                            // Not owned by this user: the value is validated before it is looked
                            // up anywhere else.
                            value = filebackup.Substring(index, endsrc - index);
                            if (value.Length > 0 && value[0] == '&' || value.Length > 50)
                            {
                                temps += filebackup.Substring(endindex, posinsert + 5 - endindex + tempfooterbd.Length);
                                endindex = posinsert + 5 + tempfooterbd.Length;
                                // Invalid values skip the rewrite below; the src is left as it
                                // was.
                                continue;
                            }
                            else
                            {
                                // Looks for the file under any owner, including global footer
                                // rows, and copies the first match to this user so the footer
                                // keeps working.
                                notusedimgdt = DB.ExecuteDataset("SELECT htblfooterattachements.* FROM htblfooterattachements INNER JOIN htblfiles ON htblfooterattachements.fileid = htblfiles.fileid WHERE htblfiles.uid=@p1",
                                    DB.NewDBParameter("@p1", value));
                                if (notusedimgdt.Rows.Count > 0)
                                {
                                    useratt = useratt + " AND contentid <> @contentid" + userattParameters.Count;
                                    userattParameters.Add(DB.NewDBParameter("@contentid" + userattParameters.Count, notusedimgdt.Rows[0]["contentid"].ToString()));
                                    DB.ExecuteNonQuery("INSERT htblfooterattachements (fileid, mediatype, contentid, filename, userid) VALUES (@p1,@p2,@p3,@p4,@p5)",
                                        DB.NewDBParameter("@p1", notusedimgdt.Rows[0]["fileid"]),
                                        DB.NewDBParameter("@p2", notusedimgdt.Rows[0]["mediatype"]), DB.NewDBParameter("@p3", notusedimgdt.Rows[0]["contentid"]),
                                        DB.NewDBParameter("@p4", notusedimgdt.Rows[0]["filename"]), DB.NewDBParameter("@p5", textId));
                                }
                            }
                        }
                        // Uses this user's content id, else the one just copied, else an empty id,
                        // so the src becomes `src="cid:"` when nothing matches.
                        temps = temps + filebackup.Substring(endindex, posinsert + 5 - endindex) + "cid:" +
                            (imagedt.Rows.Count > 0 ? imagedt.Rows[0]["contentid"].ToString() :
                            (notusedimgdt.Rows.Count > 0 ? notusedimgdt.Rows[0]["contentid"].ToString() : "")) + "\"";

                        endindex = endsrc + 1;
                    }
                    temps = temps + filebackup.Substring(endindex, filebackup.Length - endindex);
                    filebackup = temps;
                }
                // Runs once after every boundary has been scanned. For example, user 7 owns ids a
                // and b but the footer only references a, so "... WHERE userid = 7 AND contentid
                // <> @contentid0" removes b.
                DB.ExecuteNonQuery(useratt, userattParameters.ToArray());
            }
            else if (textType == Enums.TextType.GlobalFooter)
            {

                // Global footer rows have a NULL userid; the same keep-list technique limits the
                // cleanup to unreferenced global rows.
                string useratt = "DELETE FROM htblfooterattachements WHERE userid IS NULL";
                List<IDbDataParameter> userattParameters = new List<IDbDataParameter>();
                // The integer keys are read later: keys 1 and 2 are the "../../" relative forms,
                // and keys 3 to 6 the prefixed and absolute forms.
                Dictionary<int, string> footerboundaries = new Dictionary<int, string>()
                {
                    { 1, "../../helpdesk/HelpdeskActions.aspx?action=getfooterattachement&amp;fileuid=" }, //upgrade
                    { 2, "../../helpdesk/HelpdeskActions.aspx?action=getfooterattachement&fileuid=" },
                    { 3, General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&amp;fileuid=" }, //prod
                    { 4, General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&fileuid=" },
                    { 5, ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&amp;fileuid=" },
                    { 6, ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getfooterattachement&fileuid=" }
                };
                foreach (KeyValuePair<int, string> tempfooterbd in footerboundaries)
                {
                    temps = "";
                    endindex = 0;

                    while ((index = filebackup.Substring(endindex, filebackup.Length - endindex).IndexOf("src=\"" + tempfooterbd.Value, StringComparison.InvariantCulture)) > -1)
                    {
                        int posinsert = index + endindex; index = index + endindex + tempfooterbd.Value.Length + 5;
                        int endsrc = filebackup.Substring(index + 15).IndexOf('\"') + index + 15;
                        // As with user footers, the uid is everything up to the closing quote.
                        string fileuid = filebackup.Substring(index, endsrc - index);
                        if (fileuid.Length > 0 && fileuid[0] == '&' || fileuid.Length > 50)
                        {
                            temps += filebackup.Substring(endindex, posinsert + 5 - endindex + tempfooterbd.Value.Length);
                            endindex = posinsert + 5 + tempfooterbd.Value.Length;
                        }
                        else
                        {

                            // The lookup ignores the owner, so a user's footer image can be found
                            // and shared globally.
                            imagedt = DB.ExecuteDataset("SELECT htblfooterattachements.contentid, htblfooterattachements.fileid, htblfooterattachements.contentid, htblfooterattachements.mediatype, htblfooterattachements.filename, htblfooterattachements.userid  FROM htblfooterattachements INNER JOIN htblfiles ON htblfooterattachements.fileid = htblfiles.fileid WHERE htblfiles.uid=@p1",
                                DB.NewDBParameter("@p1", fileuid));
                            if (imagedt.Rows.Count > 0)
                            {
                                // Protects this content id from the final DELETE, which also
                                // covers a global copy inserted just below with the same id.
                                useratt = useratt + " AND contentid <> @contentid" + userattParameters.Count;
                                userattParameters.Add(DB.NewDBParameter("@contentid" + userattParameters.Count, imagedt.Rows[0]["contentid"].ToString()));
                            }

                            temps = temps + filebackup.Substring(endindex, posinsert + 5 - endindex) + "cid:" +
                            (imagedt.Rows.Count > 0 ? imagedt.Rows[0]["contentid"].ToString() : "") + "\"";

                            // For non-relative forms whose row belongs to a user, a global copy
                            // with NULL userid is inserted so that the global footer owns its own
                            // row.
                            if (tempfooterbd.Key > 2 && imagedt.Rows.Count > 0 && imagedt.Rows[0]["userid"].ToString() != "")
                            {
                                DB.ExecuteDataset("INSERT INTO htblfooterattachements(userid,fileid,contentid,mediatype,filename) VALUES(@userid,@fileid,@contentid,@mediatype,@filename)",
                                    DB.NewDBParameter("@userid", DBNull.Value), DB.NewDBParameter("@fileid", imagedt.Rows[0]["fileid"]), DB.NewDBParameter("@contentid", imagedt.Rows[0]["contentid"]),
                                    DB.NewDBParameter("@mediatype", imagedt.Rows[0]["mediatype"]), DB.NewDBParameter("@filename", imagedt.Rows[0]["filename"]));
                            }
                            endindex = endsrc + 1;
                        }
                    }
                    temps = temps + filebackup.Substring(endindex, filebackup.Length - endindex);
                    filebackup = temps;
                }
                // Removes the global footer rows that are no longer referenced.
                DB.ExecuteNonQuery(useratt, userattParameters.ToArray());
            }
            else if (textType == Enums.TextType.EmailTemplate)
            {
                // Email templates use the same textId -2 rule as notes.
                if (textId != -2)
                {
                    string[] boundaries = new string[] {
                    ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/configuration/HelpdeskEmail/HelpdeskEmailActions.aspx?action=getemailtemplateattachment&amp;fileuid=",
                                    ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/configuration/HelpdeskEmail/HelpdeskEmailActions.aspx?action=getemailtemplateattachment&fileuid=",
                                    "HelpdeskEmailActions.aspx?action=getemailtemplateattachment&amp;fileuid=",
                                    "HelpdeskEmailActions.aspx?action=getemailtemplateattachment&fileuid="};
                    foreach (string tempbd in boundaries)
                    {
                        temps = "";
                        endindex = 0;

                        while ((index = filebackup.Substring(endindex, filebackup.Length - endindex).IndexOf("src=\"" + tempbd, StringComparison.InvariantCulture)) > -1)
                        {
                            int posinsert = index + endindex; index = index + endindex + tempbd.Length + 5;
                            int endsrc = filebackup.Substring(index + 15).IndexOf('\"') + index + 15;
                            int indexfirstamp = filebackup.Substring(index + 15).IndexOf('&') + index + 15;
                            value = filebackup.Substring(index, indexfirstamp - index);
                            if (value.Length > 0 && value[0] == '&' || value.Length > 50)
                            {
                                temps += filebackup.Substring(endindex, posinsert + 5 - endindex + tempbd.Length);
                                endindex = posinsert + 5 + tempbd.Length;
                            }
                            else
                            {
                                // Matches by uid alone, with no template id filter, and rewrites
                                // even when nothing is found, which gives an empty cid.
                                imagedt = DB.ExecuteDataset("SELECT htblemailtemplatesattachements.contentid FROM htblemailtemplatesattachements INNER JOIN htblfiles ON htblemailtemplatesattachements.fileid = htblfiles.fileid WHERE htblfiles.uid=@p1",
                                    DB.NewDBParameter("@p1", value));
                                temps = temps + filebackup.Substring(endindex, posinsert + 5 - endindex) + "cid:" +
                                            (imagedt.Rows.Count > 0 ? imagedt.Rows[0]["contentid"].ToString() : "") + "\"";
                                endindex = endsrc + 1;
                            }
                        }
                        temps = temps + filebackup.Substring(endindex, filebackup.Length - endindex);
                        filebackup = temps;
                    }
                }
            }
            else if (textType == Enums.TextType.Template)
            {
                // Template images served from templatefiles become "cid:[draggedimg]@" followed by
                // the tag's alt text.
                temps = "";
                endindex = 0;

                while ((index = filebackup.Substring(endindex, filebackup.Length - endindex).IndexOf("src=\"" + General.PathPrefix() + "helpdesk/templatefiles/")) > -1)
                {
                    index = index + endindex;
                    int endsrc = filebackup.Substring(index + 15).IndexOf('\"') + index + 15;

                    // ends is the first '>' after the src, normally the end of this img tag; the
                    // nearest alt=" before it supplies the identifier.
                    int ends = filebackup.Substring(index + 15).IndexOf(">", StringComparison.InvariantCulture) + index + 15;
                    int startalt = filebackup.Substring(0, ends).LastIndexOf("alt=\"", StringComparison.InvariantCulture);
                    // With no alt attribute anywhere before the tag, the identifier is empty.
                    string guid = startalt == -1 ? "" : filebackup.Substring(startalt + 5, filebackup.Substring(startalt + 5).IndexOf('"'));

                    // index + 5 keeps `src="` and the URL is replaced by the placeholder.
                    temps = temps + filebackup.Substring(endindex, index + 5 - endindex) + "cid:[draggedimg]@" + guid + "\"";
                    endindex = endsrc + 1;
                }
                temps = temps + filebackup.Substring(endindex, filebackup.Length - endindex);
                filebackup = temps;
            }

            // Publishes the rewritten copy back through the ref parameter.
            htmlTxt = filebackup;
        }
        #endregion

        #region internal static Dictionary<string, byte[]> ProccessHtmlTicketInlineForAC(ref string htmlTxt, Enums.TextType textType, int textId)
        /// <summary>
        /// Converts and inline src into mime images
        /// </summary>
        /// <param name="htmlTxt">String referenced</param>
        /// <param name="textType">Type of text</param>
        /// <param name="textId">If not new saved then specify the current text id</param>
        internal static Dictionary<string, byte[]> ProccessHtmlTicketInlineForAC(ref string htmlTxt, Enums.TextType textType, int textId)
        {
            // Maps "cid:name@random" keys to the image bytes that must be attached when sending.
            Dictionary<string, byte[]> drawingImages = new Dictionary<string, byte[]>();
            HttpContext ctx = HttpContext.Current;
            // Runs first so data: URIs are already turned into cid keys, with their bytes in
            // drawingImages, before template files are handled.
            HtmlAttachemntSrc(textType, textId, ref htmlTxt, ref drawingImages);

            int index; int indexend;
            string temps;
            string[] boundaries;

            temps = "";
            index = 0;
            indexend = 0;

            // Only helpdesk notes embed template files; other text types just get the data: URI
            // conversion.
            if (textType == Enums.TextType.HelpdeskNote)
            {
                // The prefixed path and its absolute form on this host.
                boundaries = new string[] {
                    General.PathPrefix() + "helpdesk/templatefiles/",
                    ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/templatefiles/"};

                foreach (string tempbd in boundaries)
                {
                    temps = "";
                    indexend = 0;
                    // The bounds check stops the loop once indexend has run to or past the end of
                    // the text.
                    while (indexend < htmlTxt.Length && (index = htmlTxt.Substring(indexend, htmlTxt.Length - indexend).IndexOf("src=\"" + tempbd, StringComparison.InvariantCulture)) > -1)
                    {
                        index = index + indexend;
                        int endsrc = 0;
                        // Returns the sanitised alt text, or "", and sets endsrc to the src's
                        // closing quote.
                        string filename = extractcodefromtext(htmlTxt, index, ref endsrc);
                        string src = htmlTxt.Substring(index + 5, endsrc - (index + 5));
                        // Splits on both slash kinds; the last segment is the file name on disk.
                        string[] srcparts = src.Split('/', '\\');
                        if (filename == "")
                            filename = srcparts[srcparts.Length - 1];

                        // Two 8-hex-character pieces of separate GUIDs joined by a dot, for
                        // example "3f2a9c1b.7d04e6aa", so keys are unique per occurrence.
                        string guid = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8) + "." + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8);
                        try
                        {
                            // A missing file or any other read failure is ignored, so the src is
                            // still rewritten but no bytes are attached for it.
                            drawingImages.Add("cid:" + filename + "@" + guid,
                                System.IO.File.ReadAllBytes(AppDomain.CurrentDomain.BaseDirectory + "helpdesk/templatefiles/" + srcparts[srcparts.Length - 1]));
                        }
                        catch { }

                        // Replaces the template URL with the new cid key, keeping `src="`.
                        temps = temps + htmlTxt.Substring(indexend, index + 5 - indexend) + "cid:" + filename + "@" + guid + "\"";
                        indexend = endsrc + 1;
                    }
                    // The guard avoids a Substring past the end when the last match closed at the
                    // final character.
                    temps = temps + (indexend < htmlTxt.Length ? htmlTxt.Substring(indexend, htmlTxt.Length - indexend) : "");
                    htmlTxt = temps;
                }
            }

            return drawingImages;
        }


        #endregion

        #region internal static Dictionary<string, string> HtmlAttachemntSrcFromNotes(ref string htmlTxt, Enums.TextType textType, int textId)
        /// <summary>
        /// Replaces the links to attachments of other notes with content ids
        /// </summary>
        /// <param name="htmlTxt">String referenced</param>
        /// <param name="textType">Type of text</param>
        /// <param name="textId">Text id</param>
        /// <returns>The content ids with the file uids they point to</returns>
        internal static Dictionary<string, string> HtmlAttachemntSrcFromNotes(ref string htmlTxt, Enums.TextType textType, int textId)
        {
            // Maps each new "cid:name@random" key to the file uid it replaced; no bytes are
            // loaded. This is the Dictionary<string, string> shape that HtmlAttachemntSrcOther
            // reads under FromOtherNote.
            Dictionary<string, string> noteImages = new Dictionary<string, string>();
            HttpContext ctx = HttpContext.Current;
            // Absolute and root-relative links to note attachments, each with "&" and "&amp;".
            string[] boundaries = new string[] {
                ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getattachement&fileuid=",
                ctx.Request.Url.GetLeftPart(UriPartial.Authority) + General.PathPrefix() + "helpdesk/HelpdeskActions.aspx?action=getattachement&amp;fileuid=",
                "/helpdesk/HelpdeskActions.aspx?action=getattachement&amp;fileuid=",
                "/helpdesk/HelpdeskActions.aspx?action=getattachement&fileuid="};

            foreach (string tempbd in boundaries)
            {
                string temps = "";
                int indexend = 0;
                int index = 0;
                while (indexend < htmlTxt.Length && (index = htmlTxt.Substring(indexend, htmlTxt.Length - indexend).IndexOf("src=\"" + tempbd, StringComparison.InvariantCulture)) > -1)
                {
                    int posinsert = index + indexend;
                    int endsrc = 0;
                    // The alt text becomes the file name, and endsrc marks the closing quote of
                    // this src.
                    string filename = extractcodefromtext(htmlTxt, posinsert, ref endsrc);
                    string guid = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8) + "." + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8);
                    // Start of the uid: the match position plus `src="` (5) plus the boundary
                    // length.
                    int startvalue = index + tempbd.Length + indexend + 5;
                    int indexfirstamp = htmlTxt.Substring(startvalue + 15).IndexOf('&') + startvalue + 15;
                    string fileuid = htmlTxt.Substring(startvalue, indexfirstamp - startvalue);
                    // Values that start with '&' or are over 50 characters are left in place, and
                    // the scan resumes after the boundary.
                    if (fileuid.Length > 0 && fileuid[0] == '&' || fileuid.Length > 50)
                    {
                        temps += htmlTxt.Substring(indexend, posinsert + 5 - indexend + tempbd.Length);
                        indexend = posinsert + 5 + tempbd.Length;
                    }
                    else
                    {
                        // Without an alt text the name comes from any attachment row for this uid;
                        // if none exists the key becomes "cid:@random".
                        if (filename == "")
                        {
                            DataTable filedt = DB.ExecuteDataset("SELECT TOP 1 htblattachements.filename FROM htblfiles INNER JOIN htblattachements ON htblattachements.fileid = htblfiles.fileid WHERE htblfiles.uid = @p1",
                                DB.NewDBParameter("@p1", fileuid));
                            if (filedt.Rows.Count > 0)
                                filename = filedt.Rows[0]["filename"].ToString();
                        }
                        noteImages.Add("cid:" + filename + "@" + guid, fileuid);
                        temps = temps + htmlTxt.Substring(indexend, posinsert + 5 - indexend) + "cid:" + filename + "@" + guid + "\"";
                        // Resumes after the closing quote, so the original query string is
                        // dropped.
                        indexend = endsrc + 1;
                    }
                }
                temps = temps + (indexend < htmlTxt.Length ? htmlTxt.Substring(indexend, htmlTxt.Length - indexend) : "");
                htmlTxt = temps;
            }
            return noteImages;
        }
        #endregion

        #region internal static Dictionary<string, byte[]> ProccessHtmlTicketInlineAndImages(ref string htmlTxt, Enums.TextType textType, int textId)
        /// <summary>
        /// Converts the inline images into mime images and sets the attachment sources
        /// </summary>
        /// <param name="htmlTxt">String referenced</param>
        /// <param name="textType">Type of text</param>
        /// <param name="textId">If not new saved then specify the current text id</param>
        internal static Dictionary<string, byte[]> ProccessHtmlTicketInlineAndImages(ref string htmlTxt, Enums.TextType textType, int textId)
        {
            // The order matters. Data: URIs and template images are turned into cid: first, so the
            // following server-URL pass cannot match them, because their src no longer starts with
            // a known boundary.
            Dictionary<string, byte[]> drawingImages = ProccessHtmlTicketInlineForAC(ref htmlTxt, textType, textId);
            ProccessHtmlTicketInline(ref htmlTxt, textType, textId);
            return drawingImages;
        }
        #endregion

        #region private static void CheckTicketDirectoryExist()

        /// <summary>
        /// Checks if the ticket and template folder exist and tries to create them.
        /// </summary>
        private static void CheckTicketDirectoryExist()
        {
            // Pairs each required folder with the message shown if it cannot be created.
            Dictionary<string, string> directories = new Dictionary<string, string>() {
                    { GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskFiles), "Error creating helpdesk attachments directory." },
                    { GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskTemplateFiles), "Error creating template attachments directory." }
                };

            // Existing folders are left alone, and each missing one is created.
            foreach (KeyValuePair<string, string> sel in directories)
                if (!System.IO.Directory.Exists(sel.Key))
                {
                    // A creation failure becomes a CustomException carrying the friendly text, an
                    // HTML line break and the system message.
                    try
                    { System.IO.Directory.CreateDirectory(sel.Key); }
                    catch (Exception ex)
                    { throw new GARTATRO.Exceptions.CustomException(sel.Value + "<br/>" + ex.Message); }
                }
        }

        #endregion

        #region private static string extractcodefromtext(string inputText, int index, ref int end)
        /// <summary>
        /// index must point at `src="`. It sets end to the src's closing quote, searched from 15
        /// characters ahead, and returns the alt text of the same tag, found as the last alt="
        /// before the first '&gt;' after the src. Tags are stripped by the sanitizer, which is
        /// given no allowed tags, and entities are decoded; the result is "" when no alt exists.
        /// </summary>
        private static string extractcodefromtext(string inputText, int index, ref int end)
        {
            end = inputText.Substring(index + 15).IndexOf('\"') + index + 15;
            int ends = inputText.Substring(index + 15).IndexOf(">", StringComparison.InvariantCulture) + index + 15;
            int startalt = inputText.Substring(0, ends).LastIndexOf("alt=\"", StringComparison.InvariantCulture);
            string imgext = startalt == -1 ? "" : inputText.Substring(startalt + 5, inputText.Substring(startalt + 5).IndexOf('"'));
            string name = System.Web.HttpUtility.HtmlDecode(Vereyon.Web.HtmlSanitizer.SanitizeHtml(imgext, new string[0]));
            return name;
        }
        #endregion

        /// <summary>
        /// Resolves both paths fully and compares them case-insensitively. The root gets a trailing
        /// separator so that "C:\t" does not accept "C:\t2\x". For example, folder "C:\t\" and file
        /// "C:\t\..\x.txt" resolve to "C:\x.txt", which gives false.
        /// </summary>
        private static bool IsPathInFolder(string folder, string file)
        {
            // An empty folder is treated as the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #region private static void HtmlAttachemntSrc(Enums.TextType textType, int textId, ref string htmlTxt, ref Dictionary<string, byte[]> drawingImages)
        /// <summary>
        /// Sets the image attachments for all the advanced text tabs
        /// </summary>
        /// <param name="textType">Text type</param>
        /// <param name="textId">Text id</param>
        /// <param name="htmlTxt">String by reference</param>
        private static void HtmlAttachemntSrc(Enums.TextType textType, int textId, ref string htmlTxt,
                ref Dictionary<string, byte[]> drawingImages)
        {
            // Replaces each `src="data:image/...;base64,..."` with a cid reference. Templates
            // write the image to disk, and other types keep the bytes in drawingImages.
            // nrlschecked is how far the input has been consumed.
            HttpContext ctx = HttpContext.Current;
            CheckTicketDirectoryExist();

            int nrlschecked = 0;
            string temps = "";
            string filename;
            int index = 0;
            while (nrlschecked < htmlTxt.Length && (index = htmlTxt.Substring(nrlschecked, htmlTxt.Length - nrlschecked).IndexOf("src=\"data:image/", StringComparison.InvariantCulture)) > -1)
            {
                int posinsert = index + nrlschecked;
                try
                {
                    // Takes the text from just after `src="data:image/` (16 characters) up to the
                    // next ';' as the extension, for example "png" from "data:image/png;base64,".
                    string lsimgext = htmlTxt.Substring(posinsert + 15 + 1, htmlTxt.Substring(posinsert + 16).IndexOf(';'));
                    // If the next ';' lies beyond another src=", this URI is treated as malformed,
                    // and the catch copies it through unchanged.
                    if (lsimgext.Contains("src=\""))
                    {
                        throw new System.Exception("Possible other image tag");
                    }

                    int endsrc = 0;
                    filename = extractcodefromtext(htmlTxt, posinsert, ref endsrc);
                    if (filename == "")
                    {
                        // Without alt text a GUID name is generated, with "jpeg" shortened to
                        // "jpg".
                        filename = Guid.NewGuid() + "." + (lsimgext == "jpeg" ? "jpg" : lsimgext);
                    }


                    if (textType == Enums.TextType.Template)
                    {
                        // The base64 payload starts 8 characters after the first ';', which skips
                        // ";base64,", and ends at the closing quote.
                        using (MemoryStream ms = new System.IO.MemoryStream(Convert.FromBase64String(htmlTxt.Substring(htmlTxt.Substring(posinsert).IndexOf(';') + posinsert + 8, endsrc - (htmlTxt.Substring(posinsert).IndexOf(';') + posinsert + 8)))))
                        {
                            using System.Drawing.Image lsimage = System.Drawing.Image.FromStream(ms);
                            // Saved as "_<textId>_<filename>" under helpdesk/templatefiles, and
                            // the src becomes the "[draggedimg]" placeholder followed by the file
                            // name.
                            lsimage.Save(ctx.Server.MapPath("~/helpdesk/") + General.CombinePath("templatefiles", new string[] { "_" + textId + "_" + filename }));
                        }
                        temps = temps + htmlTxt.Substring(nrlschecked, posinsert + 5 - nrlschecked) + "cid:[draggedimg]@" + filename + "\"";
                    }
                    else
                    {
                        string guid = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8) + "." + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8);
                        // The key has the form "cid:filename@random"; HtmlAttachemntSrcOther takes
                        // the file name back out of it with LastIndexOf("@").
                        drawingImages.Add("cid:" + filename + "@" + guid,
                            Convert.FromBase64String(htmlTxt.Substring(htmlTxt.Substring(posinsert).IndexOf(';') + posinsert + 8, endsrc - (htmlTxt.Substring(posinsert).IndexOf(';') + posinsert + 8))));
                        temps = temps + htmlTxt.Substring(nrlschecked, posinsert + 5 - nrlschecked) + "cid:" + filename + "@" + guid + "\"";
                    }
                    // Continues after the closing quote of the data URI.
                    nrlschecked = endsrc + 1;
                }
                catch
                {
                    // Any failure, such as bad base64, no ';' or bytes that are not an image,
                    // copies the text through the end of `src="data:image/` and resumes there, so
                    // the data URI remains in the output.
                    temps = temps + htmlTxt.Substring(nrlschecked, posinsert + 15 + 1 - nrlschecked);
                    nrlschecked = posinsert + 15 + 1;
                }
            }
            // Appends whatever follows the last match, if anything.
            temps = temps + (nrlschecked < htmlTxt.Length ? htmlTxt.Substring(nrlschecked, htmlTxt.Length - nrlschecked) : "");
            htmlTxt = temps;
        }
        #endregion

        #region internal static Dictionary<string, string> HtmlAttachemntSrcOther(Enums.TextType textType, Dictionary<Enums.TextAttachments, object> attachementsAndPostedInlineImgs, int textId)
        /// <summary>
        /// Sets the image attachments for all the advanced text tabs
        /// </summary>
        /// <param name="textType">Text type</param>
        /// <param name="textId">Text id</param>
        /// <param name="attachementsAndPostedInlineImgs">List of attachements that another container holds by refference</param>
        internal static Dictionary<string, string> HtmlAttachemntSrcOther(Enums.TextType textType, Dictionary<Enums.TextAttachments, object> attachementsAndPostedInlineImgs, int textId)
        {
            // Stores the images and files collected for a saved text and links them to it in the
            // attachment table for its type. It returns a map from each incoming cid key to its
            // final "cid:<fileid>.<fileid>@..." value, which callers can use to rewrite the HTML.
            HttpContext ctx = HttpContext.Current;
            Dictionary<string, string> drawingImages = new Dictionary<string, string>();
            CheckTicketDirectoryExist();

            System.IO.Stream fileContent;
            int filledvalues;
            int x;
            int templatenr;
            HttpFileCollection ctxFileColl;
            byte[] posted_byte;
            string contenttype;
            int newsavedfileid;
            System.IO.MemoryStream inlineImage;
            int filledtemplates;
            System.IO.MemoryStream ms;
            string filename;
            DataTable imagedt;

            // Dragged images, meaning the byte dictionary built from data: URIs, are persisted for
            // every text type except Template.
            if (textType == Enums.TextType.HelpdeskNote || textType == Enums.TextType.Footer ||
                textType == Enums.TextType.GlobalFooter || textType == Enums.TextType.EmailTemplate
                || textType == Enums.TextType.Knowledgebase)
            {
                if (attachementsAndPostedInlineImgs.ContainsKey(GARTATRO.Enums.TextAttachments.Dragged))
                {
                    Dictionary<string, byte[]> tempdrawingimages = (Dictionary<string, byte[]>)attachementsAndPostedInlineImgs[GARTATRO.Enums.TextAttachments.Dragged];
                    if (tempdrawingimages.Count > 0)
                    {
                        foreach (KeyValuePair<string, byte[]> temp in tempdrawingimages)
                        {
                            inlineImage = new System.IO.MemoryStream(temp.Value);
                            try
                            {
                                using System.Drawing.Image lsimage = System.Drawing.Image.FromStream(inlineImage);
                                // FromStream moved the position, and addinlinetodb hashes from the
                                // current position, so it must go back to 0.
                                inlineImage.Position = 0;
                                filename = temp.Key.Substring(4, temp.Key.LastIndexOf("@", StringComparison.InvariantCulture) - 4);
                                newsavedfileid = addinlinetodb(inlineImage);

                                if (textType == Enums.TextType.HelpdeskNote)
                                {
                                    DB.ExecuteNonQuery("INSERT INTO htblattachements(noteid,fileid,contentid,mediatype,filename) VALUES (@noteid, @fileid,@contentid,@mediatype,@filename)",
                                        DB.NewDBParameter("@noteid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                    DB.NewDBParameter("@contentid", newsavedfileid + "." + newsavedfileid + temp.Key.Substring(4 + filename.Length)),
                                    DB.NewDBParameter("@mediatype", General.GetImageContentType(lsimage)),
                                    DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                }
                                else if (textType == Enums.TextType.EmailTemplate)
                                {
                                    DB.ExecuteDataset("INSERT INTO htblemailtemplatesattachements(templateid,fileid,contentid,mediatype,filename) VALUES(@templateid,@fileid,@contentid,@mediatype,@filename)",
                                        DB.NewDBParameter("@templateid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                    DB.NewDBParameter("@contentid", newsavedfileid + "." + newsavedfileid + temp.Key.Substring(4 + filename.Length)),
                                    DB.NewDBParameter("@mediatype", General.GetImageContentType(lsimage)),
                                    DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                }
                                else if (textType == Enums.TextType.Knowledgebase)
                                {
                                    DB.ExecuteDataset("INSERT INTO htblknowledgebaseattachments(kbid,fileid,contentid,mediatype,filename) VALUES(@kbid,@fileid,@contentid,@mediatype,@filename)",
                                        DB.NewDBParameter("@kbid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                    DB.NewDBParameter("@contentid", newsavedfileid + "." + newsavedfileid + temp.Key.Substring(4 + filename.Length)),
                                    DB.NewDBParameter("@mediatype", General.GetImageContentType(lsimage)),
                                    DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                }
                                else
                                {
                                    // Footer images: global footers store a NULL userid, and user
                                    // footers store textId as the owner.
                                    DB.ExecuteDataset("INSERT INTO htblfooterattachements(userid,fileid,contentid,mediatype,filename) VALUES(@userid,@fileid,@contentid,@mediatype,@filename)",
                                        DB.NewDBParameter("@userid", (textType == Enums.TextType.GlobalFooter ? DBNull.Value : (object)textId)), DB.NewDBParameter("@fileid", newsavedfileid),
                                        DB.NewDBParameter("@contentid", newsavedfileid + "." + newsavedfileid + temp.Key.Substring(4 + filename.Length)),
                                        DB.NewDBParameter("@mediatype", General.GetImageContentType(lsimage)),
                                        DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                }
                                // Lets callers swap the temporary key for the stored content id.
                                drawingImages.Add(temp.Key, "cid:" + newsavedfileid + "." + newsavedfileid + temp.Key.Substring(4 + filename.Length));
                            }
                            finally { inlineImage.Dispose(); }
                        }
                    }
                }
            }

            // Uploaded files, posted inline images, template attachments and images from other
            // notes are stored only for notes and knowledge base articles.
            if (textType == Enums.TextType.HelpdeskNote || textType == Enums.TextType.Knowledgebase)
            {
                int j;
                if (attachementsAndPostedInlineImgs.ContainsKey(Enums.TextAttachments.FileCollection))
                {
                    ctxFileColl = (HttpFileCollection)attachementsAndPostedInlineImgs[Enums.TextAttachments.FileCollection];
                    for (j = 0; j < ctxFileColl.Count; j++)
                    {
                        fileContent = ctxFileColl[j].InputStream;
                        try
                        {
                            // Upload slots without a file have an empty FileName and are skipped.
                            if (ctxFileColl[j].FileName != "")
                            {
                                // Keeps only the text after the last backslash, for example
                                // "C:\docs\a.pdf" gives "a.pdf".
                                filename = ctxFileColl[j].FileName.IndexOf('\\') > -1 ? ctxFileColl[j].FileName.Substring(ctxFileColl[j].FileName.LastIndexOf('\\') + 1) : ctxFileColl[j].FileName;
                                newsavedfileid = addinlinetodb(fileContent);

                                if (textType == Enums.TextType.Knowledgebase)
                                {
                                    // Knowledge base files get a content id of the name (up to 50
                                    // characters) + "@" + id.id. Note files get a NULL content id,
                                    // which makes them plain attachments.
                                    DB.ExecuteDataset("INSERT INTO htblknowledgebaseattachments(kbid,fileid,contentid,mediatype,filename) VALUES(@kbid,@fileid,@contentid,@mediatype,@filename)",
                                        DB.NewDBParameter("@kbid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                        DB.NewDBParameter("@contentid", (filename.Length > 50 ? filename.Substring(0, 50) : filename) + "@" + newsavedfileid + "." + newsavedfileid),
                                        DB.NewDBParameter("@mediatype", ctxFileColl[j].ContentType),
                                        DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                }
                                else
                                {
                                    DB.ExecuteDataset("INSERT INTO htblattachements(noteid,fileid, mediatype, filename, contentid) VALUES(@noteid,@fileid,@mediatype,@filename,@contentid)",
                                        DB.NewDBParameter("@noteid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                        DB.NewDBParameter("@contentid", DBNull.Value), DB.NewDBParameter("@mediatype", ctxFileColl[j].ContentType),
                                        DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                }
                            }
                        }
                        finally { if (fileContent != null) fileContent.Dispose(); }
                    }
                }

                // The stored value is the count of posted inline images; each numbered request
                // field holds a data URI and has a matching name field.
                if (attachementsAndPostedInlineImgs.ContainsKey(Enums.TextAttachments.Inline))
                {
                    for (filledvalues = (int)attachementsAndPostedInlineImgs[Enums.TextAttachments.Inline], x = 1; x <= filledvalues; x++)
                    {
                        // Only values that contain "base64" after the first character are used;
                        // missing or other fields are skipped.
                        int base64index = (ctx.Request["inlineattachment" + x] ?? "").IndexOf("base64", StringComparison.InvariantCulture);
                        if (ctx.Request["inlineattachment" + x] != null && base64index > 0)
                        {
                            // Decoding starts 7 characters after "base64", which skips "base64,".
                            posted_byte = System.Convert.FromBase64String(ctx.Request["inlineattachment" + x].Substring(base64index + 7));
                            ms = new System.IO.MemoryStream(posted_byte);
                            {
                                try
                                {
                                    filename = ctx.Request["inlineattachmentname" + x];
                                    newsavedfileid = addinlinetodb(ms);
                                    // The media type is the text between "data:" and ";base64,".
                                    // For example, "data:image/png;base64,..." has "base64," at
                                    // 15, so Substring(5, 9) gives "image/png". When "base64,"
                                    // starts before position 8, it falls back to
                                    // application/octet-stream.
                                    contenttype = ctx.Request["inlineattachment" + x].IndexOf("base64,", StringComparison.InvariantCulture) < 8 ? "application/octet-stream" : ctx.Request["inlineattachment" + x].Substring(5, ctx.Request["inlineattachment" + x].IndexOf("base64,", StringComparison.InvariantCulture) - 6);
                                    if (textType == Enums.TextType.Knowledgebase)
                                    {
                                        DB.ExecuteDataset("INSERT INTO htblknowledgebaseattachments(kbid,fileid,contentid,mediatype,filename) VALUES(@kbid,@fileid,@contentid,@mediatype,@filename)",
                                            DB.NewDBParameter("@kbid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                            DB.NewDBParameter("@contentid", (filename.Length > 256 ? filename.Substring(0, 256) : filename) + "@" + newsavedfileid + "." + newsavedfileid),
                                            DB.NewDBParameter("@mediatype", contenttype), DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                    }
                                    else
                                    {
                                        DB.ExecuteDataset("INSERT INTO htblattachements(noteid, fileid, mediatype, filename, contentid) VALUES (@noteid,@fileid,@mediatype,@filename,@contentid)",
                                            DB.NewDBParameter("@noteid", textId), DB.NewDBParameter("@fileid", newsavedfileid),
                                            DB.NewDBParameter("@contentid", DBNull.Value), DB.NewDBParameter("@mediatype", contenttype),
                                            DB.NewDBParameter("@filename", (filename.Length > 256 ? filename.Substring(0, 256) : filename)));
                                    }
                                }
                                finally { ms.Dispose(); }
                            }
                        }
                    }
                }

                // Template attachments name files inside the template folder; IsPathInFolder
                // rejects names such as "..\x" that resolve outside it.
                if (attachementsAndPostedInlineImgs.ContainsKey(Enums.TextAttachments.Template))
                {
                    for (filledtemplates = (int)attachementsAndPostedInlineImgs[Enums.TextAttachments.Template], templatenr = 1; templatenr <= filledtemplates; templatenr++)
                    {
                        if (ctx.Request["templateattachment" + templatenr] != null
                            && IsPathInFolder(GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskTemplateFiles),
                                GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskTemplateFiles) + ctx.Request["templateattachment" + templatenr]))
                        {
                            using (System.IO.Stream fs = new System.IO.FileStream(GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskTemplateFiles) + ctx.Request["templateattachment" + templatenr], System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                // The stored name drops everything up to the first '_', for
                                // example "12_report.pdf" gives "report.pdf".
                                string attachmentname = ctx.Request["templateattachment" + templatenr].Substring(ctx.Request["templateattachment" + templatenr].IndexOf("_", StringComparison.InvariantCulture) + 1);
                                int newsaveddbfileid = addinlinetodb(fs);
                                contenttype = "application/octet-stream";
                                try
                                {
                                    // The media type comes from the "Content Type" value of the
                                    // extension's key under HKEY_CLASSES_ROOT; a missing key is
                                    // ignored and leaves application/octet-stream.
                                    RegistryKey rk = Registry.ClassesRoot;
                                    using RegistryKey rk2 = rk.OpenSubKey(Path.GetExtension(GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskTemplateFiles) + ctx.Request["templateattachment" + templatenr]));
                                    contenttype = rk2.GetValue("Content Type").ToString();
                                }
                                catch { }

                                // Stored as a note attachment with no content id.
                                DB.ExecuteDataset("INSERT INTO htblattachements(noteid, fileid, mediatype, filename, contentid) VALUES(@noteid,@fileid,@mediatype,@filename,@contentid)",
                                    DB.NewDBParameter("@noteid", textId), DB.NewDBParameter("@fileid", newsaveddbfileid),
                                    DB.NewDBParameter("@contentid", DBNull.Value), DB.NewDBParameter("@mediatype", contenttype),
                                    DB.NewDBParameter("@filename", (attachmentname.Length > 256 ? attachmentname.Substring(0, 256) : attachmentname)));
                            }
                        }
                    }
                }
                if (attachementsAndPostedInlineImgs.ContainsKey(Enums.TextAttachments.FromOtherNote))
                {
                    // Each entry maps a cid key to a file uid, as produced by
                    // HtmlAttachemntSrcFromNotes; the existing file is reused and nothing is
                    // written to disk.
                    foreach (KeyValuePair<string, string> noteimage in (Dictionary<string, string>)attachementsAndPostedInlineImgs[Enums.TextAttachments.FromOtherNote])
                    {
                        imagedt = DB.ExecuteDataset("SELECT TOP 1 htblfiles.fileid, htblattachements.mediatype, htblattachements.filename FROM htblfiles INNER JOIN htblattachements ON htblattachements.fileid = htblfiles.fileid\r\n                                                                            WHERE htblfiles.uid = @p1",
                            DB.NewDBParameter("@p1", noteimage.Value));
                        try
                        {
                            if (textType == Enums.TextType.Knowledgebase)
                            {
                                DB.ExecuteDataset("INSERT INTO htblknowledgebaseattachments(kbid,fileid,contentid,mediatype,filename) VALUES(@kbid,@fileid,@contentid,@mediatype,@filename)",
                                    DB.NewDBParameter("@kbid", textId), DB.NewDBParameter("@fileid", imagedt.Rows[0]["fileid"]),
                                    DB.NewDBParameter("@contentid", imagedt.Rows[0]["fileid"] + "." + imagedt.Rows[0]["fileid"] + noteimage.Key.Substring(4 + noteimage.Key.Substring(4, noteimage.Key.IndexOf("@") - 4).Length)),
                                    DB.NewDBParameter("@mediatype", imagedt.Rows[0]["mediatype"]),
                                    DB.NewDBParameter("@filename", imagedt.Rows[0]["filename"]));
                            }
                            else
                            {
                                DB.ExecuteDataset("INSERT INTO htblattachements(noteid,fileid,mediatype,filename,contentid) VALUES(@noteid,@fileid,@mediatype,@filename,@contentid)",
                                    DB.NewDBParameter("@noteid", textId), DB.NewDBParameter("@fileid", imagedt.Rows[0]["fileid"]),
                                DB.NewDBParameter("@contentid", imagedt.Rows[0]["fileid"] + "." + imagedt.Rows[0]["fileid"] + noteimage.Key.Substring(4 + noteimage.Key.Substring(4, noteimage.Key.IndexOf("@") - 4).Length)),
                                DB.NewDBParameter("@mediatype", imagedt.Rows[0]["mediatype"]),
                                DB.NewDBParameter("@filename", imagedt.Rows[0]["filename"]));
                            }
                            drawingImages.Add(noteimage.Key, "cid:" + imagedt.Rows[0]["fileid"] + "." + imagedt.Rows[0]["fileid"] + noteimage.Key.Substring(4 + noteimage.Key.Substring(4, noteimage.Key.IndexOf("@") - 4).Length));
                        }
                        catch (Exception ex)
                        {
                            // Failures, for example a uid with no file row, are logged, and
                            // processing carries on with the next image.
                            ErrorLogging.LogToFile(ex, "Image from other note");
                        }
                    }
                }
            }

            else if (textType == Enums.TextType.Template)
            {
                // Templates store files on disk only, as "<textId>_<name>" in the template folder,
                // and write no database rows.
                string dynamictemplatefolder = GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskTemplateFiles);
                int j;
                HttpFileCollection filecol;
                if (attachementsAndPostedInlineImgs.ContainsKey(Enums.TextAttachments.FileCollection))
                {
                    filecol = (HttpFileCollection)attachementsAndPostedInlineImgs[Enums.TextAttachments.FileCollection];
                    for (j = 0; j < filecol.Count; j++)
                    {
                        if (filecol[j].FileName != "")
                        {
                            filename = filecol[j].FileName.IndexOf('\\') > -1 ? filecol[j].FileName.Substring(filecol[j].FileName.LastIndexOf('\\') + 1) : filecol[j].FileName;
                            string database_filename = textId + "_" + filename;

                            if (textType == Enums.TextType.Template)
                                filecol[j].SaveAs(ctx.Server.MapPath("~/helpdesk/") + General.CombinePath("templatefiles", new string[] { database_filename }));
                        }
                    }
                }

                if (attachementsAndPostedInlineImgs.ContainsKey(Enums.TextAttachments.Inline))
                {
                    for (filledvalues = (int)attachementsAndPostedInlineImgs[Enums.TextAttachments.Inline], x = 1; x <= filledvalues; x++)
                    {
                        int base64index = (ctx.Request["inlineattachment" + x] ?? "").IndexOf("base64", StringComparison.InvariantCulture);
                        if (ctx.Request["inlineattachment" + x] != null && base64index > 0)
                        {
                            posted_byte = System.Convert.FromBase64String(ctx.Request["inlineattachment" + x].Substring(base64index + 7));
                            // The name is built from the request, so the folder check below guards
                            // against paths outside the template folder.
                            string database_filename = textId + "_" + ctx.Request["inlineattachmentname" + x];
                            try
                            {
                                if (!IsPathInFolder(dynamictemplatefolder, dynamictemplatefolder + database_filename))
                                    continue;
                                // CreateNew throws if the file already exists; the empty catch
                                // below swallows that, so existing files are kept.
                                System.IO.FileStream newFileStream = new System.IO.FileStream(dynamictemplatefolder + database_filename, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None);
                                try
                                { newFileStream.Write(posted_byte, 0, posted_byte.Length); }
                                finally { newFileStream.Dispose(); }
                            }
                            catch { }
                        }
                    }
                }
            }
            return drawingImages;
        }

        #endregion

        #region internal static int addinlinetodb(System.IO.Stream inlineImage)

        /// <summary>
        /// Adds a file data to the database.
        /// </summary>
        /// <param name="inlineImage">Stream data</param>
        /// <returns>The affected file id or DataRow id.</returns>

        internal static int addinlinetodb(System.IO.Stream inlineImage)
        {
            // Stores a file's content once per SHA-1 hash and returns its htblfiles id. The bytes
            // live in the helpdesk files folder under the row's uid.
            System.Text.StringBuilder stringbuild = new System.Text.StringBuilder();
            System.Security.Cryptography.SHA1CryptoServiceProvider sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            try
            {
                // ComputeHash reads from the current position to the end; the hex string is 40
                // lowercase characters.
                foreach (byte hashbyte in sha.ComputeHash(inlineImage))
                {
                    stringbuild.Append(hashbyte.ToString("x2"));
                }
            }
            finally { sha.Dispose(); }

            int lsnewfileid = -1;
            // New content gets a fresh GUID as its uid; known content reuses the uid stored for
            // its hash.
            string lsnewhash = Guid.NewGuid().ToString();
            const string query = "SELECT fileid, uid from htblfiles WHERE bithash=@bithash";
            DataTable lshashdt = DB.ExecuteDataset(query, DB.NewDBParameter("@bithash", stringbuild.ToString()));
            // With duplicate hash rows only the first one is used.
            if (lshashdt.Rows.Count != 0) { lsnewhash = lshashdt.Rows[0]["uid"].ToString(); lsnewfileid = int.Parse(lshashdt.Rows[0]["fileid"].ToString()); }
            // A row can exist while its file is missing, in which case the file is written again
            // under the existing uid.
            if (!System.IO.File.Exists(GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskFiles) + lsnewhash))
            {
                try
                {
                    // Reads the whole stream from the start, so the stream must be seekable and
                    // report its Length.
                    inlineImage.Position = 0; byte[] buffer = new byte[inlineImage.Length];
                    inlineImage.Read(buffer, 0, (int)inlineImage.Length);

                    // CreateNew fails if the file already exists; the error is logged and
                    // rethrown.
                    System.IO.FileStream newFileStream = new System.IO.FileStream(GARTATRO.Enums.FolderMethods.GetPath(GARTATRO.Enums.LSFolder.HelpdeskFiles) + lsnewhash, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None);
                    try
                    { newFileStream.Write(buffer, 0, buffer.Length); }
                    finally
                    {
                        newFileStream.Dispose();
                    }
                }
                catch (System.Exception e)
                {
                    ErrorLogging.LogToFile(e, "Error creating file in helpdesk folder: " + e.Message);
                    throw;
                }
            }

            // A database row is only inserted when the hash was unknown; ExecuteInsert returns the
            // new id.
            if (lsnewfileid == -1)
            {
                const string inqQuery = "INSERT INTO htblfiles(uid, bithash, uploaded) VALUES(@uid, @bithash, GETDATE())";
                DB.ExecuteInsert(inqQuery, out lsnewfileid, DB.NewDBParameter("@uid", lsnewhash), DB.NewDBParameter("@bithash", stringbuild.ToString()));
            }

            return lsnewfileid;
        }


        #endregion

        #region internal static string convertknowledbaseforpublicread(string kbtext)

        /// <summary>
        /// Makes a public/denied available path to the inline images
        /// </summary>
        /// <param name="kbtext">string to Convert</param>
        /// <returns>Returns the converted string</returns>
        internal static string convertknowledbaseforpublicread(string kbtext)
        {
            // Turns `src="` followed by optional text ending in "/Knowledgebase", an optional '/'
            // and "kbfiles/" into `src="cid:`. For example,
            // `src="/app/Knowledgebase/kbfiles/12_a.png"` becomes `src="cid:12_a.png"`.
            return System.Text.RegularExpressions.Regex.Replace(kbtext, @"src=\""([^<]*\/Knowledgebase)?\/?kbfiles\/", "src=\"cid:");
        }
        #endregion

        /// <summary>
        /// Moves the files of one knowledge base row from the kbfiles folder into the file store,
        /// adds attachment rows and rewrites the message to the new content ids. path must end with
        /// a separator, and knowledgebase is the table name that is updated. It returns true if any
        /// file was processed.
        /// </summary>
        internal static bool HandleInlineImagesOnTextType(DataRow row, string path, string knowledgebase)
        {
            bool hasConvertedImages = false;
            List<FileInfo> kbimgfiles = new List<FileInfo>();
            DirectoryInfo kbimgd = new DirectoryInfo(path);
            //get all articles images kb articles
            FileInfo[] kbfiltimgs = kbimgd.GetFiles(row["kbid"] + "_*");
            foreach (FileInfo temp in kbfiltimgs)
            {
                kbimgfiles.Add(temp);
            }
            row["message"] = convertknowledbaseforpublicread(row["message"].ToString());
            HtmlParserSharp.SimpleHtmlParser htmlParser = new HtmlParserSharp.SimpleHtmlParser();
            XmlDocument doc = htmlParser.ParseString(row["message"].ToString());
            XmlNodeList nodes = doc.GetElementsByTagName("img");
            string kbfilename;
            foreach (XmlNode node in nodes)
            {
                if (node == null || node.Attributes == null)
                    continue;

                var imgSrcAttribute = node.Attributes["src"];
                // Skips images without cid:. Both digit runs in the regex may be empty and '.'
                // matches any character, so any src with '@' followed by at least one character
                // counts as already converted.
                if (imgSrcAttribute == null || String.IsNullOrWhiteSpace(imgSrcAttribute.Value) || !imgSrcAttribute.Value.Contains("cid:")
                    || System.Text.RegularExpressions.Regex.Match(imgSrcAttribute.Value, @"@[0-9]*.[0-9]*").Success)
                    continue;

                string filenamenoextension = imgSrcAttribute.Value.Replace("cid:", "");
                string finalkbimgname = path + filenamenoextension;
                // Also picks up referenced files without the kbid prefix, provided they exist in
                // the folder and are not already listed.
                if (File.Exists(finalkbimgname))
                {
                    if (!kbimgfiles.Any(s => s.Name == filenamenoextension))
                    {
                        try
                        {
                            FileInfo kbfileinfo = new FileInfo(finalkbimgname);
                            kbimgfiles.Add(kbfileinfo);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogging.LogToFile(ex, "Error getting fileinfo of KB article image: " + ex.Message);
                        }
                    }
                }
            }

            if (kbimgfiles.Count > 0)
            {
                foreach (FileInfo temp in kbimgfiles)
                {
                    using (System.IO.FileStream fileContent = new System.IO.FileStream(path + temp.Name, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        kbfilename = temp.Name.Substring(temp.Name.IndexOf("_", StringComparison.InvariantCulture) + 1);
                        int fileid = addinlinetodb(fileContent);
                        string contenttype = "application/octet-stream";
                        string contentId = string.Concat((kbfilename.Length > 50 ? kbfilename.Substring(0, 50) : kbfilename), "@", fileid, ".", fileid);
                        string filename = (kbfilename.Length > 256 ? kbfilename.Substring(0, 256) : kbfilename);
                        try
                        {
                            RegistryKey rk = Registry.ClassesRoot;
                            RegistryKey rk2 = rk.OpenSubKey(Path.GetExtension(path + temp.Name));
                            contenttype = rk2.GetValue("Content Type").ToString();
                        }
                        catch { }

                        //check if existing
                        DataTable imagedt = DB.ExecuteDataset("SELECT attachmentid FROM htblknowledgebaseattachments WHERE kbid=@kbid AND fileid=@fileid AND mediatype=@mediatype AND filename=@filename AND contentid=@contentid",
                            DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@fileid", fileid),
                            DB.NewDBParameter("@mediatype", contenttype), DB.NewDBParameter("@filename", filename),
                            DB.NewDBParameter("@contentid", contentId));
                        // An identical attachment row is not inserted twice, so running again does
                        // not add duplicate rows.
                        if (imagedt.Rows.Count == 0)
                        {
                            //create new
                            DB.ExecuteNonQuery("INSERT INTO htblknowledgebaseattachments(kbid, fileid, mediatype, filename, contentid) VALUES(@kbid,@fileid,@mediatype,@filename,@contentid)",
                                DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@fileid", fileid),
                                DB.NewDBParameter("@mediatype", contenttype), DB.NewDBParameter("@filename", filename),
                                DB.NewDBParameter("@contentid", contentId));
                        }

                        row["message"] = row["message"].ToString().Replace("src=\"cid:" + temp.Name + "\"", "src=\"cid:" + contentId + "\"");
                    }

                    // Set for every file processed, even when the message did not contain its
                    // name.
                    hasConvertedImages = true;
                }

                if (hasConvertedImages)
                {
                    // Rows that carry a non-null language column are updated for that language
                    // only.
                    if (row.Table.Columns.Contains("language") && row["language"] != DBNull.Value)
                        DB.ExecuteNonQuery("UPDATE " + knowledgebase + " SET message = @message WHERE kbid = @kbid AND language=@language",
                            DB.NewDBParameter("@message", row["message"]), DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@language", row["language"]));
                    else
                        DB.ExecuteNonQuery("UPDATE " + knowledgebase + " SET message = @message WHERE kbid = @kbid",
                            DB.NewDBParameter("@message", row["message"]), DB.NewDBParameter("@kbid", row["kbid"]));
                }
            }
            return hasConvertedImages;
        }

        /// <summary>
        /// One-off migration of the kbfiles folder into the file store for every article and its
        /// translations, after which the folder is moved aside. Once moved, the folder no longer
        /// exists, so later calls do nothing.
        /// </summary>
        public static void KnowledgebaseFilesConversion()
        {
            HttpContext ctx = HttpContext.Current;

            // Builds "<app root>\Knowledgebase\kbfiles\" and collapses a doubled backslash left
            // where MapPath already ends with one.
            string path = (ctx.Server.MapPath("~") + "\\Knowledgebase\\kbfiles\\").Replace("\\\\", "\\");
            if (System.IO.Directory.Exists(path))
            {
                string table = "htblknowledgebase";
                DataTable dt = DB.ExecuteDataset("SELECT kbid, message FROM " + table);
                foreach (DataRow row in dt.Rows)
                {
                    bool hasConvertedImages = HandleInlineImagesOnTextType(row, path, table);
                    if (hasConvertedImages)
                    {
                        // Translations are only processed when the base article had images. The
                        // table name is switched for them and restored afterwards.
                        table = "htblknowledgebaseLang";
                        DataTable dtLang = DB.ExecuteDataset("SELECT kbid, message, language FROM " + table + " WHERE kbid = @kbid",
                            DB.NewDBParameter("@kbid", row["kbid"]));
                        foreach (DataRow rowLang in dtLang.Rows)
                        {
                            HandleInlineImagesOnTextType(rowLang, path, table);
                        }
                        table = "htblknowledgebase";
                    }
                }

                try
                {
                    // The folder is renamed to "kbfilesbackup" followed by a yyyyMMddHHmmss stamp;
                    // a failure is logged and not rethrown.
                    System.IO.Directory.Move(path, (ctx.Server.MapPath("~") + "\\Knowledgebase\\kbfilesbackup").Replace("\\\\", "\\")
                                     + DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "\\");
                }
                catch (Exception ex)
                {
                    ErrorLogging.LogToFile(ex, "Error moving the kbfiles dir to backup dir: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Converts articles whose HTML still links to helpdesk note attachments, with "&amp;amp;"
        /// separators, into knowledge base attachments. An article's translations are only
        /// converted when the base article changed.
        /// </summary>
        public static void HelpdeskTicketsToKnowledgebaseEmbeddedImagesConversion()
        {
            string table = "htblknowledgebase";
            DataTable dt = DB.ExecuteDataset("SELECT kbid, message FROM " + table + " WHERE message LIKE '%action=getattachement&amp;fileuid=%'");
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    bool hasConvertedImages = HandleHelpdeskTicketToKnowledgebaseEmbeddedImages(row, table);

                    if (hasConvertedImages)
                    {
                        //handle languages
                        table = "htblknowledgebaseLang";
                        DataTable dtLang = DB.ExecuteDataset("SELECT kbid, message, language FROM " + table + " WHERE message LIKE '%action=getattachement&amp;fileuid=%' AND kbid=@kbid", DB.NewDBParameter("@kbid", row["kbid"]));
                        foreach (DataRow rowLang in dtLang.Rows)
                        {
                            HandleHelpdeskTicketToKnowledgebaseEmbeddedImages(rowLang, table);
                        }
                    }

                    table = "htblknowledgebase";
                }
            }
        }

        /// <summary>
        /// Parses the message, reads fileuid and nid from each img src query string, and creates
        /// matching knowledge base attachment rows. It then rewrites those URLs to cid and saves
        /// the message. Any exception is logged, and the flag value reached so far is returned.
        /// </summary>
        internal static bool HandleHelpdeskTicketToKnowledgebaseEmbeddedImages(DataRow row, string knowledgebase)
        {
            bool hasConvertedImages = false;
            try
            {
                HtmlParserSharp.SimpleHtmlParser htmlParser = new HtmlParserSharp.SimpleHtmlParser();
                XmlDocument doc = htmlParser.ParseString(row["message"].ToString());

                XmlNodeList nodes = doc.GetElementsByTagName("img");
                string fileuid;
                string name;
                string nid;
                string fileExtension;
                string fileid;
                foreach (XmlNode node in nodes)
                {
                    if (node == null || node.Attributes == null)
                    {
                        ErrorLogging.LogConversionError(String.Concat("Error on KB img conversion from HD ticket - [KBID]:", row["kbid"], " - Fail on img is null."));
                        continue;
                    }

                    var imgSrcAttribute = node.Attributes["src"];
                    var imgAltAttribute = node.Attributes["alt"];

                    if (imgSrcAttribute != null)
                    {
                        // Takes the text after the last '?'; a src without '?' is parsed as a
                        // whole.
                        var firstString = imgSrcAttribute.Value.Split('?').Last();
                        var queryDictionary = HttpUtility.ParseQueryString(firstString);

                        fileuid = queryDictionary["fileuid"];
                        nid = queryDictionary["nid"];
                        fileid = "";
                        if (!string.IsNullOrWhiteSpace(fileuid))
                        {
                            DataTable imagedt = DB.ExecuteDataset("SELECT fileid FROM htblfiles WHERE uid = @fileuid",
                                DB.NewDBParameter("@fileuid", fileuid));
                            if (imagedt.Rows.Count > 0)
                            {
                                fileid = imagedt.Rows[0]["fileid"].ToString();
                            }

                            // The alt text is the file name; without it the uid plus ".jpeg" is
                            // used.
                            name = (imgAltAttribute == null ? (fileuid + ".jpeg") : imgAltAttribute.Value);
                            if (name.Contains("."))
                            {
                                fileExtension = name.Split('.').Last().ToLowerInvariant();
                                // bmp, gif, png and ico map to "image/<ext>", and every other
                                // extension maps to image/jpeg. For example, "shot.PNG" gives
                                // "image/png".
                                switch (fileExtension)
                                {
                                    case "bmp":
                                    case "gif":
                                    case "png":
                                    case "ico":
                                        {
                                            fileExtension = "image/" + fileExtension;
                                        }
                                        break;
                                    case "jpg":
                                    case "jpeg":
                                    default:
                                        {
                                            fileExtension = "image/jpeg";
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // A name without a dot is also treated as JPEG.
                                fileExtension = "image/jpeg";
                            }

                            // Every value must be present, including nid and a file row for the
                            // uid; otherwise the image is left unchanged.
                            if (!string.IsNullOrWhiteSpace(row["kbid"].ToString()) && !string.IsNullOrWhiteSpace(fileid) && !string.IsNullOrWhiteSpace(fileuid)
                            && !string.IsNullOrWhiteSpace(fileExtension) && !string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(nid))
                            {
                                hasConvertedImages = true;
                                string contentId = fileid + "." + fileid + "@" + (name.Length > 50 ? name.Substring(0, 50) : name);
                                //check if existing
                                DataTable existingdt = DB.ExecuteDataset("SELECT attachmentid FROM htblknowledgebaseattachments WHERE kbid = @kbid AND fileid=@fileid AND mediatype=@mediatype AND filename=@filename AND contentid=@contentid",
                                    DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@fileid", fileid),
                                    DB.NewDBParameter("@mediatype", fileExtension), DB.NewDBParameter("@filename", (name.Length > 256 ? name.Substring(0, 256) : name)),
                                    DB.NewDBParameter("@contentid", contentId));
                                if (existingdt.Rows.Count == 0)
                                {
                                    //create new
                                    DB.ExecuteNonQuery("INSERT INTO htblknowledgebaseattachments(kbid, fileid, mediatype, filename, contentid) VALUES(@kbid,@fileid,@mediatype,@filename,@contentid)",
                                    DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@fileid", fileid),
                                    DB.NewDBParameter("@contentid", contentId),
                                    DB.NewDBParameter("@mediatype", fileExtension), DB.NewDBParameter("@filename", (name.Length > 256 ? name.Substring(0, 256) : name)));
                                }

                                // Matches the src with either quote kind, any preceding text
                                // without '<', and the exact "&amp;fileuid=…&amp;nid=…" query of
                                // this image.
                                string src = @"src=[""']([^<]*\/helpdesk\/HelpdeskActions\.aspx\?action=getattachement&amp;fileuid=" + fileuid + "&amp;nid=" + nid + ")[\"']";
                                string src2 = "src=\"cid:" + contentId + "\"";
                                row["message"] = System.Text.RegularExpressions.Regex.Replace(row["message"].ToString(), src, src2);
                            }
                        }
                    }
                    else
                    {
                        ErrorLogging.LogConversionError(String.Concat("Error on KB img conversion from HD ticket - [KBID]:", row["kbid"], " - Fail on src, img tag: ", node.InnerXml));
                    }
                }

                // The message is saved once, after all images are handled, and per language when
                // the row has one.
                if (hasConvertedImages)
                {
                    if (row.Table.Columns.Contains("language") && row["language"] != DBNull.Value)
                        DB.ExecuteNonQuery("UPDATE " + knowledgebase + " SET message = @updatedmsg WHERE kbid = @kbid AND language=@language",
                            DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@updatedmsg", row["message"]), DB.NewDBParameter("@language", row["language"]));
                    else
                        DB.ExecuteNonQuery("UPDATE " + knowledgebase + " SET message = @updatedmsg WHERE kbid = @kbid",
                            DB.NewDBParameter("@kbid", row["kbid"]), DB.NewDBParameter("@updatedmsg", row["message"]));
                }
            }
            catch (Exception ex)
            {
                // Logged only; the caller still gets the flag, so a failure after the first
                // conversion can return true without the message having been saved.
                ErrorLogging.LogToFile(ex, "Error on KB img conversion from HD ticket: " + ex.Message);
            }

            return hasConvertedImages;
        }
    }
}
