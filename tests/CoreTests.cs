/*
 * Runs xUnit checks against the live site through the Site helper. Each test seeds rows with
 * Site.Exec, whose return is used as the new row's id, then fetches a page as a given account and
 * matches its HTML. Site.Unique names keep the tests apart from each other's rows.
 */
using Xunit;

/// <summary>
/// The first widgets and the refusals of the shared core.
/// </summary>
public class CoreTests
{
    [Fact]
    public void LastAssetsShowsTheNewestAssetsFirstWithIconLinkAndTime()
    {
        string older = Site.Unique("OLD"), newer = Site.Unique("NEW");
        // Lastseen values lie far in the future, so these two rows are the newest. The expected
        // time text puts the day before the month, and asset type 2 should show the printer icon.
        Site.Exec("INSERT INTO tblAssets (AssetName, Assettype, Lastseen) VALUES (@p0, 1, '2030-01-01 10:00:00')", older);
        long id = Site.Exec("INSERT INTO tblAssets (AssetName, Assettype, Lastseen) VALUES (@p0, 2, '2030-01-02 11:30:00')", newer);

        string html = Site.Get("LastAssets.aspx");

        Assert.Contains("href=\"/Asset.aspx?AssetID=" + id + "\">" + newer + "</a>", html);
        Assert.Contains("images/printer.png", html);
        Assert.Contains("02/01/2030 11:30", html);
        Assert.True(html.IndexOf(newer) < html.IndexOf(older));
    }

    [Fact]
    public void PublisherOverviewCountsInstallationsMostFirstAndNamesAnEmptyPublisherUnknown()
    {
        string big = Site.Unique("PubBig"), small = Site.Unique("PubSmall");
        long bigSoft = Site.Exec("INSERT INTO tblSoftwareUni (softwareName, SoftwarePublisher) VALUES ('a', @p0)", big);
        long smallSoft = Site.Exec("INSERT INTO tblSoftwareUni (softwareName, SoftwarePublisher) VALUES ('b', @p0)", small);
        long noPublisher = Site.Exec("INSERT INTO tblSoftwareUni (softwareName, SoftwarePublisher) VALUES ('c', '')");
        // Three installations of the big publisher's software and one each for the small and the
        // blank publisher, all on asset 1; the page should count installations, not titles.
        for (int i = 0; i < 3; i++) Site.Exec("INSERT INTO tblSoftware (AssetID, softID) VALUES (1, @p0)", bigSoft);
        Site.Exec("INSERT INTO tblSoftware (AssetID, softID) VALUES (1, @p0), (1, @p1)", smallSoft, noPublisher);

        string html = Site.Get("Widgets/PublisherOverview.aspx");

        Assert.Matches(big + "\\s*</a></td>\\s*<td[^>]*>3</td>", html);
        Assert.Matches(small + "\\s*</a></td>\\s*<td[^>]*>1</td>", html);
        Assert.True(html.IndexOf(big) < html.IndexOf(small));
        Assert.Matches(">Unknown\\s*</a>", html);
    }

    [Fact]
    public void NoteIsEmptyWhenNewAndShowsTheSavedNoteOnTheNextVisit()
    {
        // A unique instance gives a note with nothing stored yet.
        string page = "note.aspx?instance=" + Site.Unique("note");
        Assert.Matches("<textarea[^>]*>\\s*</textarea>", Site.Get(page));

        Site.Save(page, new() { ["txtnote"] = "Call the printer vendor" });

        Assert.Matches("<textarea[^>]*>\\s*Call the printer vendor</textarea>", Site.Get(page));
    }

    [Fact]
    public void AUserLackingAPermissionLandsOnNoAccessNamingIt()
    {
        // Each page, opened by the user account, should name the permission that account lacks.
        Assert.Contains("Use - Dashboard", Site.Get("Site_widget.aspx", "user"));
        Assert.Contains("Asset Details List View", Site.Get("scanstatus.aspx", "user"));
        Assert.Contains("Agent Permissions", Site.Get("Unresolved.aspx", "user"));
    }

    [Fact]
    public void ANameWithoutWebAccessIsRefusedByTheWebsiteAccessCheck()
    {
        Assert.Contains("You have no access to this web console.", Site.Get("RssReader.aspx", "nobody"));
        // The same page opens for the agent account and shows its settings form.
        Assert.Contains("Save Settings", Site.Get("RssReader.aspx?instance=" + Site.Unique("r"), "agent"));
    }
}
