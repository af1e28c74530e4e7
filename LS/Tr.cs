using System.Web;

namespace LS
{
    /// <summary>
    /// Translation of the interface texts. English is the source language and no other ships, so the
    /// text itself is the translation.
    /// </summary>
    public static class Tr
    {
        public enum TranslationEncoding
        {
            Html,
            None
        }

        public static string Do(string text)
        {
            return Do(text, TranslationEncoding.Html);
        }

        public static string Do(string text, TranslationEncoding encoding)
        {
            return encoding == TranslationEncoding.None ? text : HttpUtility.HtmlEncode(text);
        }
    }
}
