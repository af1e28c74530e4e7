using System;
using System.Web;

namespace ASP
{
    /// <summary>
    /// The application class (named by bin/App_global.asax.compiled): at start it runs the upgrade
    /// conversions of the knowledge base.
    /// </summary>
    public class global_asax : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            GARTATRO.WS.GlobalActions.KnowledgebaseFilesConversion();
            GARTATRO.WS.GlobalActions.HelpdeskTicketsToKnowledgebaseEmbeddedImagesConversion();
        }
    }
}
