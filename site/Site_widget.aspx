<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Site_widget.aspx.cs" Inherits="Widgets_Site" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<div class="dragbox-content">
    <div class="widgettitle"><%: title %></div>
    <% if (url != "") { %>
    <iframe src="<%: url %>" width="100%" height="<%= height %>" frameborder="0"></iframe>
    <% } %>
    <form id="WidgetForm" runat="server" class="widgetsettings">
        <p>Title: <input type="text" name="title" value="<%: title %>" /></p>
        <p>Address: <input type="text" name="url" value="<%: dailyURL ? "" : url %>" /></p>
        <p>Height: <input type="text" name="height" value="<%= height %>" /></p>
        <p><label><input type="checkbox" name="daily" <%= dailyURL ? "checked=\"checked\"" : "" %> /> A different address each day</label></p>
        <% for (int i = 0; i < 7; i++) { %>
        <p><%: ((DayOfWeek)i).ToString() %>: <input type="text" name="url<%= i %>" value="<%: URLs[i] %>" /></p>
        <% } %>
        <asp:Button ID="save" runat="server" />
    </form>
</div>
