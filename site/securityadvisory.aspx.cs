/*
 * Requires the Login permission and exposes MyCount, which is fixed at "5".
 */
using System;
using LS;

public partial class Widgets_securityadvisory : BaseControl
{
    protected void Page_Load( Object sender, EventArgs e )
    {
        LS.User.Current().CheckRoleRedirect(Enums.Permission.Login);
    }

    public string MyCount = "5";
}
