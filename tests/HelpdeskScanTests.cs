/*
 * Checks the SLA widget of Unresolved.aspx and the scan status page against seeded rows.
 * SeedTickets makes an SLA of 60 and 120 minutes and two tickets opened three hours ago. One is in
 * state 1 and one in state 2, which the tests take as open and closed.
 */
using Xunit;

/// <summary>
/// The unresolved SLA tickets and scan status widgets.
/// </summary>
public class HelpdeskScanTests
{
    static (string late, string closed) SeedTickets()
    {
        long sla = Site.Exec("INSERT INTO htblsla (name, initialresponse, resolution) VALUES (@p0, 60, 120)", Site.Unique("SLA"));
        string late = Site.Unique("Printer down "), closed = Site.Unique("Closed ");
        Site.Exec("INSERT INTO htblticket (subject, ticketstateid, slaid, date) VALUES (@p0, 1, @p2, NOW() - INTERVAL 3 HOUR), (@p1, 2, @p2, NOW() - INTERVAL 3 HOUR)", late, closed, sla);
        return (late, closed);
    }

    [Fact]
    public void UnresolvedShowsOpenTicketsPastTheirDeadlinesButNoClosedOnes()
    {
        var (late, closed) = SeedTickets();

        // Three hours minus 60 minutes shows as 0d 2h 0m late on initial response; minus 120
        // minutes shows as 0d 1h 0m on resolution.
        string html = Site.Get("Unresolved.aspx?instance=" + Site.Unique("u"), "agent");

        Assert.Matches(late + "</a></td>\\s*<td[^>]*>SLA\\w+</td>\\s*<td[^>]*>Initial response</td>\\s*<td[^>]*>0d 2h 0m</td>", html);
        Assert.Matches(late + "</a></td>\\s*<td[^>]*>SLA\\w+</td>\\s*<td[^>]*>Resolution</td>\\s*<td[^>]*>0d 1h 0m</td>", html);
        Assert.DoesNotContain(closed, html);
    }

    [Fact]
    public void UnresolvedSavedSettingHidesTicketsPastTheirInitialResponseTime()
    {
        var (late, _) = SeedTickets();
        string page = "Unresolved.aspx?instance=" + Site.Unique("u");

        // Only resolved is posted, so initial is saved as false; the height comes back as 320px in
        // the page style.
        Site.Save(page, new() { ["resolved"] = "on", ["slawidgetheight"] = "320" }, "agent");

        string html = Site.Get(page, "agent");
        Assert.Contains("Tickets past resolution time", html);
        Assert.Contains("height: 320px", html);
        Assert.Contains(late, html);
        Assert.DoesNotContain("Initial response</td>", html);
    }

    [Fact]
    public void ScanStatusReportsAStaleServerDownAndListsTheQueue()
    {
        string server = Site.Unique("SCAN"), target = Site.Unique("10.0.0.");
        // Every server is made two hours stale and the new one one hour, so the down warning
        // shows; a report at NOW() for the new server clears it.
        Site.Exec("UPDATE tsysScanServers SET Lastreport = NOW() - INTERVAL 2 HOUR");
        Site.Exec("INSERT INTO tsysScanServers (Servername, Lastreport) VALUES (@p0, NOW() - INTERVAL 1 HOUR)", server);
        Site.Exec("INSERT INTO tsysScanQueue (Target, Servername, Queued) VALUES (@p0, @p1, '2026-12-01 08:15:00')", target, server);

        string html = Site.Get("scanstatus.aspx");
        Assert.Contains("the scanning service seems to be down", html);
        // The queued time is shown day first.
        Assert.Matches(target + "</td>\\s*<td[^>]*>" + server + "</td>\\s*<td[^>]*>01/12/2026 08:15</td>", html);
        Assert.Matches("MB used of [1-9][0-9,]* MB", html);

        Site.Exec("UPDATE tsysScanServers SET Lastreport = NOW() WHERE Servername = @p0", server);
        Assert.DoesNotContain("the scanning service seems to be down", Site.Get("scanstatus.aspx"));
    }
}
