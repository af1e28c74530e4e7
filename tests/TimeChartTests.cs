/*
 * Tests the time chart widget by saving its settings as the agent user and parsing the chart data
 * the page embeds as JSON. ChartData takes the text after var chartdata up to the last semicolon
 * on that line and reads it as series name, then date, then value. One test seeds assets with
 * known first-seen times and checks the daily counts and the Total and Average series; the other
 * points a report at a missing procedure and checks that an error replaces the chart.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The time chart widget.
/// </summary>
public class TimeChartTests
{
    static Dictionary<string, Dictionary<string, double>> ChartData(string html) =>
        JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, double>>>(Regex.Match(html, "var chartdata = (.*);").Groups[1].Value);

    [Fact]
    public void AssetsFirstSeenAreCountedPerDayWithTotalAndAverageSeries()
    {
        string type = Site.Unique("Type");
        int typeId = new Random().Next(1000, 1000000);
        Site.Exec("INSERT INTO tsysAssetTypes (AssetType, AssetTypename) VALUES (@p0, @p1)", typeId, type);
        // Assets a and b fall two days back at different hours, c falls today and d thirty days
        // back, outside a week, so the counts are 2 two days back, 1 today and 0 yesterday.
        Site.Exec("INSERT INTO tblAssets (AssetName, Assettype, Firstseen) VALUES ('a', @p0, CURDATE() - INTERVAL 2 DAY + INTERVAL 1 HOUR), " +
            "('b', @p0, CURDATE() - INTERVAL 2 DAY + INTERVAL 5 HOUR), ('c', @p0, CURDATE() + INTERVAL 1 HOUR), ('d', @p0, CURDATE() - INTERVAL 30 DAY)", typeId);
        string page = "TimeChart.aspx?instance=" + Site.Unique("t");

        // Report 1 is the first-seen chart here, as the report link checked at the end confirms.
        Site.Save(page, new() { ["report"] = "1", ["charttype"] = "Line", ["timerange"] = "LastWeek", ["chkTotals"] = "on", ["chkAverages"] = "on", ["chkShowlegend"] = "on", ["drplegendposition"] = "sw", ["txtheight"] = "250" }, "agent");

        string html = Site.Get(page, "agent");
        var data = ChartData(html);
        string day = DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"), today = DateTime.Today.ToString("yyyy-MM-dd");
        // The last week gives seven daily points, and days with no assets are filled with 0.
        Assert.Equal(7, data[type].Count);
        Assert.Equal(2, data[type][day]);
        Assert.Equal(1, data[type][today]);
        Assert.Equal(0, data[type][DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")]);
        var reportSeries = data.Where(s => s.Key != "Total" && s.Key != "Average").ToList();
        Assert.Equal(reportSeries.Sum(s => s.Value[day]), data["Total"][day]);
        // Average is Total divided by the number of report series, compared to 6 decimal places;
        // with a single series it equals Total.
        Assert.Equal(data["Total"][day] / reportSeries.Count, data["Average"][day], 6);
        Assert.Contains("$.jqplot.LineRenderer", html);
        Assert.Contains("location: \"sw\"", html);
        Assert.Contains("height: 250px", html);
        Assert.Contains("Report/report.aspx?det=web50chartassetsfirstseen", html);
    }

    [Fact]
    public void AReportThatFailsShowsItsErrorInsteadOfTheChart()
    {
        // A report row naming a stored procedure that does not exist makes the widget's query
        // fail.
        long report = Site.Exec("INSERT INTO tsysChartReports (Title, ProcedureName) VALUES ('Broken', 'web50nosuchprocedure')");
        string page = "TimeChart.aspx?instance=" + Site.Unique("t");

        Site.Save(page, new() { ["report"] = report.ToString(), ["charttype"] = "Column", ["timerange"] = "LastMonth" }, "agent");

        string html = Site.Get(page, "agent");
        Assert.Contains("<p class=\"error\">The report failed:", html);
        Assert.DoesNotContain("var chartdata", html);
    }
}
