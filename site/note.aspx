<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="note.aspx.cs" Inherits="Controls_note" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<form id="WidgetForm" runat="server">
    <div class="dragbox-content">
        <asp:TextBox ID="txtnote" runat="server" TextMode="MultiLine" Rows="8" Width="100%" />
        <asp:Button ID="save" runat="server" Text="Save" />
    </div>
</form>
