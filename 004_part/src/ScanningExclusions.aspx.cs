using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;
using System.Data.Common;
using System.Data.SqlClient;

public partial class Scanning_ScanningMethods_ScanningExclusions : System.Web.UI.Page
{
    /// <summary>
    /// Nothing runs here; the markup queries each exclusion's scanning servers while rendering, one
    /// query per listed row.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        

    }
}
