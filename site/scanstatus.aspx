<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="scanstatus.aspx.cs" Inherits="Widgets_scanstatus" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="System.Data" %>
<div class="dragbox-content">
    <% if (Serverdown) { %>
    <p class="error">No scanning server has reported in the last minutes: the scanning service seems to be down.</p>
    <% } %>
    <% if (AssetRecommedation) { %>
    <p>No asset has been scanned yet. <a target="_top" href="<%=LS.General.PathPrefix() %>Wizard.aspx">Start a scan</a></p>
    <% } %>
    <p>Database disk: <%= Used.ToString("N0") %> MB used of <%= Totalsize.ToString("N0") %> MB, <%= Free.ToString("N0") %> MB free</p>
    <div class="diskbar"><div class="<%= Barcolor %>" style="width: <%= Barsize %>%;">&nbsp;</div></div>
    <% if (ShowSizeWarning) { %>
    <p class="error">The database disk is nearly full.</p>
    <% } %>
    <table width="100%" border="0" cellpadding="0" cellspacing="0">
        <tr><th align="left">Queued scan</th><th align="left">Scanning server</th><th align="left">Since</th></tr>
        <% foreach (DataRow row in DsScanqueue.Rows) { %>
        <tr>
            <td class="stippel"><%: row["Target"] %></td>
            <td class="stippel"><%: row["Servername"] %></td>
            <td class="stippel"><%: ((DateTime)row["Queued"]).ToString(LS.User.Current().DateFormatTime) %></td>
        </tr>
        <% } %>
    </table>
</div>
