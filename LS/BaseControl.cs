using System.Data;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;

namespace LS
{
    /// <summary>
    /// The page base of the dashboard widgets. The widget instance is the query string's "instance";
    /// its settings state is kept in tblWidgetStates, one row per instance.
    /// </summary>
    public class BaseControl : Page
    {
        public XElement State;

        protected string Instance
        {
            get { return Request.QueryString["instance"] ?? ""; }
        }

        /// <summary>
        /// This widget's saved state, or null.
        /// </summary>
        public XElement LoadState()
        {
            DataTable dt = DB.ExecuteDataset("SELECT State FROM tblWidgetStates WHERE Instance = @instance", DB.NewDBParameter("@instance", Instance));
            State = dt.Rows.Count == 0 ? null : XElement.Parse(dt.Rows[0]["State"].ToString());
            return State;
        }

        public void SaveState()
        {
            DB.ExecuteNonQuery("INSERT INTO tblWidgetStates (Instance, State) VALUES (@instance, @state) ON DUPLICATE KEY UPDATE State = @state",
                DB.NewDBParameter("@instance", Instance), DB.NewDBParameter("@state", State.ToString()));
        }

        /// <summary>
        /// This request posts the settings form's save button.
        /// </summary>
        public bool IsSaveState()
        {
            return Request.HttpMethod == "POST" && Request.Form["save"] != null;
        }

        /// <summary>
        /// The widget's own address with its instance.
        /// </summary>
        public string FormAction
        {
            get { return Request.Path + "?instance=" + HttpUtility.UrlEncode(Instance); }
        }

        /// <summary>
        /// Markup that reloads the widget after that many seconds.
        /// </summary>
        public string AutoRefresh(int seconds)
        {
            return "<script type=\"text/javascript\">setTimeout(function () { location.reload(); }, " + seconds * 1000 + ");</script>";
        }
    }
}
