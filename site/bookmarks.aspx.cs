/*
 * A bookmarks widget that only users with the Login permission or agent status reach; anyone else
 * is redirected before the loader runs. The loader gets the form, the hidden count field and the
 * public bookmarks element by ref, so it can assign them.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using LS;

public partial class Controls_bookmarks : BaseControl
{
    protected HiddenField nrBookmarks;
    protected Button save;
    protected HtmlForm WidgetForm;

    protected void Page_Load( Object sender, EventArgs e )
    {
        if (!LS.User.Current().IsInRole(Enums.Permission.Login) && !LS.User.Current().IsAgent())
        {
            Response.Redirect(General.PathPrefix() + "noaccess.aspx?failed=1&permissions=" + WebUser.GetPermissionDescription(Enums.Permission.Login) + "%20or%20Agent%20Permissions");
        }

        save.Text = Tr.Do("Save Settings");

        LS.Widgets.Bookmarks.Load(sender, e, ref WidgetForm, ref bookmarks, ref nrBookmarks);
    }

    public XElement bookmarks;
}
