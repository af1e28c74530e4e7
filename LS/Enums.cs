using System;
using System.Web;

namespace LS
{
    /// <summary>
    /// The enums that the pages and GlobalActions share; a class, so that GARTATRO.Enums can derive
    /// from it and reach the same nested types.
    /// </summary>
    public class Enums
    {
        public enum Permission
        {
            Use___Dashboard,
            Login,
            Asset_Details_List_View,
            Configuration,
            BasicActions,
            AdvancedActions
        }

        public enum TextType
        {
            HelpdeskNote,
            Footer,
            GlobalFooter,
            EmailTemplate,
            Template,
            Knowledgebase
        }

        public enum TextAttachments
        {
            Dragged,
            FileCollection,
            Inline,
            Template,
            FromOtherNote
        }

        public enum LSFolder
        {
            HelpdeskFiles,
            HelpdeskTemplateFiles,
            KbFiles
        }

        public static class FolderMethods
        {
            /// <summary>
            /// The folder's absolute path, ending in a separator.
            /// </summary>
            public static string GetPath(LSFolder folder)
            {
                string virtualPath;
                switch (folder)
                {
                    case LSFolder.HelpdeskTemplateFiles:
                        virtualPath = "~/helpdesk/templatefiles/";
                        break;
                    case LSFolder.KbFiles:
                        virtualPath = "~/Knowledgebase/kbfiles/";
                        break;
                    default:
                        virtualPath = "~/helpdesk/files/";
                        break;
                }
                return System.Web.Hosting.HostingEnvironment.MapPath(virtualPath).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
            }
        }
    }
}
