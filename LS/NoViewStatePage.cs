using System;
using System.Web.UI;

namespace LS
{
    /// <summary>
    /// A page without view state.
    /// </summary>
    public class NoViewStatePage : Page
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            EnableViewState = false;
        }
    }
}
