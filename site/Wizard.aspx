<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Wizard.aspx.cs" Inherits="Wizard" EnableEventValidation="false" ResponseEncoding="utf-8"%>
<!DOCTYPE html>
<html>
<head><title>Welcome</title></head>
<body>
    <h1>Welcome, <%: Currentuser %></h1>
    <table>
        <tr><td>Server name</td><td id="servername"><%: ServerName %></td></tr>
        <tr><td>NetBIOS name</td><td id="netbiosname"><%: NetbiosName %></td></tr>
        <tr><td>DNS domain</td><td id="dnsdomain"><%: IsDomain ? DNSDomainName : "(not in a domain)" %></td></tr>
    </table>
    <form id="WizardForm" runat="server">
        <h2>Your first scan</h2>
        <p><asp:RadioButton ID="ScanIP" runat="server" GroupName="scan" Text="Scan an IP range" />
            from <asp:TextBox ID="IPstart" runat="server" /> to <asp:TextBox ID="IPend" runat="server" /></p>
        <p><asp:RadioButton ID="ScanDom" runat="server" GroupName="scan" Text="Scan the domain" />
            <asp:Label ID="lblDomain" runat="server" /></p>
    </form>
</body>
</html>
