/*
 * Fills the first-run wizard from this machine: its name, its DNS domain, an IPv4 range taken from
 * the first active non-loopback interface, and the scan choice. Names come back through the out
 * values, while the textboxes, label and radio buttons are set in place. Domain scanning is
 * preselected exactly when a DNS domain is known.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web.UI.WebControls;
using LS;

namespace GARTATRO.WS
{
    /// <summary>
    /// The first-run wizard: this server's names and the scan that it proposes.
    /// </summary>
    public static class Wizard
    {
        public static void Load(object sender, EventArgs e, out string ServerName, out string DNSDomainName, out string NetbiosName, out bool IsDomain,
            out string Currentuser, TextBox IPstart, TextBox IPend, Label lblDomain, RadioButton ScanIP, RadioButton ScanDom)
        {
            ServerName = Environment.MachineName;
            DNSDomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName ?? "";
            // A reported domain of "(none)" counts as no domain, so IsDomain is false.
            if (DNSDomainName == "(none)")
                DNSDomainName = "";
            NetbiosName = ServerName.ToUpperInvariant();
            // A NetBIOS name is capped at 15 characters, so a 20-character machine name keeps its
            // first 15.
            if (NetbiosName.Length > 15)
                NetbiosName = NetbiosName.Substring(0, 15);
            IsDomain = DNSDomainName != "";
            Currentuser = User.Current().Username;

            // The first and last host address of the server's own IPv4 subnet.
            UnicastIPAddressInformation address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.IPv4Mask != null && !IPAddress.IsLoopback(a.Address));
            // Without such an address, the range boxes keep their existing text.
            if (address != null)
            {
                uint ip = ToUInt(address.Address), mask = ToUInt(address.IPv4Mask);
                IPstart.Text = ToAddress((ip & mask) + 1);
                IPend.Text = ToAddress((ip | ~mask) - 1);
            }

            lblDomain.Text = DNSDomainName;
            ScanDom.Checked = IsDomain;
            ScanIP.Checked = !IsDomain;
        }

        private static uint ToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            // Packs the bytes with the first octet highest, so numeric order matches address order
            // for the mask arithmetic.
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static string ToAddress(uint value)
        {
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }).ToString();
        }
    }
}
