using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class Widgets_Site : LS.BaseControl
{
	protected System.Web.UI.WebControls.Button save;
	protected System.Web.UI.HtmlControls.HtmlForm WidgetForm;

	// Default setup code
	protected System.Web.Profile.DefaultProfile Profile
	{
		get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
	}
	protected ASP.global_asax ApplicationInstance
	{
		get { return (ASP.global_asax)Context.ApplicationInstance; }
	}

	public string url = "";
	public int height = 300;
	public string title = "Iframe";
	/// <summary>
	/// Seven slots, one per weekday (DayOfWeek order) when dailyURL is set; the array is passed by ref so
	/// Load may replace it.
	/// </summary>
	public string[] URLs = new string[7];
	public bool dailyURL = false;
	protected void Page_Load(object sender, EventArgs e)
	{
		// The permission check runs before any settings load, so a user without dashboard rights
		// never reaches the widget setup.
		LS.User.Current().CheckRoleRedirect(LS.Enums.Permission.Use___Dashboard);
		// Fields are passed by ref so the shared loader fills in this widget's saved settings.
		LS.Widgets.Iframe.Load(sender, e, ref WidgetForm, ref url, ref height, ref title, ref URLs, ref dailyURL);
        save.Text = LS.Tr.Do("Save Settings");
    }
}
