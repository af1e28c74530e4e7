// Stand-in for the HtmlParserSharp library (not served by the package registry): its
// SimpleHtmlParser.ParseString, handing the parsing on to HtmlAgilityPack.
using System.Xml;

namespace HtmlParserSharp
{
    public class SimpleHtmlParser
    {
        /// <summary>
        /// The HTML as an XmlDocument whose root element is "html".
        /// </summary>
        public XmlDocument ParseString(string html)
        {
            HtmlAgilityPack.HtmlDocument source = new HtmlAgilityPack.HtmlDocument();
            source.LoadHtml(html ?? "");
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("html");
            doc.AppendChild(root);
            // Nodes are copied under a bare html root. The real HtmlParserSharp follows the HTML5
            // tree rules and adds head and body elements, which this stub does not.
            Append(doc, root, source.DocumentNode);
            return doc;
        }

        private static void Append(XmlDocument doc, XmlNode parent, HtmlAgilityPack.HtmlNode node)
        {
            foreach (HtmlAgilityPack.HtmlNode child in node.ChildNodes)
            {
                if (child.NodeType == HtmlAgilityPack.HtmlNodeType.Text)
                {
                    parent.AppendChild(doc.CreateTextNode(System.Net.WebUtility.HtmlDecode(child.InnerText)));
                }
                else if (child.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
                {
                    XmlNode target = parent;
                    try
                    {
                        XmlElement element = doc.CreateElement(XmlConvert.VerifyNCName(child.Name.ToLowerInvariant()));
                        foreach (HtmlAgilityPack.HtmlAttribute attribute in child.Attributes)
                        {
                            try { element.SetAttribute(XmlConvert.VerifyNCName(attribute.Name.ToLowerInvariant()), System.Net.WebUtility.HtmlDecode(attribute.Value)); }
                            catch (XmlException) { }
                        }
                        parent.AppendChild(element);
                        target = element;
                    }
                    catch (XmlException) { }
                    Append(doc, target, child);
                }
            }
        }
    }
}
