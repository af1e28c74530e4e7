using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Linq;
using System.Xml.Linq;

namespace LS.Widgets
{
    /// <summary>
    /// The bookmarks widget: a list of bookmarks (name and address) in the widget's state. The
    /// settings form posts rows name1/url1 ... up to nrBookmarks; rows with no address are not kept.
    /// </summary>
    public static class Bookmarks
    {
        public static void Load(object sender, EventArgs e, ref HtmlForm WidgetForm, ref XElement bookmarks, ref HiddenField nrBookmarks)
        {
            BaseControl page = (BaseControl)sender;
            WidgetForm.Action = page.FormAction;

            if (page.IsSaveState())
            {
                bookmarks = new XElement("bookmarks");
                int rows;
                int.TryParse(page.Request.Form[nrBookmarks.UniqueID], out rows);
                for (int i = 1; i <= rows; i++)
                {
                    string url = (page.Request.Form["url" + i] ?? "").Trim();
                    if (url != "")
                        bookmarks.Add(new XElement("bookmark", new XAttribute("name", (page.Request.Form["name" + i] ?? "").Trim()), new XAttribute("url", url)));
                }
                page.State = new XElement("state", bookmarks);
                page.SaveState();
            }
            else
            {
                page.LoadState();
                bookmarks = page.State == null ? null : page.State.Element("bookmarks");
                if (bookmarks == null)
                    bookmarks = new XElement("bookmarks");
            }

            // One form row per bookmark plus an empty one.
            nrBookmarks.Value = (bookmarks.Elements("bookmark").Count() + 1).ToString();
        }
    }
}
