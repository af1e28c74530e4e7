using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace LS.Widgets
{
    /// <summary>
    /// Reads the items of an RSS feed, for the RSS reader and the security advisories. An address
    /// that is not absolute is taken relative to the site's folder.
    /// </summary>
    public static class RssFeed
    {
        public class Item
        {
            public string Title;
            public string Link;
            public string Description;
            public string Date;
        }

        public static List<Item> Read(string address, int count)
        {
            Uri uri = new Uri(new Uri(HttpRuntime.AppDomainAppPath), address);
            XDocument feed = XDocument.Load(uri.AbsoluteUri);
            return feed.Descendants("item").Take(count).Select(i => new Item
            {
                Title = (string)i.Element("title") ?? "",
                Link = (string)i.Element("link") ?? "",
                Description = (string)i.Element("description") ?? "",
                Date = (string)i.Element("pubDate") ?? ""
            }).ToList();
        }
    }
}
