/*
 * Loads the SLA widget. It saves or restores which deadlines to show and the widget height, picks
 * a title from the two choices, and fills tickets with one query. The query is two SELECTs joined
 * by UNION ALL, one per deadline kind, each switched on or off by its parameter. A ticket late on
 * both deadlines therefore shows twice, and with both off the table is empty.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;

namespace LS.Widgets
{
    /// <summary>
    /// The unresolved SLA tickets widget: open tickets past their SLA's initial response time with no
    /// response yet (initial) or past their resolution time (resolved), most overdue first.
    /// </summary>
    public static class Unresolved
    {
        public static void Load(object sender, EventArgs e, ref HtmlForm WidgetForm, ref HtmlInputCheckBox initial, ref HtmlInputCheckBox resolved,
            ref string title, ref DataTable tickets, ref HtmlInputText slawidgetheight)
        {
            BaseControl page = (BaseControl)sender;
            WidgetForm.Action = page.FormAction;

            // An unchecked box posts nothing, so presence means true; a height that is not a whole
            // number is stored as 200.
            if (page.IsSaveState())
            {
                int height;
                page.State = new XElement("state",
                    new XElement("initial", page.Request.Form[initial.UniqueID] != null),
                    new XElement("resolved", page.Request.Form[resolved.UniqueID] != null),
                    new XElement("height", int.TryParse(page.Request.Form[slawidgetheight.UniqueID], out height) ? height : 200));
                page.SaveState();
            }
            else if (page.LoadState() == null)
            {
                page.State = new XElement("state", new XElement("initial", true), new XElement("resolved", true), new XElement("height", 200));
            }

            // The state must hold initial, resolved and height, because the bool cast and Value
            // throw on a missing element.
            initial.Checked = (bool)page.State.Element("initial");
            resolved.Checked = (bool)page.State.Element("resolved");
            slawidgetheight.Value = page.State.Element("height").Value;

            title = initial.Checked && resolved.Checked ? "Tickets past initial response and resolution time"
                : initial.Checked ? "Tickets past initial response time"
                : resolved.Checked ? "Tickets past resolution time" : "No SLA deadlines chosen";

            // Overdue is whole minutes past the deadline. A ticket opened three hours ago on an
            // SLA of 60 and 120 minutes is 120 minutes late on initial response and 60 on
            // resolution. The ORDER BY sorts the whole union by the first SELECT's column name.
            // Only the initial half requires that there is no first response yet.
            tickets = DB.ExecuteDataset(
                "SELECT t.ticketid, t.subject, s.name AS slaname, 'Initial response' AS deadline, " +
                "TIMESTAMPDIFF(MINUTE, t.date + INTERVAL s.initialresponse MINUTE, NOW()) AS overdue " +
                "FROM htblticket t INNER JOIN htblsla s ON s.slaid = t.slaid INNER JOIN htblticketstates st ON st.ticketstateid = t.ticketstateid " +
                "WHERE @initial = 1 AND st.closed = 0 AND t.firstresponse IS NULL AND t.date + INTERVAL s.initialresponse MINUTE < NOW() " +
                "UNION ALL " +
                "SELECT t.ticketid, t.subject, s.name, 'Resolution', TIMESTAMPDIFF(MINUTE, t.date + INTERVAL s.resolution MINUTE, NOW()) " +
                "FROM htblticket t INNER JOIN htblsla s ON s.slaid = t.slaid INNER JOIN htblticketstates st ON st.ticketstateid = t.ticketstateid " +
                "WHERE @resolved = 1 AND st.closed = 0 AND t.date + INTERVAL s.resolution MINUTE < NOW() " +
                "ORDER BY overdue DESC",
                DB.NewDBParameter("@initial", initial.Checked ? 1 : 0), DB.NewDBParameter("@resolved", resolved.Checked ? 1 : 0));
        }
    }
}
