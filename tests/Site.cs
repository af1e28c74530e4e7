/*
 * Gives the tests one way to reach the running site and its MySQL database. Each request builds a
 * new HttpClient whose Basic password equals the user name, and Get follows redirects itself, so a
 * refusal shows up as the target page's HTML. Save reads a page's hidden inputs before posting so
 * server-side form state is kept, and Exec and Scalar open a fresh connection per call and bind
 * values as @p0, @p1 and onward. The assembly attribute runs tests one at a time, as they all
 * share one site and database.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The running site, as a signed-in browser sees it, and its database.
/// </summary>
public static class Site
{
    /// <summary>
    /// Environment variables override the local defaults for the site address, the site folder and
    /// the database port.
    /// </summary>
    public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080/";
    public static readonly string Root = Environment.GetEnvironmentVariable("SITE_ROOT") ?? Path.GetFullPath("../../../../site");
    static readonly string Connection = "Server=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("DB_PORT") ?? "3306") +
        ";Database=lansweeper;User ID=web;Password=web;Allow User Variables=true";

    /// <summary>
    /// Appends the first eight hex digits of a new GUID, so corp becomes corp plus eight characters
    /// that differ on each call.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    static HttpClient Client(string user)
    {
        // Automatic redirects are off so Get can follow each redirect itself with the same
        // credentials.
        var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + user)));
        return client;
    }

    /// <summary>
    /// The page's HTML; a redirect is followed, so a refusal gives noaccess.aspx.
    /// </summary>
    public static string Get(string path, string user = "admin")
    {
        using var client = Client(user);
        var response = client.GetAsync(path).Result;
        // Only a 302 is followed; leading slashes are trimmed from Location so it resolves against
        // the base address.
        if (response.StatusCode == HttpStatusCode.Redirect)
            return Get(response.Headers.Location.ToString().TrimStart('/'), user);
        string body = response.Content.ReadAsStringAsync().Result;
        // Any other non-success status fails the test with the path, code and body in the message.
        Assert.True(response.IsSuccessStatusCode, path + ": " + (int)response.StatusCode + " " + body);
        return body;
    }

    public static (HttpStatusCode status, string body) Post(string path, Dictionary<string, string> fields, string user = "admin")
    {
        using var client = Client(user);
        // Post neither follows redirects nor checks the status; callers get the raw code and body.
        var response = client.PostAsync(path, new FormUrlEncodedContent(fields)).Result;
        return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
    }

    /// <summary>
    /// Posts the page's settings form with its save button: the page's hidden fields and these values.
    /// </summary>
    public static (HttpStatusCode status, string body) Save(string path, Dictionary<string, string> fields, string user = "admin")
    {
        // Only hidden inputs with type first and name before value are picked up, and values are
        // HTML-decoded as a browser would submit them; a repeated name makes ToDictionary throw.
        var form = Regex.Matches(Get(path, user), "<input type=\"hidden\"[^>]*?name=\"([^\"]+)\"[^>]*?value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        foreach (var field in fields) form[field.Key] = field.Value;
        // The save field carrying the button caption tells the page which button was pressed.
        form["save"] = "Save Settings";
        return Post(path, form, user);
    }

    public static long Exec(string sql, params object[] values)
    {
        using var connection = new MySqlConnection(Connection);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        command.ExecuteNonQuery();
        // LastInsertedId is the auto-increment id of an insert, which tests use as keys for later
        // rows.
        return command.LastInsertedId;
    }

    public static object Scalar(string sql, params object[] values)
    {
        using var connection = new MySqlConnection(Connection);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
        // ExecuteScalar gives the first column of the first row, DBNull for a SQL NULL and null
        // when no row matches.
        return command.ExecuteScalar();
    }
}
