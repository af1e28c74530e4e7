<%@ Page Language="C#" EnableViewState="false" ResponseEncoding="utf-8" %>
<!DOCTYPE html>
<html>
<head><title>No access</title></head>
<body>
    <h1>No access</h1>
    <% if (string.IsNullOrEmpty(Request["permissions"])) { %>
    <p>You have no access to this web console.</p>
    <% } else { %>
    <p>You lack the permission: <strong><%: Request["permissions"] %></strong></p>
    <% } %>
</body>
</html>
