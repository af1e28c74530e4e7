/*
 * Checks the asset details list view permission and then has LS.Widgets.ScanStatus.Load assign the
 * server status, disk size, bar, warning and scan queue fields by reference.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Widgets_scanstatus : LS.BaseControl
{
    public bool AssetRecommedation;
    public long Barsize;
    /// <summary>
    /// Stays "diskblue" unless Load assigns another value.
    /// </summary>
    public string Barcolor = "diskblue";

    public DataTable DsScanqueue;

    public long Free;
    public bool Serverdown;
    public long Totalsize;
    public long Used;
    public bool ShowSizeWarning;

    protected void Page_Load(object sender, EventArgs e)
    {
        LS.User.Current().CheckRoleRedirect(LS.Enums.Permission.Asset_Details_List_View);

        LS.Widgets.ScanStatus.Load(sender, e, ref Serverdown, ref Totalsize, ref Used, ref Free, ref Barsize, ref Barcolor, ref DsScanqueue, ref AssetRecommedation, ref ShowSizeWarning);
    }
}
