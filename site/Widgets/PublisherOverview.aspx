<%@ Page Language="C#" AutoEventWireup="false" ContentType="text/html" EnableViewState="false" EnableEventValidation="false" enableSessionState="ReadOnly" ResponseEncoding="utf-8"%>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="LS" %>
<%
        Response.CacheControl = "no-cache";
        Response.AddHeader("Pragma", "no-cache");
        Response.Expires = -1;
        
        LS.User.Current().CheckRoleRedirect(Enums.Permission.Login);
        DataTable tickets = DB.ExecuteObject("web50publisheroverview", true);
 %>

<div class="dragbox-content">
    <table width="100%" border="0" cellpadding="0" cellspacing="0">
        <% foreach (DataRow row in tickets.Rows)
           { %>
            <tr>
                <td align="left" class="stippel"><a target="_top" href="<%=General.PathPrefix()%>Report/report.aspx?det=Web50FindSoftwareByPublisher&@publisher=<%=HttpUtility.UrlEncode(row["Softwarepublisher"].ToString())%>&title=Software by publisher <%=HttpUtility.UrlEncode(row["Softwarepublisher"].ToString())%>"><%if(row["Softwarepublisher"].ToString() != ""){ %><%= HttpUtility.HtmlEncode(row["Softwarepublisher"])%><% }else{ %>Unknown<% } %>
                </a></td>
                <td align="right" class="stippel"><%= HttpUtility.HtmlEncode(row["Total"])%></td>
      </tr>
        <% } %>
    </table>
</div>
