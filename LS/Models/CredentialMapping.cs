using System.Collections.Generic;

namespace LS.Models
{
    /// <summary>
    /// A scanning target with credentials mapped to it: its type and its credentials in the order
    /// they are tried.
    /// </summary>
    public class CredentialMapping
    {
        public string Type;
        public List<string> Credentials = new List<string>();
    }
}
