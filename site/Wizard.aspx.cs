/*
 * Page code whose load step delegates to GARTATRO.WS.Wizard.Load, passing its controls and
 * receiving server, domain and current-user values into public fields.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security.Principal;
using System.Data.SqlClient;

using LS;

public partial class Wizard : LS.NoViewStatePage
{
    public string ServerName;
    public string DNSDomainName;
    public string NetbiosName;
    public bool IsDomain;
    public string Currentuser;

    protected new void Page_Init(object sender, EventArgs e)
    {

        LS.User.Create();
        General.CheckWebsiteAccess();
 

    }
    protected void Page_Load(object sender, EventArgs e)
    {
     
        // The out parameters assign the five public fields, so they hold these values only after
        // this call returns.
        GARTATRO.WS.Wizard.Load(sender,e, out ServerName, out DNSDomainName, out NetbiosName, out IsDomain, out Currentuser, IPstart, IPend, lblDomain, ScanIP, ScanDom);
 
    }

}
