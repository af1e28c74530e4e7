/*
 * Builds one time chart from a chosen report. It lists the chart reports in a dropdown, saves or
 * restores the widget's settings as an XML state on the page, and turns the chosen range into day
 * or month labels. It then runs the report's stored procedure for that range and folds its rows
 * into a table of series by label. Optional Total and Average series are added, and a jqPlot
 * options literal is written whose series and ticks follow that table. All results go back to the
 * caller through the ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace LS.Widgets
{
    /// <summary>
    /// The time chart widget: a chartable report (tsysChartReports: a title and a stored procedure
    /// taking @startdate and @enddate, returning rows of label date, series and value) drawn over a
    /// time range by jqPlot.
    /// </summary>
    public static class TimeChart
    {
        /// <summary>
        /// Stored in the state by name. A missing or unparsable name falls back to LastMonth. A
        /// value that parses but matches no case below, such as a bare number, also gets the
        /// LastMonth range through the default branch.
        /// </summary>
        public enum TimeRange
        {
            LastWeek,
            LastMonth,
            LastYear,
            Custom
        }

        public static void Load(ref HtmlForm WidgetForm, ref string MyCount, ref string MyUrl, ref string Chartoptions, ref string Charttypeselected,
            ref Dictionary<string, Dictionary<string, double>> Data, ref string Error, ref int Height, ref string Legendposition, ref bool Showdata,
            ref bool Showlegend, ref string Title, ref CheckBox chkShowlegend, ref DropDownList drplegendposition, ref DropDownList report,
            ref TextBox txtheight, ref RadioButtonList charttype, ref DateTime startdate, ref DateTime enddate, ref TimeRange timeRange,
            ref CheckBox chkAverages, ref CheckBox chkTotals, ref int LabelAngle)
        {
            // All state handling goes through this handler: IsSaveState, SaveState, LoadState and
            // State.
            BaseControl page = (BaseControl)HttpContext.Current.Handler;
            HttpRequest request = page.Request;
            WidgetForm.Action = page.FormAction;

            // The dropdown is refilled on every call in title order, so the default state below
            // picks the alphabetically first report; the state stores the ReportID.
            DataTable reports = DB.ExecuteDataset("SELECT ReportID, Title, ProcedureName FROM tsysChartReports ORDER BY Title");
            report.Items.Clear();
            foreach (DataRow row in reports.Rows)
                report.Items.Add(new ListItem(row["Title"].ToString(), row["ReportID"].ToString()));

            // On a save post the state comes only from the posted form. An unchecked checkbox
            // posts no field, so presence means checked, and any chart type other than Line is
            // stored as Column. The range fields are read by the fixed names timerange,
            // customstart and customend rather than by control UniqueID.
            if (page.IsSaveState())
            {
                page.State = new XElement("state",
                    new XElement("report", request.Form[report.UniqueID] ?? ""),
                    new XElement("charttype", request.Form[charttype.UniqueID] == "Line" ? "Line" : "Column"),
                    new XElement("timerange", request.Form["timerange"] ?? ""),
                    new XElement("start", request.Form["customstart"] ?? ""),
                    new XElement("end", request.Form["customend"] ?? ""),
                    new XElement("averages", request.Form[chkAverages.UniqueID] != null),
                    new XElement("totals", request.Form[chkTotals.UniqueID] != null),
                    new XElement("showlegend", request.Form[chkShowlegend.UniqueID] != null),
                    new XElement("legendposition", request.Form[drplegendposition.UniqueID] ?? "ne"),
                    new XElement("height", request.Form[txtheight.UniqueID] ?? ""));
                page.SaveState();
            }
            else if (page.LoadState() == null)
            {
                // Used when nothing is stored yet and not saved. It has no start or end, so it
                // only suits a preset range; height keeps the value the caller passed in.
                page.State = new XElement("state",
                    new XElement("report", reports.Rows.Count > 0 ? reports.Rows[0]["ReportID"].ToString() : ""),
                    new XElement("charttype", "Column"), new XElement("timerange", TimeRange.LastMonth.ToString()),
                    new XElement("averages", false), new XElement("totals", false), new XElement("showlegend", true),
                    new XElement("legendposition", "ne"), new XElement("height", Height));
            }

            // The settings, selected in the controls.
            XElement state = page.State;
            // A missing element casts to null, so each setting below falls back to its default
            // rather than throwing.
            string reportId = (string)state.Element("report") ?? "";
            Charttypeselected = (string)state.Element("charttype") ?? "Column";
            if (!Enum.TryParse((string)state.Element("timerange"), out timeRange))
                timeRange = TimeRange.LastMonth;
            Showlegend = (bool?)state.Element("showlegend") ?? true;
            Legendposition = (string)state.Element("legendposition") ?? "ne";
            int height;
            // Only a positive whole number replaces the caller's Height; empty, zero, negative or
            // text leaves it as passed.
            if (int.TryParse((string)state.Element("height"), out height) && height > 0)
                Height = height;
            bool averages = (bool?)state.Element("averages") ?? false, totals = (bool?)state.Element("totals") ?? false;

            // A stored report that no longer exists is not selected here and later ends in the No
            // report is chosen error.
            if (report.Items.FindByValue(reportId) != null)
                report.SelectedValue = reportId;
            charttype.SelectedValue = Charttypeselected;
            if (drplegendposition.Items.FindByValue(Legendposition) != null)
                drplegendposition.SelectedValue = Legendposition;
            chkShowlegend.Checked = Showlegend;
            chkAverages.Checked = averages;
            chkTotals.Checked = totals;
            txtheight.Text = Height.ToString();

            // The time range, and one label per day (per month for a year).
            enddate = DateTime.Today;
            bool monthly = false;
            switch (timeRange)
            {
                // Seven labels: today and the six days before it.
                case TimeRange.LastWeek:
                    startdate = enddate.AddDays(-6);
                    break;
                case TimeRange.LastYear:
                    // Twelve monthly labels, from the first of the month eleven months back to the
                    // current month; the loop stops because the next month's first day is past
                    // today.
                    startdate = new DateTime(enddate.Year, enddate.Month, 1).AddMonths(-11);
                    monthly = true;
                    break;
                case TimeRange.Custom:
                    // Parsing uses the invariant culture. If the start fails, the end is never
                    // parsed, but both are reset to today anyway and the Error text keeps the
                    // report from running.
                    if (!DateTime.TryParse((string)state.Element("start"), CultureInfo.InvariantCulture, DateTimeStyles.None, out startdate)
                        || !DateTime.TryParse((string)state.Element("end"), CultureInfo.InvariantCulture, DateTimeStyles.None, out enddate)
                        || enddate < startdate)
                    {
                        startdate = enddate = DateTime.Today;
                        Error = "The custom time range is not valid.";
                    }
                    break;
                default:
                    // Last month up to today: if today is the 15th, the range starts on the 16th
                    // of the previous month, giving as many labels as that month has days.
                    startdate = enddate.AddMonths(-1).AddDays(1);
                    break;
            }
            // The label format is also the key rows are matched on, so in the yearly range every
            // day of a month adds into that month's yyyy-MM label.
            string labelFormat = monthly ? "yyyy-MM" : "yyyy-MM-dd";
            List<string> labels = new List<string>();
            for (DateTime day = startdate; day <= enddate; day = monthly ? day.AddMonths(1) : day.AddDays(1))
                labels.Add(day.ToString(labelFormat, CultureInfo.InvariantCulture));

            // Cleared before any early return, so an error leaves an empty table; Showdata,
            // Chartoptions and MyCount then keep their incoming values.
            Data = new Dictionary<string, Dictionary<string, double>>();
            DataRow chosen = reports.Rows.Cast<DataRow>().FirstOrDefault(r => r["ReportID"].ToString() == reportId);
            if (chosen == null)
            {
                Error = "No report is chosen.";
                return;
            }
            // Title and the report link are set before the range error check, so they still show
            // when the custom range is invalid.
            Title = chosen["Title"].ToString();
            MyUrl = General.PathPrefix() + "Report/report.aspx?det=" + HttpUtility.UrlEncode(chosen["ProcedureName"].ToString()) + "&title=" + HttpUtility.UrlEncode(Title);
            // The caller must pass Error as an empty string; anything else, null included, stops
            // here without running the procedure.
            if (Error != "")
                return;

            DataTable rows;
            try
            {
                // The procedure gets the range bounds as parameters; any exception becomes the
                // widget's Error text instead of failing the page.
                rows = DB.ExecuteObject(chosen["ProcedureName"].ToString(), true,
                    DB.NewDBParameter("@startdate", startdate), DB.NewDBParameter("@enddate", enddate));
            }
            catch (Exception ex)
            {
                Error = "The report failed: " + ex.Message;
                return;
            }
            // Counts raw rows from the procedure, not labels or series.
            MyCount = rows.Rows.Count.ToString();

            foreach (DataRow row in rows.Rows)
            {
                // Columns are read by position: 0 is the date, 1 the series name, 2 the value.
                string series = row[1].ToString();
                if (!Data.ContainsKey(series))
                    Data.Add(series, labels.ToDictionary(l => l, l => 0.0));
                string label = Convert.ToDateTime(row[0]).ToString(labelFormat, CultureInfo.InvariantCulture);
                // Rows dated outside the range are dropped, and several rows for one series and
                // label are summed.
                if (Data[series].ContainsKey(label))
                    Data[series][label] += Convert.ToDouble(row[2]);
            }
            // Captured before Total and Average are added, so both are built from the report's own
            // series only.
            int reportSeries = Data.Count;
            if (reportSeries > 0)
            {
                List<Dictionary<string, double>> values = Data.Values.ToList();
                // Per-label sum over the report series: with two series worth 3 and 5 on a label,
                // Total is 8 and Average is 8 / 2 = 4.
                Dictionary<string, double> sums = labels.ToDictionary(l => l, l => values.Sum(s => s[l]));
                if (totals)
                    Data.Add("Total", sums);
                if (averages)
                    Data.Add("Average", labels.ToDictionary(l => l, l => sums[l] / reportSeries));
            }
            Showdata = Data.Count > 0 && labels.Count > 0;

            // Slanted labels when they don't fit side by side.
            LabelAngle = labels.Count > 12 ? -45 : 0;

            // A JavaScript object literal for jqPlot; every string in it is quoted and escaped by
            // JavaScriptStringEncode.
            StringBuilder options = new StringBuilder();
            options.Append("{ title: ").Append(HttpUtility.JavaScriptStringEncode(Title, true));
            options.Append(", seriesDefaults: { renderer: ").Append(Charttypeselected == "Line" ? "$.jqplot.LineRenderer" : "$.jqplot.BarRenderer");
            options.Append(", rendererOptions: { fillToZero: true } }, series: [");
            // jqPlot pairs series options with data arrays by position, so the data written from
            // Data must follow the same key order as these labels.
            options.Append(string.Join(", ", Data.Keys.Select(s => "{ label: " + HttpUtility.JavaScriptStringEncode(s, true) + " }")));
            options.Append("], legend: { show: ").Append(Showlegend ? "true" : "false");
            options.Append(", location: ").Append(HttpUtility.JavaScriptStringEncode(Legendposition, true));
            options.Append(" }, axes: { xaxis: { renderer: $.jqplot.CategoryAxisRenderer, ticks: [");
            // Category ticks are the label strings themselves, one per label, in the same order as
            // each series dictionary's keys.
            options.Append(string.Join(", ", labels.Select(l => HttpUtility.JavaScriptStringEncode(l, true))));
            options.Append("], tickRenderer: $.jqplot.CanvasAxisTickRenderer, tickOptions: { angle: ").Append(LabelAngle).Append(" } } } }");
            Chartoptions = options.ToString();
        }
    }
}
