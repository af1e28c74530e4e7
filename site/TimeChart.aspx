<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TimeChart.aspx.cs" Inherits="Widgets_TimeChart" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<div class="dragbox-content">
<% if (Error != "") { %>
    <p class="error"><%: Error %></p>
<% } else if (!Showdata) { %>
    <p>No data in this time range.</p>
<% } else { %>
    <link rel="stylesheet" type="text/css" href="<%=LS.General.PathPrefix() %>js/jquery.jqplot.css" />
    <script type="text/javascript" src="<%=LS.General.PathPrefix() %>js/jquery.min.js"></script>
    <script type="text/javascript" src="<%=LS.General.PathPrefix() %>js/jquery.jqplot.js"></script>
    <script type="text/javascript" src="<%=LS.General.PathPrefix() %>js/jqplot.barRenderer.js"></script>
    <script type="text/javascript" src="<%=LS.General.PathPrefix() %>js/jqplot.categoryAxisRenderer.js"></script>
    <script type="text/javascript" src="<%=LS.General.PathPrefix() %>js/jqplot.canvasTextRenderer.js"></script>
    <script type="text/javascript" src="<%=LS.General.PathPrefix() %>js/jqplot.canvasAxisTickRenderer.js"></script>
    <div id="timechart" style="height: <%= Height %>px;"></div>
    <p><a target="_top" href="<%: MyUrl %>"><%: MyCount %> rows: full listing</a></p>
    <script type="text/javascript">
        var chartdata = <%= new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(Data) %>;
        $(function () {
            var series = [];
            $.each(chartdata, function (name, values) { series.push($.map(values, function (v) { return v; })); });
            $.jqplot('timechart', series, <%= Chartoptions %>);
        });
    </script>
<% } %>
    <form id="WidgetForm" runat="server" class="widgetsettings">
        <p>Report: <asp:DropDownList ID="report" runat="server" /></p>
        <asp:RadioButtonList ID="charttype" runat="server" RepeatDirection="Horizontal" />
        <p>Time range: <select name="timerange">
            <% foreach (LS.Widgets.TimeChart.TimeRange range in Enum.GetValues(typeof(LS.Widgets.TimeChart.TimeRange))) { %>
            <option value="<%= range %>" <%= range == timeRange ? "selected=\"selected\"" : "" %>><%= range %></option>
            <% } %>
        </select>
        from <input type="text" name="customstart" value="<%= startdate.ToString("yyyy-MM-dd") %>" />
        to <input type="text" name="customend" value="<%= enddate.ToString("yyyy-MM-dd") %>" /></p>
        <p><asp:CheckBox ID="chkAverages" runat="server" /> <asp:CheckBox ID="chkTotals" runat="server" /> <asp:CheckBox ID="chkShowlegend" runat="server" /></p>
        <p>Legend: <asp:DropDownList ID="drplegendposition" runat="server" /></p>
        <p>Height: <asp:TextBox ID="txtheight" runat="server" /></p>
        <asp:Button ID="save" runat="server" />
    </form>
</div>
