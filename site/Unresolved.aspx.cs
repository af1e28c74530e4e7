/*
 * An agent-only widget: CheckAgentRedirect turns other users away. The loader gets the form, both
 * checkboxes, the height input and the public title and tickets fields by ref, so it can set or
 * replace them for the markup.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LS;

public partial class Widgets_Unresolved : BaseControl
{
    public DataTable tickets;
    public string title;

    protected HtmlInputCheckBox initial;
    protected HtmlInputCheckBox resolved;
    protected HtmlInputText slawidgetheight;
    protected Button save;
    protected HtmlForm WidgetForm;

    protected void Page_Load(Object sender, EventArgs e)
    {
        LS.User.Current().CheckAgentRedirect();
        LS.Widgets.Unresolved.Load(sender, e, ref WidgetForm, ref initial, ref resolved, ref title, ref tickets, ref slawidgetheight);
        save.Text = Tr.Do("Save Settings");
    }
}
