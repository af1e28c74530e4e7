using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace LS
{
    /// <summary>
    /// Appends to the log files of the site's log folder (~/log/).
    /// </summary>
    public static class ErrorLogging
    {
        private static readonly object fileLock = new object();

        private static void Append(string file, string text)
        {
            string folder = HostingEnvironment.MapPath("~/log/");
            lock (fileLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, file), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }

        /// <summary>
        /// Logs the script error that the browser posted: message, page and line.
        /// </summary>
        public static void WriteJSError()
        {
            HttpRequest request = HttpContext.Current.Request;
            Append("jserrors.log", "Message: " + request["message"] + " | Page: " + request["page"] + " | Line: " + request["line"]);
        }

        public static void LogToFile(Exception ex, string text)
        {
            Append("errors.log", text + " " + ex);
        }

        public static void LogConversionError(string text)
        {
            Append("conversion.log", text);
        }
    }
}
