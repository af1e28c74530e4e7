/// <summary>
/// Wizard class: the controls of Wizard.aspx.
/// </summary>
public partial class Wizard
{
    protected global::System.Web.UI.WebControls.TextBox IPstart;
    protected global::System.Web.UI.WebControls.TextBox IPend;
    protected global::System.Web.UI.WebControls.Label lblDomain;
    protected global::System.Web.UI.WebControls.RadioButton ScanIP;
    protected global::System.Web.UI.WebControls.RadioButton ScanDom;
}
