<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="LastAssets.aspx.cs" Inherits="LastAssets" EnableViewState="false" EnableEventValidation="false" enableSessionState="ReadOnly" ResponseEncoding="utf-8"%>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="LS" %>

 <%
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;

 %>
    <div style="margin: 2px;">
        <table border="0" cellspacing="1" cellpadding="0">
            <% foreach (DataRow row in dt.Rows)
               { %>  <tr>
                    <td align="left" valign="top" class="stippel"><img src="images/<%= (int)row["assettype"] == -1 ? HttpUtility.HtmlEncode(row["compimage"]) : HttpUtility.HtmlEncode(row["AssetTypeIcon10"]) %>" width="10" height="10" hspace="3" vspace="2" /></td>

                    <td align="left" valign="top" class="stippel"><a class="popup" rel="<%= HttpUtility.HtmlEncode(row["AssetID"]) %>" href="<%=General.PathPrefix() %>Asset.aspx?AssetID=<%= HttpUtility.HtmlEncode(row["AssetID"]) %>"><%= HttpUtility.HtmlEncode(row["AssetName"]) %></a><br />
                    </td>
   
                    <td align="left" valign="top" class="stippel"><% try { %>&nbsp;<span class="sml"><% = ((DateTime)row["lasttime"]).ToString(LS.User.Current().DateFormatTime)%></span><% } catch { } %></td>
                </tr>
    
            <% } %> 
        </table>
    </div>
    <%=AutoRefresh(30)%>
