// Stand-in for the Vereyon.Web HtmlSanitizer library (not served by the package registry): its static
// SanitizeHtml, handing the parsing on to HtmlAgilityPack.
using System;
using System.Linq;

namespace Vereyon.Web
{
    public class HtmlSanitizer
    {
        /// <summary>
        /// The HTML with every tag outside allowedTags taken out (its text stays; script and style go
        /// whole), and no event-handler attributes.
        /// </summary>
        public static string SanitizeHtml(string html, string[] allowedTags)
        {
            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html ?? "");
            foreach (HtmlAgilityPack.HtmlNode node in doc.DocumentNode.Descendants().Where(n => n.NodeType == HtmlAgilityPack.HtmlNodeType.Element).Reverse().ToList())
            {
                if (node.Name == "script" || node.Name == "style")
                {
                    node.Remove();
                }
                else if (!allowedTags.Contains(node.Name, StringComparer.OrdinalIgnoreCase))
                {
                    foreach (HtmlAgilityPack.HtmlNode child in node.ChildNodes.ToList())
                        node.ParentNode.InsertBefore(child, node);
                    node.Remove();
                }
                else
                {
                    foreach (HtmlAgilityPack.HtmlAttribute attribute in node.Attributes.Where(a => a.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase)).ToList())
                        attribute.Remove();
                }
            }
            return doc.DocumentNode.InnerHtml;
        }
    }
}
