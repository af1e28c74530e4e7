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
    public System.Data.DataTable IpExclude;
    public System.Data.DataTable Donotscan;
    public System.Data.DataTable ExcludeDomain;
    public System.Data.DataTable ExcludeType;
    public System.Data.DataTable EventIgnore;
    public System.Data.DataTable Servers;

    /// <summary>
    /// Loads the exclusion lists and the scanning servers; the markup queries each exclusion's
    /// scanning servers while rendering, one query per listed row.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        GARTATRO.WS.Exclude.ScanningExclusions.Load(sender, e, ref IpExclude, ref Donotscan, ref ExcludeDomain, ref ExcludeType, ref EventIgnore, ref Servers);
    }
}
