<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Unresolved.aspx.cs" Inherits="Widgets_Unresolved" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="System.Data" %>
<div class="dragbox-content">
    <div class="widgettitle"><%: title %></div>
    <div style="height: <%: slawidgetheight.Value %>px; overflow: auto;">
        <table width="100%" border="0" cellpadding="0" cellspacing="0">
            <% foreach (DataRow row in tickets.Rows) {
                   long overdue = Convert.ToInt64(row["overdue"]); %>
            <tr>
                <td class="stippel"><a target="_top" href="<%=LS.General.PathPrefix() %>helpdesk/Ticket.aspx?tid=<%: row["ticketid"] %>">#<%: row["ticketid"] %> <%: row["subject"] %></a></td>
                <td class="stippel"><%: row["slaname"] %></td>
                <td class="stippel"><%: row["deadline"] %></td>
                <td class="stippel" align="right"><%: overdue / 1440 %>d <%: overdue % 1440 / 60 %>h <%: overdue % 60 %>m</td>
            </tr>
            <% } %>
        </table>
    </div>
    <form id="WidgetForm" runat="server" class="widgetsettings">
        <p><label><input type="checkbox" id="initial" runat="server" /> Past initial response time</label></p>
        <p><label><input type="checkbox" id="resolved" runat="server" /> Past resolution time</label></p>
        <p>Height: <input type="text" id="slawidgetheight" runat="server" /></p>
        <asp:Button ID="save" runat="server" />
    </form>
</div>
