/*
 * Sends users without the Login permission away, then loads the "Web50LastSeenAssets" result into
 * the public dt table for the page to read.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using LS;

public partial class LastAssets : BaseControl
{
    protected void Page_Load( Object sender, EventArgs e )
    {
        LS.User.Current().CheckRoleRedirect( Enums.Permission.Login );

        dt = DB.ExecuteObject("Web50LastSeenAssets", true);
    }
    public DataTable dt = new DataTable();

}
