/*
 * Page class for editing the days of a zone: each weekday gets a checkbox and two text inputs,
 * alongside a hidden zoneid field and the form. Page_Load only checks the Configuration permission
 * through CheckRoleRedirect.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class configuration_HelpdeskSetup_ShowDays : LS.NoViewStatePage
{
    /// <summary>
    /// Monday's trio; every following day repeats this checkbox-plus-two-inputs pattern with its
    /// own prefix.
    /// </summary>
    protected CheckBox chMon;
    protected HtmlInputText txtMon;
    protected HtmlInputText txtMon2;

    protected CheckBox chTue;
    protected HtmlInputText txtTue;
    protected HtmlInputText txtTue2;

    protected CheckBox chWed;
    protected HtmlInputText txtWed;
    protected HtmlInputText txtWed2;

    protected CheckBox chThu;
    protected HtmlInputText txtThu;
    protected HtmlInputText txtThu2;

    protected CheckBox chFri;
    protected HtmlInputText txtFri;
    protected HtmlInputText txtFri2;

    protected CheckBox chSat;
    protected HtmlInputText txtSat;
    protected HtmlInputText txtSat2;

    protected CheckBox chSun;
    protected HtmlInputText txtSun;
    protected HtmlInputText txtSun2;

    protected HiddenField zoneid;
    protected HtmlForm frmEditZoneDays;
    protected System.Web.Profile.DefaultProfile Profile
    {
        // Direct cast, so a profile of any other type throws InvalidCastException rather than
        // returning null.
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Nothing else happens on load.
        LS.User.Current().CheckRoleRedirect(LS.Enums.Permission.Configuration);

    }

}
