<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RssReader.aspx.cs" Inherits="Controls_RssReader" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="LS.Widgets" %>
<div class="dragbox-content">
<%
    List<RssFeed.Item> items = null;
    try { items = RssFeed.Read(FeedUrl.Text, int.Parse(MyCount)); }
    catch (Exception) { %><p class="error">The feed could not be read.</p><% }
    if (items != null) foreach (RssFeed.Item item in items) {
        string text = HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(item.Description, "<[^>]*>", ""));
        System.Text.RegularExpressions.Match image = System.Text.RegularExpressions.Regex.Match(item.Description, "<img[^>]+src=[\"']([^\"']+)[\"']", System.Text.RegularExpressions.RegexOptions.IgnoreCase); %>
    <div class="rssitem">
    <% switch (llayout) {
        case "2": %><a target="_blank" href="<%: item.Link %>"><%: item.Title %></a><% break;
        case "3": %><a target="_blank" href="<%: item.Link %>"><%= item.Title %></a><div><%= item.Description %></div><% break;
        case "5": %><div><%= item.Description %></div><% break;
        case "4": if (image.Success) { %><a target="_blank" href="<%: item.Link %>"><img src="<%: image.Groups[1].Value %>" alt="<%: item.Title %>" /></a><% } break;
        default: %><a target="_blank" href="<%: item.Link %>"><%: item.Title %></a><div><%: text %></div><% break;
    } %>
    </div>
<% } %>
    <form id="WidgetForm" runat="server" class="widgetsettings">
        <p>Feed: <asp:TextBox ID="FeedUrl" runat="server" /></p>
        <p>Items: <asp:DropDownList ID="FeedCount" runat="server">
            <asp:ListItem Value="5" /><asp:ListItem Value="10" /><asp:ListItem Value="15" /><asp:ListItem Value="20" />
        </asp:DropDownList></p>
        <p>Layout: <asp:DropDownList ID="layout" runat="server" /></p>
        <p>Refresh (minutes): <asp:TextBox ID="refresh" runat="server" /></p>
        <asp:Button ID="save" runat="server" />
    </form>
</div>
<%= AutoRefresh(int.Parse(refresh.Text) * 60) %>
