<%@ Page Language="C#" AutoEventWireup="true" EnableViewState="false" EnableEventValidation="false" ResponseEncoding="utf-8" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        GARTATRO.WS.GlobalActions.Load(sender, e);
    }
</script>
