/*
 * Checks GlobalActions.aspx, the knowledge base conversions run by Application_Start in
 * global_asax, and the scanning exclusions page. Action fetches a JSON reply whose Error flag and
 * Emsg text carry the result. PngSize reads the picture size from a returned data URI, so
 * thumbnails can be checked by their dimensions. The conversion test restarts the application and
 * polls the database until the conversions have written their attachment rows.
 */
using System.Text.Json;
using Xunit;

/// <summary>
/// The global actions handler, the knowledge base conversions at start and the scanning exclusions.
/// </summary>
public class GlobalActionsTests
{
    // A 2 x 1 PNG picture.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4zwAE/wEHAAH/4iOeWQAAAABJRU5ErkJggg==");

    /// <summary>
    /// Runs as admin unless a user is given; JsonDocument.Parse throws if the reply is not JSON.
    /// </summary>
    static JsonElement Action(string query, string user = "admin") =>
        JsonDocument.Parse(Site.Get("GlobalActions.aspx?" + query, user)).RootElement;

    static (int width, int height) PngSize(string dataUri)
    {
        // Substring(22) below skips exactly this 22-character prefix.
        Assert.StartsWith("data:image/png;base64,", dataUri);
        byte[] png = Convert.FromBase64String(dataUri.Substring(22));
        // A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and 4-byte
        // type. Bytes 16 to 19 are therefore the width and 20 to 23 the height, both big-endian.
        return ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
    }

    [Fact]
    public void ScriptErrorIsAppendedToTheScriptErrorLog()
    {
        string message = Site.Unique("undefined is not a function ");
        // Expected in log/jserrors.log as one line holding message, page and line separated by
        // bars.
        var (status, _) = Site.Post("GlobalActions.aspx?action=jserror", new() { ["message"] = message, ["page"] = "/dashboard.aspx", ["line"] = "42" });

        Assert.Equal(System.Net.HttpStatusCode.OK, status);
        Assert.Contains("Message: " + message + " | Page: /dashboard.aspx | Line: 42", File.ReadAllText(Path.Combine(Site.Root, "log", "jserrors.log")));
    }

    [Fact]
    public void ThumbnailIsTheScaledPictureOrADefaultAndAnErrorForABadNumber()
    {
        string name = Site.Unique("u");
        // The stored photo is the 2 x 1 picture, so a 40 x 40 result shows it is scaled to a
        // square of the requested size.
        Site.Exec("INSERT INTO tblADusers (Userdomain, Username, UserPrincipalName, Thumbnailphoto) VALUES ('CORP', @p0, @p1, @p2)", name, name + "@corp.example", Png);

        var byName = Action("action=getthumbnail&type=1&size=40&userdomain=CORP&username=" + name);
        var byUpn = Action("action=getthumbnail&type=1&size=40&upn=" + name + "@corp.example");
        // An unknown user should get a default picture at the requested size, 30 x 30 here.
        var unknown = Action("action=getthumbnail&type=1&size=30&userdomain=CORP&username=" + Site.Unique("none"));

        Assert.False(byName.GetProperty("Error").GetBoolean());
        Assert.Equal((40, 40), PngSize(byName.GetProperty("Emsg").GetString()));
        Assert.Equal(byName.GetProperty("Emsg").GetString(), byUpn.GetProperty("Emsg").GetString());
        Assert.Equal((30, 30), PngSize(unknown.GetProperty("Emsg").GetString()));
        // The default returned for another unknown name must differ, which shows byName carries
        // the stored photo rather than the default.
        Assert.NotEqual(byName.GetProperty("Emsg").GetString(), Action("action=getthumbnail&type=1&size=40&userdomain=CORP&username=x" + name).GetProperty("Emsg").GetString());
        // A non-numeric size sets Error instead of returning a picture.
        Assert.True(Action("action=getthumbnail&type=1&size=big").GetProperty("Error").GetBoolean());
    }

