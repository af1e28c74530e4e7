<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="configuration_hdsetup_showdays.aspx.cs" Inherits="configuration_HelpdeskSetup_ShowDays" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="System.Data" %>
<%
    // The zone's working days (day 1 is Monday) fill the day rows below.
    zoneid.Value = Request.QueryString["zoneid"] ?? "";
    string[] days = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
    foreach (DataRow row in LS.DB.ExecuteDataset("SELECT day, workday, starttime, endtime FROM htblzoneworkdays WHERE zoneid = @zoneid",
        LS.DB.NewDBParameter("@zoneid", zoneid.Value)).Rows)
    {
        int day = Convert.ToInt32(row["day"]);
        if (day < 1 || day > 7) continue;
        ((CheckBox)FindControl("ch" + days[day - 1])).Checked = Convert.ToBoolean(row["workday"]);
        ((HtmlInputText)FindControl("txt" + days[day - 1])).Value = row["starttime"].ToString();
        ((HtmlInputText)FindControl("txt" + days[day - 1] + "2")).Value = row["endtime"].ToString();
    }
%>
<form id="frmEditZoneDays" runat="server">
    <asp:HiddenField ID="zoneid" runat="server" />
    <table>
        <tr><th>Working day</th><th>Start</th><th>End</th></tr>
        <tr><td><asp:CheckBox ID="chMon" runat="server" Text="Monday" /></td><td><input type="text" id="txtMon" runat="server" /></td><td><input type="text" id="txtMon2" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="chTue" runat="server" Text="Tuesday" /></td><td><input type="text" id="txtTue" runat="server" /></td><td><input type="text" id="txtTue2" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="chWed" runat="server" Text="Wednesday" /></td><td><input type="text" id="txtWed" runat="server" /></td><td><input type="text" id="txtWed2" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="chThu" runat="server" Text="Thursday" /></td><td><input type="text" id="txtThu" runat="server" /></td><td><input type="text" id="txtThu2" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="chFri" runat="server" Text="Friday" /></td><td><input type="text" id="txtFri" runat="server" /></td><td><input type="text" id="txtFri2" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="chSat" runat="server" Text="Saturday" /></td><td><input type="text" id="txtSat" runat="server" /></td><td><input type="text" id="txtSat2" runat="server" /></td></tr>
        <tr><td><asp:CheckBox ID="chSun" runat="server" Text="Sunday" /></td><td><input type="text" id="txtSun" runat="server" /></td><td><input type="text" id="txtSun2" runat="server" /></td></tr>
    </table>
</form>
