<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CredentialsMappings.aspx.cs" Inherits="Scanning_Credentials_CredentialsMappings" EnableViewState="false" ResponseEncoding="utf-8"%>
<%@ Import Namespace="LS.Models" %>
<div class="credentialsmappings">
<% if (CredentialMappings.Item1 == 0) { %>
    <p>No scanning credentials exist yet.</p>
<% } %>
    <table>
        <tr><th>Target</th><th>Type</th><th>Credentials, in the order they are tried</th></tr>
        <% foreach (KeyValuePair<string, CredentialMapping> target in CredentialMappings.Item2) { %>
        <tr>
            <td><%: target.Key %></td>
            <td><%: target.Value.Type %></td>
            <td><ol><% foreach (string credential in target.Value.Credentials) { %><li><%: credential %></li><% } %></ol></td>
        </tr>
        <% } %>
    </table>
</div>