    [Fact]
    public void AssetAndUserActionsGetTheirPlaceholdersFilledIn()
    {
        string computer = Site.Unique("PC");
        long asset = Site.Exec("INSERT INTO tblAssets (AssetName, Domain, IPAddress, Mac) VALUES (@p0, 'CORP', '10.1.2.3', 'AA:BB')", computer);
        Site.Exec("INSERT INTO tblAssetCustom (AssetID, Serialnumber, DNSName) VALUES (@p0, 'SN1', 'pc.corp')", asset);
        // Each brace name is filled from the asset, its custom row or the configured action path;
        // the expected result shows {actionpath} as a UNC folder ending in a backslash.
        long assetAction = Site.Exec("INSERT INTO tsysactions (Action) VALUES ('{actionpath}ping.exe {Computer}.{domain} {ipaddress} {serialnumber} {assetid}')");
        string user = Site.Unique("jdoe");
        Site.Exec("INSERT INTO tblADusers (Userdomain, Username, Name, Email, OU) VALUES ('CORP', @p0, 'Doe, John', 'j@corp.example', 'OU=Staff,DC=corp')", user);
        // {dn} is expected as CN= the display name with its comma escaped, followed by the OU.
        long userAction = Site.Exec("INSERT INTO tsysuseractions (Action) VALUES ('mailto:{email} {dn}')");

        // methodid 1 picks an asset action from tsysactions. methodid 2 picks a user action from
        // tsysuseractions, with the user found by userdomain and username and assetid set to 0.
        var assetResult = Action($"action=getaction&methodid=1&actionid={assetAction}&assetid={asset}");
        var userResult = Action($"action=getaction&methodid=2&actionid={userAction}&assetid=0&userdomain=CORP&username={user}");

        Assert.Equal($"\\\\server\\actions\\ping.exe {computer}.CORP 10.1.2.3 SN1 {asset}", assetResult.GetProperty("Emsg").GetString());
        Assert.Equal("mailto:j@corp.example CN=Doe\\, John,OU=Staff,DC=corp", userResult.GetProperty("Emsg").GetString());
    }

    [Fact]
    public void ActionRefusalsReachTheCaller()
    {
        long basic = Site.Exec("INSERT INTO tsysactions (Action) VALUES ('x')");
        long advanced = Site.Exec("INSERT INTO tsysuseractions (Action, Advanced) VALUES ('x', 1)");
        long disabled = Site.Exec("INSERT INTO tsysactions (Action, enabled) VALUES ('x', 0)");

        // A disabled action is reported as not found, even to admin.
        Assert.Equal("Action not found.", Action($"action=getaction&methodid=1&actionid={disabled}&assetid=1").GetProperty("Emsg").GetString());
        // The agent account lacks both the basic and the advanced action permission; the next call
        // uses a user action marked Advanced.
        Assert.Equal("You don't have permission to perform basic actions.", Action($"action=getaction&methodid=1&actionid={basic}&assetid=1", "agent").GetProperty("Emsg").GetString());
        Assert.Equal("You don't have permission to perform advanced actions.", Action($"action=getaction&methodid=2&actionid={advanced}&assetid=0", "agent").GetProperty("Emsg").GetString());
        Assert.Equal("Asset not found.", Action($"action=getaction&methodid=1&actionid={basic}&assetid=999999").GetProperty("Emsg").GetString());
        Assert.Equal("User not found.", Action($"action=getaction&methodid=2&actionid={advanced}&assetid=0&userdomain=X&username=nobody").GetProperty("Emsg").GetString());
        // A non-numeric actionid sets Error and gives the generic message; the refusals above are
        // checked only by their Emsg text.
        var bad = Action("action=getaction&methodid=1&actionid=x&assetid=1");
        Assert.True(bad.GetProperty("Error").GetBoolean());
        Assert.Equal("An error occurred while fetching the required action parameters.", bad.GetProperty("Emsg").GetString());
    }

