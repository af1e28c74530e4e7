/*
 * Builds the settings form for a time chart widget and fills the public fields used to draw it.
 * Page_Load first runs the agent check, then adds translated items to the chart type list and the
 * legend position list. It then passes every display field and form control by reference to
 * LS.Widgets.TimeChart.Load, which can read and assign them. The save button caption is set last.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

public class Widgets_TimeChart : LS.BaseControl
{
    /// <summary>
    /// Assigned by the Load call: string keys lead to a second map from string keys to numeric
    /// values.
    /// </summary>
    public Dictionary<string, Dictionary<string, double>> Data;
    public string Chartoptions = "";
    public string Error = "";
    public int Height = 300;
    public string MyCount;
    public string MyUrl;
    public List<string> Chartdata;
    public string Charttypeselected;
    public string Legendposition;
    public bool Showdata;
    public bool Showlegend;
    public string Title;
    public DateTime startdate;
    public DateTime enddate;
    public LS.Widgets.TimeChart.TimeRange timeRange;
    public int LabelAngle;

    protected RadioButtonList charttype;
    protected DropDownList report;
    protected CheckBox chkAverages;
    protected CheckBox chkTotals;
    protected CheckBox chkShowlegend;
    protected DropDownList drplegendposition;
    protected TextBox txtheight;
    protected Button save;
    protected HtmlForm WidgetForm;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Runs before any control is filled or Load is called.
        LS.User.Current().CheckAgentRedirect();

        // The item text holds raw img markup in front of the translated label. The value "Column"
        // or "Line" is what gets selected, so it must not be translated.
        charttype.Items.Add(new ListItem("<img src=\"images/chart_column.png\" width=\"16\" height=\"16\" /> " + LS.Tr.Do("Column"), "Column"));
        charttype.Items.Add(new ListItem("<img src=\"images/chart_line.png\" width=\"16\" height=\"16\" /> " + LS.Tr.Do("Line"), "Line"));
        chkAverages.Text = LS.Tr.Do("Show Average Results");
        chkTotals.Text = LS.Tr.Do("Show Totals");
        chkShowlegend.Text = LS.Tr.Do("Show legend");
        // The values are compass codes for eight positions, clockwise from top-left ("nw") to left
        // ("w"). Only the labels are translated.
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Top-Left"), "nw"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Top"), "n"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Top-Right"), "ne"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Right"), "e"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Bottom-Right"), "se"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Bottom"), "s"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Bottom-Left"), "sw"));
        drplegendposition.Items.Add(new ListItem(LS.Tr.Do("Left"), "w"));

        // Runs after both lists hold their items, so Load sees the full set of choices.
        LS.Widgets.TimeChart.Load(ref WidgetForm, ref MyCount, ref MyUrl, ref Chartoptions, ref Charttypeselected, ref Data, ref Error, ref Height, ref Legendposition, ref Showdata, ref Showlegend, ref Title, ref chkShowlegend, ref drplegendposition, ref report, ref txtheight, ref charttype, ref startdate, ref enddate, ref timeRange, ref chkAverages, ref chkTotals, ref LabelAngle);

        // Uses TranslationEncoding.None, unlike the default translation calls above.
        save.Text = LS.Tr.Do("Save Settings", LS.Tr.TranslationEncoding.None);
    }
}
