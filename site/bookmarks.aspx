<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="bookmarks.aspx.cs" Inherits="Controls_bookmarks" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="System.Xml.Linq" %>
<div class="dragbox-content">
    <ul class="bookmarks">
        <% foreach (XElement bookmark in bookmarks.Elements("bookmark")) { %>
        <li><a target="_blank" href="<%: (string)bookmark.Attribute("url") %>"><%: (string)bookmark.Attribute("name") == "" ? (string)bookmark.Attribute("url") : (string)bookmark.Attribute("name") %></a></li>
        <% } %>
    </ul>
    <form id="WidgetForm" runat="server" class="widgetsettings">
        <table>
            <tr><th>Name</th><th>Address</th></tr>
            <% int row = 0;
               foreach (XElement bookmark in bookmarks.Elements("bookmark").Concat(new[] { new XElement("bookmark", new XAttribute("name", ""), new XAttribute("url", "")) })) { row++; %>
            <tr>
                <td><input type="text" name="name<%= row %>" value="<%: (string)bookmark.Attribute("name") %>" /></td>
                <td><input type="text" name="url<%= row %>" value="<%: (string)bookmark.Attribute("url") %>" /></td>
            </tr>
            <% } %>
        </table>
        <asp:HiddenField ID="nrBookmarks" runat="server" />
        <asp:Button ID="save" runat="server" />
    </form>
</div>