    [Fact]
    public void KnowledgebaseConversionsRunAtApplicationStart()
    {
        // Inserted empty first, so its kbid can go into the file name the message points to.
        long fileArticle = Site.Exec("INSERT INTO htblknowledgebase (message) VALUES ('')");
        Site.Exec("UPDATE htblknowledgebase SET message = @p0 WHERE kbid = @p1", $"<p><img src=\"/Knowledgebase/kbfiles/{fileArticle}_diagram.png\" /></p>", fileArticle);
        string kbfiles = Path.Combine(Site.Root, "Knowledgebase", "kbfiles");
        Directory.CreateDirectory(kbfiles);
        File.WriteAllBytes(Path.Combine(kbfiles, fileArticle + "_diagram.png"), Png);

        string uid = Guid.NewGuid().ToString();
        long file = Site.Exec("INSERT INTO htblfiles (uid, bithash, uploaded) VALUES (@p0, 'h', NOW())", uid);
        // The message refers to a helpdesk attachment by its htblfiles uid, with &amp; as written
        // in HTML.
        long ticketArticle = Site.Exec("INSERT INTO htblknowledgebase (message) VALUES (@p0)",
            $"<img src=\"/helpdesk/HelpdeskActions.aspx?action=getattachement&amp;fileuid={uid}&amp;nid=7\" alt=\"shot.png\" />");

        // Writing web.config makes ASP.NET restart the application, so Application_Start runs the
        // conversions on the next request.
        File.SetLastWriteTimeUtc(Path.Combine(Site.Root, "web.config"), DateTime.UtcNow);   // restarts the application
        // Polls for up to 60 seconds until both articles have an attachment row. Each request
        // starts the application, and errors are ignored while the site restarts.
        for (int i = 0; i < 60 && Convert.ToInt32(Site.Scalar("SELECT COUNT(*) FROM htblknowledgebaseattachments WHERE kbid IN (@p0, @p1)", fileArticle, ticketArticle)) < 2; i++)
        {
            Thread.Sleep(1000);
            try { Site.Get("noaccess.aspx"); } catch (Exception) { }
        }

        string fileContent = (string)Site.Scalar("SELECT contentid FROM htblknowledgebaseattachments WHERE kbid = @p0", fileArticle);
        // The content id is the file name without its kbid prefix, followed by @.
        Assert.StartsWith("diagram.png@", fileContent);
        Assert.Equal($"<p><img src=\"cid:{fileContent}\" /></p>", Site.Scalar("SELECT message FROM htblknowledgebase WHERE kbid = @p0", fileArticle));
        // After conversion the kbfiles folder should be gone and a kbfilesbackup folder left
        // beside it.
        Assert.False(Directory.Exists(kbfiles));
        Assert.NotEmpty(Directory.GetDirectories(Path.Combine(Site.Root, "Knowledgebase"), "kbfilesbackup*"));

        // A ticket image becomes an attachment whose content id repeats the htblfiles id twice,
        // then @ and the alt text; the src turns into cid:.
        Assert.Equal($"{file}.{file}@shot.png", Site.Scalar("SELECT contentid FROM htblknowledgebaseattachments WHERE kbid = @p0 AND mediatype = 'image/png'", ticketArticle));
        Assert.Equal($"<img src=\"cid:{file}.{file}@shot.png\" alt=\"shot.png\" />", Site.Scalar("SELECT message FROM htblknowledgebase WHERE kbid = @p0", ticketArticle));
    }

    [Fact]
    public void ScanningExclusionsListEachTargetWithItsScanningServers()
    {
        string first = Site.Unique("SRV"), second = Site.Unique("SRV");
        Site.Exec("INSERT INTO tsysScanServers (Servername) VALUES (@p0), (@p1)", first, second);
        // A random third octet varies the range between runs.
        int net = new Random().Next(256);
        string range = $"10.9.{net}.1-10.9.{net}.9", domain = Site.Unique("dom"), source = Site.Unique("Source");
        // The range is excluded on every scan server, those of other tests included, and should be
        // listed once as All Scanningservers.
        Site.Exec("INSERT INTO tsysIPExclude (IPaddress, Servername, Comment) SELECT @p0, Servername, 'lab' FROM tsysScanServers", range);
        Site.Exec("INSERT INTO tsysDomainExclude (DomainName, Servername, Comment) VALUES (@p0, @p1, 'test domain')", domain, second);
        // Asset type 2 is expected to be listed as Printer.
        Site.Exec("INSERT INTO tsysAssetTypeExclude (AssetType, Servername) VALUES (2, @p0)", first);
        Site.Exec("INSERT INTO tsysEventIgnore (Sourcename, Eventcode, Comment) VALUES (@p0, 1001, 'noise')", source);

        string html = Site.Get("ScanningExclusions.aspx");

        Assert.Matches("IP Range</td>\\s*<td[^>]*>" + range + "</td>\\s*<td[^>]*>lab</td>\\s*<td[^>]*>All Scanningservers</td>", html);
        Assert.Matches("Domain</td>\\s*<td[^>]*>" + domain + "</td>\\s*<td[^>]*>test domain</td>\\s*<td[^>]*>" + second + "</td>", html);
        Assert.Matches("Assettype</td>\\s*<td[^>]*>Printer</td>", html);
        Assert.Matches(source + "\\s*1001</td>\\s*<td[^>]*>noise</td>", html);
    }
}
