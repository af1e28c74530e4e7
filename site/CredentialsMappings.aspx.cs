/*
 * Web page that, on load, passes its event arguments and mapping field to a shared loader.
 */
#region Imports

using System;
using System.Collections.Generic;

using LS.Models;

#endregion

public class Scanning_Credentials_CredentialsMappings : System.Web.UI.Page {
  public Tuple<int, Dictionary<string, CredentialMapping>> CredentialMappings;

  protected void Page_Load(object sender, EventArgs e) {
    // Passing by ref lets the call replace the field, which is null before Page_Load runs.
    LS.CF.CredentialsMappings.Load(sender, e, ref CredentialMappings);
  }
}
