<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="securityadvisory.aspx.cs" Inherits="Widgets_securityadvisory" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="LS.Widgets" %>
<div class="dragbox-content">
    <table width="100%" border="0" cellpadding="0" cellspacing="0">
<%
    List<RssFeed.Item> items = null;
    try { items = RssFeed.Read(System.Configuration.ConfigurationManager.AppSettings["SecurityAdvisoryFeed"], int.Parse(MyCount)); }
    catch (Exception) { %><tr><td class="error">The security advisories could not be read.</td></tr><% }
    if (items != null) foreach (RssFeed.Item item in items) {
        DateTime date; %>
        <tr>
            <td align="left" class="stippel"><a target="_blank" href="<%: item.Link %>"><%: item.Title %></a></td>
            <td align="right" class="stippel"><span class="sml"><%: DateTime.TryParse(item.Date, out date) ? date.ToString(LS.User.Current().DateFormatTime) : item.Date %></span></td>
        </tr>
<% } %>
    </table>
</div>
