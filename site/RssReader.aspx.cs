/*
 * Runs a feed-reader widget whose settings (feed URL, item count, layout code and refresh minutes)
 * are kept as child elements of the State XML element. Page_Load checks access and fills the
 * layout list. It then either rebuilds State from the posted form and saves it, or loads the saved
 * state. Both paths end in ShowWidget, which fills in defaults and copies the settings into the
 * controls and into the public fields the markup uses.
 */
using System;
using System.Xml.XPath;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using LS;

public partial class Controls_RssReader : BaseControl
{
    public string MyCount;
    public string MyUrl;
    public string llayout;

    protected TextBox FeedUrl;
    protected DropDownList FeedCount;
    protected TextBox refresh;
    protected DropDownList layout;
    protected Button save;
    protected HtmlForm WidgetForm;
        
    protected void Page_Load(object sender, EventArgs e)
    {
        General.CheckWebsiteAccess();
        // Either the Login permission or agent status is enough. Response.Redirect with one
        // argument ends the request, so a refused user never reaches the code below.
        if (!LS.User.Current().IsInRole(Enums.Permission.Login) && !LS.User.Current().IsAgent()) 
        { 
            Response.Redirect(General.PathPrefix() + "noaccess.aspx?failed=1&permissions=" + WebUser.GetPermissionDescription(Enums.Permission.Login) + "%20or%20Agent%20Permissions"); 
        }
        
        WidgetForm.Action = FormAction;
        save.Text = Tr.Do("Save Settings");
        // The values do not follow list order: "First Image only" is shown last but carries "4",
        // and "Only HTML" carries "5".
        layout.Items.Add(new ListItem(Tr.Do("Text only"), "1"));
        layout.Items.Add(new ListItem(Tr.Do("Titles only"), "2"));
        layout.Items.Add(new ListItem(Tr.Do("Full HTML"), "3"));
        layout.Items.Add(new ListItem(Tr.Do("Only HTML"), "5"));
        layout.Items.Add(new ListItem(Tr.Do("First Image only"), "4"));

        if (IsSaveState())
        {
            State = new XElement("state", "");
            State.Add(new XElement("feedurl", FeedUrl.Text.Trim()));
            // Item count and layout are read from the posted form by field name, not from the
            // controls.
            State.Add(new XElement("feedcount", HttpContext.Current.Request["FeedCount"]));
            State.Add(new XElement("layout", HttpContext.Current.Request["layout"]));
            // An empty or non-numeric refresh value is saved as the default of 60 minutes.
            State.Add(new XElement("refresh", int.TryParse(refresh.Text.Trim(), out int minutes) ? minutes : 60));
            SaveState();
            ShowWidget();
        }
        else
        {
            LoadState();
            ShowWidget();
        }
      
    }

    private void ShowWidget()
    {
        // State is null when nothing has been saved yet, so the defaults apply: 10 items, layout
        // "1" and a 60-minute refresh.
        if (State == null){
            State = new XElement("state", "");
            State.Add(new XElement("feedurl", "http://www.newsfeed.example/blog-rss.aspx"));
            State.Add(new XElement("feedcount", "10"));
            State.Add(new XElement("layout", "1"));
            State.Add(new XElement("refresh", "60"));        
        }

        // Saved state that has no refresh element gets the 60-minute default.
        if (State.Element("refresh") == null)
        {
            State.Add(new XElement("refresh", "60"));
        }

        MyUrl = HttpUtility.UrlEncode(State.Element("feedurl").Value);
        FeedUrl.Text = State.Element("feedurl").Value;

        FeedCount.SelectedValue = MyCount = State.Element("feedcount").Value;
        layout.SelectedValue = llayout = State.Element("layout").Value;
        refresh.Text = State.Element("refresh").Value;
   }
}
