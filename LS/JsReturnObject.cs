using System.Web.Script.Serialization;

namespace LS
{
    /// <summary>
    /// The answer of an action request, as JSON.
    /// </summary>
    public class JsReturnObject
    {
        public bool Error;
        public string Emsg = "";

        public string GetJson()
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(this);
        }
    }
}
