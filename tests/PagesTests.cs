/*
 * Checks three server-rendered pages through the Site helper: the first-run wizard, the credential
 * mappings list and the helpdesk zone working-day form. Each test seeds or reads the shared
 * database with Site.Exec or Site.Scalar, fetches a page as a Basic-auth user, and asserts on
 * exact HTML fragments, so whitespace and attribute order in the markup matter. Rows get unique
 * names or random ids, so reruns against the same database do not collide.
 */
using System.Net.NetworkInformation;
using Xunit;

/// <summary>
/// The first-run wizard, credential mappings and helpdesk zone working days.
/// </summary>
public class PagesTests
{
    [Fact]
    public void WizardShowsThisServerAndProposesItsSubnet()
    {
        string html = Site.Get("Wizard.aspx");

        string netbios = Environment.MachineName.ToUpperInvariant();
        // The expected NetBIOS name is the machine name upper-cased and cut to at most 15
        // characters, so a 20-character name shows only its first 15.
        Assert.Contains("<td id=\"netbiosname\">" + netbios.Substring(0, Math.Min(15, netbios.Length)) + "</td>", html);
        Assert.Contains("Welcome, admin", html);
        // Takes the first IPv4 address on any up, non-loopback interface; First throws if there is
        // none, which fails the test before any HTML check.
        var address = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses).First(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        byte[] ip = address.Address.GetAddressBytes(), mask = address.IPv4Mask.GetAddressBytes();
        // The proposed scan start masks only the last octet and adds one, keeping the first three
        // octets unmasked: a last octet of 37 under a mask octet of 0 becomes 1.
        ip[3] = (byte)((ip[3] & mask[3]) + 1);
        Assert.Contains("value=\"" + new System.Net.IPAddress(ip) + "\" name=\"IPstart\"", html);
        // Matches takes a regular expression, but this pattern holds no special characters, so it
        // works as a literal search.
        Assert.Matches("id=\"ScanIP\" type=\"radio\" name=\"scan\" value=\"ScanIP\" checked=\"checked\"", html);
    }

    [Fact]
    public void WizardCreatesANewNameAndRefusesItWithoutWebAccess()
    {
        // The refused user must still leave a tblWebUsers row with a NULL RoleID; ExecuteScalar
        // gives DBNull only when such a row exists, and null when no row matches.
        Assert.Contains("You have no access to this web console.", Site.Get("Wizard.aspx", "nobody"));
        Assert.Equal(DBNull.Value, Site.Scalar("SELECT IFNULL(RoleID, NULL) FROM tblWebUsers WHERE Username = 'nobody'"));
    }

    [Fact]
    public void CredentialMappingsListEachTargetWithItsCredentialsInOrder()
    {
        string domain = Site.Unique("corp"), first = Site.Unique("Admin"), second = Site.Unique("Backup");
        long a = Site.Exec("INSERT INTO tsysCredentials (CredName, CredType) VALUES (@p0, 'Windows')", first);
        long b = Site.Exec("INSERT INTO tsysCredentials (CredName, CredType) VALUES (@p0, 'Windows')", second);
        long target = Site.Exec("INSERT INTO tsysCredentialTargets (TargetType, TargetName) VALUES ('Domain', @p0)", domain);
        // The second credential gets OrderNr 1 and the first gets 2, the reverse of insert order,
        // so the expected list checks that the page orders by OrderNr.
        Site.Exec("INSERT INTO tsysCredentialMappings (TargetID, CredID, OrderNr) VALUES (@p0, @p1, 2), (@p0, @p2, 1)", target, a, b);

        string html = Site.Get("CredentialsMappings.aspx");

        // Carriage returns are stripped so the fragment, with its newline and twelve-space indent,
        // matches whatever line endings the server writes.
        Assert.Contains($"<td>{domain}</td>\n            <td>Domain</td>\n            <td><ol><li>{second}</li><li>{first}</li></ol></td>", html.Replace("\r", ""));
        Assert.DoesNotContain("No scanning credentials exist yet.", html);
    }

    [Fact]
    public void ZoneWorkingDaysAreFilledFromTheDatabase()
    {
        // A random zone id avoids clashes across reruns; day 1 maps to the Monday fields and day 7
        // to the Sunday ones, as the asserts below show.
        int zone = new Random().Next(1000, 1000000);
        Site.Exec("INSERT INTO htblzoneworkdays (zoneid, day, workday, starttime, endtime) VALUES (@p0, 1, 1, '09:00', '17:30'), (@p0, 7, 0, '00:00', '00:00')", zone);

        string html = Site.Get("configuration_hdsetup_showdays.aspx?zoneid=" + zone);

        Assert.Contains($"id=\"zoneid\" name=\"zoneid\" value=\"{zone}\"", html);
        Assert.Contains("<input id=\"chMon\" type=\"checkbox\" name=\"chMon\" checked=\"checked\" />", html);
        Assert.Contains("name=\"txtMon\" id=\"txtMon\" type=\"text\" value=\"09:00\"", html);
        Assert.Contains("name=\"txtMon2\" id=\"txtMon2\" type=\"text\" value=\"17:30\"", html);
        Assert.Contains("<input id=\"chSun\" type=\"checkbox\" name=\"chSun\" />", html);
        // A plain user can still open the page; this only checks for the word Configuration, not
        // the form.
        Assert.Contains("Configuration", Site.Get("configuration_hdsetup_showdays.aspx?zoneid=" + zone, "user"));
    }
}
