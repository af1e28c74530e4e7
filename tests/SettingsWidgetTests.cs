/*
 * Exercises widgets that keep settings per instance. Each test takes a fresh instance id from
 * Site.Unique, saves through Site.Save, which posts the page's hidden fields plus the given
 * values, then reloads the page and checks the rendered HTML. The RSS tests read local temporary
 * feed files written by Feed, so no remote feed is needed. The advisory test seeds nothing and
 * reads the page as a plain user.
 */
using Xunit;

/// <summary>
/// The widgets whose settings are kept in the widget state: iframe, RSS reader, bookmarks, and the
/// security advisories.
/// </summary>
public class SettingsWidgetTests
{
    /// <summary>
    /// Writes an RSS 2.0 file with the given number of items to a uniquely named temp file and
    /// returns its path, which the RSS tests save as the feed address. Item i gets the title Post
    /// i, a link ending in p and i, and an HTML-escaped description holding a paragraph, a bold
    /// number and an image, so each layout can show plain text, raw HTML or the first image. The
    /// file is left in place.
    /// </summary>
    static string Feed(int items)
    {
        string path = Path.Combine(Path.GetTempPath(), Site.Unique("feed") + ".xml");
        File.WriteAllText(path, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>t</title>" + string.Concat(Enumerable.Range(1, items).Select(i =>
            $"<item><title>Post {i}</title><link>http://127.0.0.1/p{i}</link><description>&lt;p&gt;Body &lt;b&gt;{i}&lt;/b&gt;&lt;img src=\"http://127.0.0.1/i{i}.png\"/&gt;&lt;/p&gt;</description></item>")) +
            "</channel></rss>");
        return path;
    }

    [Fact]
    public void IframeShowsItsDefaultsThenTheSavedAddressHeightAndTitle()
    {
        string page = "Site_widget.aspx?instance=" + Site.Unique("i");
        string fresh = Site.Get(page);
        Assert.Contains("<div class=\"widgettitle\">Iframe</div>", fresh);
        // A fresh instance shows the default title Iframe and no iframe element until an address
        // is saved.
        Assert.DoesNotContain("<iframe", fresh);

        Site.Save(page, new() { ["url"] = "http://127.0.0.1/status", ["height"] = "450", ["title"] = "Status" });

        string html = Site.Get(page);
        Assert.Contains("<div class=\"widgettitle\">Status</div>", html);
        Assert.Contains("<iframe src=\"http://127.0.0.1/status\" width=\"100%\" height=\"450\"", html);
    }

    [Fact]
    public void DailyIframeShowsTodaysAddress()
    {
        string page = "Site_widget.aspx?instance=" + Site.Unique("i");
        var fields = new Dictionary<string, string> { ["url"] = "http://127.0.0.1/plain", ["daily"] = "on", ["height"] = "300", ["title"] = "Daily" };
        // Fills url0 to url6, one per DayOfWeek value from Sunday as 0 to Saturday as 6, next to
        // the plain url, so the assert can tell the daily address from the fallback.
        for (int i = 0; i < 7; i++) fields["url" + i] = "http://127.0.0.1/day" + i;

        Site.Save(page, fields);

        // On a Wednesday DayOfWeek is 3, so the iframe must point at the day3 address rather than
        // the plain one.
        Assert.Contains("<iframe src=\"http://127.0.0.1/day" + (int)DateTime.Today.DayOfWeek + "\"", Site.Get(page));
    }

    [Fact]
    public void RssReaderShowsTheSavedCountOfItemsInTheSavedLayoutAndReloads()
    {
        string page = "RssReader.aspx?instance=" + Site.Unique("r"), feed = Feed(7);
        Site.Save(page, new() { ["FeedUrl"] = feed, ["FeedCount"] = "5", ["layout"] = "1", ["refresh"] = "15" });

        string html = Site.Get(page);
        // With seven items and a count of 5, Post 5 appears but Post 6 does not, and layout 1
        // shows the description as text with its tags removed.
        Assert.Contains("<a target=\"_blank\" href=\"http://127.0.0.1/p5\">Post 5</a><div>Body 5</div>", html);
        Assert.DoesNotContain("Post 6", html);
        Assert.Contains("value=\"" + feed + "\"", html);
        // Refresh is in minutes: 15 times 60000 gives the 900000 ms reload delay.
        Assert.Contains("location.reload(); }, 900000)", html);
    }

    [Fact]
    public void RssReaderLayoutsShowTitlesHtmlOrFirstImages()
    {
        string page = "RssReader.aspx?instance=" + Site.Unique("r"), feed = Feed(1);
        // Each layout key maps to a fragment its output must hold: 2 shows titles only, 3 the
        // title plus the unescaped description HTML, 5 the description directly inside the item,
        // and 4 the first image linked, with the title as its alt text.
        var expected = new Dictionary<string, string>
        {
            ["2"] = "<a target=\"_blank\" href=\"http://127.0.0.1/p1\">Post 1</a></div>",
            ["3"] = "<a target=\"_blank\" href=\"http://127.0.0.1/p1\">Post 1</a><div><p>Body <b>1</b><img src=\"http://127.0.0.1/i1.png\"/></p></div>",
            ["5"] = "<div class=\"rssitem\">\n    <div><p>Body <b>1</b>",
            ["4"] = "<a target=\"_blank\" href=\"http://127.0.0.1/p1\"><img src=\"http://127.0.0.1/i1.png\" alt=\"Post 1\" /></a>",
        };
        // The same instance is saved again for each layout, so each Save overwrites the previous
        // layout before the page is checked.
        foreach (var layout in expected)
        {
            Site.Save(page, new() { ["FeedUrl"] = feed, ["FeedCount"] = "5", ["layout"] = layout.Key, ["refresh"] = "60" });
            Assert.Contains(layout.Value, Site.Get(page).Replace("\r", ""));
        }
    }

    [Fact]
    public void RssReaderSavesARefreshThatIsNotANumberAsTheDefaultHour()
    {
        string page = "RssReader.aspx?instance=" + Site.Unique("r"), feed = Feed(2);
        // A first save with different values makes the later checks show the second save's results
        // rather than defaults.
        Site.Save(page, new() { ["FeedUrl"] = "http://127.0.0.1/other", ["FeedCount"] = "10", ["layout"] = "2", ["refresh"] = "30" });

        // A non-numeric refresh still gets 200 and is stored as 60 minutes, a 3600000 ms reload,
        // while the other fields of the same post are kept.
        var (status, _) = Site.Save(page, new() { ["FeedUrl"] = feed, ["FeedCount"] = "5", ["layout"] = "1", ["refresh"] = "soon" });

        Assert.Equal(System.Net.HttpStatusCode.OK, status);
        string html = Site.Get(page);
        Assert.Contains("value=\"" + feed + "\"", html);
        Assert.Contains("value=\"60\"", html);
        Assert.Contains("location.reload(); }, 3600000)", html);
    }

    [Fact]
    public void BookmarksKeepOnlyRowsWithAnAddressAndShowEachAsALink()
    {
        string page = "bookmarks.aspx?instance=" + Site.Unique("b");
        // Row 2 has a name but no address and is dropped; row 3 has an address but no name and is
        // listed with the address as its text.
        Site.Save(page, new() { ["nrBookmarks"] = "3", ["name1"] = "Wiki", ["url1"] = "http://127.0.0.1/wiki", ["name2"] = "Nothing", ["url2"] = "", ["name3"] = "", ["url3"] = "http://127.0.0.1/bare" });

        string html = Site.Get(page);
        Assert.Contains("<li><a target=\"_blank\" href=\"http://127.0.0.1/wiki\">Wiki</a></li>", html);
        Assert.Contains("<li><a target=\"_blank\" href=\"http://127.0.0.1/bare\">http://127.0.0.1/bare</a></li>", html);
        Assert.DoesNotContain("Nothing", html);
        // The third form row comes back with an empty address even though url3 was saved, while
        // the row count stays at the saved 3.
        Assert.Contains("name=\"url3\" value=\"\"", html);
        Assert.Contains("name=\"nrBookmarks\" value=\"3\"", html);
    }

    [Fact]
    public void SecurityAdvisoriesShowTheNewestFiveOfTheFeed()
    {
        // Of the advisories, the newest five, numbered 7 down to 3, appear and number 2 does not.
        string html = Site.Get("securityadvisory.aspx", "user");

        Assert.Contains("<a target=\"_blank\" href=\"http://127.0.0.1/advisories/7\">Advisory 7: remote code execution in a print spooler</a>", html);
        Assert.Contains("07/12/2026 09:00", html);
        Assert.Contains("Advisory 3", html);
        Assert.DoesNotContain("Advisory 2", html);
    }
}
