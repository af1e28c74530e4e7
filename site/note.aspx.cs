/*
 * Stores and shows a free-text note widget, open to users with the asset details list view
 * permission or to agents. On a save request, State is replaced by a new state element holding the
 * textbox text, and then saved. Otherwise the saved state is loaded and its note is copied into
 * the textbox.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;

public class Controls_note : LS.BaseControl
{
    protected TextBox txtnote;
    protected HtmlForm WidgetForm;

    protected void Page_Load(object sender, EventArgs e)
    {
        LS.General.CheckWebsiteAccess();

        if (!LS.User.Current().IsInRole(LS.Enums.Permission.Asset_Details_List_View) && !LS.User.Current().IsAgent())
        {
            // Reached only when the user has neither the permission nor agent status. The query
            // string names the missing permission, followed by URL-encoded " or Agent
            // Permissions".
            Response.Redirect(LS.General.PathPrefix() + "noaccess.aspx?failed=1&permissions=" + LS.WebUser.GetPermissionDescription(LS.Enums.Permission.Asset_Details_List_View) + "%20or%20Agent%20Permissions");
        }

        WidgetForm.Action = FormAction;

        if(IsSaveState())
        {
            State = new XElement("state",""); //NOT a new widget anymore BUT a customized widget

            // The text is stored and shown as typed.
            State.Add(new XElement("note", txtnote.Text));

            SaveState();
        }
        else
        {
            LoadState();

            ShowWidget();
        }
    }

    private void ShowWidget()
    {
        // When LoadState leaves State null, an empty note is built so that Element("note") below
        // does not return null.
        if (State == null)
        {
            State = new XElement("state", "");//NOT a new widget anymore BUT a customized widget

            State.Add(new XElement("note", ""));
        }

        string NoteText = State.Element("note").Value;

        txtnote.Text = NoteText;
    }
}
