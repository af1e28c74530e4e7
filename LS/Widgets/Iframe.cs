/*
 * Saves or loads the iframe widget's state through BaseControl, then copies it into the caller's
 * ref values. A save reads url, height, title, the daily checkbox and url0 to url6 from the form.
 * Without any state, the refs keep the caller's values.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;

namespace LS.Widgets
{
    /// <summary>
    /// The iframe widget's settings: address, height, title, and with daily on, one address per
    /// weekday (URLs[i] for DayOfWeek i).
    /// </summary>
    public static class Iframe
    {
        public static void Load(object sender, EventArgs e, ref HtmlForm WidgetForm, ref string url, ref int height, ref string title, ref string[] URLs, ref bool dailyURL)
        {
            BaseControl page = (BaseControl)sender;
            HttpRequest request = page.Request;
            WidgetForm.Action = page.FormAction;

            if (page.IsSaveState())
            {
                int postedHeight;
                // A height that does not parse as an integer keeps the height passed in.
                page.State = new XElement("state",
                    new XElement("url", (request.Form["url"] ?? "").Trim()),
                    new XElement("height", int.TryParse(request.Form["height"], out postedHeight) ? postedHeight : height),
                    new XElement("title", request.Form["title"] ?? ""),
                    new XElement("daily", request.Form["daily"] != null));
                for (int i = 0; i < 7; i++)
                    page.State.Add(new XElement("url" + i, (request.Form["url" + i] ?? "").Trim()));
                page.SaveState();
            }
            else
            {
                page.LoadState();
            }

            if (page.State == null)
                return;
            url = (string)page.State.Element("url") ?? url;
            height = (int?)page.State.Element("height") ?? height;
            title = (string)page.State.Element("title") ?? title;
            // Missing elements keep the caller's values, except daily, which falls back to false.
            dailyURL = (bool?)page.State.Element("daily") ?? false;
            for (int i = 0; i < 7; i++)
                URLs[i] = (string)page.State.Element("url" + i) ?? "";
            // Today's weekday picks the address: Sunday is 0 and uses url0, even when it is empty.
            if (dailyURL)
                url = URLs[(int)DateTime.Today.DayOfWeek];
        }
    }
}
